// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface FaultEntity
    {
        int Count { get; }
        int get_ErrorCode(int Index);
    }
}
