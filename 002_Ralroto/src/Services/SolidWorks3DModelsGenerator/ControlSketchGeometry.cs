/*
 * Holds the sketch segments and dimension objects of a control sketch, so later steps can reach
 * each one by its role. The four diameter lines can be read either as one flat sequence or as
 * line-and-mirror pairs. The station lists are created once and then filled by callers.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ControlSketchGeometry
    {
        public SketchSegment AxisLine { get; set; }

        public SketchSegment SectionCircle { get; set; }

        public SketchSegment SectionWidthLine { get; set; }

        public SketchSegment SectionThicknessLine { get; set; }

        public SketchSegment CoilCountLine { get; set; }

        public SketchSegment OuterLine { get; set; }

        public SketchSegment OuterMirrorLine { get; set; }

        public SketchSegment InnerLine { get; set; }

        public SketchSegment InnerMirrorLine { get; set; }

        public List<SketchSegment> Stations { get; private set; }

        public List<SketchSegment> MirroredStations { get; private set; }

        public List<object> StationDimensions { get; private set; }

        public object OuterDimension { get; set; }

        public object InnerDimension { get; set; }

        /// <summary>
        /// The array is built from the current property values at each call, so any line not yet
        /// assigned shows up as a null entry.
        /// </summary>
        public IEnumerable<SketchSegment> GetDerivedDiameterLines()
        {
            return new[]
            {
                OuterLine,
                OuterMirrorLine,
                InnerLine,
                InnerMirrorLine
            };
        }

        /// <summary>
        /// Each pair is the line followed by its mirror; the outer pair comes before the inner
        /// pair.
        /// </summary>
        public IEnumerable<SketchSegment[]> GetDiameterLinePairs()
        {
            return new[]
            {
                new[] { OuterLine, OuterMirrorLine },
                new[] { InnerLine, InnerMirrorLine }
            };
        }

        /// <summary>
        /// The lists are created here and cannot be reassigned from outside, so callers add to them
        /// rather than replace them.
        /// </summary>
        public ControlSketchGeometry()
        {
            Stations = new List<SketchSegment>();
            MirroredStations = new List<SketchSegment>();
            StationDimensions = new List<object>();
        }
    }
}
