// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBOMConfigurationWhatToShow_e
    {
        swBOMConfiguration_ShowPartsOnly,
        swBOMConfiguration_ShowPartsAndTopLevelAsm,
        swBOMConfiguration_ShowAllInIndentedList,
    }
}
