namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    /// <summary>
    /// The tapered bore thin sector's BodyProfile: the segments of its closed
    /// contour -- per lug a gap edge, an inner edge, a tip arc and a root
    /// fillet, joined by the inner arc and closed by the outer arc -- plus
    /// the back width line.
    /// </summary>
    internal sealed class BoreRetainingRingTaperedProfile
    {
        public SolidWorks.Interop.sldworks.Feature SketchFeature { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftGapEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftInnerEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftTipArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftRootArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment InnerArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightRootArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightTipArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightInnerEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightGapEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment OuterArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment BackWidthLine { get; set; }

        /// <summary>
        /// The order is the drawing order, which a segment-joining step relies on.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment[] GetContour()
        {
            return new[]
            {
                LeftGapEdge, LeftInnerEdge, LeftTipArc, LeftRootArc,
                InnerArc, RightRootArc, RightTipArc, RightInnerEdge,
                RightGapEdge, OuterArc
            };
        }
    }
}
