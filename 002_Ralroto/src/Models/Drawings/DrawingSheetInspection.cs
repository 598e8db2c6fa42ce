/*
 * Holds what was read from one drawing sheet. Properties starts with case-insensitive keys, but
 * its public setter lets a caller swap in a map with a different comparer.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingSheetInspection
    {
        public DrawingSheetInspection()
        {
            Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public int FileNumber { get; set; }
        public string DrawingPath { get; set; }
        public string SheetName { get; set; }
        public string DraftingStandard { get; set; }
        public string SheetTemplatePath { get; set; }
        public DrawingSheetTemplateState TemplateState { get; set; }
        public IDictionary<string, string> Properties { get; set; }
    }
}
