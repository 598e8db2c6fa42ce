/*
 * Collects path strings found in one folder, sorted into templates, standards and per-format sheet
 * formats, plus warnings and a truncation flag.
 */
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingResourceFolderScan
    {
        public DrawingResourceFolderScan()
        {
            DocumentTemplates = new List<string>();
            DraftingStandards = new List<string>();
            SheetFormats = new Dictionary<DrawingSheetFormat, List<string>>();
            UnclassifiedSheetFormats = new List<string>();
            Warnings = new List<string>();

            // Seeding one empty list per format lets callers index SheetFormats for any format
            // from GetFormats without a missing-key check; if GetFormats yields the same format
            // twice, Dictionary.Add throws ArgumentException.
            foreach (DrawingSheetFormat format in DrawingResourceSettings.GetFormats())
            {
                SheetFormats.Add(format, new List<string>());
            }
        }

        public string FolderPath { get; set; }
        public bool IsTruncated { get; set; }
        public List<string> Warnings { get; private set; }
        public List<string> DocumentTemplates { get; private set; }
        public List<string> DraftingStandards { get; private set; }
        public Dictionary<DrawingSheetFormat, List<string>> SheetFormats { get; private set; }
        public List<string> UnclassifiedSheetFormats { get; private set; }
    }
}
