/*
 * Holds the four construction lines of the elliptical profile sketch, filled by the generator and
 * then used for relations and dimensions.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class EllipticalProfileAxes
    {
        public SketchSegment HeightAxis { get; set; }

        public SketchSegment WidthAxis { get; set; }

        public SketchSegment MajorWall { get; set; }

        public SketchSegment MinorWall { get; set; }
    }
}
