// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swDeleteSelectionOptions_e
    {
        swDelete_Absorbed = 1,
        swDelete_Children = 2,
    }
}
