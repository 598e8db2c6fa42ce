/*
 * Derives a display name for a regular element from the text it shows. For a note that is the
 * displayed text, falling back to the raw text. For a surface finish it is the non-blank texts
 * joined by spaces. For a table it is the first non-blank displayed cell. GetDefaultName flattens
 * line breaks to spaces and caps the result at 60 characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;

namespace ralroto.Services.Drawings
{
    internal static class RegularElementNaming
    {
        private const int MaximumNameLength = 60;

        public static string GetDefaultName(RegularElement element)
        {
            // Environment.NewLine is replaced before a bare '\n', so a CRLF pair becomes a single
            // space instead of leaving a stray '\r' behind.
            var text = GetPreviewText(element)
                .Replace(Environment.NewLine, " ")
                .Replace('\n', ' ')
                .Trim();

            // Longer text keeps its first 59 characters, loses trailing spaces and gets an
            // ellipsis, so a 75-character preview becomes at most 60 characters.
            return text.Length <= MaximumNameLength
                ? text
                : text.Substring(0, MaximumNameLength - 1).TrimEnd() + "…";
        }

        public static string GetPreviewText(RegularElement element)
        {
            if (element == null)
            {
                return "";
            }

            if (element.Kind == RegularElementKind.Note)
            {
                return GetNoteText(element.Note);
            }

            if (element.Kind == RegularElementKind.SurfaceFinish)
            {
                return GetSurfaceFinishText(element.SurfaceFinish);
            }

            return GetTableText(element.Table);
        }

        private static string GetNoteText(RegularNoteData note)
        {
            if (note == null)
            {
                return "";
            }

            var displayed = (note.DisplayText ?? "").Trim();
            return displayed.Length > 0 ? displayed : (note.Text ?? "").Trim();
        }

        private static string GetSurfaceFinishText(RegularSurfaceFinishData symbol)
        {
            if (symbol == null || symbol.Texts == null)
            {
                return "";
            }

            var texts = symbol.Texts.Where(text => !string.IsNullOrWhiteSpace(text)).Select(text => text.Trim());
            return string.Join(" ", texts);
        }

        private static string GetTableText(RegularTableData table)
        {
            if (table == null)
            {
                return "";
            }

            // Cells are scanned row by row, left to right, with null rows skipped. A table whose
            // first row is empty is therefore named after the first filled cell found further
            // down.
            var first = from row in table.DisplayedCells ?? new List<List<string>>()
                        from cell in row ?? new List<string>()
                        where !string.IsNullOrWhiteSpace(cell)
                        select cell;
            return (first.FirstOrDefault() ?? "").Trim();
        }
    }
}
