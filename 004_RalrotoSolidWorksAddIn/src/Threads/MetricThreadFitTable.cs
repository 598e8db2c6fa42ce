/*
 * Looks up ISO metric thread tolerances by major diameter and pitch and builds a MetricThreadFit
 * from them. GetFit checks the standard and profile, then scans the rows for the one whose
 * diameter band holds the size and whose pitch matches. From that row it picks the deviation, the
 * tolerance class and the internal or external pitch tolerance. A null result means the size is
 * not covered, either because the standard is wrong or because no row matches.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class MetricThreadFitTable
    {
        /// <summary>
        /// The columns follow the Entry constructor: lower bound (exclusive), upper bound
        /// (inclusive), pitch, external deviation, major tolerance, minor tolerance, external pitch
        /// tolerance, internal pitch tolerance and internal grade. The bands do not overlap and no
        /// band repeats a pitch, so at most one row can match a given size.
        /// </summary>
        private static readonly Entry[] Entries =
        {
            new Entry(0.99, 1.4, 0.20, 0.017, 0.056, 0.038, 0.048, 0.040, 4),
            new Entry(0.99, 1.4, 0.25, 0.018, 0.067, 0.056, 0.053, 0.056, 5),
            new Entry(0.99, 1.4, 0.30, 0.018, 0.075, 0.067, 0.056, 0.060, 5),
            new Entry(1.4, 2.8, 0.20, 0.017, 0.056, 0.038, 0.050, 0.042, 4),
            new Entry(1.4, 2.8, 0.25, 0.018, 0.067, 0.056, 0.056, 0.060, 5),
            new Entry(1.4, 2.8, 0.35, 0.019, 0.085, 0.100, 0.063, 0.085, 6),
            new Entry(1.4, 2.8, 0.40, 0.019, 0.095, 0.112, 0.067, 0.090, 6),
            new Entry(1.4, 2.8, 0.45, 0.020, 0.100, 0.125, 0.071, 0.095, 6),
            new Entry(2.8, 5.6, 0.35, 0.019, 0.085, 0.100, 0.067, 0.090, 6),
            new Entry(2.8, 5.6, 0.50, 0.020, 0.106, 0.140, 0.075, 0.100, 6),
            new Entry(2.8, 5.6, 0.60, 0.021, 0.125, 0.160, 0.085, 0.112, 6),
            new Entry(2.8, 5.6, 0.70, 0.022, 0.140, 0.180, 0.090, 0.118, 6),
            new Entry(2.8, 5.6, 0.75, 0.022, 0.140, 0.190, 0.090, 0.118, 6),
            new Entry(2.8, 5.6, 0.80, 0.024, 0.150, 0.200, 0.095, 0.125, 6),
            new Entry(5.6, 11.2, 0.75, 0.022, 0.140, 0.190, 0.100, 0.132, 6),
            new Entry(5.6, 11.2, 1.00, 0.026, 0.180, 0.236, 0.112, 0.150, 6),
            new Entry(5.6, 11.2, 1.25, 0.028, 0.212, 0.265, 0.118, 0.160, 6),
            new Entry(5.6, 11.2, 1.50, 0.032, 0.236, 0.300, 0.132, 0.180, 6),
            new Entry(11.2, 22.4, 1.00, 0.026, 0.180, 0.236, 0.118, 0.160, 6),
            new Entry(11.2, 22.4, 1.25, 0.028, 0.212, 0.265, 0.132, 0.180, 6),
            new Entry(11.2, 22.4, 1.50, 0.032, 0.236, 0.300, 0.140, 0.190, 6),
            new Entry(11.2, 22.4, 1.75, 0.034, 0.265, 0.335, 0.150, 0.200, 6),
            new Entry(11.2, 22.4, 2.00, 0.038, 0.280, 0.375, 0.160, 0.212, 6),
            new Entry(11.2, 22.4, 2.50, 0.042, 0.335, 0.450, 0.170, 0.224, 6),
            new Entry(22.4, 45.0, 1.00, 0.026, 0.180, 0.236, 0.125, 0.170, 6),
            new Entry(22.4, 45.0, 1.50, 0.032, 0.236, 0.300, 0.150, 0.200, 6),
            new Entry(22.4, 45.0, 2.00, 0.038, 0.280, 0.375, 0.170, 0.224, 6),
            new Entry(22.4, 45.0, 3.00, 0.048, 0.375, 0.500, 0.200, 0.265, 6),
            new Entry(22.4, 45.0, 3.50, 0.053, 0.425, 0.560, 0.212, 0.280, 6),
            new Entry(22.4, 45.0, 4.00, 0.060, 0.475, 0.600, 0.224, 0.300, 6),
            new Entry(22.4, 45.0, 4.50, 0.063, 0.500, 0.670, 0.236, 0.315, 6),
            new Entry(45.0, 90.0, 1.50, 0.032, 0.236, 0.300, 0.160, 0.212, 6),
            new Entry(45.0, 90.0, 2.00, 0.038, 0.280, 0.375, 0.180, 0.236, 6),
            new Entry(45.0, 90.0, 3.00, 0.048, 0.375, 0.500, 0.212, 0.280, 6),
            new Entry(45.0, 90.0, 4.00, 0.060, 0.475, 0.600, 0.236, 0.315, 6),
            new Entry(45.0, 90.0, 5.00, 0.071, 0.530, 0.710, 0.250, 0.335, 6),
            new Entry(45.0, 90.0, 5.50, 0.075, 0.560, 0.750, 0.265, 0.355, 6),
            new Entry(45.0, 90.0, 6.00, 0.080, 0.600, 0.800, 0.280, 0.375, 6)
        };

        public static MetricThreadFit GetFit(ThreadSize size, bool isInternal)
        {
            // A null size, or any standard or profile other than metric ISO, returns null instead
            // of throwing.
            if (size == null ||
                size.Standard != ThreadStandardKind.Metric ||
                size.Profile != ThreadProfileKind.IsoMetric)
            {
                return null;
            }

            foreach (var row in Entries)
            {
                // Bands are open at the bottom and closed at the top, so a 1.4 diameter falls in
                // the 0.99–1.4 rows and 2.8 falls in the 1.4–2.8 rows. The pitch is compared
                // within 1e-9 rather than exactly because the values are doubles. Example: M10×1.5
                // matches the 5.6–11.2 row with pitch 1.50.
                if (size.MajorDiameter <= row.MinimumDiameter ||
                    size.MajorDiameter > row.MaximumDiameter ||
                    Math.Abs(size.Pitch - row.Pitch) > 0.000000001)
                {
                    continue;
                }

                // Sizes at or below 1.4 get no deviation and the class 6h. Larger external sizes
                // take the row's deviation and the class 6g.
                var coarse = size.MajorDiameter <= 1.4;
                var deviation = coarse ? 0.0 : row.ExternalDeviation;
                // The internal class is the row's grade followed by H, for example 4 gives "4H"
                // and 6 gives "6H". The deviation is still passed for internal threads, but
                // MetricThreadFit does not use it in that case.
                var toleranceClass = isInternal
                    ? row.InternalGrade + "H"
                    : coarse ? "6h" : "6g";
                return new MetricThreadFit(
                    size,
                    isInternal,
                    toleranceClass,
                    deviation,
                    row.MajorTolerance,
                    row.MinorTolerance,
                    isInternal ? row.InternalPitchTolerance : row.ExternalPitchTolerance);
            }

            // A size with no matching row, such as a diameter of 10 with pitch 1.2 or a diameter
            // above 90, also yields null.
            return null;
        }

        /// <summary>
        /// One immutable table row. The constructor only copies its nine arguments into read-only
        /// properties.
        /// </summary>
        private sealed class Entry
        {
            public Entry(
                double minimumDiameter,
                double maximumDiameter,
                double pitch,
                double externalDeviation,
                double majorTolerance,
                double minorTolerance,
                double externalPitchTolerance,
                double internalPitchTolerance,
                int internalGrade)
            {
                MinimumDiameter = minimumDiameter;
                MaximumDiameter = maximumDiameter;
                Pitch = pitch;
                ExternalDeviation = externalDeviation;
                MajorTolerance = majorTolerance;
                MinorTolerance = minorTolerance;
                ExternalPitchTolerance = externalPitchTolerance;
                InternalPitchTolerance = internalPitchTolerance;
                InternalGrade = internalGrade;
            }

            public double MinimumDiameter { get; }
            public double MaximumDiameter { get; }
            public double Pitch { get; }
            public double ExternalDeviation { get; }
            public double MajorTolerance { get; }
            public double MinorTolerance { get; }
            public double ExternalPitchTolerance { get; }
            public double InternalPitchTolerance { get; }
            public int InternalGrade { get; }
        }
    }
}
