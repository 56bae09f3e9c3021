using System;

namespace Brimeto.Vce.Data.DC
{
    /// <summary>
    /// Map the FileVersion with a String used to read the file.
    /// </summary>
    public class VersionSupport
    {
        #region private variables
        /// <summary>
        /// Array of FileVersions
        /// </summary>
        static private string[] FileVersions = new string[14] {
            "SCVer7", "SCVer7.01", "SCVer7.50", "SCVer7.51", "SCVer7.52", "SCVer7.53",
            "SCVer7.6", "SCVer7.65", "SCVer7.66", "SCVer7.67", "SCVer7.68", "SCVer7.75",
            "SCVer8", "SCVer11"};

        /// <summary>
        /// Array of FileVersions as strings
        /// </summary>
        static private string[] FileVersionsStrings = new string[14] {
            "7.0", "7.01", "7.5", "7.51", "7.52", "7.53",
            "7.6", "7.65", "7.66", "7.67", "7.68", "7.75",
            "8.0", "8.01"};
        #endregion

        #region public methods
        /// <summary>
        /// Converts a FileVersion into a String.
        /// </summary>
        /// <param name="vers">The FileVersion to be converted into a String.</param>
        /// <returns>The String representation of the FileVersion.</returns>
        internal static string GetVersionName(FileVersion vers)
        {
            if ( Enum.IsDefined( typeof(FileVersion), vers))
            {
                return FileVersions[(int)vers];
            }
            throw new ConversionException("FileVersion");
        }

        /// <summary>
        /// Converts a string into a FileVersion.
        /// Always yields the latest known file version.
        /// </summary>
        /// <param name="str">The version string</param>
        /// <returns>FileVersion</returns>
        internal static FileVersion ParseVersion(string str)
        {
            str = str.Trim();
            return FileVersion.SCVer11;
        }
        #endregion
    }
}
