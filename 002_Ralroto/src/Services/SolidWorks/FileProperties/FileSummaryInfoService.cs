/*
 * Builds a report list of every catalog summary field with its current value, and applies set or
 * clear requests one field at a time, producing one change per requested name. A write is skipped
 * when the field already holds exactly the requested value; otherwise it is confirmed by reading
 * the field back. The type of a field is derived from its name alone.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.FileProperties
{
    /// <summary>
    /// Reads and writes the document's summary information fields through ModelDoc2.SummaryInfo.
    /// The field names and their indexes come from FilePropertyCatalog.
    /// </summary>
    internal sealed class FileSummaryInfoService
    {
        /// <summary>
        /// A null document gives an empty list. The order of the fields follows the catalog.
        /// </summary>
        public List<FilePropertyInfo> GetValues(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            List<FilePropertyInfo> values = new List<FilePropertyInfo>();
            if (document == null)
            {
                return values;
            }

            foreach (string name in FilePropertyCatalog.GetSummaryFieldNames())
            {
                values.Add(GetValue(document, name));
            }

            return values;
        }

        private static FilePropertyInfo GetValue(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string name)
        {
            string value = GetFieldValue(document, name);
            // Summary fields are given the same Value and ResolvedValue.
            return new FilePropertyInfo
            {
                Name = name,
                Type = GetFieldType(name),
                Value = value,
                ResolvedValue = value
            };
        }

        private static string GetFieldValue(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string name)
        {
            int index = FilePropertyCatalog.GetSummaryFieldValue(name);
            // A negative index, meaning the name is not in the catalog, and a null result from
            // SolidWorks both give "".
            return index < 0 ? "" : document.get_SummaryInfo(index) ?? "";
        }

        private static string GetFieldType(string name)
        {
            // The suffix check is ordinal and case-sensitive, so "created_date" is typed as a date
            // but "Created_Date" as text.
            return name.EndsWith("_date", StringComparison.Ordinal) ? "date" : "text";
        }

        public List<FilePropertyChange> SetValues(global::SolidWorks.Interop.sldworks.ModelDoc2 document, IEnumerable<FilePropertyItem> items)
        {
            List<FilePropertyChange> changes = new List<FilePropertyChange>();
            foreach (FilePropertyItem item in items)
            {
                changes.Add(SetValue(document, item.Name, item.Value, "updated"));
            }

            return changes;
        }

        /// <summary>
        /// Clearing is a write of "" reported with the status "cleared", using the same checks as a
        /// set.
        /// </summary>
        public List<FilePropertyChange> ClearValues(global::SolidWorks.Interop.sldworks.ModelDoc2 document, IEnumerable<string> names)
        {
            List<FilePropertyChange> changes = new List<FilePropertyChange>();
            foreach (string name in names)
            {
                changes.Add(SetValue(document, name, "", "cleared"));
            }

            return changes;
        }

        private static FilePropertyChange SetValue(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string name, string value, string status)
        {
            // Editability is checked first, so a field that the catalog does not mark as editable
            // fails without the document being touched.
            if (!FilePropertyCatalog.IsEditableSummaryField(name))
            {
                return CreateFailure(name, "[SUMMARYINFO-001] Summary information has no editable field '" + name + "'.");
            }

            // An exact ordinal match is reported as unchanged, with no message and no write.
            if (string.Equals(GetFieldValue(document, name), value, StringComparison.Ordinal))
            {
                return CreateChange(name, "unchanged", value);
            }

            document.set_SummaryInfo(FilePropertyCatalog.GetSummaryFieldValue(name), value);
            return GetWriteResult(document, name, value, status);
        }

        private static FilePropertyChange GetWriteResult(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string name, string value, string status)
        {
            string currentValue = GetFieldValue(document, name);
            // The value is read back after writing, because setting SummaryInfo gives no
            // result.
            return string.Equals(currentValue, value, StringComparison.Ordinal)
                ? CreateChange(name, status, currentValue)
                : CreateFailure(name, "[SUMMARYINFO-002] SolidWorks did not write the summary information field '" + name + "'.");
        }

        private static FilePropertyChange CreateChange(string name, string status, string value)
        {
            return new FilePropertyChange { Name = name, Value = value, Status = status };
        }

        private static FilePropertyChange CreateFailure(string name, string message)
        {
            FilePropertyChange change = CreateChange(name, "failed", "");
            change.Message = message;
            return change;
        }
    }
}
