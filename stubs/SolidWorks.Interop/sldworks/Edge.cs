// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Edge
    {
        object GetCurve();
        object GetCurveParams2();
        CurveParamData GetCurveParams3();
        object GetStartVertex();
        object GetTwoAdjacentFaces2();
        object GetClosestPointOn(double x, double y, double z);
    }
}
