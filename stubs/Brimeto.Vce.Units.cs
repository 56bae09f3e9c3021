// Stand-in for the office program's unit helpers (Brimeto.Vce.Units). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Units
{
    public enum SingleRevolutionMode
    {
        /// <summary>[0, 2π)</summary>
        ZeroToFullCircle = 0,
    }

    public static class Angular
    {
        private const double TwoPi = 2.0 * System.Math.PI;

        /// <summary>The angle (radians) brought into one revolution, [0, 2π).</summary>
        public static double SingleRevolution(SingleRevolutionMode mode, double angle)
        {
            double result = angle % TwoPi;
            if (result < 0.0)
            {
                result += TwoPi;
            }
            if (result >= TwoPi)
            {
                result -= TwoPi;
            }
            return result;
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * System.Math.PI / 180.0;
        }
    }

    public static class Rounding
    {
        /// <summary>The value rounded to the given number of decimals.</summary>
        public static double Round(double value, int decimals)
        {
            return System.Math.Round(value, decimals);
        }
    }
}
