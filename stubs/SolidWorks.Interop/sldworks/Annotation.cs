// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Annotation : IAnnotation
    {
        bool SetLeader2(bool leader, int side, bool smartArrow, bool bentLeader, bool underlined, bool allAround);
    }
}
