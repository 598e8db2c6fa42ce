/*
 * Decides whether a regular element about to be saved matches one that already exists. A match
 * needs the same kind, an equal text key of the content and the same place on the sheet.
 * GetContentKey builds that key from the note text, from the surface finish type and texts, or
 * from the table cells, trimming each piece so surrounding spaces do not matter. FindDuplicate
 * returns the first matching candidate, or null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;

namespace ralroto.Services.Drawings
{
    internal static class RegularElementDuplicateMatcher
    {
        public const double PositionToleranceMm = 0.5;
        /// <summary>
        /// Separators between cells and rows keep cells "ab","c" and cells "a","bc" from producing
        /// the same key.
        /// </summary>
        private const char CellSeparator = '\u001F';
        private const char RowSeparator = '\u001E';

        public static RegularElementCandidate FindDuplicate(
            RegularElement element,
            double xMm,
            double yMm,
            IEnumerable<RegularElementCandidate> existing)
        {
            if (element == null || existing == null)
            {
                return null;
            }

            // The new element's key is built once. Each candidate's key is built during its
            // comparison, in list order, until the first match is found.
            var contentKey = GetContentKey(element);
            return existing.FirstOrDefault(candidate => candidate != null &&
                candidate.Element != null &&
                candidate.Element.Kind == element.Kind &&
                string.Equals(GetContentKey(candidate.Element), contentKey, StringComparison.Ordinal) &&
                IsSamePlace(element, xMm, yMm, candidate));
        }

        private static bool IsSamePlace(
            RegularElement element, double xMm, double yMm, RegularElementCandidate candidate)
        {
            // Two tables that both attach to the table anchor match regardless of their
            // coordinates. Every other pair must lie within 0.5 mm on both axes.
            if (element.Kind == RegularElementKind.Table &&
                element.Placement.AttachToTableAnchor &&
                candidate.Element.Placement.AttachToTableAnchor)
            {
                return true;
            }

            // Example: a candidate at (100.0, 50.4) matches a point at (100.3, 50.0) because the
            // differences 0.3 and 0.4 are both at most 0.5. A candidate at (100.6, 50.0) would not
            // match.
            return Math.Abs(candidate.PositionXMm - xMm) <= PositionToleranceMm &&
                Math.Abs(candidate.PositionYMm - yMm) <= PositionToleranceMm;
        }

        public static string GetContentKey(RegularElement element)
        {
            if (element == null)
            {
                return "";
            }

            if (element.Kind == RegularElementKind.Note)
            {
                return element.Note == null ? "" : (element.Note.Text ?? "").Trim();
            }

            if (element.Kind == RegularElementKind.SurfaceFinish)
            {
                return GetSurfaceFinishKey(element.SurfaceFinish);
            }

            // Every kind other than Note and SurfaceFinish is keyed as a table. A null element or
            // missing data gives an empty key, so two such elements of the same kind compare as
            // equal.
            return GetTableKey(element.Table);
        }

        private static string GetSurfaceFinishKey(RegularSurfaceFinishData symbol)
        {
            if (symbol == null)
            {
                return "";
            }

            var texts = (symbol.Texts ?? new List<string>()).Select(text => (text ?? "").Trim());
            // The symbol type leads the key, so two symbols with the same texts but different
            // types do not match.
            return symbol.SymbolType.ToString() + RowSeparator + string.Join(
                CellSeparator.ToString(), texts);
        }

        private static string GetTableKey(RegularTableData table)
        {
            if (table == null || table.Cells == null)
            {
                return "";
            }

            var rows = table.Cells.Select(row => string.Join(
                CellSeparator.ToString(),
                (row ?? new List<string>()).Select(cell => (cell ?? "").Trim())));
            return string.Join(RowSeparator.ToString(), rows);
        }
    }
}
