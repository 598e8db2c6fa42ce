// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swTableSplitDirection_e
    {
        swTableSplit_Horizontal = 1,
    }
}
