/*
 * Walks the matched sheets and views of a drawing and produces font usage entries. An annotation
 * gives one entry per distinct font and document-font flag. A table gives one entry for its own
 * format plus one per cell that has a font. Table annotations are left out of the annotation pass
 * so that the table pass, which has cell detail, counts them. It also reads the document's default
 * text format for each named setting, and lists the installed font family names. COM reads go
 * through DrawingTableComAccess with fallback values.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingFontUsageReader
    {
        /// <summary>
        /// Cell entries carry this type so that aggregated sources keep cell fonts apart from
        /// whole-table fonts.
        /// </summary>
        public const string TableCellType = "table_cell";

        /// <summary>
        /// Must equal what GetTypeName returns for table annotations, or tables would be counted in
        /// both passes.
        /// </summary>
        private static readonly string TableType = DrawingElementTypeNames.GetAnnotationTypeName((int)swAnnotationType_e.swTableAnnotation);

        /// <summary>
        /// The sheet filter is applied here and the view filter inside AddViewEntries. Entries come
        /// out by sheet, then view, then annotations before tables.
        /// </summary>
        public static List<DrawingFontUsageEntry> Read(IEnumerable<DrawingSheetViews> sheets, DrawingContentRequest request)
        {
            var entries = new List<DrawingFontUsageEntry>();
            foreach (DrawingSheetViews sheet in sheets)
            {
                if (!request.IsSheetMatched(sheet.Name))
                {
                    continue;
                }

                foreach (View view in sheet.Views)
                {
                    AddViewEntries(sheet, view, request, entries);
                }
            }

            return entries;
        }

        private static void AddViewEntries(DrawingSheetViews sheet, View view, DrawingContentRequest request, List<DrawingFontUsageEntry> entries)
        {
            string viewName = DrawingSheetViewReader.GetViewName(view);
            if (!request.IsViewMatched(viewName))
            {
                return;
            }

            foreach (Annotation annotation in DrawingAnnotationContentReader.GetAnnotations(sheet, view))
            {
                string type = DrawingAnnotationContentReader.GetTypeName(annotation);
                // Tables are skipped here because AddTableEntries below reads them with row and
                // column detail. Without this skip each table would be counted twice.
                if (type == TableType)
                {
                    continue;
                }

                AddAnnotationEntries(annotation, sheet.Name, viewName, type, entries);
            }

            foreach (TableAnnotation table in DrawingTableContentReader.GetTables(view))
            {
                AddTableEntries(table, sheet.Name, viewName, entries);
            }
        }

        /// <summary>
        /// Example: runs Arial(doc), Arial(doc), Arial(not doc), Tahoma(doc) give three entries.
        /// All three share one item, which is built lazily, so annotation content is read only when
        /// at least one run yields an entry.
        /// </summary>
        private static void AddAnnotationEntries(Annotation annotation, string sheetName, string viewName, string type, List<DrawingFontUsageEntry> entries)
        {
            int formatCount = GetInt(annotation.GetTextFormatCount);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            DrawingFontItem item = null;
            for (int index = 0; index < formatCount; index++)
            {
                string fontName = GetRunFontName(annotation, index);
                // Runs whose face name could not be read add nothing.
                if (fontName.Length == 0)
                {
                    continue;
                }

                // The lambda captures a copy of the index rather than the for loop's variable.
                int runIndex = index;
                bool useDocumentFont = GetBool(() => annotation.GetUseDocTextFormat(runIndex));
                // The bool prints as "True" or "False", giving keys such as "Arial|True". Because
                // seen ignores case, "ARIAL|True" counts as a duplicate of it.
                string sourceKey = fontName + "|" + useDocumentFont;
                if (!seen.Add(sourceKey))
                {
                    continue;
                }

                if (item == null)
                {
                    item = CreateAnnotationItem(annotation, sheetName, viewName, type);
                }

                entries.Add(CreateEntry(type, fontName, useDocumentFont, item));
            }
        }

        private static string GetRunFontName(Annotation annotation, int index)
        {
            // The as cast makes a format of any other type behave like a missing one, which yields
            // an empty name.
            TextFormat format = DrawingTableComAccess.Read<TextFormat>(() => annotation.GetTextFormat(index) as TextFormat, null);
            return format == null ? "" : DrawingTableComAccess.ReadText(() => format.TypeFaceName);
        }

        private static DrawingFontItem CreateAnnotationItem(Annotation annotation, string sheetName, string viewName, string type)
        {
            DrawingAnnotationContent content = DrawingAnnotationContentReader.CreateContent(annotation, sheetName, viewName, type);
            return new DrawingFontItem
            {
                SheetName = sheetName,
                ViewName = viewName,
                Type = type,
                Name = content.Name,
                Text = content.Text
            };
        }

        /// <summary>
        /// A table with 3 rows and 4 columns yields up to 13 entries: one for the table itself,
        /// with its title as text, and up to 12 for cells. If the counts fall back to 0, only the
        /// table-level entry can be added.
        /// </summary>
        private static void AddTableEntries(TableAnnotation table, string sheetName, string viewName, List<DrawingFontUsageEntry> entries)
        {
            string tableName = DrawingTableContentReader.GetTableName(table);
            DrawingFontItem tableItem = CreateTableItem(sheetName, viewName, TableType, tableName);
            tableItem.Text = DrawingTableComAccess.ReadText(() => table.Title);
            AddFormatEntry(entries, DrawingTableFormatReader.ReadTableFormat(table), tableItem);

            int rowCount = DrawingTableComAccess.Read(() => table.RowCount, 0);
            int columnCount = DrawingTableComAccess.Read(() => table.ColumnCount, 0);
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    // Each cell gets its own item because row, column and text differ per cell,
                    // unlike annotation runs, which share one item.
                    DrawingFontItem cellItem = CreateTableItem(sheetName, viewName, TableCellType, tableName);
                    AddCellEntry(table, row, column, entries, cellItem);
                }
            }
        }

        private static void AddCellEntry(TableAnnotation table, int row, int column, List<DrawingFontUsageEntry> entries, DrawingFontItem item)
        {
            item.Row = row;
            item.Column = column;
            // Uses the displayed text, which is what appears on the sheet.
            item.Text = DrawingTableComAccess.ReadText(() => table.get_DisplayedText(row, column));
            AddFormatEntry(entries, DrawingTableFormatReader.ReadCellFormat(table, row, column), item);
        }

        private static DrawingFontItem CreateTableItem(string sheetName, string viewName, string type, string tableName)
        {
            return new DrawingFontItem
            {
                SheetName = sheetName,
                ViewName = viewName,
                Type = type,
                Name = tableName,
                TableName = tableName,
                Text = ""
            };
        }

        private static void AddFormatEntry(List<DrawingFontUsageEntry> entries, DrawingTableTextFormat format, DrawingFontItem item)
        {
            // Formats without a font name produce no entry, so blank cells with no face name are
            // not counted.
            if (format.FontName.Length == 0)
            {
                return;
            }

            entries.Add(CreateEntry(item.Type, format.FontName, format.UseDocumentFont, item));
        }

        private static DrawingFontUsageEntry CreateEntry(string type, string fontName, bool useDocumentFont, DrawingFontItem item)
        {
            return new DrawingFontUsageEntry
            {
                Type = type,
                FontName = fontName,
                UseDocumentFont = useDocumentFont,
                Item = item
            };
        }

        /// <summary>
        /// A null document or extension gives an empty list. Settings whose format cannot be read
        /// are left out, so the result can hold fewer than 29 entries. The ones it holds stay in
        /// settings order.
        /// </summary>
        public static List<DrawingDocumentFont> ReadDocumentFonts(ModelDoc2 document)
        {
            var result = new List<DrawingDocumentFont>();
            ModelDocExtension extension = document == null ? null : document.Extension;
            if (extension == null)
            {
                return result;
            }

            foreach (var setting in DrawingDocumentFontSettings.GetSettings())
            {
                TextFormat format = ReadDocumentFormat(extension, setting.Value);
                if (format != null)
                {
                    result.Add(new DrawingDocumentFont
                    {
                        Setting = setting.Key,
                        Format = DrawingTableFormatReader.CreateFormat(format)
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// A COMException becomes null so that one failing preference does not stop the remaining
        /// settings. Other exceptions propagate.
        /// </summary>
        private static TextFormat ReadDocumentFormat(ModelDocExtension extension, swUserPreferenceTextFormat_e key)
        {
            try
            {
                return extension.GetUserPreferenceTextFormat((int)key, (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// The case-insensitive set suits the aggregator's isInstalled callback, for example
        /// through names.Contains. The font collection is disposed once its family names have been
        /// copied.
        /// </summary>
        public static HashSet<string> GetInstalledFontNames()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var fonts = new InstalledFontCollection())
            {
                foreach (System.Drawing.FontFamily family in fonts.Families)
                {
                    names.Add(family.Name);
                }
            }

            return names;
        }

        /// <summary>
        /// A failed read of an integer falls back to 0, which for a format count means no runs are
        /// visited.
        /// </summary>
        private static int GetInt(Func<int> read)
        {
            return DrawingTableComAccess.Read(read, 0);
        }

        /// <summary>
        /// A failed read of a bool falls back to false, so a run counts as not using the document
        /// font.
        /// </summary>
        private static bool GetBool(Func<bool> read)
        {
            return DrawingTableComAccess.Read(read, false);
        }
    }
}
