/*
 * Kinds of image annotation in chat, from panning to drawing shapes.
 */
namespace ralroto.Models.Chat;

internal enum ImageAnnotationKind
{
    Pan,
    Arrow,
    Ellipse,
    Rectangle,
    RegularPolygon
}
