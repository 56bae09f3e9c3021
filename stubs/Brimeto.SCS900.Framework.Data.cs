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

    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; }

        public override bool Equals(object obj)
        {
            Tuple<T1, T2> other = obj as Tuple<T1, T2>;
            return other != null && Equals(Item1, other.Item1) && Equals(Item2, other.Item2);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Item1, Item2);
        }
    }

    public class Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; }

        public T3 Item3 { get; }

        public override bool Equals(object obj)
        {
            Tuple<T1, T2, T3> other = obj as Tuple<T1, T2, T3>;
            return other != null && Equals(Item1, other.Item1) && Equals(Item2, other.Item2) && Equals(Item3, other.Item3);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Item1, Item2, Item3);
        }
    }

}
