// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface MaterialVisualPropertiesData
    {
        bool AdvancedGraphics { get; set; }
        bool ApplyAppearance { get; set; }
        bool ApplyMaterialColorToPart { get; set; }
        bool ApplyMaterialHatchToSection { get; set; }
        bool BlendColor { get; set; }
        bool RealView { get; set; }
    }
}
