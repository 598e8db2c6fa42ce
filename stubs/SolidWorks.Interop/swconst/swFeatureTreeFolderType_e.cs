// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swFeatureTreeFolderType_e
    {
        swFeatureTreeFolder_EmptyBefore = 1,
        swFeatureTreeFolder_Containing = 2,
    }
}
