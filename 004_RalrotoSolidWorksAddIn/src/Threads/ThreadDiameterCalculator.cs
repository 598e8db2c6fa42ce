namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Calculates profile diameters and BIS rolled blank diameters.
    /// </summary>
    internal static class ThreadDiameterCalculator
    {
        /// <summary>
        /// Gets the blank-size-equivalent diameter of one thread type.
        /// </summary>
        /// <param name="blankDiameter">The user-defined baseline blank diameter in millimetres.</param>
        /// <param name="standardSize">The catalogued thread size, or <see langword="null"/>.</param>
        /// <param name="isInternal">Whether the selected thread features are internal.</param>
        /// <param name="isCut">Whether the part was created by cutting.</param>
        /// <param name="shrinkageFactor">The sheet-metal shrinkage factor.</param>
        /// <returns>The blank diameter of the catalogued size, or the user-defined one.</returns>
        public static double GetReferenceDiameter(
            double blankDiameter,
            ThreadSize standardSize,
            bool isInternal,
            bool isCut,
            double shrinkageFactor)
        {
            // Without a catalogued size, the caller's blank diameter is used unchanged and the
            // shrinkage factor is not applied.
            return standardSize == null
                ? blankDiameter
                : GetBlankDiameter(standardSize, isInternal, isCut, shrinkageFactor);
        }

        /// <summary>
        /// Gets the minor diameter of one external or internal thread.
        /// </summary>
        /// <param name="size">The standard thread size.</param>
        /// <param name="isInternal">Whether the thread is internal.</param>
        /// <returns>The minor diameter in millimetres.</returns>
        public static double GetMinorDiameter(ThreadSize size, bool isInternal)
        {
            ThreadProfileGeometry geometry = ThreadProfileGeometryFactory.Create(size.Profile, size.Pitch, isInternal);
            // The profile depth is taken off both sides. For example, a major diameter of 10 and a
            // depth of 0.6 give a minor diameter of 8.8.
            return GetMajorDiameter(size, isInternal) - 2 * geometry.Depth;
        }

        /// <summary>
        /// Gets the nominal major diameter of one external or internal thread.
        /// </summary>
        /// <param name="size">The standard thread size.</param>
        /// <param name="isInternal">Whether the thread is internal.</param>
        /// <returns>The major diameter in millimetres.</returns>
        public static double GetMajorDiameter(ThreadSize size, bool isInternal)
        {
            // Only internal trapezoidal threads get an enlarged major diameter; every other case
            // returns the catalogued value.
            return size.MajorDiameter + GetInternalMajorAllowance(size.Profile, size.Pitch, isInternal);
        }

        /// <summary>
        /// Gets the major diameter allowance of internal trapezoidal threads.
        /// </summary>
        /// <param name="profileKind">The profile to evaluate.</param>
        /// <param name="pitch">The thread pitch in millimetres.</param>
        /// <param name="isInternal">Whether the thread is internal.</param>
        /// <returns>The full diameter allowance in millimetres.</returns>
        public static double GetInternalMajorAllowance(
            ThreadProfileKind profileKind,
            double pitch,
            bool isInternal)
        {
            if (!isInternal || profileKind != ThreadProfileKind.Trapezoidal)
            {
                return 0;
            }

            // The clearance applies on each side, so the diameter grows by twice the clearance.
            return 2 * ThreadProfileGeometryFactory.GetTrapezoidalClearance(pitch);
        }

        /// <summary>
        /// Gets the signed diameter allowance for a baseline blank diameter.
        /// </summary>
        /// <param name="radialAllowance">The signed radial allowance in millimetres.</param>
        /// <param name="isInternal">Whether the threaded features are internal.</param>
        /// <param name="shrinkageFactor">The sheet-metal shrinkage factor.</param>
        /// <returns>The signed diameter allowance in millimetres.</returns>
        public static double GetDiameterAllowance(
            double radialAllowance,
            bool isInternal,
            double shrinkageFactor)
        {
            // A positive radial allowance enlarges an internal blank and shrinks an external one.
            // For example, 0.1 with a factor of 1 gives +0.2 for internal and -0.2 for external.
            return 2 * radialAllowance * shrinkageFactor * (isInternal ? 1 : -1);
        }

        /// <summary>
        /// Calculates the rolled blank diameter.
        /// </summary>
        /// <param name="size">The standard thread size.</param>
        /// <param name="isInternal">Whether threads are internal.</param>
        /// <param name="isCut">Whether the part is made by cutting.</param>
        /// <param name="shrinkageFactor">The sheet-metal shrinkage factor.</param>
        /// <returns>The rolled blank diameter in millimetres.</returns>
        public static double GetBlankDiameter(
            ThreadSize size,
            bool isInternal,
            bool isCut,
            double shrinkageFactor)
        {
            // An internal cut or an external non-cut part starts from the minor diameter. The
            // other two combinations start from the major diameter.
            double baseMetalDiameter = isInternal == isCut
                ? GetMinorDiameter(size, isInternal)
                : GetMajorDiameter(size, isInternal);
            return baseMetalDiameter * shrinkageFactor;
        }
    }
}
