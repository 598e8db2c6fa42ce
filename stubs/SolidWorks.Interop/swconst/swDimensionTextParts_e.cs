// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swDimensionTextParts_e
    {
        swDimensionTextAll = 1,
    }
}
