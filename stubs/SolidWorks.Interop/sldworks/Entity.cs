// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Entity
    {
        object GetSafeEntity();
        bool Select2(bool append, int mark);
        bool Select4(bool append, SelectData data);
    }
}
