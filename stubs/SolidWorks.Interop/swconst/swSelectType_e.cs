// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swSelectType_e
    {
        swSelFACES,
        swSelEDGES,
        swSelVERTICES,
        swSelPLANES,
        swSelTABLEANNOTATIONS,
        swSelBOMFEATURES,
        swSelDATUMPLANES,
        swSelDATUMAXES,
        swSelDATUMPOINTS,
        swSelSKETCHSEGS,
        swSelEXTSKETCHSEGS,
        swSelSKETCHPOINTS,
        swSelEXTSKETCHPOINTS,
        swSelBODYFEATURES,
    }
}
