/*
 * Sheet corners where a drawing code can be placed.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingCodeCorner
{
    BottomLeft,
    BottomRight,
    TopLeft,
    TopRight
}
