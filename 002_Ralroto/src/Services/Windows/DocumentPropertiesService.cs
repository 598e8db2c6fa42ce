/*
 * Reads SolidWorks custom properties into flat rows, one per file, configuration and name. It
 * filters those rows, deletes them from documents, and pivots them into a DataTable grid.
 * GetPropertyMatrix stores a map from each grid row to its source rows in the table's
 * ExtendedProperties. GetMatrixProperties and UpdatePropertiesFromMatrix read that map, so they
 * only act on tables built by GetPropertyMatrix. NameConstructionService builds cell text for
 * selected table rows from name parts, with counter state reset on each Apply call.
 * DiagnosticWindowService makes random test models and reads a part's bounding box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ralroto.Models.Windows;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.Windows
{
    internal static class DocumentPropertiesService
    {
        /// <summary>
        /// Key under which GetPropertyMatrix stores the DataRow-to-source-cells dictionary. The two
        /// matrix readers look it up by the same key, so it must stay shared.
        /// </summary>
        private const string MatrixRowsKey = "DocumentPropertyRows";

        /// <summary>
        /// Opens the files in list order and collects their rows. A false from reportProgress stops
        /// the loop and returns what was gathered so far. A document that cannot be opened throws,
        /// and the caller gets no rows at all.
        /// </summary>
        public static List<DocumentPropertyRow> GetProperties(SldWorks application, IList<string> files, bool closeDocuments, Func<int, int, bool> reportProgress)
        {
            var rows = new List<DocumentPropertyRow>();
            for (int index = 0; index < files.Count; index++)
            {
                // The index is zero-based, so for three files the callback sees 0, 1 and 2, and
                // never 3 of 3.
                if (!reportProgress(index, files.Count))
                    break;

                string file = files[index];
                ModelDoc2 document = Forms.Main.AppServices.solid_get_model_doc_2(application, file);
                if (document == null)
                    throw new InvalidOperationException("[DOCPROP-001] A SolidWorks document could not be opened.");

                // The finally block closes the document even when reading its properties throws,
                // provided closeDocuments is set.
                try
                {
                    AddProperties(rows, document, file);
                }
                finally
                {
                    if (closeDocuments)
                        application.CloseDoc(file);
                }
            }
            return rows;
        }

        private static void AddProperties(List<DocumentPropertyRow> rows, ModelDoc2 document, string file)
        {
            // Document-level properties come first, marked by an empty configuration. Each named
            // configuration follows, and a null name array adds nothing.
            AddConfigurationProperties(rows, document, file, "");
            foreach (string configuration in (document.GetConfigurationNames() as string[]) ?? new string[0])
                AddConfigurationProperties(rows, document, file, configuration);
        }

        private static void AddConfigurationProperties(List<DocumentPropertyRow> rows, ModelDoc2 document, string file, string configuration)
        {
            // An empty configuration selects the document-level calls. Elsewhere in the service,
            // an empty Configuration likewise means a document-level row, for deleting and for
            // matrix captions.
            foreach (string name in (string.IsNullOrEmpty(configuration) ? document.GetCustomInfoNames() : document.GetCustomInfoNames2(configuration)) as string[] ?? new string[0])
            {
                // Null texts become "", so the emptiness filters in GetMatchingProperties treat a
                // missing text and an empty one alike.
                rows.Add(new DocumentPropertyRow
                {
                    FilePath = file,
                    Configuration = configuration,
                    Name = name,
                    Formula = string.IsNullOrEmpty(configuration) ? document.get_CustomInfo(name) ?? "" : document.get_CustomInfo2(configuration, name) ?? "",
                    Value = document.GetCustomInfoValue(configuration, name) ?? ""
                });
            }
        }

        /// <summary>
        /// The action string picks the filter, and an unknown action yields an empty list. Formula
        /// and Value keep rows whose field is null or empty. Extra keeps names absent from
        /// knownNames, and Selected keeps rows found in selected.
        /// </summary>
        public static List<DocumentPropertyRow> GetMatchingProperties(IEnumerable<DocumentPropertyRow> properties, string action, IList<DocumentPropertyRow> selected, IList<string> knownNames)
        {
            switch (action)
            {
                case "Formula":
                    return properties.Where(row => string.IsNullOrEmpty(row.Formula)).ToList();
                case "Value":
                    return properties.Where(row => string.IsNullOrEmpty(row.Value)).ToList();
                case "Extra":
                    return properties.Where(row => !knownNames.Contains(row.Name)).ToList();
                case "All":
                    return properties.ToList();
                case "Selected":
                    return properties.Where(selected.Contains).ToList();
                default:
                    return new List<DocumentPropertyRow>();
            }
        }

        /// <summary>
        /// Rows are grouped by FilePath with the default case-sensitive comparison, so each file is
        /// opened once and progress counts files, not rows. Non-part, non-assembly or missing files
        /// are skipped silently, and their rows are left out of the result.
        /// </summary>
        public static List<DocumentPropertyRow> DeleteProperties(SldWorks application, IList<DocumentPropertyRow> rows, bool closeDocuments, Func<int, int, bool> reportProgress)
        {
            var deleted = new List<DocumentPropertyRow>();
            var files = rows.GroupBy(row => row.FilePath).ToList();
            for (int fileIndex = 0; fileIndex < files.Count; fileIndex++)
            {
                if (!reportProgress(fileIndex, files.Count))
                    break;

                var group = files[fileIndex];
                if (!IsSupportedFile(group.Key) || !File.Exists(group.Key))
                    continue;

                ModelDoc2 document = Forms.Main.AppServices.solid_get_model_doc_2(application, group.Key);
                if (document == null)
                    throw new InvalidOperationException("[DOCPROP-002] A SolidWorks document could not be opened.");

                try
                {
                    DeleteDocumentProperties(document, group);
                    // A group's rows are added only after every delete and the save succeed. If a
                    // later file throws, the caller gets no list, although earlier files have
                    // already been saved.
                    deleted.AddRange(group);
                }
                finally
                {
                    if (closeDocuments)
                        application.CloseDoc(group.Key);
                }
            }
            return deleted;
        }

        /// <summary>
        /// A failed delete throws before Save2 runs, so deletions already made in that document are
        /// not saved by this call. Save2 returning anything but zero is treated as failure.
        /// </summary>
        private static void DeleteDocumentProperties(ModelDoc2 document, IEnumerable<DocumentPropertyRow> rows)
        {
            foreach (DocumentPropertyRow row in rows)
            {
                bool deleted = string.IsNullOrEmpty(row.Configuration)
                    ? document.DeleteCustomInfo(row.Name)
                    : document.DeleteCustomInfo2(row.Configuration, row.Name);
                if (!deleted)
                    throw new InvalidOperationException("[DOCPROP-003] SolidWorks did not delete a requested property.");
            }

            if (document.Save2(true) != 0)
                throw new InvalidOperationException("[DOCPROP-004] SolidWorks could not save the property changes.");
        }

        private static bool IsSupportedFile(string file)
        {
            // The comparison ignores case: "A.SLDPRT" is accepted, while ".slddrw" or a missing
            // extension is not.
            string extension = Path.GetExtension(file);
            return string.Equals(extension, ".sldprt", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".sldasm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The table has Directory and File name columns, then a Formula/Value pair for each
        /// distinct name and configuration, in first-seen order. Pair k sits at ordinals 2+2k and
        /// 3+2k. For example, rows (Mass, ""), (Mass, Default) and (Mass, "") give Formula0/Value0
        /// captioned "Mass" and Formula1/Value1 captioned "Default: Mass".
        /// </summary>
        public static DataTable GetPropertyMatrix(IList<DocumentPropertyRow> properties)
        {
            var table = new DataTable();
            table.Columns.Add("Directory");
            table.Columns.Add("File name");

            // A null configuration counts as "", so it merges with document-level rows.
            // AddPropertyMatrixRow must apply the same rule when it matches columns.
            List<DocumentPropertyRow> columns = properties
                .GroupBy(row => new { Name = row.Name, Configuration = row.Configuration ?? "" })
                .Select(group => group.First())
                .ToList();

            for (int index = 0; index < columns.Count; index++)
            {
                DocumentPropertyRow row = columns[index];
                string caption = string.IsNullOrEmpty(row.Configuration) ? row.Name : row.Configuration + ": " + row.Name;
                table.Columns.Add("Formula" + index).Caption = caption;
                table.Columns.Add("Value" + index).Caption = caption + " (value)";
            }

            // Each DataRow is mapped to an array parallel to the table's columns. This map is how
            // later edits find their source objects.
            var sourceRows = new Dictionary<DataRow, DocumentPropertyRow[]>();
            table.ExtendedProperties[MatrixRowsKey] = sourceRows;
            // Paths are grouped case-insensitively, so "C:\A.sldprt" and "c:\a.SLDPRT" share one
            // grid row.
            foreach (IGrouping<string, DocumentPropertyRow> group in properties.GroupBy(row => row.FilePath, StringComparer.OrdinalIgnoreCase))
                AddPropertyMatrixRow(table, group, columns, sourceRows);

            return table;
        }

        private static void AddPropertyMatrixRow(DataTable table, IGrouping<string, DocumentPropertyRow> group, List<DocumentPropertyRow> columns, Dictionary<DataRow, DocumentPropertyRow[]> sourceRows)
        {
            DataRow row = table.NewRow();
            row[0] = Path.GetDirectoryName(group.Key);
            row[1] = Path.GetFileName(group.Key);
            // Entries 0 and 1 stay null, and both cells of a pair point to the same property. If
            // one file holds two rows with the same name and configuration, the later one
            // overwrites the earlier.
            var cells = new DocumentPropertyRow[table.Columns.Count];
            foreach (DocumentPropertyRow property in group)
            {
                // FindIndex always succeeds because the columns were built from the same rows with
                // the same null-to-empty rule. For example, index 1 maps to columns 4 and 5.
                int column = 2 + 2 * columns.FindIndex(candidate => candidate.Name == property.Name && (candidate.Configuration ?? "") == (property.Configuration ?? ""));
                row[column] = property.Formula ?? "";
                row[column + 1] = property.Value ?? "";
                cells[column] = property;
                cells[column + 1] = property;
            }
            table.Rows.Add(row);
            sourceRows.Add(row, cells);
        }

        /// <summary>
        /// Returns the source rows behind a grid cell. The result is empty for a foreign table, a
        /// row added after the build, a blank or unknown column, or a cell with no property. A
        /// Directory or File name cell returns every property of that file.
        /// </summary>
        public static List<DocumentPropertyRow> GetMatrixProperties(DataRow row, string columnName)
        {
            if (!(row?.Table.ExtendedProperties[MatrixRowsKey] is Dictionary<DataRow, DocumentPropertyRow[]> sourceRows) ||
                !sourceRows.TryGetValue(row, out DocumentPropertyRow[] sourceCells) || string.IsNullOrEmpty(columnName))
                return new List<DocumentPropertyRow>();

            DataColumn column = row.Table.Columns[columnName];
            if (column == null)
                return new List<DocumentPropertyRow>();
            if (column.Ordinal < 2)
                return sourceCells.Where(property => property != null).Distinct().ToList();

            DocumentPropertyRow property = sourceCells[column.Ordinal];
            return property == null ? new List<DocumentPropertyRow>() : new List<DocumentPropertyRow> { property };
        }

        /// <summary>
        /// Copies edited grid text back into the shared DocumentPropertyRow objects only; nothing
        /// is written to SolidWorks here. Deleted rows are skipped because reading a deleted
        /// DataRow's values throws.
        /// </summary>
        public static void UpdatePropertiesFromMatrix(DataTable table)
        {
            if (!(table?.ExtendedProperties[MatrixRowsKey] is Dictionary<DataRow, DocumentPropertyRow[]> sourceRows))
                return;

            foreach (var pair in sourceRows)
            {
                if (pair.Key.RowState == DataRowState.Deleted)
                    continue;

                // The loop steps by two from each Formula cell and reads the Value cell beside it.
                // Convert.ToString turns DBNull into "".
                for (int column = 2; column < pair.Value.Length; column += 2)
                {
                    DocumentPropertyRow property = pair.Value[column];
                    if (property == null)
                        continue;
                    property.Formula = Convert.ToString(pair.Key[column]);
                    property.Value = Convert.ToString(pair.Key[column + 1]);
                }
            }
        }
    }

    /// <summary>
    /// Counter state lives on the instance and is reset at the start of each Apply call.
    /// </summary>
    internal sealed class NameConstructionService
    {
        /// <summary>
        /// Number of selected rows handled so far, used as the counter offset. It is lowered when a
        /// per-file counter reuses a number.
        /// </summary>
        private int changedRowCount;
        /// <summary>
        /// Counter number already given to each path plus file_number key.
        /// </summary>
        private readonly Dictionary<string, int> fileCounters = new Dictionary<string, int>();

        /// <summary>
        /// All counter starts are checked before anything is written, so one bad start writes
        /// nothing. Every selected row advances the count, even when its existing value is kept and
        /// nothing is written.
        /// </summary>
        public void Apply(IList<WindowTableRow> rows, IList<NamePart> parts, int targetColumn, bool replaceExisting, Action<int, int, string> writeValue)
        {
            if (rows == null)
                throw new ArgumentNullException(nameof(rows));
            if (parts == null)
                throw new ArgumentNullException(nameof(parts));

            foreach (NamePart part in parts)
            {
                if (!int.TryParse(part.CounterStart, out _))
                    throw new ArgumentException("The counter must be an integer.");
            }

            changedRowCount = 0;
            fileCounters.Clear();
            foreach (WindowTableRow row in rows)
            {
                if (!row.IsSelected)
                    continue;

                var result = new System.Text.StringBuilder();
                foreach (NamePart part in parts)
                    result.Append(GetPart(row, rows, part, targetColumn));

                if (replaceExisting || row.GetValue(targetColumn).Length == 0)
                {
                    writeValue(row.Index, targetColumn, result.ToString());
                    // Keeps the row's in-memory copy in step with what writeValue received.
                    row.Values[targetColumn] = result.ToString();
                }
                changedRowCount++;
            }
        }

        /// <summary>
        /// Column returns the row's cell, and Counter returns the next number. OutsideConfiguration
        /// returns the target cell of the row with the same path and file name in the outside
        /// configuration, or part.Text if there is none. Any other kind returns its text or "".
        /// </summary>
        private string GetPart(WindowTableRow row, IList<WindowTableRow> rows, NamePart part, int targetColumn)
        {
            switch (part.Kind)
            {
                case NamePartKind.Column:
                    return row.GetValue(part.Column);
                case NamePartKind.Counter:
                    return GetCounter(row, part);
                case NamePartKind.OutsideConfiguration:
                    // If that outside row comes later in the list, its value is read before this
                    // Apply rebuilds it.
                    WindowTableRow outside = rows.FirstOrDefault(candidate => candidate.Model.name_config == Resources.Globalization.OutsideConfiguration && candidate.Model.path + candidate.Model.file_name == row.Model.path + row.Model.file_name);
                    return outside == null ? part.Text : outside.GetValue(targetColumn);
                default:
                    return part.Text ?? "";
            }
        }

        /// <summary>
        /// The counter is the start plus the count of rows handled so far. With CountByFile, a
        /// repeated key reuses its number and undoes the increment. Start "1" with rows A, A, B
        /// gives 1, 1, 2.
        /// </summary>
        private string GetCounter(WindowTableRow row, NamePart part)
        {
            int counter = int.Parse(part.CounterStart, System.Globalization.CultureInfo.CurrentCulture) + changedRowCount;
            if (part.CountByFile)
            {
                string key = row.Model.path + row.Model.file_number;
                if (fileCounters.TryGetValue(key, out int existing))
                {
                    counter = existing;
                    changedRowCount--;
                }
                else
                {
                    fileCounters.Add(key, counter);
                }
            }
            // Padding matches the width of the start text, so "007" yields 007, 008 and so on.
            // Longer numbers are not cut, so "09" reaching 100 gives "100".
            return counter.ToString(System.Globalization.CultureInfo.CurrentCulture).PadLeft(part.CounterStart.Length, '0');
        }

        /// <summary>
        /// Uses case-sensitive ordinal replacement on selected rows only, and a null replacement
        /// deletes the match. Unlike Apply, it does not update row.Values.
        /// </summary>
        public static void Replace(IList<WindowTableRow> rows, int column, string search, string replacement, Action<int, int, string> writeValue)
        {
            if (string.IsNullOrEmpty(search))
                throw new ArgumentException("Enter the text to replace.");
            foreach (WindowTableRow row in rows)
            {
                if (row.IsSelected)
                    writeValue(row.Index, column, row.GetValue(column).Replace(search, replacement ?? ""));
            }
        }

        /// <summary>
        /// Removes the given counts from each end, and a null value is treated as "". The sum is
        /// taken as long so two large counts cannot overflow. For example, "ABCDEF" with 1 and 2
        /// gives "BCD", and counts covering the whole length give "".
        /// </summary>
        public static string TrimEnds(string value, int fromStart, int fromEnd)
        {
            // The exception names fromStart even when only fromEnd is negative.
            if (fromStart < 0 || fromEnd < 0)
                throw new ArgumentOutOfRangeException(nameof(fromStart), "Character counts must not be negative.");

            value = value ?? "";
            if ((long)fromStart + fromEnd >= value.Length)
                return "";
            return value.Substring(fromStart, value.Length - fromStart - fromEnd);
        }

        public static void Trim(IList<WindowTableRow> rows, int column, int fromStart, int fromEnd, Action<int, int, string> writeValue)
        {
            foreach (WindowTableRow row in rows)
            {
                if (row.IsSelected)
                    writeValue(row.Index, column, TrimEnds(row.GetValue(column), fromStart, fromEnd));
            }
        }
    }

    internal static class DiagnosticWindowService
    {
        public static List<Models.SWModelsData> CreateModels(int count)
        {
            // Counts from 0 to 100000 are accepted, and 0 returns an empty list.
            if (count < 0 || count > 100000)
                throw new ArgumentOutOfRangeException(nameof(count));

            var rows = new List<Models.SWModelsData>();
            // One time-seeded Random is shared by all models so each row gets different values.
            var random = new Random();
            for (int index = 0; index < count; index++)
            {
                Models.SWModelsData model = CreateDebugModel(index, random);
                SetDebugRowColors(model, random);
                rows.Add(model);
            }
            return rows;
        }

        private static Models.SWModelsData CreateDebugModel(int index, Random rnd)
        {
            // Even indexes become parts and odd ones assemblies. file_number equals the index, so
            // every model gets its own per-file counter key.
            string extension = index % 2 == 0 ? ".SLDPRT" : ".SLDASM";
            string name = "part - " + index;
            var model = new Models.SWModelsData
            {
                path = "\\D:\\test",
                file_name = name,
                file_name_first_load = name + extension,
                name_config = Resources.Globalization.OutsideConfiguration,
                description = "part",
                thickness = rnd.Next(0, 9000).ToString(),
                width = rnd.Next(0, 9000).ToString(),
                length = rnd.Next(0, 9000).ToString(),
                autor = "Somebody",
                checker = "Somebody",
                approver = "Somebody",
                date = rnd.Next(0, 31) + "." + rnd.Next(0, 12) + "." + rnd.Next(0, 99),
                material = "material" + rnd.Next(0, 9),
                weight = rnd.Next(0, 10000) + "." + rnd.Next(0, 10),
                AssemblyQuantity = rnd.Next(0, 9),
                file_number = index
            };
            model.RebuildParameters();
            return model;
        }

        /// <summary>
        /// Every model gets mark 0 in red. On about half the draws, rnd.Next(0, 2) returns 0, and
        /// mark 1 then gets a random color from the list.
        /// </summary>
        private static void SetDebugRowColors(Models.SWModelsData data, Random rnd)
        {
            if (data == null)
                return;
            data.SetMark(0, System.Drawing.Color.Red, "");
            if (rnd.Next(0, 2) != 0)
                return;
            var colors = new[] { System.Drawing.Color.Red, System.Drawing.Color.Pink, System.Drawing.Color.Moccasin, System.Drawing.Color.Green, System.Drawing.Color.Gray, System.Drawing.Color.Yellow, System.Drawing.Color.LightPink, System.Drawing.Color.Olive, System.Drawing.Color.OrangeRed, System.Drawing.Color.Orange };
            data.SetMark(1, colors[rnd.Next(0, colors.Length)], "");
        }

        /// <summary>
        /// Throws unless the document is a part. The GetPartBox result becomes an empty array when
        /// it is not a double array.
        /// </summary>
        public static double[] GetPartBounds(ModelDoc2 document)
        {
            if (!(document is PartDoc part))
                throw new InvalidOperationException("[DIAGWIN-001] The active document must be a part.");
            return part.GetPartBox(true) as double[] ?? new double[0];
        }
    }
}
