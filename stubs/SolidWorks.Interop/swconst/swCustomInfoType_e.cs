// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swCustomInfoType_e
    {
        swCustomInfoText = 30,
        swCustomInfoNumber = 31,
        swCustomInfoDouble = 32,
        swCustomInfoYesOrNo = 33,
        swCustomInfoDate = 34,
    }
}
