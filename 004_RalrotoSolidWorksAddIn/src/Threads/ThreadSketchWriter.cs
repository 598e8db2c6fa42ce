/*
 * Turns thread geometry given as model-space points into SOLIDWORKS sketch entities. Every public
 * writer first maps each point through the shared ThreadPointTransformer into the target sketch's
 * coordinates. It then creates the entity at Z 0 through the SketchManager passed in, so the
 * caller owns the active sketch and the transformer only converts coordinates. The contour and
 * point writers first lift profile points into model space with ThreadProfileFrame.GetModelPoint.
 * Arcs take their turning sense from the mapped points rather than from the segment.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadSketchWriter
    {
        /// <summary>
        /// These are the values for the last argument of SketchManager.CreateArc: 1 draws
        /// counterclockwise from start to end and -1 draws clockwise.
        /// </summary>
        private const short CounterClockwise = 1;
        private const short Clockwise = -1;
        private readonly ThreadPointTransformer _transformer;

        public ThreadSketchWriter(ThreadPointTransformer transformer)
        {
            _transformer = transformer;
        }

        public SketchSegment WriteCircle(
            SketchManager sketchManager,
            Sketch sketch,
            Vector3 center,
            double radius)
        {
            Vector3 sketchCenter = GetSketchPoint(sketch, center);
            // Only the center is mapped; the radius goes through unchanged.
            return sketchManager.CreateCircleByRadius(sketchCenter.X, sketchCenter.Y, 0, radius);
        }

        public SketchSegment WriteLine(
            SketchManager sketchManager,
            Sketch sketch,
            Vector3 start,
            Vector3 end)
        {
            Vector3 sketchStart = GetSketchPoint(sketch, start);
            Vector3 sketchEnd = GetSketchPoint(sketch, end);
            return sketchManager.CreateLine(
                sketchStart.X,
                sketchStart.Y,
                0,
                sketchEnd.X,
                sketchEnd.Y,
                0);
        }

        public void WriteCenterLine(
            SketchManager sketchManager,
            Sketch sketch,
            Vector3 start,
            Vector3 end)
        {
            Vector3 sketchStart = GetSketchPoint(sketch, start);
            Vector3 sketchEnd = GetSketchPoint(sketch, end);
            // The created segment is discarded, so callers get nothing back to constrain or
            // delete.
            sketchManager.CreateCenterLine(
                sketchStart.X,
                sketchStart.Y,
                0,
                sketchEnd.X,
                sketchEnd.Y,
                0);
        }

        public List<SketchSegment> WriteContour(
            SketchManager sketchManager,
            Sketch sketch,
            IList<ThreadContourSegment> segments,
            ThreadProfileFrame frame)
        {
            List<SketchSegment> written = new List<SketchSegment>();
            // One entity is created per segment, in input order, so the returned list lines up
            // index for index with segments. End points shared by neighbouring segments are
            // written again for each segment.
            foreach (ThreadContourSegment segment in segments)
            {
                Vector3 start = GetSketchPoint(sketch, frame.GetModelPoint(segment.Start));
                Vector3 end = GetSketchPoint(sketch, frame.GetModelPoint(segment.End));
                written.Add(segment.IsArc
                    ? WriteArc(sketchManager, sketch, segment, frame, start, end)
                    : sketchManager.CreateLine(start.X, start.Y, 0, end.X, end.Y, 0));
            }

            return written;
        }

        public SketchPoint WritePoint(
            SketchManager sketchManager,
            Sketch sketch,
            ThreadProfilePoint point,
            ThreadProfileFrame frame)
        {
            Vector3 sketchPoint = GetSketchPoint(sketch, frame.GetModelPoint(point));
            return sketchManager.CreatePoint(sketchPoint.X, sketchPoint.Y, 0);
        }

        private SketchSegment WriteArc(
            SketchManager sketchManager,
            Sketch sketch,
            ThreadContourSegment segment,
            ThreadProfileFrame frame,
            Vector3 start,
            Vector3 end)
        {
            Vector3 center = GetSketchPoint(sketch, frame.GetModelPoint(segment.Center));
            short direction = GetArcDirection(center, start, end);
            return sketchManager.CreateArc(
                center.X,
                center.Y,
                0,
                start.X,
                start.Y,
                0,
                end.X,
                end.Y,
                0,
                direction);
        }

        /// <summary>
        /// Picks the arc sense from the Z of the cross product of the start and end radius vectors,
        /// so the arc turns the short way round. Example: center (0,0), start (1,0) and end (0,1)
        /// give 1·1 − 0·0 = 1, counterclockwise; swapping start and end gives −1, clockwise.
        /// Collinear points, as in a half circle, give 0 and fall to clockwise.
        /// </summary>
        private static short GetArcDirection(Vector3 center, Vector3 start, Vector3 end)
        {
            double startX = start.X - center.X;
            double startY = start.Y - center.Y;
            double endX = end.X - center.X;
            double endY = end.Y - center.Y;
            double cross = startX * endY - startY * endX;
            return cross > 0 ? CounterClockwise : Clockwise;
        }

        public Vector3 GetSketchDirection(Sketch sketch, int axisIndex)
        {
            return _transformer.GetSketchDirection(sketch, axisIndex);
        }

        private Vector3 GetSketchPoint(Sketch sketch, Vector3 modelPoint)
        {
            return _transformer.GetSketchPoint(sketch, modelPoint);
        }
    }
}
