/*
 * Names one sheet of one drawing, with an optional template choice; null strings become empty.
 */
namespace ralroto.Models.Drawings
{
    internal sealed class DrawingSheetTarget
    {
        public DrawingSheetTarget(
            string drawingPath,
            string sheetName,
            DrawingSheetTemplateDefinition selectedTemplate = null)
        {
            DrawingPath = drawingPath ?? "";
            SheetName = sheetName ?? "";
            // Stores the result of Clone rather than the caller's instance, and keeps null when no
            // template is given.
            SelectedTemplate = selectedTemplate == null ? null : selectedTemplate.Clone();
        }

        public string DrawingPath { get; private set; }
        public string SheetName { get; private set; }
        public DrawingSheetTemplateDefinition SelectedTemplate { get; private set; }
    }
}
