// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface DModelViewEvents_Event
    {
        event DModelViewEvents_RepaintPostNotifyEventHandler RepaintPostNotify;
    }
}
