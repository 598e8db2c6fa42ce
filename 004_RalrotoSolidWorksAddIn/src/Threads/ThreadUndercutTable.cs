/*
 * Derives undercut dimensions from a thread's pitch using a fixed table whose rows are sorted by
 * pitch. Create chooses the external or internal columns and the normal or short width, and turns
 * the offset into an undercut diameter relative to the nominal diameter. Pitches between two rows
 * are interpolated linearly column by column. Pitches outside the table scale the nearest end row
 * in proportion to the pitch.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadUndercutTable
    {
        /// <summary>
        /// Column indices into each row; column 0 holds the pitch.
        /// </summary>
        private const int ExternalOffset = 1;
        private const int NormalExternalWidth = 2;
        private const int ShortExternalWidth = 3;
        private const int InternalOffset = 4;
        private const int NormalInternalWidth = 5;
        private const int ShortInternalWidth = 6;
        private const int Radius = 7;
        private static readonly double[][] Rows = new double[][]
        {
            // Pitch, external offset, external normal width, external short width,
            // internal offset, internal normal width, internal short width, radius.
            new double[] { 0.20, 0.30, 0.70, 0.50, 0.10, 1.20, 0.90, 0.10 },
            new double[] { 0.25, 0.40, 0.90, 0.60, 0.10, 1.40, 1.00, 0.12 },
            new double[] { 0.30, 0.50, 1.05, 0.75, 0.10, 1.60, 1.25, 0.16 },
            new double[] { 0.35, 0.60, 1.20, 0.90, 0.20, 1.90, 1.40, 0.16 },
            new double[] { 0.40, 0.70, 1.40, 1.00, 0.20, 2.20, 1.60, 0.20 },
            new double[] { 0.45, 0.70, 1.60, 1.10, 0.20, 2.40, 1.70, 0.20 },
            new double[] { 0.50, 0.80, 1.75, 1.25, 0.30, 2.70, 2.00, 0.20 },
            new double[] { 0.60, 1.00, 2.10, 1.50, 0.30, 3.30, 2.40, 0.40 },
            new double[] { 0.70, 1.10, 2.45, 1.75, 0.30, 3.80, 2.75, 0.40 },
            new double[] { 0.75, 1.20, 2.60, 1.90, 0.30, 4.00, 2.90, 0.40 },
            new double[] { 0.80, 1.30, 2.80, 2.00, 0.30, 4.20, 3.00, 0.40 },
            new double[] { 1.00, 1.60, 3.50, 2.50, 0.50, 5.20, 3.70, 0.60 },
            new double[] { 1.25, 2.00, 4.40, 3.20, 0.50, 6.70, 4.90, 0.60 },
            new double[] { 1.50, 2.30, 5.20, 3.80, 0.50, 7.80, 5.60, 0.80 },
            new double[] { 1.75, 2.60, 6.10, 4.30, 0.50, 9.10, 6.40, 1.00 },
            new double[] { 2.00, 3.00, 7.00, 5.00, 0.50, 10.30, 7.30, 1.00 },
            new double[] { 2.50, 3.60, 8.70, 6.30, 0.50, 13.00, 9.30, 1.20 },
            new double[] { 3.00, 4.40, 10.50, 7.50, 0.50, 15.20, 10.70, 1.60 },
            new double[] { 3.50, 5.00, 12.00, 9.00, 0.50, 17.70, 12.70, 1.60 },
            new double[] { 4.00, 5.70, 14.00, 10.00, 0.50, 20.00, 14.00, 2.00 },
            new double[] { 4.50, 6.40, 16.00, 11.00, 0.50, 23.00, 16.00, 2.00 },
            new double[] { 5.00, 7.00, 17.50, 12.50, 0.50, 26.00, 18.50, 2.50 },
            new double[] { 5.50, 7.70, 19.00, 14.00, 0.50, 28.00, 20.00, 3.20 },
            new double[] { 6.00, 8.30, 21.00, 15.00, 0.50, 30.00, 21.00, 3.20 }
        };

        public static ThreadUndercut Create(
            double pitch,
            double nominalDiameter,
            bool isInternal,
            bool isShort)
        {
            double[] row = GetRow(pitch);
            if (isInternal)
            {
                // Internal undercuts sit at the nominal diameter plus the offset and external ones
                // at the nominal minus the offset, so nominal 10 with pitch 1.5 gives 10.5
                // internal or 7.7 external.
                return new ThreadUndercut(
                    row[isShort ? ShortInternalWidth : NormalInternalWidth],
                    nominalDiameter + row[InternalOffset],
                    row[Radius]);
            }
            return new ThreadUndercut(
                row[isShort ? ShortExternalWidth : NormalExternalWidth],
                nominalDiameter - row[ExternalOffset],
                row[Radius]);
        }

        private static double[] GetRow(double pitch)
        {
            double[] first = Rows[0];
            double[] last = Rows[Rows.Length - 1];
            // A pitch equal to the first or last table pitch gives factor 1, which returns a copy
            // of that row.
            if (pitch <= first[0])
            {
                // Pitch 0.10 halves each column of the first row except the internal offset,
                // giving an external normal width of 0.35 and a radius of 0.05.
                return GetScaledRow(first, pitch / first[0]);
            }
            if (pitch >= last[0])
            {
                return GetScaledRow(last, pitch / last[0]);
            }
            // The rows are in ascending order, and the end checks above guarantee a row whose
            // pitch is greater than or equal to this one, so the loop stops within the table.
            int upperIndex = 1;
            while (Rows[upperIndex][0] < pitch)
            {
                upperIndex++;
            }
            // An exact table pitch gives factor 1 and so the upper row's values.
            return GetInterpolatedRow(Rows[upperIndex - 1], Rows[upperIndex], pitch);
        }

        private static double[] GetScaledRow(double[] row, double factor)
        {
            double[] result = new double[row.Length];
            for (int i = 0; i < row.Length; i++)
            {
                // The internal offset is kept as it is, while every other column, the pitch
                // included, is multiplied by the factor.
                result[i] = i == InternalOffset ? row[i] : row[i] * factor;
            }
            return result;
        }

        private static double[] GetInterpolatedRow(
            double[] lower,
            double[] upper,
            double pitch)
        {
            // Pitch 0.55 between 0.50 and 0.60 gives factor 0.5, so the external normal width is
            // 1.75 + (2.10 - 1.75) × 0.5 = 1.925.
            double factor = (pitch - lower[0]) / (upper[0] - lower[0]);
            double[] result = new double[lower.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = lower[i] + (upper[i] - lower[i]) * factor;
            }
            return result;
        }
    }
}
