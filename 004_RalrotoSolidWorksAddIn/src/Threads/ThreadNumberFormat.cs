/*
 * Parses and formats thread dimensions as text. It reads and displays in the current culture, also
 * accepts invariant input, and offers an invariant form for culture-independent text.
 */
using System.Globalization;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Formats thread sizes in a human-readable millimetre format.
    /// </summary>
    internal static class ThreadNumberFormat
    {
        private const string SizeFormat = "0.###";
        private const string DiameterFormat = "0.###";
        private const double ValueTolerance = 0.001;

        public static bool TryParse(string text, out double value)
        {
            value = 0.0;

            if (string.IsNullOrEmpty(text))
                return false;

            var parsed = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);

            // The invariant fallback lets "1.5" parse where the current culture uses a comma
            // decimal separator. NumberStyles.Float allows no thousands separators in either
            // culture.
            if (!parsed)
                parsed = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

            return parsed && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static bool IsSameValue(double first, double second)
        {
            var delta = first - second;
            // The bounds are exclusive, so values exactly 0.001 apart count as different.
            return delta < ValueTolerance && delta > -ValueTolerance;
        }

        public static string Format(double value)
        {
            // Shows at most three decimals and drops trailing zeros, so 2.0 shows as 2 and 1.25 as
            // 1.25.
            return value.ToString(SizeFormat, CultureInfo.CurrentCulture);
        }

        public static string FormatDiameter(double value)
        {
            return value.ToString(DiameterFormat, CultureInfo.CurrentCulture);
        }

        public static string FormatAllowance(double value)
        {
            return value.ToString("0.#####", CultureInfo.CurrentCulture);
        }

        public static string FormatHundredths(double value)
        {
            // Always shows two decimals, so 0.1 shows as 0.10.
            return value.ToString("0.00", CultureInfo.CurrentCulture);
        }

        public static string FormatInvariant(double value)
        {
            return value.ToString(SizeFormat, CultureInfo.InvariantCulture);
        }
    }
}
