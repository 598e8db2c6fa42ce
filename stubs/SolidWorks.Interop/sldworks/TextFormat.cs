// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface TextFormat
    {
        string TypeFaceName { get; set; }
        double CharHeight { get; set; }
        int CharHeightInPts { get; set; }
        bool Bold { get; set; }
        bool Italic { get; set; }
        bool Underline { get; set; }
        bool Strikeout { get; set; }
        double WidthFactor { get; set; }
        double CharSpacingFactor { get; set; }
        double LineSpacing { get; set; }
        double LineLength { get; set; }
        double ObliqueAngle { get; set; }
        bool IsHeightSpecifiedInPts();
    }
}
