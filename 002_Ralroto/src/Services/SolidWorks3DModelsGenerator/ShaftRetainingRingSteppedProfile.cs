/*
 * Holds the sketch segments of one stepped ring profile, plus its sketch feature once the sketch
 * is closed, so the builder and the constraint code can name each edge. GetContour lists the
 * outline in drawing order: each segment starts where the previous one ends, and InnerArc closes
 * back to LeftGapEdge. ConnectSegments relies on that order.
 */
using SolidWorks.Interop.sldworks;
namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal sealed class ShaftRetainingRingSteppedProfile {
        public Feature SketchFeature { get; set; }
        public SketchSegment LeftGapEdge { get; set; }
        public SketchSegment LeftBottomArc { get; set; }
        public SketchSegment LeftFarEdge { get; set; }
        public SketchSegment LeftRootArc { get; set; }
        public SketchSegment LeftThinArc { get; set; }
        public SketchSegment LeftStep { get; set; }
        public SketchSegment BackArc { get; set; }
        public SketchSegment RightStep { get; set; }
        public SketchSegment RightThinArc { get; set; }
        public SketchSegment RightRootArc { get; set; }
        public SketchSegment RightFarEdge { get; set; }
        public SketchSegment RightBottomArc { get; set; }
        public SketchSegment RightGapEdge { get; set; }
        public SketchSegment InnerArc { get; set; }
        /// <summary>
        /// Construction lines kept out of the contour; they exist only to carry the "b" and "a"
        /// dimensions.
        /// </summary>
        public SketchSegment BackWidthLine { get; set; }
        public SketchSegment LugWidthLine { get; set; }
        public SketchSegment[] GetContour() {
            return new SketchSegment[] {
                LeftGapEdge, LeftBottomArc, LeftFarEdge, LeftRootArc,
                LeftThinArc, LeftStep, BackArc, RightStep, RightThinArc,
                RightRootArc, RightFarEdge, RightBottomArc, RightGapEdge,
                InnerArc
            };
        }
        /// <summary>
        /// The four arcs drawn around (0, 0); the thin arcs and root arcs have other centres and
        /// are left out.
        /// </summary>
        public SketchSegment[] GetOriginCenteredArcs() {
            return new SketchSegment[] {
                InnerArc, BackArc, LeftBottomArc, RightBottomArc
            };
        }
    }
}
