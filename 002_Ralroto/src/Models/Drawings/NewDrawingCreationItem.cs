/*
 * A data record describing one drawing to create for a model, with its target name, existence
 * flags and chosen sheet template.
 */
namespace ralroto.Models.Drawings
{
    internal sealed class NewDrawingCreationItem
    {
        public string ModelPath { get; set; }
        public string DrawingName { get; set; }
        public bool ShouldCreate { get; set; }
        public bool DrawingExists { get; set; }
        public string SheetFormat { get; set; }
        public string SheetTemplateName { get; set; }
        public string SheetTemplatePath { get; set; }
    }
}
