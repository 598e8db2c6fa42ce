/*
 * Saves a free-placed drawing table and recreates it later. Read stores the anchor type, the row
 * and column counts, both stored and displayed cell text, and the anchored flag. When a template
 * folder is given, it also exports the table as a uniquely named .sldtbt file. If that export
 * fails, Read returns null, so the table is dropped and an error goes into context.Errors. Insert
 * builds a table from the template and the saved counts, moves it only when it is not anchored,
 * and rewrites the saved cell texts. TryGetGeneralTableAnchor reports the sheet's anchor position
 * in millimetres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks.RegularElements
{
    /// <summary>SOLIDWORKS access for free-placed drawing tables.</summary>
    internal static class RegularTableAccess
    {
        /// <summary>
        /// Extension given to each exported table template file.
        /// </summary>
        private const string TemplateExtension = ".sldtbt";

        public static RegularElementCandidate Read(global::SolidWorks.Interop.sldworks.TableAnnotation table,
            RegularElementReadContext context)
        {
            global::SolidWorks.Interop.sldworks.Annotation annotation = table.GetAnnotation();
            if (annotation == null)
            {
                return null;
            }

            RegularElementCandidate candidate =
                RegularElementReader.CreateCandidate(RegularElementKind.Table, annotation, context);
            candidate.Element.Table = CreateData(table);
            candidate.Element.Placement.AttachToTableAnchor = table.Anchored;
            // With an empty template folder, no export is tried and the candidate keeps no
            // template path.
            if (context.TemplateFolder.Length == 0)
            {
                return candidate;
            }
            candidate.TemporaryTemplatePath = ExportTemplate(table, context);
            // An empty path means the export failed; ExportTemplate has already logged
            // REGREAD-002, and null drops the table.
            return candidate.TemporaryTemplatePath.Length == 0 ? null : candidate;
        }

        private static RegularTableData CreateData(global::SolidWorks.Interop.sldworks.TableAnnotation table)
        {
            RegularTableData data = new RegularTableData
            {
                AnchorType = (int)table.AnchorType,
                RowCount = table.TotalRowCount,
                ColumnCount = table.TotalColumnCount
            };
            // Each row is read twice: Cells gets get_Text2 and DisplayedCells gets
            // get_DisplayedText2. For example, a 3-by-2 table gives three lists of two strings in
            // each collection.
            for (int row = 0; row < data.RowCount; row++)
            {
                data.Cells.Add(ReadRow(table, row, data.ColumnCount, false));
                data.DisplayedCells.Add(ReadRow(table, row, data.ColumnCount, true));
            }
            return data;
        }

        private static List<string> ReadRow(global::SolidWorks.Interop.sldworks.TableAnnotation table, int row,
            int columnCount, bool displayed)
        {
            List<string> cells = new List<string>();
            for (int cellColumn = 0; cellColumn < columnCount; cellColumn++)
            {
                // A COMException from either getter yields "" for that cell, so every row list has
                // exactly columnCount entries.
                string value = displayed
                    ? DrawingTableComAccess.ReadText(() => table.get_DisplayedText2(row, cellColumn, true))
                    : DrawingTableComAccess.ReadText(() => table.get_Text2(row, cellColumn, true));
                cells.Add(value);
            }
            return cells;
        }

        private static string ExportTemplate(global::SolidWorks.Interop.sldworks.TableAnnotation table,
            RegularElementReadContext context)
        {
            // The GUID in "N" format is 32 hex digits with no hyphens, so each export gets its own
            // file name in the folder.
            string path = Path.Combine(context.TemplateFolder, Guid.NewGuid().ToString("N") + TemplateExtension);
            // A COMException counts as false; the file must also exist on disk before the path is
            // accepted.
            bool saved = DrawingTableComAccess.Read(() => table.SaveAsTemplate(path), false);
            if (saved && File.Exists(path))
            {
                return path;
            }
            context.Errors.Add("[REGREAD-002] SolidWorks could not save a table on sheet '" + context.SheetName
                + "' as a template, so the table cannot be kept.");
            return "";
        }

        /// <summary>Places a saved-style table at the given sheet position.</summary>
        public static global::SolidWorks.Interop.sldworks.Annotation Insert(global::SolidWorks.Interop.sldworks.DrawingDoc drawing,
            RegularTableData data, string templatePath, bool attachToAnchor, double x, double y)
        {
            // The template supplies the table's style, while the anchor type and the row and
            // column counts come from the saved data.
            global::SolidWorks.Interop.sldworks.TableAnnotation inserted = drawing.InsertTableAnnotation2(
                attachToAnchor, x, y, data.AnchorType, templatePath, data.RowCount, data.ColumnCount);
            global::SolidWorks.Interop.sldworks.Annotation annotation =
                inserted == null ? null : inserted.GetAnnotation();
            if (annotation == null)
            {
                return null;
            }
            // Anchored tables keep the placement the anchor gives them; only free tables are moved
            // to x, y.
            if (!attachToAnchor)
            {
                annotation.SetPosition(x, y, 0);
            }
            // The saved text is written after creation, on top of whatever the template put in the
            // cells.
            WriteCells(inserted, data);
            return annotation;
        }

        /// <summary>The sheet's General Table anchor, or false when the sheet has none.</summary>
        public static bool TryGetGeneralTableAnchor(global::SolidWorks.Interop.sldworks.Sheet sheet,
            out double xMm, out double yMm)
        {
            xMm = 0;
            yMm = 0;
            try
            {
                // Anchor type 0 is taken as the General Table anchor; any COM failure
                // reports no anchor.
                global::SolidWorks.Interop.sldworks.TableAnchor anchor = sheet == null ? null : sheet.get_TableAnchor(0);
                double[] position = anchor == null ? null : anchor.Position as double[];
                if (position == null || position.Length < 2)
                {
                    return false;
                }
                // Multiplying by 1000 turns the position into the millimetres the out names
                // promise; for example, 0.21 becomes 210.
                xMm = position[0] * 1000;
                yMm = position[1] * 1000;
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        private static void WriteCells(global::SolidWorks.Interop.sldworks.TableAnnotation table, RegularTableData data)
        {
            // Clamping to the smaller of the saved and actual row counts, and later the column
            // counts, keeps a size mismatch from indexing past either side; a null row is treated
            // as empty.
            int rows = Math.Min(data.Cells.Count, table.TotalRowCount);
            for (int row = 0; row < rows; row++)
            {
                List<string> cells = data.Cells[row] ?? new List<string>();
                int columns = Math.Min(cells.Count, table.TotalColumnCount);
                for (int column = 0; column < columns; column++)
                {
                    string value = cells[column] ?? "";
                    // Only cells whose current text differs are written; the comparison is ordinal
                    // and treats null as "".
                    if (!string.Equals(table.get_Text2(row, column, true) ?? "", value, StringComparison.Ordinal))
                    {
                        table.set_Text2(row, column, true, value);
                    }
                }
            }
        }
    }
}
