// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swSaveAsOptions_e
    {
        swSaveAsOptions_Silent = 1,
        swSaveAsOptions_Copy = 2,
        swSaveAsOptions_SaveReferenced = 4,
    }
}
