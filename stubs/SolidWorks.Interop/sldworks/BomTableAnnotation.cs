// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface BomTableAnnotation
    {
        BomFeature BomFeature { get; }
        string GetColumnCustomProperty(int column);
        bool SetColumnCustomProperty(int column, string property);
        object GetComponents2(int row, string configuration);
    }
}
