/*
 * Two enumerations, one with seven view directions and one with three drawing styles, for a
 * preview image.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    internal enum BomPreviewView
    {
        Isometric,
        Front,
        Top,
        Right,
        Left,
        Back,
        Bottom
    }

    internal enum BomPreviewStyle
    {
        Thumbnail,
        ShadedWithEdges,
        Lines
    }
}
