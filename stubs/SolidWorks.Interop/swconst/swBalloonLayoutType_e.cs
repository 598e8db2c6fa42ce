// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBalloonLayoutType_e
    {
        swDetailingBalloonLayout_Square,
        swDetailingBalloonLayout_Circle,
        swDetailingBalloonLayout_Top,
        swDetailingBalloonLayout_Bottom,
        swDetailingBalloonLayout_Right,
        swDetailingBalloonLayout_Left,
    }
}
