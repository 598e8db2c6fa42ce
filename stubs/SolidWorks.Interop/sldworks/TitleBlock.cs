// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface TitleBlock
    {
        bool GetExtents(ref double left, ref double bottom, ref double right, ref double top);
    }
}
