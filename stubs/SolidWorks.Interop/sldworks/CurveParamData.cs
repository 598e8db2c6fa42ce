// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface CurveParamData
    {
        object StartPoint { get; }
        object EndPoint { get; }
        int CurveType { get; }
    }
}
