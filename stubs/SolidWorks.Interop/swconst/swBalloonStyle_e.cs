// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBalloonStyle_e
    {
        swBS_None,
        swBS_Circular,
        swBS_Triangle,
        swBS_Hexagon,
        swBS_Box,
        swBS_Diamond,
        swBS_Pentagon,
        swBS_SplitCirc,
        swBS_FlagPentagon,
        swBS_FlagTriangle,
        swBS_Underline,
        swBS_Square,
        swBS_SCircle,
        swBS_Inspection,
        swBS_ArcBracket,
        swBS_RectBracket,
        swBS_ArclenSym,
        swBS_FixedSym,
        swBS_DoubleArrow,
        swBS_SplitSquare,
        swBS_Verbose,
    }
}
