// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface ModelView
    {
        bool EnableGraphicsUpdate { get; set; }
        object GetEyePoint();
        object GetVisibleBox();
        void GraphicsRedraw(object RectArray);
        bool HasPerspective();
        MathTransform Transform { get; }
    }
}
