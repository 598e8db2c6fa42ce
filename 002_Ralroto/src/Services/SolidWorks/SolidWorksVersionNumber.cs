/*
 * Turns a SolidWorks revision string such as "31.2.0" into display text. The major number becomes
 * a release year and the following parts become a service pack, so GetVersionText gives
 * "SOLIDWORKS 2023 SP2.0". A major number that is not numeric or is out of range falls back to the
 * raw major text instead of a year.
 */
using System;
using System.Globalization;

namespace ralroto.Services.SolidWorks
{
    internal static class SolidWorksVersionNumber
    {
        /// <summary>
        /// The year is the major number plus this offset, and only majors from 20 to 100 inclusive
        /// are accepted; for example, 31 gives 2023.
        /// </summary>
        private const int FirstReleaseYearOffset = 1992;
        private const int SmallestKnownMajorNumber = 20;
        private const int LargestKnownMajorNumber = 100;

        public static int GetReleaseYear(string revisionNumber)
        {
            int majorNumber;
            // 0 is the "not known" result for any major that is non-numeric, blank or out of
            // range, and callers test for it instead of catching exceptions.
            if (!int.TryParse(
                GetMajorNumberText(revisionNumber),
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture,
                out majorNumber))
            {
                return 0;
            }
            if (majorNumber < SmallestKnownMajorNumber)
            {
                return 0;
            }
            if (majorNumber > LargestKnownMajorNumber)
            {
                return 0;
            }
            return majorNumber + FirstReleaseYearOffset;
        }

        private static string GetMajorNumberText(string revisionNumber)
        {
            if (string.IsNullOrWhiteSpace(revisionNumber))
            {
                return "";
            }
            // Only the text before the first dot is used. It is not trimmed here, but
            // NumberStyles.Integer in the parse tolerates surrounding whitespace.
            string[] parts = revisionNumber.Split('.');
            return parts.Length == 0 ? "" : parts[0];
        }

        public static string GetMajorVersionText(string revisionNumber)
        {
            string majorNumberText = GetMajorNumberText(revisionNumber);
            int releaseYear = GetReleaseYear(revisionNumber);
            // For example, "5.1" gives "5" because 5 is below the range, while "31.1" gives
            // "2023".
            return releaseYear == 0
                ? majorNumberText
                : releaseYear.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetServicePackText(string revisionNumber)
        {
            string[] parts = (revisionNumber ?? "").Trim().Split('.');
            if (parts.Length < 2 || parts[1].Length == 0)
            {
                return "";
            }

            string version = parts[1];
            // A third part extends the pack: "31.2.0" gives "SP2.0", "31.2" gives "SP2", and "31"
            // or "31." gives an empty string.
            if (parts.Length > 2 && parts[2].Length > 0)
            {
                version = version + "." + parts[2];
            }
            return "SP" + version;
        }

        public static string GetVersionText(string revisionNumber)
        {
            string trimmedRevision = (revisionNumber ?? "").Trim();
            string majorVersion = GetMajorVersionText(trimmedRevision);
            // A revision that is blank or starts with a dot has no major text, so it is returned
            // trimmed and otherwise unchanged.
            if (majorVersion.Length == 0)
            {
                return trimmedRevision;
            }

            string servicePack = GetServicePackText(trimmedRevision);
            return servicePack.Length == 0
                ? "SOLIDWORKS " + majorVersion
                : "SOLIDWORKS " + majorVersion + " " + servicePack;
        }
    }
}
