/*
 * Represents a 3D axis as an origin plus a unit direction and answers tolerance-based questions
 * about it: whether a direction is parallel, whether a point lies on the line, and where a point
 * projects along it. Contains requires both tests to pass. AxisMath supplies three-component
 * vector helpers on double arrays, reading only indices 0–2.
 */
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ProductAxis
    {
        /// <summary>
        /// Absolute tolerances: 1e-6 on the |cos| of the angle between directions, and 1e-6 on the
        /// perpendicular distance from the line.
        /// </summary>
        private const double DirectionTolerance = 0.000001d;
        private const double DistanceTolerance = 0.000001d;

        public double[] Origin { get; private set; }
        public double[] Direction { get; private set; }

        public ProductAxis(double[] origin, double[] direction)
        {
            Origin = origin;
            // A zero-length direction normalizes to (0,0,0). IsParallel then returns false for
            // every input, and IsOnAxis accepts only points within tolerance of Origin.
            Direction = AxisMath.Normalize(direction);
        }

        public bool Contains(double[] point, double[] direction)
        {
            return IsParallel(direction) && IsOnAxis(point);
        }

        public bool IsParallel(double[] direction)
        {
            // Uses the absolute value, so opposite directions also count as parallel.
            return Math.Abs(AxisMath.Dot(AxisMath.Normalize(direction), Direction)) > 1d - DirectionTolerance;
        }

        public bool IsOnAxis(double[] point)
        {
            double[] delta = AxisMath.Subtract(point, Origin);
            double axialPosition = AxisMath.Dot(delta, Direction);
            // Removes the along-axis part of the offset and measures what is left. For origin
            // (0,0,0) and direction (0,0,1), the point (0.001,0,5) has axial position 5 and a
            // remainder of 0.001, so the result is false.
            return AxisMath.Length(AxisMath.Subtract(delta, AxisMath.Scale(Direction, axialPosition))) < DistanceTolerance;
        }

        /// <summary>
        /// Signed distance along Direction from Origin, negative for points behind the origin.
        /// </summary>
        public double GetPosition(double[] point)
        {
            return AxisMath.Dot(AxisMath.Subtract(point, Origin), Direction);
        }
    }

    internal static class AxisMath
    {
        /// <summary>
        /// Copies three consecutive components starting at offset. For example, offset 3 on a
        /// six-element array yields its second triple.
        /// </summary>
        public static double[] Take(double[] values, int offset)
        {
            return new double[] { values[offset], values[offset + 1], values[offset + 2] };
        }

        public static double Dot(double[] left, double[] right)
        {
            return left[0] * right[0] + left[1] * right[1] + left[2] * right[2];
        }

        public static double[] Subtract(double[] left, double[] right)
        {
            return new[] { left[0] - right[0], left[1] - right[1], left[2] - right[2] };
        }

        public static double[] Scale(double[] vector, double factor)
        {
            return new[] { vector[0] * factor, vector[1] * factor, vector[2] * factor };
        }

        public static double Length(double[] vector)
        {
            return Math.Sqrt(Dot(vector, vector));
        }

        public static double Distance(double[] left, double[] right)
        {
            return Length(Subtract(left, right));
        }

        public static double[] Normalize(double[] vector)
        {
            double length = Length(vector);
            // Vectors with length at or below double.Epsilon become a zero vector instead of being
            // divided by a near-zero length.
            return length <= double.Epsilon ? new double[3] : Scale(vector, 1d / length);
        }
    }
}
