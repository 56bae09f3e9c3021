using System;

namespace Brimeto.Vce.Data.Import
{
    /// <summary>
    /// Base class for all Import exceptions.
    /// </summary>
    [Serializable]
    public class ImportException : ApplicationException
    {
        /// <summary>
        /// Wraps a message only; use the two-argument form to keep the underlying cause.
        /// </summary>
        public ImportException(string message)
            : base(message)
        {
        }

        public ImportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// ImporterSelectionException is thrown when the import system can not find
    /// an appropriate importer for a given file.
    /// </summary>
    [Serializable]
    public class ImporterSelectionException : ImportException
    {
        /// <summary>
        /// Thrown when no importer can be chosen for a file; callers can catch ImportException to
        /// handle it with other import errors.
        /// </summary>
        public ImporterSelectionException(string message)
            : base(message)
        {
        }

        public ImporterSelectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

}
