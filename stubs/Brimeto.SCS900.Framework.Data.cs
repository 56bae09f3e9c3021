// Stand-in for the field program's framework (Brimeto.SCS900.Framework.Data). Not the real one:
// only the members that the project's code uses, written from its callers.
using System;

namespace Brimeto.SCS900.Framework.Data
{
    public enum LoggingLevels
    {
        Debug,
        Info,
        Information = Info,
        Warning,
        Error,
        ERROR = Error,
    }

    public interface IApplicationLogger
    {
        bool IsLevelEnabled(LoggingLevels level);
        void Log(LoggingLevels level, object message);
        void Log(LoggingLevels level, object message, Exception e);
        void LogFormatted(LoggingLevels level, string formattedMessage, params object[] values);
    }

    /// <summary>The side of a line, with the same values 0..9 as Brimeto.Vce.Geometry.Side.</summary>
    public enum VCLSide
    {
        CENTER = 0,
        VCLSide_Left = 1,
        vcsLeftSide = VCLSide_Left,
        VCLSide_Right = 2,
    }

    public enum SupportedNetworkType
    {
        Gravity,
        Pressurized,
        Cable,
        Unknown,
    }
}
