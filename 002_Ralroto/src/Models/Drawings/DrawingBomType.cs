/*
 * Bill of materials layouts for drawings: indented, top-level or parts only.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingBomType
{
    Indented,
    TopLevel,
    PartsOnly
}
