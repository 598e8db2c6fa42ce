/*
 * Pairs the sketch segments drawn for a thread profile with the contour segments they came from,
 * index for index. It also keeps the frame that maps profile coordinates into model space, with
 * results returned as x, y, z arrays.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadSketchContour
    {
        public ThreadSketchContour(
            IList<SketchSegment> sketchSegments,
            IList<ThreadContourSegment> contour,
            ThreadProfileFrame frame)
        {
            SketchSegments = sketchSegments;
            Contour = contour;
            Frame = frame;
        }

        public IList<SketchSegment> SketchSegments { get; }

        public IList<ThreadContourSegment> Contour { get; }

        public ThreadProfileFrame Frame { get; }

        public SketchSegment this[int index] { get { return SketchSegments[index]; } }

        public double[] GetMiddleLocation(int index)
        {
            // The midpoint is averaged in profile coordinates before mapping: a segment from (0,
            // 0.1) to (1, 0.5) gives (0.5, 0.3).
            var segment = Contour[index];
            var point = new ThreadProfilePoint(
                (segment.Start.AlongAxis + segment.End.AlongAxis) / 2d,
                (segment.Start.Depth + segment.End.Depth) / 2d);
            return GetLocation(point);
        }

        public double[] GetLocation(ThreadProfilePoint point)
        {
            var model = Frame.GetModelPoint(point);
            return new[] { model.X, model.Y, model.Z };
        }
    }
}
