/*
 * Reads the first edge of a helix reference curve to find where the helix starts along a direction
 * and whether it winds right- or left-handed. It can also flip a helix feature's hand by toggling
 * its Clockwise flag and reapplying the definition. The readers return null whenever a SolidWorks
 * call yields no usable object or too few values.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Reads generated helix geometry.
    /// </summary>
    internal static class ThreadHelixReader
    {
        private const int PointValueCount = 3;
        private const int PointAndTangentValueCount = 6;

        public static Vector3? GetStartPoint(Feature helix, Vector3 direction)
        {
            var edge = GetSegment(helix);

            if (edge == null)
                return null;

            if (!(edge.GetCurve() is Curve))
                return null;

            var parameters = edge.GetCurveParams3() as CurveParamData;

            if (parameters == null)
                return null;

            Vector3? first = GetPoint(parameters.StartPoint);
            Vector3? second = GetPoint(parameters.EndPoint);

            if (!first.HasValue || !second.HasValue)
                return null;

            // Picks the endpoint with the smaller projection onto direction, the one further back
            // along it; on a tie the curve's start point is kept.
            return Vector3.GetDotProduct(first.Value, direction) <=
                   Vector3.GetDotProduct(second.Value, direction)
                ? first
                : second;
        }

        public static bool? GetIsRightHanded(Feature helix, Vector3 axisPoint, Vector3 axis)
        {
            var edge = GetSegment(helix);
            var curve = edge == null ? null : edge.GetCurve() as Curve;

            if (curve == null)
                return null;

            double start;
            double end;
            bool periodic;
            bool closed;

            if (!curve.GetEndParams(out start, out end, out periodic, out closed))
                return null;

            // Asking for one derivative returns the point followed by the tangent, so six values
            // are needed.
            var values = curve.Evaluate2(start, 1) as double[];

            if (values == null || values.Length < PointAndTangentValueCount)
                return null;

            var point = new Vector3(values[0], values[1], values[2]);
            var tangent = new Vector3(values[3], values[4], values[5]);
            return GetIsRightHanded(point, tangent, axisPoint, axis);
        }

        /// <summary>
        /// Returns the handedness at one helix point, or null when it cannot be determined.
        /// </summary>
        private static bool? GetIsRightHanded(Vector3 point, Vector3 tangent, Vector3 axisPoint, Vector3 axis)
        {
            var radial = GetRadialPart(point, axisPoint, axis);
            // Example with axis (0,0,1), point (1,0,0) and tangent (0,1,0.1): radial × tangent is
            // (0,0,1), so handedness is 1 and axial progress is 0.1. Their product is positive,
            // which gives right-handed. Reversing the axis flips both factors, so the result does
            // not depend on which way the axis points.
            var handedness = Vector3.GetDotProduct(Vector3.GetCrossProduct(radial, tangent), axis);
            var axialProgress = Vector3.GetDotProduct(tangent, axis);

            // A tangent with no turn about the axis or no advance along it has no defined hand.
            if (handedness == 0 || axialProgress == 0)
                return null;

            return handedness * axialProgress > 0;
        }

        private static Vector3 GetRadialPart(Vector3 point, Vector3 axisPoint, Vector3 axis)
        {
            var offset = Vector3.GetDifference(point, axisPoint);
            // Removing the axial part fully assumes axis has unit length.
            return Vector3.GetDifference(offset, Vector3.GetScaled(axis, Vector3.GetDotProduct(offset, axis)));
        }

        public static bool SetOppositeHand(Feature helix, ModelDoc2 model)
        {
            var definition = helix.GetDefinition() as HelixFeatureData;

            if (definition == null)
                return false;

            definition.Clockwise = !definition.Clockwise;
            // Returns the result of ModifyDefinition, so false covers both a missing definition
            // and a rejected change.
            return helix.ModifyDefinition(definition, model, null);
        }

        public static Edge GetSegment(Feature helix)
        {
            var reference = helix.GetSpecificFeature2() as ReferenceCurve;

            if (reference != null)
                return reference.GetFirstSegment() as Edge;

            return null;
        }

        private static Vector3? GetPoint(object values)
        {
            var point = values as double[];

            if (point == null || point.Length < PointValueCount)
                return null;

            return new Vector3(point[0], point[1], point[2]);
        }
    }
}
