/*
 * Actions for working with drawing templates, from preparing them to editing them.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingTemplateAction
{
    Prepare,
    Batch,
    Close,
    List,
    AddLines,
    AddNotes,
    SetNotes,
    Delete,
    Save,
    Get,
    View,
    Edit
}
