/*
 * Groups the views of a SolidWorks drawing by sheet. DrawingDoc.GetViews returns one array per
 * sheet, and each becomes a DrawingSheetViews. It holds the View objects, a name taken from the
 * group's first view, and the Sheet looked up by that name. Empty groups, and groups without
 * views, are dropped.
 */
#nullable enable

using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// One sheet's views. Sheet can be null when no name was read or the lookup failed.
    /// </summary>
    internal sealed class DrawingSheetViews
    {
        public DrawingSheetViews()
        {
            Views = new List<View>();
            // Ordinal comparison treats view names that differ only in case as distinct entries.
            IncompleteViewNames = new HashSet<string>(StringComparer.Ordinal);
        }

        public string Name { get; set; } = "";
        public Sheet? Sheet { get; set; }
        public List<View> Views { get; private set; }
        public HashSet<string> IncompleteViewNames { get; private set; }
    }

    internal static class DrawingSheetViewReader
    {
        public static List<DrawingSheetViews> GetSheets(DrawingDoc? drawing)
        {
            var result = new List<DrawingSheetViews>();
            if (drawing == null)
                return result;

            // A null drawing, or a result that is not an array, yields an empty list rather than
            // an error.
            var viewGroups = drawing.GetViews() as object[];
            if (viewGroups == null)
                return result;

            foreach (object rawGroup in viewGroups)
            {
                DrawingSheetViews? sheet = CreateSheet(drawing, rawGroup as object[]);
                if (sheet != null)
                    result.Add(sheet);
            }

            return result;
        }

        private static DrawingSheetViews? CreateSheet(DrawingDoc drawing, object[]? group)
        {
            if (group == null || group.Length == 0)
                return null;

            var sheet = new DrawingSheetViews();
            foreach (object rawView in group)
            {
                // Entries that are not View objects are skipped, and a group left with none
                // produces no sheet.
                var view = rawView as View;
                if (view != null)
                    sheet.Views.Add(view);
            }

            if (sheet.Views.Count == 0)
                return null;

            // In GetViews output, the first entry of each group is the sheet itself, so its name
            // is the sheet name passed to get_Sheet.
            sheet.Name = GetViewName(sheet.Views[0]);
            sheet.Sheet = GetSheet(drawing, sheet.Name);
            return sheet;
        }

        public static string GetViewName(View view)
        {
            try
            {
                // COM failures become an empty name, which makes GetSheet skip the lookup.
                return Convert.ToString(view.Name) ?? "";
            }
            catch (COMException)
            {
                return "";
            }
        }

        private static Sheet? GetSheet(DrawingDoc drawing, string sheetName)
        {
            if (sheetName.Length == 0)
                return null;

            try
            {
                return drawing.get_Sheet(sheetName) as Sheet;
            }
            catch (COMException)
            {
                return null;
            }
        }
    }
}
