/*
 * Keeps the open workbooks and object handles of one session. Workbook handles live in both
 * dictionaries, mapping to the document and to its XLWorkbook; other library objects get a handle
 * only in objects, created by Serialize. Create and Open return the workbook itself, and Serialize
 * later finds the handle AddDocument registered because its lookup compares references. A handle
 * checkpoint taken before an operation lets the new, unreturned handles be dropped afterward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClosedXML.Excel;
using ralroto.Models.Excel;

namespace ralroto.Services.Excel
{
    internal sealed class ExcelClosedXmlSession
    {
        readonly Dictionary<string, ExcelClosedXmlDocument> documents = new Dictionary<string, ExcelClosedXmlDocument>();
        readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public object Create(string worksheet) { ValidateCapacity(); return AddDocument(ExcelClosedXmlFiles.Create(worksheet)); }
        public object Open(string path, CancellationToken cancellationToken)
        {
            path = ExcelClosedXmlFiles.GetPath(path);
            // Opening a path that is already open returns the existing workbook instead of loading
            // a second copy.
            var existing = documents.FirstOrDefault(pair => ExcelClosedXmlFiles.IsSamePath(pair.Value.Path, path));
            if (existing.Key != null) return existing.Value.Workbook;
            ValidateCapacity(); return AddDocument(ExcelClosedXmlFiles.Open(path, cancellationToken));
        }
        /// <summary>
        /// At most 16 workbooks and 512 handles in total, workbook handles included.
        /// </summary>
        void ValidateCapacity() { if (documents.Count >= 16 || objects.Count >= 512) throw new ExcelClosedXmlException("The session limit was reached. Close workbooks or release object handles."); }
        object AddDocument(ExcelClosedXmlDocument document) { var handle = Guid.NewGuid().ToString("N"); objects.Add(handle, document.Workbook); documents.Add(handle, document); return document.Workbook; }
        public ExcelClosedXmlDocument GetDocument(string handle) { ExcelClosedXmlDocument document; if (!documents.TryGetValue(handle, out document)) throw new ExcelClosedXmlException("The workbook handle is unknown or closed."); return document; }
        public object GetObject(string handle) { object value; if (!objects.TryGetValue(handle, out value)) throw new ExcelClosedXmlException("The object handle is unknown, released or from another conversation."); return value; }
        public void Save(string handle, string path, bool overwrite, bool evaluateFormulas, CancellationToken cancellationToken)
        {
            // An empty path means saving back to the document's own path; the result is
            // canonicalized either way.
            var document = GetDocument(handle); path = ExcelClosedXmlFiles.GetPath(path.Length == 0 ? document.Path : path);
            // Keeps each path owned by at most one open document, so the path lookup in Open stays
            // unambiguous.
            if (documents.Any(pair => pair.Key != handle && ExcelClosedXmlFiles.IsSamePath(pair.Value.Path, path))) throw new ExcelClosedXmlException("The destination belongs to another open workbook. Close it before overwriting.");
            ExcelClosedXmlFiles.Save(document, path, overwrite, evaluateFormulas, cancellationToken);
        }
        public void Close(string handle, bool discardChanges)
        {
            // After the workbook is removed, objects is rebuilt from the remaining documents.
            // Closing any workbook therefore releases every non-workbook handle, including those
            // obtained from other workbooks.
            var document = GetDocument(handle); if (document.HasChanges && !discardChanges) throw new ExcelClosedXmlException("The workbook may have unsaved changes. Save it or specify discard_changes=true."); document.Dispose(); documents.Remove(handle); objects.Clear();
            foreach (var pair in documents) objects.Add(pair.Key, pair.Value.Workbook);
        }
        /// <summary>
        /// Workbook handles are refused here because removing them from objects alone would leave
        /// the document open.
        /// </summary>
        public void Release(string handle) { if (documents.ContainsKey(handle)) throw new ExcelClosedXmlException("Workbook handles must be closed with the close operation."); if (!objects.Remove(handle)) throw new ExcelClosedXmlException("The handle is unknown or already released."); }
        public void MarkChanged() { foreach (var document in documents.Values) document.HasChanges = true; }
        public HashSet<string> GetHandleCheckpoint() { return new HashSet<string>(objects.Keys); }
        /// <summary>
        /// Removes handles added since the checkpoint that are not workbook handles; keys are
        /// copied with ToArray because the dictionary cannot change while it is being enumerated.
        /// </summary>
        public void ReleaseUnreturnedHandles(HashSet<string> checkpoint) { foreach (string handle in objects.Keys.Where(handle => !checkpoint.Contains(handle) && !documents.ContainsKey(handle)).ToArray()) objects.Remove(handle); }
        /// <summary>
        /// Disposal errors are swallowed so that disposal is attempted for every document and both
        /// maps are cleared.
        /// </summary>
        public void Reset() { foreach (var document in documents.Values) { try { document.Dispose(); } catch (Exception) { } } objects.Clear(); documents.Clear(); }

        public object Serialize(object value)
        {
            // Scalars are returned as values and never receive a handle.
            object scalar; if (ExcelClosedXmlValues.TrySerializeScalar(value, out scalar)) return scalar;
            if (!ExcelClosedXmlValues.IsLibraryType(value.GetType()) && !(value is IEnumerable) &&
                !value.GetType().GetInterfaces().Any(ExcelClosedXmlValues.IsLibraryType))
                throw new ExcelClosedXmlException("The result cannot be exposed as a ClosedXML object.");

            // This is a linear scan by reference, so serializing the same object twice returns the
            // same handle without counting against the 512 limit again.
            string existingHandle = objects.FirstOrDefault(pair => pair.Value == value).Key;
            string handle;
            if (existingHandle != null) {
                handle = existingHandle;
            } else {
                if (objects.Count >= 512)
                    throw new ExcelClosedXmlException("Release unused handles before requesting more objects.");
                handle = Guid.NewGuid().ToString("N");
                objects.Add(handle, value);
            }
            return new Dictionary<string, object> {
                { "$xl_kind", "reference" }, { "handle", handle },
                { "type", GetTypeDescription(value) },
                { "enumerable", value is IEnumerable }
            };
        }

        static string GetTypeDescription(object value)
        {
            // Library interfaces are sorted ordinally because reflection does not guarantee
            // interface order, which keeps the description stable across calls.
            string[] names = value.GetType().GetInterfaces().Where(ExcelClosedXmlValues.IsLibraryType)
                .Select(type => type.ToString()).OrderBy(name => name, StringComparer.Ordinal).ToArray();
            if (names.Length > 0) return string.Join(", ", names);
            return value is IEnumerable ? "IEnumerable" : value.GetType().Name;
        }

        public Dictionary<string, object> GetStatus()
        {
            Dictionary<string, object> status = ExcelToolSelection.GetStatus();
            status["engine"] = "closedxml"; status["version"] = typeof(XLWorkbook).Assembly.GetName().Version.ToString();
            status["workbooks"] = documents.Select(pair => new Dictionary<string, object> { { "handle", pair.Key }, { "path", pair.Value.Path }, { "has_changes", pair.Value.HasChanges }, { "worksheets", pair.Value.Workbook.Worksheets.Select(sheet => (object)sheet.Name).ToArray() } }).ToArray();
            status["handle_count"] = objects.Count; return status;
        }
    }
}
