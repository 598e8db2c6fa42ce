// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface DDrawingDocEvents_Event
    {
        event DDrawingDocEvents_ActivateSheetPostNotifyEventHandler ActivateSheetPostNotify;
        event DDrawingDocEvents_DestroyNotify2EventHandler DestroyNotify2;
        event DDrawingDocEvents_ModifyTableNotifyEventHandler ModifyTableNotify;
        event DDrawingDocEvents_RegenPostNotifyEventHandler RegenPostNotify;
        event DDrawingDocEvents_SketchSolveNotifyEventHandler SketchSolveNotify;
    }
}
