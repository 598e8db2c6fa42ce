// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface TreeControlItem
    {
        TreeControlItem GetFirstChild();
        TreeControlItem GetNext();
        bool IsRoot { get; }
        object Object { get; }
        int ObjectType { get; }
        string Text { get; }
    }
}
