/*
 * Comparison states for a drawing sheet's template: current, different or unknown.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingSheetTemplateState
{
    Current,
    Different,
    Unknown
}
