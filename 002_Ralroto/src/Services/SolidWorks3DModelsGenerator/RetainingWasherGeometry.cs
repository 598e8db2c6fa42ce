/*
 * Turns named product parameters into the dimensions of a retaining washer. From four inputs
 * (groove diameter, outer diameter, opening width and thickness) it derives every radius, center
 * and angle the profile sketch needs. Create reads the inputs and then Validate rejects
 * combinations for which the derived square roots would have no real value. Derived values are
 * recomputed from the stored inputs on each read, and angles are in radians from the +X axis.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Example used below: groove 20, outer 30 and opening 10 give SeatRadius 10, OuterRadius 15
    /// and HalfOpening 5.
    /// </summary>
    internal sealed class RetainingWasherGeometry
    {
        private const double UndercutDepthFactor = 0.45;
        private const double TipRadiusFactor = 0.25;
        private const double ProngHalfAngleDegrees = 30;
        private const double UndercutEndAngleDegrees = 160;
        private const double CornerRadiusFactor = 0.25;

        public double GrooveDiameter { get; private set; }
        public double OuterDiameter { get; private set; }
        public double OpeningWidth { get; private set; }
        public double Thickness { get; private set; }

        public double SeatRadius { get { return GrooveDiameter / 2; } }
        public double OuterRadius { get { return OuterDiameter / 2; } }
        public double HalfOpening { get { return OpeningWidth / 2; } }
        /// <summary>
        /// Lies 45 percent of the way from the seat to the rim: 10 + 0.45 × 5 = 12.25 in the
        /// example.
        /// </summary>
        public double UndercutRadius
        {
            get
            {
                return SeatRadius +
                    UndercutDepthFactor * (OuterRadius - SeatRadius);
            }
        }
        /// <summary>
        /// A quarter of the span from the opening edge to the rim: 0.25 × (15 − 5) = 2.5.
        /// </summary>
        public double TipRadius
        {
            get { return TipRadiusFactor * (OuterRadius - HalfOpening); }
        }
        /// <summary>
        /// 0.25 × (12.25 − 10) = 0.5625 in the example; the washer generator uses it as the contour
        /// fillet radius.
        /// </summary>
        public double CornerRadius
        {
            get { return CornerRadiusFactor * (UndercutRadius - SeatRadius); }
        }
        public double TipCenterX { get { return HalfOpening + TipRadius; } }
        /// <summary>
        /// Puts the tip center OuterRadius − TipRadius from the origin, so the tip circle touches
        /// the outer circle from inside. The negative root places it below the X axis: −√(12.5² −
        /// 7.5²) = −10. The last ValidateBody check keeps the root's argument positive.
        /// </summary>
        public double TipCenterY
        {
            get
            {
                double radialDistance = OuterRadius - TipRadius;
                return -Math.Sqrt(radialDistance * radialDistance -
                    TipCenterX * TipCenterX);
            }
        }
        public double ProngHalfAngle
        {
            get { return GetRadians(ProngHalfAngleDegrees); }
        }
        public double UndercutEndAngle
        {
            get { return GetRadians(UndercutEndAngleDegrees); }
        }
        /// <summary>
        /// Direction from the origin to the right tip center, about −0.927 rad in the example. The
        /// tip and rim arcs meet on this ray.
        /// </summary>
        public double OuterTangentAngle
        {
            get { return Math.Atan2(TipCenterY, TipCenterX); }
        }
        /// <summary>
        /// Y where the line x = HalfOpening crosses the lower seat circle: −√(100 − 25) ≈ −8.66.
        /// ValidateOpening ensures HalfOpening &lt; SeatRadius.
        /// </summary>
        public double OpeningSeatHeight
        {
            get
            {
                return -Math.Sqrt(SeatRadius * SeatRadius -
                    HalfOpening * HalfOpening);
            }
        }
        /// <summary>
        /// −π/3 (−60 degrees) in the example.
        /// </summary>
        public double OpeningSeatAngle
        {
            get { return Math.Atan2(OpeningSeatHeight, HalfOpening); }
        }

        private static double GetRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static RetainingWasherGeometry Create(
            StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters),
                    "[RETWASHGEOM-001] Retaining washer parameters are not provided.");
            }

            // A blank or whitespace unit falls back to millimetres.
            var unit = string.IsNullOrWhiteSpace(parameters.Unit)
                ? "mm"
                : parameters.Unit;
            var geometry = new RetainingWasherGeometry
            {
                GrooveDiameter = GetRequiredLength(
                    parameters, "groove_diameter", unit, 2),
                OuterDiameter = GetRequiredLength(
                    parameters, "outer_diameter", unit, 3),
                OpeningWidth = GetRequiredLength(
                    parameters, "opening_width", unit, 4),
                Thickness = GetRequiredLength(
                    parameters, "thickness", unit, 5)
            };

            geometry.Validate();
            return geometry;
        }

        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            // The error number is padded to three digits, so 2 with groove_diameter gives
            // "[RETWASHGEOM-002] groove_diameter is required."
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
                "[RETWASHGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) +
                "] " + key + " is required.");
        }

        /// <summary>
        /// Positivity is checked first, so the later comparisons and square roots only ever see
        /// positive inputs.
        /// </summary>
        private void Validate()
        {
            if (GrooveDiameter <= 0 || OuterDiameter <= 0 ||
                OpeningWidth <= 0 || Thickness <= 0)
            {
                throw new ArgumentException(
                    "[RETWASHGEOM-010] Retaining washer dimensions must be greater than zero.");
            }

            ValidateOpening();
            ValidateBody();
        }

        private void ValidateOpening()
        {
            if (OpeningWidth >= GrooveDiameter)
            {
                throw new ArgumentException(
                    "[RETWASHGEOM-011] Opening width is not smaller than the groove diameter.");
            }
        }

        private void ValidateBody()
        {
            if (GrooveDiameter >= OuterDiameter)
            {
                throw new ArgumentException(
                    "[RETWASHGEOM-012] Groove diameter is not smaller than the outer diameter.");
            }

            if (UndercutRadius >= OuterRadius)
            {
                throw new ArgumentException(
                    "[RETWASHGEOM-013] The undercut leaves no material at the washer rim.");
            }

            // The tip center's distance from the origin must exceed its X offset, because
            // TipCenterY takes the square root of their squared difference. In the example 12.5 >
            // 7.5.
            if (OuterRadius - TipRadius <= TipCenterX)
            {
                throw new ArgumentException(
                    "[RETWASHGEOM-014] Opening width leaves no room for the rounded arm ends.");
            }
        }
    }
}
