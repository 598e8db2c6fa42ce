/*
 * Holds the handles that SketchEyeSection creates in the eye section sketch, so the relation,
 * dimension and revolve steps can reach each one.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Handles for the eye ring section sketch.
    /// </summary>
    internal sealed class EyeSectionSketch
    {
        public Feature SketchFeature { get; set; }

        public SketchSegment Section { get; set; }

        public SketchSegment Axis { get; set; }

        public SketchPoint BorePoint { get; set; }

        public SketchPoint TopPoint { get; set; }

        /// <summary>
        /// Horizontal construction line across the ring; relations make its length the outer
        /// diameter.
        /// </summary>
        public SketchSegment OuterDiameterLine { get; set; }
    }
}
