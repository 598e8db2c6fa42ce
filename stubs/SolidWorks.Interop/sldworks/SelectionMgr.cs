// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SelectionMgr
    {
        SelectData CreateSelectData();
        bool EnableContourSelection { get; set; }
        object GetSelectedObject6(int Index, int Mark);
        int GetSelectedObjectCount2(int Mark);
        int GetSelectedObjectType3(int Index, int Mark);
        object GetSelectedObjectsComponent4(int Index, int Mark);
        View GetSelectedObjectsDrawingView2(int Index, int Mark);
        object GetSelectionPoint2(int Index, int Mark);
    }
}
