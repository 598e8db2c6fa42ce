/*
 * Derives the cross-section dimensions of a radial bearing. Create validates the envelope, places
 * rolling elements on the pitch circle, derives either a ball groove or roller shoulders, and then
 * checks that both rings keep material. The calls must run in that order, because each step reads
 * values set by the one before. CreateOutline only validates bore, outer radius and width, and
 * leaves every derived value at zero.
 */
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RadialBearingGeometry
    {
        /// <summary>
        /// Proportions: the element diameter is capped at 60% of the wall (0.30 × 2) and at 55% of
        /// the width. Elements are spaced at 1.4 diameters, a ball shoulder rises 0.28 diameters
        /// from the pitch radius, rollers are 60% of the width, and there are at least 3 elements.
        /// </summary>
        private const double RollingElementSectionRatio = 0.30d;
        private const double RollingElementWidthRatio = 0.55d;
        private const double RollingElementSpacingRatio = 1.40d;
        private const double ShoulderHeightRatio = 0.28d;
        private const double RollerLengthRatio = 0.60d;
        private const int MinRollingElementCount = 3;

        public double BoreRadius { get; private set; }
        public double OuterRadius { get; private set; }
        public double Width { get; private set; }
        public double CornerRadius { get; private set; }
        public RadialBearingRollingElement RollingElement { get; private set; }
        public double WallThickness { get { return OuterRadius - BoreRadius; } }
        public double HalfWidth { get { return Width / 2d; } }
        public double PitchRadius { get; private set; }
        public double RollingElementDiameter { get; private set; }
        public double RollingElementRadius { get { return RollingElementDiameter / 2d; } }
        public int RollingElementCount { get; private set; }
        public double GrooveRadius { get; private set; }
        public double GrooveHalfWidth { get; private set; }
        public double InnerRingShoulderRadius { get; private set; }
        public double OuterRingShoulderRadius { get; private set; }
        public double RollerLength { get; private set; }
        public bool IsBall { get { return RollingElement == RadialBearingRollingElement.Ball; } }

        public static RadialBearingGeometry Create(double boreRadius, double outerRadius, double width, double cornerRadius, RadialBearingRollingElement rollingElement)
        {
            RadialBearingGeometry geometry = new RadialBearingGeometry
            {
                BoreRadius = boreRadius,
                OuterRadius = outerRadius,
                Width = width,
                CornerRadius = cornerRadius,
                RollingElement = rollingElement
            };
            geometry.ValidateEnvelope();
            geometry.SetRollingElements();
            geometry.SetRaceways();
            geometry.ValidateRings();
            return geometry;
        }

        public static RadialBearingGeometry CreateOutline(double boreRadius, double outerRadius, double width)
        {
            RadialBearingGeometry geometry = new RadialBearingGeometry
            {
                BoreRadius = boreRadius,
                OuterRadius = outerRadius,
                Width = width
            };
            geometry.ValidateOutline();
            return geometry;
        }

        private void SetRollingElements()
        {
            PitchRadius = (BoreRadius + OuterRadius) / 2d;
            // Example: bore 0.01, outer 0.02 and width 0.008 give a wall of 0.01 and a pitch
            // radius of 0.015. The diameter is min(0.006, 0.0044), which is 0.0044.
            RollingElementDiameter = Math.Min(RollingElementSectionRatio * WallThickness * 2d, RollingElementWidthRatio * Width);
            RollingElementCount = GetRollingElementCount();
        }

        private int GetRollingElementCount()
        {
            double elementSpacing = RollingElementSpacingRatio * RollingElementDiameter;
            // Continuing the example, the spacing is 0.00616 and the circumference 2π × 0.015 ≈
            // 0.0942. That gives about 15.3, which floors to 15.
            int count = (int)Math.Floor(2d * Math.PI * PitchRadius / elementSpacing);
            // Small bearings still get at least three elements, even if they then overlap on the
            // pitch circle.
            return Math.Max(MinRollingElementCount, count);
        }

        private void SetRaceways()
        {
            if (IsBall)
            {
                SetBallRaceways();
                return;
            }

            SetRollerRaceways();
        }

        /// <summary>
        /// Continuing the example, the shoulder height is 0.001232 and the groove radius 0.0022.
        /// The half-width is √(0.0022² − 0.001232²) ≈ 0.00182, and the shoulders sit at 0.013768
        /// and 0.016232. Since 0.28 is less than 0.5, the square root always has a positive
        /// argument.
        /// </summary>
        private void SetBallRaceways()
        {
            double shoulderHeight = ShoulderHeightRatio * RollingElementDiameter;
            GrooveRadius = RollingElementRadius;
            GrooveHalfWidth = Math.Sqrt(GrooveRadius * GrooveRadius - shoulderHeight * shoulderHeight);
            InnerRingShoulderRadius = PitchRadius - shoulderHeight;
            OuterRingShoulderRadius = PitchRadius + shoulderHeight;
        }

        /// <summary>
        /// Roller shoulders sit a full element radius either side of the pitch radius. GrooveRadius
        /// and GrooveHalfWidth stay zero for rollers.
        /// </summary>
        private void SetRollerRaceways()
        {
            RollerLength = RollerLengthRatio * Width;
            InnerRingShoulderRadius = PitchRadius - RollingElementRadius;
            OuterRingShoulderRadius = PitchRadius + RollingElementRadius;
        }

        /// <summary>
        /// Wall thickness is derived, so the outer radius must strictly exceed the bore radius.
        /// </summary>
        private void ValidateOutline()
        {
            if (BoreRadius <= 0d || OuterRadius <= 0d || Width <= 0d)
            {
                throw new ArgumentException("[BEARINGGEOM-001] Radial bearing dimensions must be greater than zero.");
            }

            if (WallThickness <= 0d)
            {
                throw new ArgumentException("[BEARINGGEOM-002] Outer diameter must be greater than bore diameter.");
            }
        }

        /// <summary>
        /// The corner radius must fit twice across both the width and the wall. For example, 0.001
        /// passes because 0.002 is less than 0.008 and less than 0.01.
        /// </summary>
        private void ValidateEnvelope()
        {
            ValidateOutline();
            if (CornerRadius <= 0d)
            {
                throw new ArgumentException("[BEARINGGEOM-009] Bearing chamfer must be greater than zero.");
            }

            if (CornerRadius * 2d >= Width)
            {
                throw new ArgumentException("[BEARINGGEOM-003] Corner radius does not fit the bearing width.");
            }

            if (CornerRadius * 2d >= WallThickness)
            {
                throw new ArgumentException("[BEARINGGEOM-004] Corner radius does not fit the bearing ring section.");
            }
        }

        /// <summary>
        /// Continuing the example, 0.013768 &gt; 0.011, 0.016232 &lt; 0.019, and the groove
        /// half-width 0.00182 &lt; 0.004 − 0.001 = 0.003, so the bearing passes all ring checks.
        /// </summary>
        private void ValidateRings()
        {
            if (InnerRingShoulderRadius <= BoreRadius + CornerRadius)
            {
                throw new ArgumentException("[BEARINGGEOM-005] Bearing proportions leave no inner ring section.");
            }

            if (OuterRingShoulderRadius >= OuterRadius - CornerRadius)
            {
                throw new ArgumentException("[BEARINGGEOM-006] Bearing proportions leave no outer ring section.");
            }

            if (IsBall && GrooveHalfWidth >= HalfWidth - CornerRadius)
            {
                throw new ArgumentException("[BEARINGGEOM-007] Raceway groove does not fit the bearing width.");
            }

            if (!IsBall && RollerLength >= Width)
            {
                throw new ArgumentException("[BEARINGGEOM-008] Roller length does not fit the bearing width.");
            }
        }
    }
}
