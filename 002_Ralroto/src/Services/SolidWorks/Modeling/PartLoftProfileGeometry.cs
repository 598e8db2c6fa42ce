/*
 * Computes loft-profile geometry from SolidWorks sketches in model space: which side of a profile
 * plane a neighboring sketch lies on, a reference direction in the first profile's plane, and the
 * contour point farthest along a given direction. Every calculation starts from GetFrame, which
 * inverts the sketch's model-to-sketch transform and reads the array as sketch X axis, Y axis,
 * normal and origin at offsets 0, 3, 6 and 9. ToModel applies that frame to map sketch coordinates
 * back to model space. GetPickPoint projects the direction into the sketch plane, gathers
 * candidate points from non-construction lines and arcs, and keeps the highest-scoring one.
 */
namespace ralroto.Services.SolidWorks.Modeling
{
    internal static class PartLoftProfileGeometry
    {
        private const int AxisYOffset = 3;
        private const int NormalOffset = 6;
        private const int OriginOffset = 9;
        /// <summary>
        /// Weight of the Y axis against the X axis, used both in the reference direction and in the
        /// fallback local direction.
        /// </summary>
        private const double ReferenceSlope = 0.618;

        /// <summary>
        /// Returns the signed distance of the neighbor's point average from the profile plane along
        /// its normal. It is positive on the normal side, negative behind it, and 0 when profile is
        /// null or neighbor has no sketch points. For example, normal (0,0,1), origin (0,0,0) and a
        /// center at (4,1,-2) give -2.
        /// </summary>
        public static double GetNeighborSide(global::SolidWorks.Interop.sldworks.Sketch profile, global::SolidWorks.Interop.sldworks.Sketch neighbor)
        {
            double[] neighborCenter = GetCenter(neighbor);
            if (profile == null || neighborCenter == null) return 0;

            double[] frame = GetFrame(profile);
            double side = 0;
            for (int index = 0; index < 3; index += 1)
                side += frame[NormalOffset + index] * (neighborCenter[index] - frame[OriginOffset + index]);
            return side;
        }

        /// <summary>
        /// Averages all sketch points, converted to model space, by adding each coordinate divided
        /// by the count; returns null for a null sketch or one without points.
        /// </summary>
        private static double[] GetCenter(global::SolidWorks.Interop.sldworks.Sketch sketch)
        {
            object[] points = sketch == null ? null : sketch.GetSketchPoints2() as object[];
            if (points == null || points.Length == 0) return null;

            double[] frame = GetFrame(sketch);
            double[] center = new double[3];
            foreach (global::SolidWorks.Interop.sldworks.SketchPoint point in points)
            {
                double[] model = ToModel(frame, point.X, point.Y, point.Z);
                for (int index = 0; index < 3; index += 1) center[index] += model[index] / points.Length;
            }
            return center;
        }

        /// <summary>
        /// Adds the X axis and 0.618 times the Y axis of the first profile's plane, so the result
        /// lies in that plane and is not normalized.
        /// </summary>
        public static double[] GetReferenceDirection(global::SolidWorks.Interop.sldworks.Sketch firstProfile)
        {
            double[] frame = GetFrame(firstProfile);
            double[] direction = new double[3];
            for (int index = 0; index < 3; index += 1)
                direction[index] = frame[index] + ReferenceSlope * frame[AxisYOffset + index];
            return direction;
        }

        /// <summary>
        /// Scores each contour point by its dot product with the unit in-plane direction and keeps
        /// the first maximum, since a tie doesn't replace it. For example, local (1,0) and points
        /// (2,5) and (3,-1) score 2 and 3, so (3,-1) is returned in model coordinates. Returns null
        /// when no line or arc yields a point.
        /// </summary>
        public static double[] GetPickPoint(global::SolidWorks.Interop.sldworks.Sketch sketch, double[] direction)
        {
            double[] frame = GetFrame(sketch);
            double[] local = GetLocalDirection(frame, direction);
            double[] pick = null;
            double best = double.MinValue;

            foreach (double[] point in GetContourPoints(sketch, local))
            {
                double score = point[0] * local[0] + point[1] * local[1];
                if (score > best) { best = score; pick = point; }
            }

            return pick == null ? null : ToModel(frame, pick[0], pick[1], pick[2]);
        }

