// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface DisplayDimension
    {
        bool Diametric { get; set; }
        int Type2 { get; }
        object GetAnnotation();
        Dimension GetDimension();
        Dimension GetDimension2(int index);
        string GetText(int part);
    }
}
