// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swDetailingDimFractionScaleIndex_e
    {
        swDetailingDimFractionScale_100Percent,
        swDetailingDimFractionScale_90Percent,
        swDetailingDimFractionScale_80Percent,
        swDetailingDimFractionScale_70Percent,
        swDetailingDimFractionScale_60Percent,
        swDetailingDimFractionScale_50Percent,
        swDetailingDimFractionScale_40Percent,
        swDetailingDimFractionScale_30Percent,
        swDetailingDimFractionScale_20Percent,
        swDetailingDimFractionScale_10Percent,
    }
}
