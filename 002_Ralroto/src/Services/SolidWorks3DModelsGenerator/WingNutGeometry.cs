/*
 * Turns the wing nut's named length parameters into a checked set of dimensions and the derived
 * points needed to draw the half profile of a wing. Create reads every parameter through the unit
 * helpers and builds the thread callout. It then runs Validate, which checks the numbers and
 * computes the two wing tangent points, so any instance it returns has passed all checks and has
 * its tangent fields set. Each wing is a straight outer edge from the base corner and a straight
 * inner edge from the top corner, both tangent to a tip circle that touches half the span and the
 * overall height.
 */
#region Using

using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

#endregion

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Dimensions are fixed once Create returns, because every setter is private and only Create
    /// assigns them.
    /// </summary>
    internal sealed class WingNutGeometry
    {
        /// <summary>
        /// Multiplied by the pitch and subtracted from the thread diameter in MinorDiameter.
        /// </summary>
        private const double InternalThreadDepthFactor = 1.082532;
        /// <summary>
        /// The tip radius is this fraction of the whole span, e.g. a span of 26 gives a radius of
        /// 4.
        /// </summary>
        private const double WingTipRadiusDivisor = 6.5;
        /// <summary>
        /// The four tangent fields are written only by SetWingTangents, which Validate runs after
        /// the envelope checks.
        /// </summary>
        private double outerTangentX;
        private double outerTangentY;
        private double innerTangentX;
        private double innerTangentY;

        public double ThreadDiameter { get; private set; }

        public double ThreadPitch { get; private set; }

        public double WingSpan { get; private set; }

        public double OverallHeight { get; private set; }

        public double BodyHeight { get; private set; }

        public double BaseDiameter { get; private set; }

        public double TopDiameter { get; private set; }

        public double TipThickness { get; private set; }

        public double RootThickness { get; private set; }

        public string ThreadCallout { get; private set; }

        public double BaseRadius
        {
            get { return BaseDiameter / 2.0; }
        }

        public double TopRadius
        {
            get { return TopDiameter / 2.0; }
        }

        public double MinorDiameter
        {
            // Example: diameter 8 and pitch 1.25 give 8 - 1.353165 = 6.646835.
            get { return ThreadDiameter - (InternalThreadDepthFactor * ThreadPitch); }
        }

        public double MinorRadius
        {
            get { return MinorDiameter / 2.0; }
        }

        public double WingTipRadius
        {
            get { return WingSpan / WingTipRadiusDivisor; }
        }

        /// <summary>
        /// The tip circle touches x = WingSpan / 2. Span 26 with radius 4 puts the centre at x = 9.
        /// </summary>
        public double WingTipCenterX
        {
            get { return (WingSpan / 2.0) - WingTipRadius; }
        }

        public double WingTipCenterY
        {
            // The tip circle also touches y = OverallHeight. Height 30 with radius 4 puts the
            // centre at y = 26.
            get { return OverallHeight - WingTipRadius; }
        }

        public double OuterTangentX
        {
            get { return outerTangentX; }
        }

        public double OuterTangentY
        {
            get { return outerTangentY; }
        }

        public double InnerTangentX
        {
            get { return innerTangentX; }
        }

        public double InnerTangentY
        {
            get { return innerTangentY; }
        }

        public bool HasWingTaper
        {
            // Validation rejects a tip thicker than the root, so this is false only when the two
            // are equal.
            get { return RootThickness - TipThickness > 0.0; }
        }

        /// <summary>
        /// Interpolates the full thickness linearly from RootThickness at height 0 to TipThickness
        /// at OverallHeight, then halves it. Heights outside that range extrapolate the same line.
        /// Example: root 6, tip 4, height 30 gives a half thickness of 2.5 at height 15.
        /// </summary>
        public double GetWingHalfThickness(double height)
        {
            double slope = (TipThickness - RootThickness) / OverallHeight;
            return (RootThickness + (slope * height)) / 2.0;
        }

        /// <summary>
        /// Throws ArgumentNullException for null parameters, or ArgumentException from Validate, so
        /// it never returns an unchecked instance.
        /// </summary>
        public static WingNutGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[WINGNUTGEOM-001] Wing nut parameters are not provided.");
            }

            string unit = GetUnit(parameters);
            WingNutGeometry geometry = new WingNutGeometry
            {
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 3),
                WingSpan = GetRequiredLength(parameters, "wing_span", unit, 4),
                OverallHeight = GetRequiredLength(parameters, "overall_height", unit, 5),
                BodyHeight = GetRequiredLength(parameters, "height", unit, 6),
                BaseDiameter = GetRequiredLength(parameters, "nut_base_diameter", unit, 7),
                TopDiameter = GetRequiredLength(parameters, "nut_top_diameter", unit, 8),
                TipThickness = GetRequiredLength(parameters, "wing_tip_thickness", unit, 9),
                RootThickness = GetRequiredLength(parameters, "wing_root_thickness", unit, 10),
                ThreadCallout = MetricThread.GetCalloutText(parameters, unit)
            };

            geometry.Validate();
            return geometry;
        }

        private static string GetUnit(StandardProductParameters parameters)
        {
            // A blank or whitespace unit falls back to "mm".
            return string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            // The number is padded to three digits, so key "wing_span" with number 4 gives
            // "[WINGNUTGEOM-004] wing_span is required."
            string errorCode = "[WINGNUTGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "]";
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, errorCode + " " + key + " is required.");
        }

        private void SetWingTangents()
        {
            // The outer edge starts at the base corner (BaseRadius, 0). The inner edge starts at
            // the top corner (TopRadius, BodyHeight).
            double[] outerPoint = GetTangentPoint(BaseRadius, 0.0, false);
            double[] innerPoint = GetTangentPoint(TopRadius, BodyHeight, true);
            outerTangentX = outerPoint[0];
            outerTangentY = outerPoint[1];
            innerTangentX = innerPoint[0];
            innerTangentY = innerPoint[1];
        }

        /// <summary>
        /// Uses the right triangle formed by the start point, the tip centre and the touch point.
        /// The tangent length is sqrt(d² - r²) and the offset angle is asin(r / d). This needs d
        /// &gt; r, which ValidateWingEnvelope ensures before this runs.
        /// </summary>
        private double[] GetTangentPoint(double pointX, double pointY, bool isInnerEdge)
        {
            double dx = WingTipCenterX - pointX;
            double dy = WingTipCenterY - pointY;
            double distance = Math.Sqrt((dx * dx) + (dy * dy));
            double tangentLength = Math.Sqrt((distance * distance) - (WingTipRadius * WingTipRadius));
            double tangentAngle = Math.Asin(WingTipRadius / distance);
            // Subtracting the offset picks the touch point clockwise of the centre line, on the
            // outer side. Adding it picks the counterclockwise one, toward the axis and the top.
            double angle = Math.Atan2(dy, dx) + (isInnerEdge ? tangentAngle : -tangentAngle);
            return new[] { pointX + (tangentLength * Math.Cos(angle)), pointY + (tangentLength * Math.Sin(angle)) };
        }

        /// <summary>
        /// Gives the angle of a point as seen from the tip centre, in the range -π to π.
        /// </summary>
        private double GetTipAngle(double pointX, double pointY)
        {
            return Math.Atan2(pointY - WingTipCenterY, pointX - WingTipCenterX);
        }

        /// <summary>
        /// The order matters. The tangent math needs the earlier checks to hold (positive radius,
        /// start points outside the tip circle), and the contour check reads the tangents.
        /// </summary>
        private void Validate()
        {
            ValidatePositiveDimensions();
            ValidateBodyDimensions();
            ValidateWingEnvelope();
            SetWingTangents();
            ValidateWingContour();
        }

        private void ValidatePositiveDimensions()
        {
            if (ThreadDiameter <= 0.0
                || ThreadPitch <= 0.0
                || WingSpan <= 0.0
                || OverallHeight <= 0.0
                || BodyHeight <= 0.0
                || BaseDiameter <= 0.0
                || TopDiameter <= 0.0
                || TipThickness <= 0.0
                || RootThickness <= 0.0)
            {
                throw new ArgumentException("[WINGNUTGEOM-020] Wing nut dimensions must be greater than zero.");
            }
        }

        private void ValidateBodyDimensions()
        {
            if (MinorDiameter <= 0.0)
            {
                throw new ArgumentException("[WINGNUTGEOM-021] Thread diameter and pitch produce an invalid root diameter.");
            }

            if (MinorDiameter >= TopDiameter)
            {
                throw new ArgumentException("[WINGNUTGEOM-022] The threaded hole leaves no wall on the nut top face.");
            }

            if (BodyHeight >= OverallHeight)
            {
                throw new ArgumentException("[WINGNUTGEOM-023] Nut body height is not smaller than the overall height.");
            }

            if (RootThickness >= BaseDiameter)
            {
                throw new ArgumentException("[WINGNUTGEOM-024] Wing root thickness is not smaller than the nut base diameter.");
            }

            if (TipThickness > RootThickness)
            {
                throw new ArgumentException("[WINGNUTGEOM-025] Wing tip thickness is greater than the wing root thickness.");
            }
        }

        private void ValidateWingEnvelope()
        {
            // The centre needs x > 0 so the tip stays on its own side of the axis, and y >
            // BodyHeight so the tip sits above the nut body.
            if (WingTipCenterX <= 0.0 || WingTipCenterY <= BodyHeight)
            {
                throw new ArgumentException("[WINGNUTGEOM-030] Wing span and overall height leave no room for the wing tip.");
            }

            // A start point on or inside the tip circle has no tangent, and sqrt and asin would
            // give NaN.
            if (GetDistanceToTipCenter(BaseRadius, 0.0) <= WingTipRadius
                || GetDistanceToTipCenter(TopRadius, BodyHeight) <= WingTipRadius)
            {
                throw new ArgumentException("[WINGNUTGEOM-031] The nut body reaches into the wing tip radius.");
            }
        }

        private void ValidateWingContour()
        {
            double outerAngle = GetTipAngle(outerTangentX, outerTangentY);
            double innerAngle = GetTipAngle(innerTangentX, innerTangentY);
            // The arc runs counterclockwise from the outer to the inner tangent point. It reaches
            // the span at angle 0 and the height at π/2 only if the outer point lies below the
            // centre (angle < 0) and the inner point lies past the top (angle > π/2).
            if (outerAngle >= 0.0 || innerAngle <= (Math.PI / 2.0))
            {
                throw new ArgumentException("[WINGNUTGEOM-032] The wing edges cut off the span or the height of the wing tip.");
            }
        }

        private double GetDistanceToTipCenter(double pointX, double pointY)
        {
            double dx = WingTipCenterX - pointX;
            double dy = WingTipCenterY - pointY;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }
    }
}
