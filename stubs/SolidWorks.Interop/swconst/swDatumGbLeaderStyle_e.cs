// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swDatumGbLeaderStyle_e
    {
        swDatumLeaderStyle_Horizontal,
        swDatumLeaderStyle_Vertical,
        swDatumLeaderStyle_Perpendicular,
    }
}
