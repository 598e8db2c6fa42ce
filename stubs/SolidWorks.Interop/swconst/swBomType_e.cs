// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBomType_e
    {
        swBomType_PartsOnly = 1,
        swBomType_TopLevelOnly = 2,
        swBomType_Indented = 3,
    }
}
