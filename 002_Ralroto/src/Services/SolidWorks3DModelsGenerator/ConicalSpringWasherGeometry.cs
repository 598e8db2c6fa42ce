/*
 * Derives the cross-section of a conical spring washer from four standard dimensions. Create reads
 * the inner diameter, outer diameter, thickness and maximum free height from product parameters,
 * validates them, and computes the axial thickness of the sloped wall once. GetSectionPoints then
 * turns the stored values into a four-point parallelogram in (axial, radial) coordinates. Property
 * setters are private, so an instance does not change after Create returns it.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ConicalSpringWasherGeometry
    {
        /// <summary>
        /// Absolute gap between free height and thickness below which the washer is treated as flat
        /// and its wall as untilted.
        /// </summary>
        private const double FlatTolerance = 1e-12;

        public double InnerDiameter { get; private set; }
        public double OuterDiameter { get; private set; }
        public double Thickness { get; private set; }
        public double FreeHeight { get; private set; }
        /// <summary>
        /// A fully pressed washer lies flat, so its height is simply the material thickness.
        /// </summary>
        public double FlattenedHeight { get { return Thickness; } }
        /// <summary>
        /// Height of the wall measured along the axis rather than perpendicular to the slope; it is
        /// never less than Thickness for an instance built by Create.
        /// </summary>
        public double AxialThickness { get; private set; }
        public double InnerRadius { get { return InnerDiameter / 2d; } }
        public double OuterRadius { get { return OuterDiameter / 2d; } }

        public static ConicalSpringWasherGeometry Create(
            StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(
                    "parameters",
                    "[CONEWASHER-001] Conical spring washer parameters are not provided.");
            }

            Dictionary<string, double> values = StandardPartDimensions.Read(
                parameters,
                new string[]
                {
                    "inner_diameter",
                    "outer_diameter",
                    "thickness",
                    "free_height_max"
                });
            return Create(
                values["inner_diameter"],
                values["outer_diameter"],
                values["thickness"],
                values["free_height_max"]);
        }

        internal static ConicalSpringWasherGeometry Create(
            double innerDiameter,
            double outerDiameter,
            double thickness,
            double deliveryHeight)
        {
            // Validation runs before the axial thickness is computed, so the specific -004 and
            // -005 messages surface before the generic -003 one.
            Validate(innerDiameter, outerDiameter, thickness, deliveryHeight);
            return new ConicalSpringWasherGeometry
            {
                InnerDiameter = innerDiameter,
                OuterDiameter = outerDiameter,
                Thickness = thickness,
                FreeHeight = deliveryHeight,
                AxialThickness = GetAxialThickness(
                    (outerDiameter - innerDiameter) / 2d,
                    deliveryHeight,
                    thickness)
            };
        }

        /// <summary>
        /// Finds the axial wall height A that keeps a perpendicular wall thickness t. The diagonal
        /// from the outer bottom corner to the inner top corner spans radialWidth w and height h.
        /// The wall's tilt from the radial direction is that diagonal's angle minus asin(t /
        /// diagonal), and A = t / cos(tilt). Example: w = 10, h = 3, t = 1 gives a diagonal of
        /// 10.44, a tilt of 0.2915 - 0.0959 = 0.1956 rad and A ≈ 1.0195.
        /// </summary>
        internal static double GetAxialThickness(
            double radialWidth,
            double height,
            double thickness)
        {
            // Validate does not check thickness, so a zero or negative thickness is rejected here
            // as CONEWASHER-003.
            if (radialWidth <= 0 || thickness <= 0 || height < thickness)
            {
                throw new ArgumentException(
                    "[CONEWASHER-003] Conical washer dimensions are inconsistent.");
            }
            // A flat washer returns the thickness directly, which keeps the trigonometry away from
            // the degenerate h = t case.
            if (height - thickness <= FlatTolerance)
            {
                return thickness;
            }
            double radialLength = Math.Sqrt(height * height + radialWidth * radialWidth);
            double slope = Math.Atan2(height, radialWidth) -
                Math.Asin(thickness / radialLength);
            return thickness / Math.Cos(slope);
        }

        /// <summary>
        /// Points run outer bottom, outer top, inner top, inner bottom, each as {axial position,
        /// radius}. The outer edge starts at zero and the inner edge ends at FreeHeight, so a flat
        /// washer yields a plain rectangle.
        /// </summary>
        public double[][] GetSectionPoints()
        {
            return new double[][]
            {
                new double[] { 0, OuterRadius },
                new double[] { AxialThickness, OuterRadius },
                new double[] { FreeHeight, InnerRadius },
                new double[] { FreeHeight - AxialThickness, InnerRadius }
            };
        }

        private static void Validate(
            double innerDiameter,
            double outerDiameter,
            double thickness,
            double deliveryHeight)
        {
            if (innerDiameter >= outerDiameter)
            {
                throw new ArgumentException(
                    "[CONEWASHER-004] Inner diameter d1 must be smaller than outer diameter d2.");
            }
            if (deliveryHeight < thickness)
            {
                throw new ArgumentException(
                    "[CONEWASHER-005] Delivery height h max must not be smaller than thickness s.");
            }
        }
    }
}
