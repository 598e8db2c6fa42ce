// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swAutoHideShowResponse_e
    {
        swAutoHideShowResponse_Automatic,
        swAutoHideShowResponse_Hide,
        swAutoHideShowResponse_Show,
    }
}
