/*
 * Converts points and directions between model space and a sketch's own coordinates through the
 * SOLIDWORKS math utility. Sketch-to-model conversion inverts the transform read from the sketch.
 * Directions are found by transforming two points and normalizing their difference, so any
 * translation cancels. When no math utility or transform is available, point conversions return
 * the input unchanged instead of failing.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadPointTransformer
    {
        private const int PointValueCount = 3;
        private static readonly Vector3 Origin = new Vector3(0, 0, 0);
        private readonly MathUtility _mathUtility;

        public ThreadPointTransformer(SldWorks application)
        {
            // The cast yields null if the application returns some other object;
            // GetTransformedPoint then passes every point through untransformed.
            _mathUtility = application.GetMathUtility() as MathUtility;
        }

        public Vector3 GetTransformedPoint(MathTransform transform, Vector3 point)
        {
            if (transform == null || _mathUtility == null)
            {
                return point;
            }

            var mathPoint = _mathUtility.CreatePoint(
                new double[] { point.X, point.Y, point.Z }) as MathPoint;
            var transformed = mathPoint == null ? null : mathPoint.MultiplyTransform(transform) as MathPoint;
            var values = transformed == null ? null : transformed.ArrayData as double[];
            if (values == null || values.Length < PointValueCount)
            {
                return point;
            }

            return new Vector3(values[0], values[1], values[2]);
        }

        public Vector3 GetTransformedDirection(MathTransform transform, Vector3 direction)
        {
            // Transforming the origin and the tip separately and then subtracting removes the
            // translation part of the transform, leaving only its rotation and scale before
            // normalizing.
            var transformedOrigin = GetTransformedPoint(transform, Origin);
            Vector3 unitDirection;
            Vector3.GetDifference(GetTransformedPoint(transform, direction), transformedOrigin)
                .TryGetNormalized(out unitDirection);
            return unitDirection;
        }

        public Vector3 GetSketchPoint(Sketch sketch, Vector3 modelPoint)
        {
            return GetTransformedPoint(GetModelToSketch(sketch), modelPoint);
        }

        public Vector3 GetModelPoint(Sketch sketch, Vector3 sketchPoint)
        {
            return GetTransformedPoint(GetSketchToModel(sketch), sketchPoint);
        }

        public Vector3 GetSketchDirection(Sketch sketch, int axisIndex)
        {
            // axisIndex must be 0, 1 or 2; any other value makes the array indexer throw
            // IndexOutOfRangeException. Index 2, for example, maps the unit vector (0, 0, 1) into
            // model space.
            var direction = new double[PointValueCount];
            direction[axisIndex] = 1;

            return GetTransformedDirection(
                GetSketchToModel(sketch),
                new Vector3(direction[0], direction[1], direction[2]));
        }

        private static MathTransform GetSketchToModel(Sketch sketch)
        {
            var modelToSketch = GetModelToSketch(sketch);
            // A null sketch transform gives a null result here, which GetTransformedPoint then
            // treats as identity.
            return modelToSketch == null ? null : modelToSketch.Inverse() as MathTransform;
        }

        private static MathTransform GetModelToSketch(Sketch sketch)
        {
            if (sketch == null)
            {
                throw new InvalidOperationException(
                    "[THREADPOINT-001] SOLIDWORKS did not provide a sketch for coordinate conversion.");
            }

            return sketch.ModelToSketchTransform;
        }
    }
}
