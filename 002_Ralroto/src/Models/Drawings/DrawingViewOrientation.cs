/*
 * The six orthographic orientations a drawing view can take.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingViewOrientation
{
    Front,
    Back,
    Left,
    Right,
    Top,
    Bottom
}
