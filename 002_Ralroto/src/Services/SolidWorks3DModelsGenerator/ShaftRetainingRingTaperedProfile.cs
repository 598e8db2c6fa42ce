/*
 * Holds the sketch feature and every sketch segment of one tapered shaft retaining ring profile.
 * The builder fills the segments while drawing, and the constraint code reads them back to add
 * relations and dimensions.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ShaftRetainingRingTaperedProfile
    {
        public Feature SketchFeature { get; set; }
        public SketchSegment LeftGapEdge { get; set; }
        public SketchSegment LeftBottomEdge { get; set; }
        public SketchSegment LeftTipArc { get; set; }
        public SketchSegment LeftRootArc { get; set; }
        public SketchSegment OuterArc { get; set; }
        public SketchSegment RightRootArc { get; set; }
        public SketchSegment RightTipArc { get; set; }
        public SketchSegment RightBottomEdge { get; set; }
        public SketchSegment RightGapEdge { get; set; }
        public SketchSegment InnerArc { get; set; }
        public SketchSegment BackWidthLine { get; set; }

        /// <summary>
        /// Returns the ten outline segments in drawing order, where each segment's end point is
        /// drawn at the next one's start and the inner arc returns to the left gap edge's start.
        /// BackWidthLine is left out because it gets its own relations through
        /// AddBackWidthRelations.
        /// </summary>
        public SketchSegment[] GetContour()
        {
            return new SketchSegment[] { LeftGapEdge, LeftBottomEdge, LeftTipArc, LeftRootArc, OuterArc, RightRootArc, RightTipArc, RightBottomEdge, RightGapEdge, InnerArc };
        }
    }
}
