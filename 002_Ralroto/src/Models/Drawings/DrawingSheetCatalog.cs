/*
 * Kinds of drawing resources, and the A-series sheet sizes from A4 up to A0.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingResourceKind
{
    DocumentTemplate,
    DraftingStandard,
    SheetFormat
}

internal enum DrawingSheetFormat
{
    A4,
    A3,
    A2,
    A1,
    A0
}
