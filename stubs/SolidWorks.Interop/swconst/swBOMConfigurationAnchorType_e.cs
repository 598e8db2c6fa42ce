// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBOMConfigurationAnchorType_e
    {
        swBOMConfigurationAnchor_TopLeft = 1,
        swBOMConfigurationAnchor_TopRight = 2,
        swBOMConfigurationAnchor_BottomLeft = 3,
        swBOMConfigurationAnchor_BottomRight = 4,
    }
}
