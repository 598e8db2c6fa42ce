// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Component2
    {
        string Name2 { get; }
        string ReferencedConfiguration { get; }
        bool IsVirtual { get; }
        int Visible { get; }
        string GetPathName();
        object GetModelDoc2();
        object GetChildren();
        Component2 GetParent();
        object GetMates();
        object GetCorrespondingEntity(object entity);
        int GetSuppression();
        bool IsSuppressed();
        int SetSuppression2(int state);
        bool Select4(bool append, SelectData data, bool showPopup);
        bool SetTransformAndSolve2(MathTransform transform);
    }
}
