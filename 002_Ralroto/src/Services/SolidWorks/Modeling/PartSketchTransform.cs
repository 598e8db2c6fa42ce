/*
 * Maps sketch-plane coordinates into model space with the inverse of the sketch's model-to-sketch
 * transform. Create is the only way to build one. It throws SKETCHREAD-002 if the math utility or
 * the inverse is missing, so every instance holds both. Transform works in API meters.
 * ToModelMeters converts millimetre input first, and GetFrame maps the origin and unit axes to
 * describe the sketch plane.
 */
using System;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal sealed class PartSketchTransform
    {
        private readonly MathUtility mathUtility;
        private readonly MathTransform sketchToModel;

        private PartSketchTransform(MathUtility mathUtility, MathTransform sketchToModel)
        {
            this.mathUtility = mathUtility;
            this.sketchToModel = sketchToModel;
        }

        public static PartSketchTransform Create(SldWorks application, Sketch sketch)
        {
            MathUtility mathUtility = application.GetMathUtility() as MathUtility;
            MathTransform modelToSketch = sketch.ModelToSketchTransform;
            MathTransform sketchToModel = modelToSketch == null
                ? null
                : modelToSketch.Inverse() as MathTransform;
            if (mathUtility == null || sketchToModel == null)
                throw new InvalidOperationException(
                    "[SKETCHREAD-002] The sketch coordinate system could not be read.");
            return new PartSketchTransform(mathUtility, sketchToModel);
        }

        /// <summary>
        /// z is 0 because sketch points lie in the sketch plane.
        /// </summary>
        public double[] ToModelMeters(double xMm, double yMm)
        {
            return Transform(
                ModelingArgumentReader.ToMeters(xMm),
                ModelingArgumentReader.ToMeters(yMm),
                0);
        }

        /// <summary>
        /// Maps the origin and the points one unit along x, y and z, then subtracts the mapped
        /// origin to get the axes. GetDirection normalises them, so the unit step's scale does not
        /// matter.
        /// </summary>
        public PartSketchFrame GetFrame()
        {
            double[] origin = Transform(0, 0, 0);
            return new PartSketchFrame
            {
                OriginMm = ModelingArgumentReader.ToMillimeters(origin),
                XDirection = GetDirection(Transform(1, 0, 0), origin),
                YDirection = GetDirection(Transform(0, 1, 0), origin),
                Normal = GetDirection(Transform(0, 0, 1), origin),
            };
        }

        private double[] Transform(double x, double y, double z)
        {
            // A null at any step, or fewer than three components, throws SKETCHREAD-003; otherwise
            // only the first three components are returned.
            MathPoint point = mathUtility.CreatePoint(new[] { x, y, z }) as MathPoint;
            MathPoint transformed = point == null
                ? null
                : point.MultiplyTransform(sketchToModel) as MathPoint;
            double[] value = transformed == null ? null : transformed.ArrayData as double[];
            if (value == null || value.Length < 3)
                throw new InvalidOperationException(
                    "[SKETCHREAD-003] A sketch point could not be converted to model coordinates.");
            return new[] { value[0], value[1], value[2] };
        }

        private static double[] GetDirection(double[] point, double[] origin)
        {
            double[] vector = new[]
            {
                point[0] - origin[0],
                point[1] - origin[1],
                point[2] - origin[2],
            };
            double length = Math.Sqrt(
                vector[0] * vector[0] + vector[1] * vector[1] + vector[2] * vector[2]);
            // Rounds to six decimals, and adding 0 turns a negative zero such as
            // Math.Round(-0.0000001, 6) into plain 0.
            for (int index = 0; index < 3; index++)
                vector[index] = Math.Round(vector[index] / length, 6) + 0;
            return vector;
        }
    }
}