        /// <summary>
        /// Projects a model direction onto the sketch X and Y axes and normalizes the pair, so only
        /// the in-plane part of the direction counts.
        /// </summary>
        private static double[] GetLocalDirection(double[] frame, double[] direction)
        {
            double x = 0;
            double y = 0;
            for (int index = 0; index < 3; index += 1)
            {
                x += direction[index] * frame[index];
                y += direction[index] * frame[AxisYOffset + index];
            }

            double length = System.Math.Sqrt(x * x + y * y);
            // A zero direction, or one along the normal, has no in-plane part, so the fallback {1,
            // 0.618} is used, which is not unit length.
            return length < 1e-9 ? new[] { 1.0, ReferenceSlope } : new[] { x / length, y / length };
        }

        private static System.Collections.Generic.List<double[]> GetContourPoints(global::SolidWorks.Interop.sldworks.Sketch sketch, double[] local)
        {
            System.Collections.Generic.List<double[]> points = new System.Collections.Generic.List<double[]>();
            object[] segments = sketch.GetSketchSegments() as object[];
            if (segments == null) return points;

            foreach (object value in segments)
            {
                global::SolidWorks.Interop.sldworks.SketchSegment segment = value as global::SolidWorks.Interop.sldworks.SketchSegment;
                // Construction geometry is skipped, so only real profile edges can be picked.
                if (segment != null && !segment.ConstructionGeometry) AddSegmentPoints(segment, local, points);
            }
            return points;
        }

        private static void AddSegmentPoints(global::SolidWorks.Interop.sldworks.SketchSegment segment, double[] local, System.Collections.Generic.List<double[]> points)
        {
            // The cast makes the call bind to the segment's integer type code rather than
            // Object.GetType; 0 is a line and 1 an arc, and every other type adds nothing.
            int type = ((global::SolidWorks.Interop.sldworks.ISketchSegment)segment).GetType();
            if (type == 0)
            {
                global::SolidWorks.Interop.sldworks.SketchLine line = (global::SolidWorks.Interop.sldworks.SketchLine)segment;
                points.Add(GetPoint(line.GetStartPoint2()));
                points.Add(GetPoint(line.GetEndPoint2()));
                return;
            }

            if (type != 1) return;

            global::SolidWorks.Interop.sldworks.SketchArc arc = (global::SolidWorks.Interop.sldworks.SketchArc)segment;
            // An open arc contributes only its end points, so a bulge between them is never
            // picked.
            if (arc.IsCircle() != 1)
            {
                points.Add(GetPoint(arc.GetStartPoint2()));
                points.Add(GetPoint(arc.GetEndPoint2()));
                return;
            }

            double[] center = GetPoint(arc.GetCenterPoint2());
            double radius = arc.GetRadius();
            // For a full circle, moving one radius along the local direction reaches the circle's
            // farthest point in that direction; the point keeps the center's Z.
            points.Add(new[] { center[0] + radius * local[0], center[1] + radius * local[1], center[2] });
        }

        private static double[] GetPoint(object value)
        {
            global::SolidWorks.Interop.sldworks.SketchPoint point = (global::SolidWorks.Interop.sldworks.SketchPoint)value;
            return new[] { point.X, point.Y, point.Z };
        }

        private static double[] GetFrame(global::SolidWorks.Interop.sldworks.Sketch sketch)
        {
            // Inverting gives the sketch-to-model transform, whose rotation rows are the sketch
            // axes expressed in model space.
            global::SolidWorks.Interop.sldworks.MathTransform transform = sketch.ModelToSketchTransform.IInverse();
            return (double[])transform.ArrayData;
        }

        /// <summary>
        /// Multiplies each sketch coordinate by its axis and adds the origin.
        /// </summary>
        private static double[] ToModel(double[] frame, double x, double y, double z)
        {
            double[] point = new double[3];
            for (int index = 0; index < 3; index += 1)
                point[index] = x * frame[index] + y * frame[AxisYOffset + index] + z * frame[NormalOffset + index] + frame[OriginOffset + index];
            return point;
        }
    }
}
