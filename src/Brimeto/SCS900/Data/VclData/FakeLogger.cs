/*
 * Implements IApplicationLogger as a logger that discards everything: every Log and LogFormatted
 * overload returns without doing anything, and IsLevelEnabled reports true for every level passed
 * in.
 */
using System;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.VclData
{
    public class FakeLogger : IApplicationLogger
    {
        #region IApplicationLogger Members

        public bool IsLevelEnabled(LoggingLevels level)
        {
            return true;
        }

        public void Log(LoggingLevels level, object message)
        {
        }

        public void Log(LoggingLevels level, object message, Exception e)
        {
        }

        public void LogFormatted(LoggingLevels level, string formattedMessage, params object[] values)
        {
        }

        #endregion
    }
}
