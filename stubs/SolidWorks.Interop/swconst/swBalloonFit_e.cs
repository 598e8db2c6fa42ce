// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBalloonFit_e
    {
        swBF_Tightest,
        swBF_1Char,
        swBF_2Chars,
        swBF_3Chars,
        swBF_4Chars,
        swBF_5Chars,
        swBF_UserDef,
    }
}
