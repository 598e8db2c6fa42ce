/*
 * Holds the five split pin dimensions and derives from them the values needed to draw the eye: its
 * radius, center, inner radius and a transition arc joining the shank to the eye. The dimensions
 * are given directly or read from StandardProductParameters through ProductLengthUnits. Both
 * Create overloads validate before returning, and derived properties are recomputed from the
 * stored values on each read.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class SplitPinGeometry
    {
        /// <summary>
        /// Fraction of the shank diameter used as FlatOffset; for example, shank 2 gives an offset
        /// of 0.02.
        /// </summary>
        public const double FlatOffsetRatio = 0.01;

        public double ShankDiameter { get; private set; }
        public double Length { get; private set; }
        public double LegOffset { get; private set; }
        public double EyeLength { get; private set; }
        public double EyeWidth { get; private set; }

        public double Radius
        {
            get { return this.ShankDiameter / 2; }
        }

        public double FlatOffset
        {
            get { return this.ShankDiameter * FlatOffsetRatio; }
        }

        public double LongLegLength
        {
            get { return this.Length + this.LegOffset; }
        }

        public double EyeRadius
        {
            get { return this.EyeWidth / 2; }
        }

        public double EyeInnerRadius
        {
            // The eye radius minus the shank radius reduced by the flat offset. For example, eye
            // width 4 and shank 2 give 2 - (1 - 0.02) = 1.02.
            get { return this.EyeRadius - (this.Radius - this.FlatOffset); }
        }

        public double EyeCenterX
        {
            // The eye center lies on the negative X axis; for example, eye length 6 and eye width
            // 4 put it at x = -4.
            get { return -(this.EyeLength - this.EyeRadius); }
        }

        public double TransitionRadius
        {
            // This is the radius r of a circle centered at (0, Radius + r), tangent to the line y
            // = Radius and externally tangent to the eye circle. It solves d² + (Radius + r)² =
            // (EyeRadius + r)². For example, Radius 1, EyeRadius 2 and d = 4 give r = (16 + 1 - 4)
            // / 2 = 6.5.
            get
            {
                double eyeCenterDistance = -this.EyeCenterX;
                return (eyeCenterDistance * eyeCenterDistance
                    + this.Radius * this.Radius
                    - this.EyeRadius * this.EyeRadius)
                    / (2 * (this.EyeRadius - this.Radius));
            }
        }

        public double[] UpperTransitionCenter
        {
            get { return new double[] { 0, this.Radius + this.TransitionRadius }; }
        }

        public double[] UpperTangentPoint
        {
            // Moves from the eye center toward the transition center by EyeRadius, which lands
            // where the two circles touch. In the example above, the delta is (4, 7.5) with length
            // 8.5, giving the point ≈ (-3.059, 1.765).
            get
            {
                double[] transitionCenter = this.UpperTransitionCenter;
                double deltaX = transitionCenter[0] - this.EyeCenterX;
                double deltaY = transitionCenter[1];
                double scale = this.EyeRadius / System.Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                return new double[] { this.EyeCenterX + deltaX * scale, deltaY * scale };
            }
        }

        public static SplitPinGeometry Create(double shankDiameter, double length, double legOffset, double eyeLength, double eyeWidth)
        {
            SplitPinGeometry geometry = new SplitPinGeometry();
            geometry.ShankDiameter = shankDiameter;
            geometry.Length = length;
            geometry.LegOffset = legOffset;
            geometry.EyeLength = eyeLength;
            geometry.EyeWidth = eyeWidth;
            geometry.Validate();
            return geometry;
        }

        public static SplitPinGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[SPLITPINGEOM-001] Split pin parameters are not provided.");
            }

            // An empty or blank unit defaults to mm.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            double shankDiameter = GetRequiredLength(parameters, "shank_diameter_max", unit, 2);
            double length = GetRequiredLength(parameters, "pin_length", unit, 3);
            double legOffset = GetRequiredLength(parameters, "leg_offset_max", unit, 4);
            double eyeLength = GetRequiredLength(parameters, "eye_length", unit, 5);
            double eyeWidth = GetRequiredLength(parameters, "eye_width_max", unit, 6);

            return SplitPinGeometry.Create(shankDiameter, length, legOffset, eyeLength, eyeWidth);
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            // Builds a message such as "[SPLITPINGEOM-002] shank_diameter_max is required."; codes
            // 2 to 6 follow the key order in Create.
            string error = "[SPLITPINGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.";
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, error);
        }

        private void Validate()
        {
            if (this.ShankDiameter <= 0 || this.Length <= 0 || this.LegOffset <= 0 || this.EyeLength <= 0 || this.EyeWidth <= 0)
            {
                throw new ArgumentException("[SPLITPINGEOM-007] Split pin dimensions must be greater than zero.");
            }

            // This check also keeps EyeRadius above Radius, so the TransitionRadius denominator
            // 2(EyeRadius - Radius) stays positive.
            if (this.EyeWidth <= this.ShankDiameter)
            {
                throw new ArgumentException("[SPLITPINGEOM-008] eye_width_max must be larger than shank_diameter_max: the wire cannot wrap around the eye.");
            }

            // With the eye length above the eye width, the eye center distance exceeds EyeRadius,
            // which exceeds Radius. That makes the TransitionRadius numerator positive and keeps
            // EyeCenterX negative.
            if (this.EyeLength <= this.EyeWidth)
            {
                throw new ArgumentException("[SPLITPINGEOM-009] eye_length must be larger than eye_width_max: otherwise the eye would reach the legs.");
            }
        }
    }
}
