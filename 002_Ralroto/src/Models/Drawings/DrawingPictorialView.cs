/*
 * Pictorial view types that a drawing can use.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingPictorialView
{
    Isometric,
    Trimetric
}
