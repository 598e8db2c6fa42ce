/*
 * Turns a profile kind, a pitch and an internal or external choice into a ThreadProfileGeometry
 * whose lengths are fixed multiples of the pitch and whose angles are constants. Kinds built with
 * a root radius get their depth from GetRoundedRootDepth, so the root circle's lowest point sets
 * the depth: external metric, external buttress, Whitworth and round. Internal variants and the
 * trapezoidal, square and sharp-triangle kinds use a flat or V root at a stated depth. The
 * isInternal flag only changes the metric and buttress kinds.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadProfileGeometryFactory
    {
        private const double MetricFlankAngle = 30;
        private const double MetricExternalCrestFlat = 0.125;
        private const double MetricExternalRootRadius = 0.1443376;
        private const double MetricInternalCrestFlat = 0.25;
        private const double MetricInternalDepth = 0.5412659;
        private const double WhitworthFlankAngle = 27.5;
        private const double WhitworthRadius = 0.1373292;
        private const double TrapezoidalFlankAngle = 15;
        private const double TrapezoidalDepth = 0.5;
        /// <summary>
        /// With 15° flanks this comes to 0.5 − 0.5·0.2679 ≈ 0.366 of the pitch.
        /// </summary>
        private static readonly double TrapezoidalCrestFlat =
            0.5 - 0.5 * Math.Tan(TrapezoidalFlankAngle * Math.PI / 180);
        private const double ButtressLeadFlankAngle = 3;
        private const double ButtressTrailFlankAngle = 30;
        private const double ButtressCrestFlat = 0.26384;
        private const double ButtressRootRadius = 0.12427;
        private const double ButtressInternalDepth = 0.75;
        private const double RoundFlankAngle = 15;
        private const double RoundRadius = 0.23851;
        private const double SquareCrestFlat = 0.5;
        private const double SquareDepth = 0.5;
        private const double SharpTriangleFlankAngle = 30;

        public static ThreadProfileGeometry Create(
            ThreadProfileKind kind,
            double pitch,
            bool isInternal)
        {
            // Any kind not matched below, including values outside the listed cases, falls through
            // to the sharp triangle.
            switch (kind)
            {
                case ThreadProfileKind.IsoMetric:
                    return CreateIsoMetric(pitch, isInternal);
                case ThreadProfileKind.Whitworth:
                    return CreateRounded(pitch, WhitworthFlankAngle, WhitworthRadius);
                case ThreadProfileKind.Trapezoidal:
                    return CreateTrapezoidal(pitch);
                case ThreadProfileKind.Buttress:
                    return CreateButtress(pitch, isInternal, false);
                case ThreadProfileKind.ButtressReversed:
                    return CreateButtress(pitch, isInternal, true);
                case ThreadProfileKind.Round:
                    return CreateRounded(pitch, RoundFlankAngle, RoundRadius);
                case ThreadProfileKind.Square:
                    return CreateSquare(pitch);
                default:
                    return CreateSharpTriangle(pitch);
            }
        }

        private static ThreadProfileGeometry CreateIsoMetric(double pitch, bool isInternal)
        {
            if (isInternal)
            {
                return new ThreadProfileGeometry(
                    pitch,
                    MetricFlankAngle,
                    MetricFlankAngle,
                    MetricInternalCrestFlat * pitch,
                    0,
                    0,
                    MetricInternalDepth * pitch);
            }

            // Pitch 1 gives a crest flat of 0.125, a root radius of 0.1443 and a computed depth of
            // about 0.613.
            return CreateWithRoundedRoot(
                pitch,
                MetricFlankAngle,
                MetricFlankAngle,
                MetricExternalCrestFlat * pitch,
                0,
                MetricExternalRootRadius * pitch);
        }

        private static ThreadProfileGeometry CreateRounded(
            double pitch,
            double flankAngle,
            double radiusFactor)
        {
            // The same factor sets both crest and root radius, with no crest flat. This meets
            // IsValid's rule that a crest radius needs no flat and equal angles.
            return CreateWithRoundedRoot(
                pitch,
                flankAngle,
                flankAngle,
                0,
                radiusFactor * pitch,
                radiusFactor * pitch);
        }

        private static ThreadProfileGeometry CreateTrapezoidal(double pitch)
        {
            // The clearance is added as an absolute amount, not multiplied by the pitch: pitch 6
            // gives 3 + 0.5 = 3.5.
            var depth = TrapezoidalDepth * pitch + GetTrapezoidalClearance(pitch);
            return new ThreadProfileGeometry(
                pitch,
                TrapezoidalFlankAngle,
                TrapezoidalFlankAngle,
                TrapezoidalCrestFlat * pitch,
                0,
                0,
                depth);
        }

        private static ThreadProfileGeometry CreateButtress(
            double pitch,
            bool isInternal,
            bool isReversedProfile)
        {
            // The reversed profile swaps the two angles, so the 3° flank becomes the trailing one.
            var leadAngle = isReversedProfile
                ? ButtressTrailFlankAngle
                : ButtressLeadFlankAngle;
            var trailAngle = isReversedProfile
                ? ButtressLeadFlankAngle
                : ButtressTrailFlankAngle;
            if (isInternal)
            {
                return new ThreadProfileGeometry(
                    pitch,
                    leadAngle,
                    trailAngle,
                    ButtressCrestFlat * pitch,
                    0,
                    0,
                    ButtressInternalDepth * pitch);
            }

            return CreateWithRoundedRoot(
                pitch,
                leadAngle,
                trailAngle,
                ButtressCrestFlat * pitch,
                0,
                ButtressRootRadius * pitch);
        }

        private static ThreadProfileGeometry CreateSquare(double pitch)
        {
            // Both flank angles are 0, so the flanks are parallel and the root floor stays
            // 0.5·pitch wide at any depth.
            return new ThreadProfileGeometry(
                pitch,
                0,
                0,
                SquareCrestFlat * pitch,
                0,
                0,
                SquareDepth * pitch);
        }

        private static ThreadProfileGeometry CreateSharpTriangle(double pitch)
        {
            var tangentSum = 2 * Math.Tan(SharpTriangleFlankAngle * Math.PI / 180);
            // This is the depth where the 30° flanks of a gap without a flat meet, leaving a root
            // width of zero. Pitch 1.5 gives 1.5/1.1547 ≈ 1.299.
            var depth = pitch / tangentSum;
            return new ThreadProfileGeometry(
                pitch,
                SharpTriangleFlankAngle,
                SharpTriangleFlankAngle,
                0,
                0,
                0,
                depth);
        }

        private static ThreadProfileGeometry CreateWithRoundedRoot(
            double pitch,
            double leadFlankAngle,
            double trailFlankAngle,
            double crestFlat,
            double crestRadius,
            double rootRadius)
        {
            // This call returns NaN only for parallel flanks, and none of the kinds routed here
            // has both angles at 0.
            var depth = ThreadProfileGeometry.GetRoundedRootDepth(
                pitch,
                leadFlankAngle,
                trailFlankAngle,
                crestFlat,
                crestRadius,
                rootRadius);
            return new ThreadProfileGeometry(
                pitch,
                leadFlankAngle,
                trailFlankAngle,
                crestFlat,
                crestRadius,
                rootRadius,
                depth);
        }

        /// <summary>
        /// The clearance steps by pitch band: pitches up to 1.5 give 0.15, up to 5 give 0.25
        /// through MetricInternalCrestFlat, up to 12 give 0.5, and larger pitches give 1. Each
        /// band's upper boundary is inclusive, so pitch 5 yields 0.25.
        /// </summary>
        public static double GetTrapezoidalClearance(double pitch)
        {
            if (pitch <= 1.5)
            {
                return 0.15;
            }
            if (pitch <= 5)
            {
                return MetricInternalCrestFlat;
            }
            if (pitch <= 12)
            {
                return 0.5;
            }
            return 1;
        }
    }
}
