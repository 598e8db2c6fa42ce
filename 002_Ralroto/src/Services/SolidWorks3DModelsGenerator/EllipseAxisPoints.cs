/*
 * Holds the center, major-axis and minor-axis sketch points read from one ellipse, so the profile
 * generator can relate and join the outer and inner ellipses.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class EllipseAxisPoints
    {
        public EllipseAxisPoints(
            SketchPoint center,
            SketchPoint major,
            SketchPoint minor)
        {
            Center = center;
            Major = major;
            Minor = minor;
        }

        public SketchPoint Center { get; private set; }

        public SketchPoint Major { get; private set; }

        public SketchPoint Minor { get; private set; }
    }
}
