// Stand-in for the field program's formatters (Brimeto.SCS900.Framework.Converter.Formatters). Not the real one:
// only the members that the project's code uses, written from its callers.
using System;
using System.Globalization;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Converter.Formatters
{
    public static class FormatX
    {
        private const int Decimals = 3;

        /// <summary>
        /// The station in metres as text in the given format, to 3 decimals; a missing station gives "".
        /// </summary>
        /// <param name="forEdit">Kept for the callers' signature; the text is the same either way.</param>
        public static NLSmartString FormatPlainStation(double station, bool forEdit, StationFormats format)
        {
            if (NLConstants.IsMissingValue(station) || double.IsNaN(station))
            {
                return NLSmartString.FromFixedText(string.Empty);
            }
            double plusBase = PlusBase(format);
            string sign = station < 0.0 ? "-" : string.Empty;
            double value = Math.Round(Math.Abs(station), Decimals);
            string text;
            if (plusBase == 0.0)
            {
                text = value.ToString("F" + Decimals, CultureInfo.InvariantCulture);
            }
            else
            {
                double whole = Math.Floor(value / plusBase);
                double rest = Math.Round(value - whole * plusBase, Decimals);
                if (rest >= plusBase)
                {
                    whole += 1.0;
                    rest -= plusBase;
                }
                int restDigits = format == StationFormats.PlusHundred ? 2 : 3;
                string restText = rest.ToString("F" + Decimals, CultureInfo.InvariantCulture).PadLeft(restDigits + 1 + Decimals, '0');
                text = whole.ToString("F0", CultureInfo.InvariantCulture) + "+" + restText;
            }
            return NLSmartString.FromFixedText(sign + text);
        }

        /// <summary>
        /// Reads a station written as FormatPlainStation writes it (a plain number is accepted in any format).
        /// </summary>
        public static bool ParsePlainStation(string text, StationFormats format, out double station)
        {
            station = NLConstants.kMissingValue;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string trimmed = text.Trim();
            double sign = 1.0;
            if (trimmed.StartsWith("-", StringComparison.Ordinal))
            {
                sign = -1.0;
                trimmed = trimmed.Substring(1);
            }
            int plus = trimmed.IndexOf('+');
            if (plus < 0)
            {
                if (!double.TryParse(trimmed, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double plain))
                {
                    return false;
                }
                station = sign * plain;
                return true;
            }
            double plusBase = PlusBase(format);
            if (plusBase == 0.0
                || !double.TryParse(trimmed.Substring(0, plus), NumberStyles.None, CultureInfo.InvariantCulture, out double whole)
                || !double.TryParse(trimmed.Substring(plus + 1), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double rest)
                || rest >= plusBase)
            {
                return false;
            }
            station = sign * (whole * plusBase + rest);
            return true;
        }

        private static double PlusBase(StationFormats format)
        {
            switch (format)
            {
                case StationFormats.PlusHundred:
                    return 100.0;
                case StationFormats.PlusThousand:
                    return 1000.0;
                default:
                    return 0.0;
            }
        }
    }
}
