/*
 * Holds the section dimensions of one thread tooth and derives flank positions, crest and root
 * sizes and validity from them. Angles are in degrees measured from the depth direction, and
 * depths run from the crest line at zero into the material. The flank lines are placed so that,
 * extended, they cross at depth −GetCrestRise() and x = ±GetSharpHalfWidth(); a rounded crest
 * therefore touches depth zero while its sharp corner lies just above it. Instances are immutable,
 * and GetScaled returns a copy with every length scaled and the angles kept.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Section data for one thread tooth.
    /// </summary>
    internal sealed class ThreadProfileGeometry
    {
        private const double MinimumValue = 1E-09;
        /// <summary>
        /// Flank angles must lie in [0, 80) degrees; IsFlankAngleValid applies this range.
        /// </summary>
        private const double MaximumFlankAngle = 80;
        private const double AngleTolerance = 1E-06;

        public ThreadProfileGeometry(
            double pitch,
            double leadFlankAngle,
            double trailFlankAngle,
            double crestFlat,
            double crestRadius,
            double rootRadius,
            double depth)
        {
            Pitch = pitch;
            LeadFlankAngle = leadFlankAngle;
            TrailFlankAngle = trailFlankAngle;
            CrestFlat = crestFlat;
            CrestRadius = crestRadius;
            RootRadius = rootRadius;
            Depth = depth;
        }

        public double Pitch { get; }

        public double LeadFlankAngle { get; }

        public double TrailFlankAngle { get; }

        public double CrestFlat { get; }

        public double CrestRadius { get; }

        public double RootRadius { get; }

        public double Depth { get; }

        public bool IsRootRounded
        {
            get { return RootRadius > MinimumValue; }
        }

        public double GetSharpHalfWidth()
        {
            return (Pitch - CrestFlat) / 2;
        }

        public double GetCrestRise()
        {
            if (CrestRadius <= MinimumValue)
            {
                return 0;
            }

            // The gap between the top of a circle and the sharp corner of two flanks tangent to it
            // is r/sin(half angle) − r. For CrestRadius 0.1373 at 27.5°, that is 0.1373·(2.166 −
            // 1) ≈ 0.160.
            return CrestRadius * (1 / GetHalfAngleSine() - 1);
        }

        public double GetSharpApexDepth()
        {
            var tangentSum = GetTangentSum();
            if (tangentSum <= MinimumValue)
            {
                // Parallel flanks never meet; GetRoundedRootDepth turns this infinity into NaN.
                return double.PositiveInfinity;
            }

            // This solves −h + (d + rise)·tan lead = h − (d + rise)·tan trail for d, the depth
            // where the flanks cross. For Pitch 1, flat 0.125 and 30° on both sides, d is
            // 0.875/1.1547 ≈ 0.758.
            return (Pitch - CrestFlat) / tangentSum - GetCrestRise();
        }

        public double GetRootFlatWidth()
        {
            // This is the gap between the flanks at Depth; a negative value means they cross above
            // Depth.
            return Pitch - CrestFlat - (Depth + GetCrestRise()) * GetTangentSum();
        }

        public double GetLeftFlankOffset(double depth)
        {
            return -GetSharpHalfWidth() +
                   (depth + GetCrestRise()) * Math.Tan(GetRadians(LeadFlankAngle));
        }

        public double GetRightFlankOffset(double depth)
        {
            return GetSharpHalfWidth() -
                   (depth + GetCrestRise()) * Math.Tan(GetRadians(TrailFlankAngle));
        }

        public double GetRootCenterOffset()
        {
            var centerDepth = Depth - RootRadius;
            // A point at perpendicular distance RootRadius from a line tilted by angle a lies
            // RootRadius/cos a to the side of that line horizontally, which makes the root circle
            // tangent to the left flank.
            return GetLeftFlankOffset(centerDepth) +
                   RootRadius / Math.Cos(GetRadians(LeadFlankAngle));
        }

        public ThreadProfileGeometry GetScaled(double factor)
        {
            return new ThreadProfileGeometry(
                Pitch * factor,
                LeadFlankAngle,
                TrailFlankAngle,
                CrestFlat * factor,
                CrestRadius * factor,
                RootRadius * factor,
                Depth * factor);
        }

        public static double GetRoundedRootDepth(
            double pitch,
            double leadFlankAngle,
            double trailFlankAngle,
            double crestFlat,
            double crestRadius,
            double rootRadius)
        {
            // Depth does not enter the apex calculation, so 0 is passed.
            var sharpProfile = new ThreadProfileGeometry(
                pitch,
                leadFlankAngle,
                trailFlankAngle,
                crestFlat,
                crestRadius,
                rootRadius,
                0);
            var sharpApexDepth = sharpProfile.GetSharpApexDepth();
            if (double.IsInfinity(sharpApexDepth))
            {
                return double.NaN;
            }

            // (trail − lead)/2 is the tilt of the V's bisector from vertical. A root circle
            // tangent to both flanks has its centre r·cos(tilt)/sin(half included angle) below the
            // apex, and subtracting that distance minus r puts the circle's bottom at the returned
            // depth. For Pitch 1, flat 0.125, 30° on both sides and root radius 0.1443, the result
            // is 0.758 − 0.1443 ≈ 0.613.
            var includedAngleCosine = Math.Cos(
                GetRadians((trailFlankAngle - leadFlankAngle) / 2));
            return sharpApexDepth -
                   rootRadius * (includedAngleCosine / sharpProfile.GetHalfAngleSine() - 1);
        }

        public bool IsValid(out ThreadValidationError error)
        {
            if (Pitch <= MinimumValue)
            {
                error = ThreadValidationError.PitchNotPositive;
                return false;
            }
            if (!IsFlankAngleValid(LeadFlankAngle) || !IsFlankAngleValid(TrailFlankAngle))
            {
                error = ThreadValidationError.FlankAngleOutOfRange;
                return false;
            }
            if (CrestFlat < 0 || CrestFlat >= Pitch)
            {
                error = ThreadValidationError.CrestFlatOutOfRange;
                return false;
            }

            // The checks run in order and stop at the first failure. If IsCrestValid fails,
            // IsRootValid is skipped and the crest error is kept; otherwise IsRootValid sets the
            // final error.
            return IsCrestValid(out error) && IsRootValid(out error);
        }

        private bool IsCrestValid(out ThreadValidationError error)
        {
            error = ThreadValidationError.None;
            if (CrestRadius <= MinimumValue)
            {
                return true;
            }
            if (CrestFlat > MinimumValue)
            {
                error = ThreadValidationError.CrestRadiusWithFlat;
                return false;
            }
            // GetCrestRise and the contour's crest arc use a circle centred straight below the
            // crest point, which is tangent to both flanks only when their angles match.
            if (Math.Abs(LeadFlankAngle - TrailFlankAngle) > AngleTolerance)
            {
                error = ThreadValidationError.CrestRadiusNeedsEqualAngles;
                return false;
            }
            // With both angles at 0 the sine is 0, and GetCrestRise would divide by it.
            if (GetHalfAngleSine() <= MinimumValue)
            {
                error = ThreadValidationError.CrestRadiusNeedsAngle;
                return false;
            }

            return true;
        }

        private bool IsRootValid(out ThreadValidationError error)
        {
            error = ThreadValidationError.None;
            if (Depth <= MinimumValue)
            {
                error = ThreadValidationError.DepthNotPositive;
                return false;
            }
            // Rounded roots skip this test. The −1E-09 tolerance lets a V root with width 0 pass.
            if (!IsRootRounded && GetRootFlatWidth() < -MinimumValue)
            {
                error = ThreadValidationError.FlanksCrossBeforeDepth;
                return false;
            }

            return IsRootBelowCrest(out error);
        }

        private bool IsRootBelowCrest(out ThreadValidationError error)
        {
            error = ThreadValidationError.None;
            var sinLead = Math.Sin(GetRadians(LeadFlankAngle));
            // Both values are depths where the lead flank meets a rounding: the crest tangent
            // point and the root tangent point. The straight flank between them must have positive
            // length, and with no crest radius the crest value is 0.
            var crestPeakHeight = CrestRadius * (1 - sinLead);
            var rootCentreDepth = IsRootRounded
                ? Depth - RootRadius * (1 - sinLead)
                : Depth;
            if (rootCentreDepth > crestPeakHeight)
            {
                return true;
            }
            error = ThreadValidationError.RoundingsOverlap;
            return false;
        }

        private static bool IsFlankAngleValid(double angle)
        {
            return angle >= 0 && angle < MaximumFlankAngle;
        }

        private double GetTangentSum()
        {
            return Math.Tan(GetRadians(LeadFlankAngle)) +
                   Math.Tan(GetRadians(TrailFlankAngle));
        }

        private double GetHalfAngleSine()
        {
            return Math.Sin(GetRadians((LeadFlankAngle + TrailFlankAngle) / 2));
        }

        private static double GetRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
