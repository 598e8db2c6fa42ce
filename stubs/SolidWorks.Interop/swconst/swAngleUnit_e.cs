// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swAngleUnit_e
    {
        swDEGREES,
        swDEG_MIN,
        swDEG_MIN_SEC,
        swRADIANS,
    }
}
