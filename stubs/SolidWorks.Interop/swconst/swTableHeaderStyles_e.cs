// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swTableHeaderStyles_e
    {
        swTableHeader_Bottom = 2,
    }
}
