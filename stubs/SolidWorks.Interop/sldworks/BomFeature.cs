// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface BomFeature
    {
        string Name { get; }
        int TableType { get; }
        object GetConfigurations(bool onlyVisible, ref object visible);
        object GetTableAnnotations();
    }
}
