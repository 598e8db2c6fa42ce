using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Creates BIS lower-case thread designations from profile and dimensions.
    /// </summary>
    internal static class ThreadDesignation
    {
        /// <summary>
        /// Defines pitch equality in millimetres.
        /// </summary>
        private const double PitchTolerance = 1E-06;

        /// <summary>
        /// Defines blank diameter equality in millimetres.
        /// </summary>
        private const double DiameterTolerance = 0.005;

        /// <summary>
        /// Defines the BIS computed diameter precision in millimetres.
        /// </summary>
        private const int ComputedDiameterDecimals = 1;

        /// <summary>
        /// Creates the BIS designation of one thread size.
        /// </summary>
        public static string Create(
            ThreadSize size,
            ThreadProfileKind profileKind,
            double pitch,
            double majorDiameter,
            bool isInternal = false)
        {
            // The internal trapezoidal allowance is removed first so that internal and external
            // threads of one size compare against the same catalogued major diameter.
            double nominalDiameter = majorDiameter - ThreadDiameterCalculator.GetInternalMajorAllowance(
                profileKind,
                pitch,
                isInternal);
            // The catalogue spelling is reused only when profile, pitch and nominal diameter all
            // match within tolerance. Any drift falls back to a composed designation.
            if (IsMatching(size, profileKind, pitch) && Math.Abs(size.MajorDiameter - nominalDiameter) < DiameterTolerance)
            {
                return size.Designation;
            }

            // The nominal diameter is rounded to one decimal place, with midpoints going away from
            // zero. For example, 10.25 becomes 10.3.
            return Compose(profileKind, Math.Round(nominalDiameter, ComputedDiameterDecimals, MidpointRounding.AwayFromZero), pitch);
        }

        /// <summary>
        /// Aligns a standard designation with a selected profile and pitch.
        /// </summary>
        public static string CreateWithPitch(ThreadSize size, double pitch)
        {
            // A mismatched pitch keeps the catalogued profile and major diameter and writes only
            // the new pitch into the designation.
            return IsMatching(size, size.Profile, pitch)
                ? size.Designation
                : Compose(size.Profile, size.MajorDiameter, pitch);
        }

        /// <summary>
        /// Detects a catalogued designation matching the current dimensions.
        /// </summary>
        /// <param name="size">The catalogued thread size.</param>
        /// <param name="profileKind">The current profile.</param>
        /// <param name="pitch">The current pitch in millimetres.</param>
        /// <returns><see langword="true"/> for the catalogue profile and pitch.</returns>
        public static bool IsMatching(ThreadSize size, ThreadProfileKind profileKind, double pitch)
        {
            // A null size never matches, so callers may pass a missing catalogue entry.
            return size != null &&
                size.Profile == profileKind &&
                Math.Abs(size.Pitch - pitch) < PitchTolerance;
        }

        /// <summary>
        /// Composes the BIS spelling for a lower-case designation.
        /// </summary>
        private static string Compose(ThreadProfileKind profileKind, double nominalDiameter, double pitch)
        {
            // The invariant format keeps the decimal point regardless of the Windows culture. For
            // example, the designation reads "M10x1.5" and never "M10x1,5".
            return GetProfileCode(profileKind) +
                ThreadNumberFormat.FormatInvariant(nominalDiameter) + "x" + ThreadNumberFormat.FormatInvariant(pitch);
        }

        /// <summary>
        /// Gets the BIS code of one supported thread profile.
        /// </summary>
        private static string GetProfileCode(ThreadProfileKind profileKind)
        {
            switch (profileKind)
            {
                case ThreadProfileKind.IsoMetric:
                    return "M";
                case ThreadProfileKind.Whitworth:
                    return "G";
                case ThreadProfileKind.Trapezoidal:
                    return "Tr";
                case ThreadProfileKind.Buttress:
                    return "S";
                case ThreadProfileKind.ButtressReversed:
                    return "Sr";
                case ThreadProfileKind.Round:
                    return "Rd";
                case ThreadProfileKind.Square:
                    return "Sq";
                // Any profile without its own code is written with "V".
                default:
                    return "V";
            }
        }
    }
}
