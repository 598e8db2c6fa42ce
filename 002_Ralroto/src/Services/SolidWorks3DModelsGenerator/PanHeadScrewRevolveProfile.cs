/*
 * Holds the SolidWorks segments of the pan head screw half-section, plus the sketch feature set
 * after the sketch closes. GetContour lists the seven contour segments in drawing order, each
 * ending where the next begins, and leaves Axis out. GetApexPoint returns the dome's end point at
 * the origin.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class PanHeadScrewRevolveProfile
    {
        public Feature SketchFeature { get; set; }
        public SketchSegment EndFace { get; set; }
        public SketchSegment Shank { get; set; }
        public SketchSegment UnderHeadArc { get; set; }
        public SketchSegment UnderHeadFace { get; set; }
        public SketchSegment HeadBand { get; set; }
        public SketchSegment HeadDome { get; set; }
        public SketchSegment BaseLine { get; set; }
        public SketchSegment Axis { get; set; }

        public SketchSegment[] GetContour()
        {
            return new[]
            {
                EndFace,
                Shank,
                UnderHeadArc,
                UnderHeadFace,
                HeadBand,
                HeadDome,
                BaseLine
            };
        }

        public SketchPoint GetApexPoint()
        {
            return SketchConstraintBuilder.GetSegmentPoint(HeadDome, false);
        }
    }
}
