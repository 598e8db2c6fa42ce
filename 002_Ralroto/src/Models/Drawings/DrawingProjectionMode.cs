/*
 * Drawing view projection modes: automatic, or a fixed projection angle.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingProjectionMode
{
    Automatic,
    FirstAngle,
    ThirdAngle
}
