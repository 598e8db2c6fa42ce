// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SketchArc
    {
        SketchPoint GetCenterPoint2();
        SketchPoint GetEndPoint2();
        object GetNormalVector();
        double GetRadius();
        int GetRotationDir();
        SketchPoint GetStartPoint2();
        int IsCircle();
    }
}
