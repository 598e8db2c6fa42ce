// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swOpenDocOptions_e
    {
        swOpenDocOptions_Silent = 1,
        swOpenDocOptions_ReadOnly = 2,
    }
}
