/*
 * Finds the table annotations in a drawing by walking the views of every sheet that
 * DrawingSheetViewReader returns. Each table becomes a DrawingTableMatch carrying its sheet name,
 * view name, annotation name and type name. Find filters that full list with the request's sheet,
 * view and table predicates. FindSingle reduces the filtered list to one match, either by the
 * request's table index or by requiring exactly one match; otherwise it returns null with a coded
 * error text. Matches follow sheet order, then view order, then table order within a view, and
 * table_index counts against that order.
 */
namespace ralroto.Services.SolidWorks.Tables
{
    using System.Collections.Generic;
    using global::SolidWorks.Interop.sldworks;
    using ralroto.Models.Drawings;

    /// <summary>
    /// Finds drawing tables through COM by the views that own them.
    /// </summary>
    internal static class DrawingTableFinder
    {
        /// <summary>
        /// A match is kept only when all three request predicates accept it, and the kept matches
        /// keep the order FindAll produced.
        /// </summary>
        public static List<DrawingTableMatch> Find(DrawingDoc drawing, DrawingTableRequest request)
        {
            List<DrawingTableMatch> matches = new List<DrawingTableMatch>();
            // FindAll reads every table on every sheet before any filtering, so each call walks
            // the whole drawing through COM.
            foreach (DrawingTableMatch match in FindAll(drawing))
            {
                if (request.IsSheetMatched(match.SheetName)
                    && request.IsViewMatched(match.ViewName)
                    && request.IsTableMatched(match.Name, match.Type))
                {
                    matches.Add(match);
                }
            }

            return matches;
        }

        public static List<DrawingTableMatch> FindAll(DrawingDoc drawing)
        {
            List<DrawingTableMatch> matches = new List<DrawingTableMatch>();
            foreach (DrawingSheetViews sheet in DrawingSheetViewReader.GetSheets(drawing))
            {
                AddSheetTables(sheet, matches);
            }

            return matches;
        }

        private static void AddSheetTables(DrawingSheetViews sheet, List<DrawingTableMatch> matches)
        {
            foreach (View view in sheet.Views)
            {
                // The view name is read once per view and shared by all tables found in that view.
                string viewName = DrawingSheetViewReader.GetViewName(view);
                foreach (TableAnnotation table in GetTables(view))
                {
                    matches.Add(CreateMatch(table, sheet.Name, viewName, view));
                }
            }
        }

        /// <summary>
        /// The type code is read from the table with 0 passed as Read's default and is then turned
        /// into a name by DrawingElementTypeNames.
        /// </summary>
        private static DrawingTableMatch CreateMatch(TableAnnotation table, string sheetName, string viewName, View view)
        {
            return new DrawingTableMatch
            {
                Table = table,
                View = view,
                SheetName = sheetName,
                ViewName = viewName,
                Name = GetTableName(table),
                Type = DrawingElementTypeNames.GetTableTypeName(
                    DrawingTableComAccess.Read(delegate { return table.Type; }, 0)),
            };
        }

        /// <summary>
        /// Returns an empty list, never null, when the view yields no annotation array, and leaves
        /// out any element that is not a TableAnnotation.
        /// </summary>
        public static List<TableAnnotation> GetTables(View view)
        {
            List<TableAnnotation> tables = new List<TableAnnotation>();
            object[] annotations = DrawingTableComAccess.Read(delegate { return view.GetTableAnnotations() as object[]; }, null);
            if (annotations == null)
            {
                return tables;
            }

            foreach (object annotation in annotations)
            {
                TableAnnotation table = annotation as TableAnnotation;
                if (table != null)
                {
                    tables.Add(table);
                }
            }

            return tables;
        }

        /// <summary>
        /// Returns an empty string when no annotation object can be read for the table; otherwise
        /// returns the annotation's name as text.
        /// </summary>
        public static string GetTableName(TableAnnotation table)
        {
            Annotation annotation = DrawingTableComAccess.Read(table.GetAnnotation, null);
            if (annotation == null)
            {
                return "";
            }

            return DrawingTableComAccess.ReadText(delegate { return System.Convert.ToString(annotation.GetName()); });
        }

        /// <summary>
        /// error is empty whenever a match is returned. The checks run in a fixed order: no matches
        /// gives DRAWTABFIND-001 even when an index is given, and an index is applied before
        /// uniqueness is checked. For example, with three matches and table_index 1, the second
        /// match is returned; without an index, the same three give DRAWTABFIND-002.
        /// </summary>
        public static DrawingTableMatch FindSingle(DrawingDoc drawing, DrawingTableRequest request, out string error)
        {
            error = "";
            List<DrawingTableMatch> matches = Find(drawing, request);
            if (matches.Count == 0)
            {
                error = "[DRAWTABFIND-001] No drawing table matches the requested target.";
                return null;
            }

            if (request.TableIndex.HasValue)
            {
                return GetByIndex(matches, request.TableIndex.Value, out error);
            }

            if (matches.Count == 1)
            {
                return matches[0];
            }

            // With three matches the message starts "[DRAWTABFIND-002] 3 drawing tables match the
            // target." and ends with the numbered candidate list.
            error = "[DRAWTABFIND-002] " + matches.Count.ToString()
                + " drawing tables match the target. Narrow it with 'table_name', 'table_type', 'sheet_name' or 'table_index': "
                + GetCandidateList(matches);
            return null;
        }

        /// <summary>
        /// The index is zero-based and both ends are checked. For example, with two matches,
        /// indexes 0 and 1 succeed, while 2 or -1 return null with DRAWTABFIND-003 stating that 2
        /// tables match.
        /// </summary>
        private static DrawingTableMatch GetByIndex(List<DrawingTableMatch> matches, int index, out string error)
        {
            error = "";
            if (index >= 0 && index < matches.Count)
            {
                return matches[index];
            }

            error = "[DRAWTABFIND-003] Argument 'table_index' is out of range: " + matches.Count.ToString()
                + " table(s) match the target.";
            return null;
        }

        /// <summary>
        /// Numbers each candidate with its position in matches, which is the value table_index
        /// would need to pick it. Entries are joined with "; " and the list ends with a period, as
        /// in "0 = type 'name' on sheet 'sheet'; 1 = ...".
        /// </summary>
        private static string GetCandidateList(List<DrawingTableMatch> matches)
        {
            List<string> entries = new List<string>();
            for (int index = 0; index < matches.Count; index++)
            {
                DrawingTableMatch match = matches[index];
                entries.Add(index.ToString() + " = " + match.Type + " '" + match.Name + "' on sheet '" + match.SheetName + "'");
            }

            return string.Join("; ", entries.ToArray()) + ".";
        }
    }
}
