// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swAreaHatchFillStyle_e
    {
        swAreaHatchFillStyle_None,
        swAreaHatchFillStyle_Pattern,
        swAreaHatchFillStyle_Solid,
    }
}
