// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SketchEllipse
    {
        SketchPoint GetCenterPoint2();
        SketchPoint GetEndPoint2();
        SketchPoint GetMajorPoint2();
        SketchPoint GetMinorPoint2();
        SketchPoint GetStartPoint2();
    }
}
