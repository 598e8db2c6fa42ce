/*
 * Drawing content areas that an action can target.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingContentAction
{
    Structure,
    Tables,
    Annotations,
    Fonts
}
