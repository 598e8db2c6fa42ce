// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swDetailingDimFractionStyle_e
    {
        swDetailingDimFractionStyle_Slash,
        swDetailingDimFractionStyle_Stack,
        swDetailingDimFractionStyle_DiagonalStack,
        swDetailingDimFractionStyle_Dash,
    }
}
