/*
 * Records the outcome of replacing one sheet's template, copying the drawing path and sheet name
 * from the target.
 */
namespace ralroto.Models.Drawings
{
    internal sealed class DrawingSheetReplacementResult
    {
        public DrawingSheetReplacementResult(
            DrawingSheetTarget target,
            bool isUpdated,
            string templatePath,
            string errorMessage = "")
        {
            // A null target gives empty strings rather than an exception; a null template path or
            // error message also becomes empty.
            DrawingPath = target == null ? "" : target.DrawingPath;
            SheetName = target == null ? "" : target.SheetName;
            IsUpdated = isUpdated;
            TemplatePath = templatePath ?? "";
            ErrorMessage = errorMessage ?? "";
        }

        public string DrawingPath { get; private set; }
        public string SheetName { get; private set; }
        public bool IsUpdated { get; private set; }
        public string TemplatePath { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
