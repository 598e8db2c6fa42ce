// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swAnnotationType_e
    {
        swNote = 6,
        swSFSymbol = 7,
        swTableAnnotation = 14,
    }
}
