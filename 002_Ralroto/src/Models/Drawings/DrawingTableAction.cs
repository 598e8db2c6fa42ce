/*
 * Actions a drawing table request can ask for, covering listing, templates, whole-table edits,
 * cell edits, row edits and column edits.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingTableAction
{
    List,
    Templates,
    Create,
    SaveAsTemplate,
    UpdateTemplate,
    Delete,
    SetTable,
    SetCells,
    SetFormat,
    MergeCells,
    UnmergeCells,
    InsertRows,
    DeleteRows,
    MoveRows,
    SetRows,
    InsertColumns,
    DeleteColumns,
    MoveColumns,
    SetColumns
}
