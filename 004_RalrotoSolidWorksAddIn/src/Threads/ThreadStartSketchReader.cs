/*
 * Converts a selected sketch arc or sketch point into a ThreadStartElement in model coordinates,
 * using ThreadPointTransformer to carry sketch coordinates into model space. For an arc it maps
 * the center, derives an axis and builds a circle element with the arc's radius. A segment that is
 * not an arc, an item with no sketch, or an axis that cannot be normalized gives null.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadStartSketchReader
    {
        private readonly ThreadPointTransformer _transformer;

        public ThreadStartSketchReader(ThreadPointTransformer transformer)
        {
            _transformer = transformer;
        }

        public ThreadStartElement GetSegmentElement(SketchSegment segment)
        {
            var arc = segment as SketchArc;
            Sketch sketch = segment == null ? null : segment.GetSketch();
            if (arc == null || sketch == null)
                return null;

            // If the center is not a SketchPoint, GetModelPoint returns default(Vector3) rather
            // than null, and the circle is built around that value.
            var center = GetModelPoint(sketch, arc.GetCenterPoint2() as SketchPoint);
            Vector3 axis = GetArcAxis(sketch, arc, center);
            Vector3 normalized;
            return axis.TryGetNormalized(out normalized)
                ? ThreadStartElement.CreateCircle(center, normalized, arc.GetRadius(), 0, null)
                : null;
        }

        public ThreadStartElement GetPointElement(SketchPoint point)
        {
            Sketch sketch = point == null ? null : point.GetSketch();
            return sketch == null
                ? null
                : ThreadStartElement.CreatePoint(GetModelPoint(sketch, point));
        }

        private Vector3 GetArcAxis(Sketch sketch, SketchArc arc, Vector3 center)
        {
            if (!sketch.Is3D())
                return _transformer.GetSketchDirection(sketch, 2);

            // A full circle has coincident start and end points, so its axis comes from the arc's
            // normal, carried into model space through a point one unit along it from the center.
            var centerPoint = arc.GetCenterPoint2() as SketchPoint;
            var normal = arc.IsCircle() == 1 ? arc.GetNormalVector() as double[] : null;
            if (centerPoint != null && normal != null && normal.Length >= 3)
                return Vector3.GetDifference(
                    _transformer.GetModelPoint(sketch, new Vector3(centerPoint.X + normal[0],
                        centerPoint.Y + normal[1], centerPoint.Z + normal[2])),
                    center);

            var start = GetModelPoint(sketch, arc.GetStartPoint2() as SketchPoint);
            var end = GetModelPoint(sketch, arc.GetEndPoint2() as SketchPoint);
            Vector3 startRadius = Vector3.GetDifference(start, center);
            Vector3 endRadius = Vector3.GetDifference(end, center);
            // For a partial arc the axis is the cross product of the two radius vectors. A start
            // of (1,0,0) and an end of (0,1,0) relative to the center give (0,0,1), so the sign
            // follows the arc's start-to-end order. An exact half arc has opposite radii and gives
            // a zero cross product.
            return Vector3.GetCrossProduct(startRadius, endRadius);
        }

        private Vector3 GetModelPoint(Sketch sketch, SketchPoint point)
        {
            return point == null
                ? default(Vector3)
                : _transformer.GetModelPoint(sketch, new Vector3(point.X, point.Y, point.Z));
        }
    }
}
