/*
 * Enums for placing regular drawing elements: which corner, which sheets and what element kind,
 * plus how each insertion ended.
 */
namespace ralroto.Models.Drawings;

internal enum RegularElementCorner
{
    BottomLeft,
    BottomRight,
    TopLeft,
    TopRight
}

internal enum RegularElementInsertStatus
{
    Inserted,
    Skipped,
    Failed
}

internal enum RegularElementKind
{
    Note,
    SurfaceFinish,
    Table
}

internal enum RegularElementSheetScope
{
    FirstSheet,
    AllSheets
}
