// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swColorsBackgroundAppearance_e
    {
        swColorsBackgroundAppearance_Plain,
        swColorsBackgroundAppearance_Gradient,
        swColorsBackgroundAppearance_Image,
        swColorsBackgroundAppearance_DocumentScene,
    }
}
