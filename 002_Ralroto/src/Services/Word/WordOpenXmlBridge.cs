/*
 * Keeps a per-session set of Word documents as in-memory Open XML package bytes keyed by handle,
 * and runs JSON-style requests against them. Execute sends "batch" requests to ExecuteBatch, which
 * runs actions in order and stops at the first failure; all other requests go to ExecuteAction.
 * ExecuteAction handles status, create, open, close and save itself. Any other operation opens the
 * stored bytes as a package in ExecuteInPackage and dispatches through ExecutePackageAction and
 * ExecutePartAction. A write replaces a document's bytes and bumps its revision only after every
 * size check passes. Open documents are capped at 16 and 256 MB of package data in total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using ralroto.Models.Office;
using ralroto.Models.Word;
using ralroto.Services.Office;

namespace ralroto.Services.Word
{
    internal sealed class WordOpenXmlBridge
    {
        /// <summary>
        /// 268435456 bytes is 256 MB, the cap on the combined Content length of all open documents.
        /// </summary>
        private const long MaxSessionBytes = 268435456;
        /// <summary>
        /// Keyed by each document's Handle. Entries leave only through close or Reset.
        /// </summary>
        private readonly Dictionary<string, WordOpenXmlDocument> documents = new Dictionary<string, WordOpenXmlDocument>();

        public Dictionary<string, object> Execute(WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException("request");
            cancellationToken.ThrowIfCancellationRequested();
            return request.Operation == "batch" ? ExecuteBatch(request.Actions, cancellationToken) : ExecuteAction(request, cancellationToken);
        }

        /// <summary>
        /// Runs actions in order and keeps nothing transactional. When an action fails, earlier
        /// actions keep their effects and results, and later actions never run.
        /// </summary>
        private Dictionary<string, object> ExecuteBatch(IList<WordOpenXmlRequest> actions, CancellationToken cancellationToken)
        {
            List<object> results = new List<object>();
            for (int index = 0; index < actions.Count; index++)
            {
                bool mayHaveChanged = false;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Set before the action runs, so the only failure reported as leaving
                    // documents unchanged is a cancellation that happens first.
                    mayHaveChanged = true;
                    Dictionary<string, object> result = ExecuteAction(actions[index], cancellationToken);
                    List<object> candidate = new List<object>(results) { result };
                    // Checks the accumulated results padded with a 2048-space string and a 20-slot
                    // array, so the results must fit with that headroom. If they don't, this
                    // action counts as failed even though it already ran.
                    OfficeComJson.ValidateSize(new Dictionary<string, object> { { "results", candidate.ToArray() }, { "reserve", new string(' ', 2048) }, { "fields", new object[20] } });
                    results.Add(result);
                }
                catch (Exception failure)
                {
                    // completed_count equals the failing index, because each earlier success added
                    // one result. For example, a failure at index 2 reports two results.
                    return new Dictionary<string, object> { { "success", false }, { "completed_count", results.Count }, { "failed_index", index }, { "failed_action_may_have_changed_documents", mayHaveChanged }, { "results", results.ToArray() }, { "error", GetError(failure) } };
                }
            }
            return new Dictionary<string, object> { { "success", true }, { "completed_count", results.Count }, { "results", results.ToArray() } };
        }

        /// <summary>
        /// Status, create and open need no handle. Every other operation resolves its handle and
        /// checks expected_revision before close, save or any package work.
        /// </summary>
        private Dictionary<string, object> ExecuteAction(WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Dictionary<string, object> data = request.Data;
            if (request.Operation == "status") return GetStatus();
            if (request.Operation == "create" || request.Operation == "open") return AddDocument(request, cancellationToken);
            WordOpenXmlDocument document = GetDocument(WordOpenXmlJson.GetText(data, "handle", true, 2097152));
            ValidateRevision(document, data);
            if (request.Operation == "close")
            {
                // HasChanges is set by writes in ExecuteInPackage. Closing such a document needs
                // discard_changes=true.
                if (document.HasChanges && !WordOpenXmlJson.GetBoolean(data, "discard_changes", false)) throw new OfficeComException("The document has unsaved changes. Save it or specify discard_changes=true.");
                documents.Remove(document.Handle);
                return new Dictionary<string, object> { { "closed", true } };
            }
            if (request.Operation == "save") return SaveDocument(document, data, cancellationToken);
            return ExecuteInPackage(document, request, cancellationToken);
        }

        /// <summary>
        /// Opening a path that is already open returns that document's status instead of a second
        /// handle. This check comes before the 16-document cap, so reopening still works at the
        /// cap. Create always adds a new document.
        /// </summary>
        private Dictionary<string, object> AddDocument(WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            if (request.Operation == "open")
            {
                string fullPath = WordOpenXmlFiles.GetPath(WordOpenXmlJson.GetText(request.Data, "path", true, 2097152));
                WordOpenXmlDocument opened = documents.Values.FirstOrDefault(value => WordOpenXmlFiles.IsSamePath(value.Path, fullPath));
                if (opened != null) return opened.GetStatus();
            }
            if (documents.Count >= 16) throw new OfficeComException("Close unused documents before opening more than 16 documents.");
            WordOpenXmlDocument document = request.Operation == "create" ? WordOpenXmlFiles.Create(WordOpenXmlJson.GetText(request.Data, "format", false, 2097152)) : WordOpenXmlFiles.Open(WordOpenXmlJson.GetText(request.Data, "path", true, 2097152), cancellationToken);
            // The new document is not in the dictionary yet, so its bytes are counted through
            // additionalBytes.
            ValidateSessionSize(document.Content.Length);
            // A cancellation here drops the loaded document before it is registered.
            cancellationToken.ThrowIfCancellationRequested();
            documents.Add(document.Handle, document);
            return document.GetStatus();
        }

        private Dictionary<string, object> SaveDocument(WordOpenXmlDocument document, Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            string path = WordOpenXmlJson.GetText(data, "path", false, 2097152);
            // An empty path means saving to the document's own path. Either way, the destination
            // may not be another open document's path.
            path = WordOpenXmlFiles.GetPath(path.Length == 0 ? document.Path : path);
            if (documents.Values.Any(other => !object.ReferenceEquals(other, document) && WordOpenXmlFiles.IsSamePath(other.Path, path))) throw new OfficeComException("The destination belongs to another open document.");
            WordOpenXmlFiles.Save(document, data, cancellationToken);
            return document.GetStatus();
        }

        private WordOpenXmlDocument GetDocument(string handle)
        {
            WordOpenXmlDocument document;
            if (!documents.TryGetValue(handle, out document)) throw new OfficeComException("The Word document handle is closed or belongs to another conversation.");
            return document;
        }

        private void ValidateSessionSize(long additionalBytes)
        {
            // The sum is taken as long, so adding many large arrays cannot overflow int before the
            // comparison.
            if (documents.Values.Sum(document => (long)document.Content.Length) + additionalBytes > MaxSessionBytes) throw new OfficeComException("The Word session exceeds its 256 MB package data limit. Close unused documents.");
        }

        private static void ValidateRevision(WordOpenXmlDocument document, Dictionary<string, object> data)
        {
            // The revision is compared only when the caller sends expected_revision; without it,
            // any revision is accepted.
            if (data.ContainsKey("expected_revision") && WordOpenXmlJson.GetInteger(data, "expected_revision", 0, int.MaxValue) != document.Revision) throw new OfficeComException("The document revision changed. Query the current structure before retrying.");
        }

        /// <summary>
        /// Adds this engine's name, the Open XML SDK assembly version and every open document's
        /// status to the Word profile status.
        /// </summary>
        public Dictionary<string, object> GetStatus()
        {
            Dictionary<string, object> status = OfficeComProfile.Word.GetStatus();
            status["engine"] = "openxml";
            status["version"] = typeof(WordprocessingDocument).Assembly.GetName().Version.ToString();
            status["documents"] = documents.Values.Select(document => (object)document.GetStatus()).ToArray();
            return status;
        }

        /// <summary>
        /// Drops every document, including unsaved changes, without the check that close makes.
        /// </summary>
        public void Reset()
        {
            documents.Clear();
        }

        /// <summary>
        /// Works on a stream over the stored bytes. Only writes, as decided by
        /// IsConfirmationRequired, open the package for editing. The package is disposed before the
        /// stream is read, so its edits are flushed into the stream. Content and Revision change
        /// only after all checks pass, so a failing write leaves the document as it was.
        /// </summary>
        private Dictionary<string, object> ExecuteInPackage(WordOpenXmlDocument document, WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            bool isWrite = request.IsConfirmationRequired();
            using (var stream = WordOpenXmlFiles.CreateStream(document.Content))
            {
                Dictionary<string, object> result;
                using (WordprocessingDocument package = WordOpenXmlFiles.OpenPackage(stream, isWrite))
                {
                    result = ExecutePackageAction(package, request, cancellationToken);
                }
                cancellationToken.ThrowIfCancellationRequested();
                result["handle"] = document.Handle;
                // Reports the revision a write will produce before the write is committed. If a
                // later size check throws, this result is never returned.
                result["revision"] = document.Revision + (isWrite ? 1 : 0);
                OfficeComJson.ValidateSize(result);
                if (isWrite)
                {
                    // 134217728 bytes is 128 MB, the limit for one modified package.
                    if (stream.Length > 134217728L) throw new OfficeComException("The modified Word package exceeds its size limit.");
                    // Only the growth over the current bytes is added to the session total, which
                    // already counts the old size.
                    ValidateSessionSize(stream.Length - document.Content.Length);
                    byte[] updated = stream.ToArray();
                    WordOpenXmlFiles.ValidatePackageSize(updated);
                    document.Content = updated;
                    document.Revision++;
                    document.HasChanges = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Package-level operations are handled here. Every other operation first resolves the
        /// "part" named in the data and is then handled per part.
        /// </summary>
        private static Dictionary<string, object> ExecutePackageAction(WordprocessingDocument package, WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            Dictionary<string, object> data = request.Data;
            switch (request.Operation)
            {
                case "validate": return WordOpenXmlPackage.Validate(package, data, cancellationToken);
                case "list_parts": return GetPage(WordOpenXmlPackage.GetParts(package, cancellationToken).Select(part => (object)WordOpenXmlPackage.DescribePart(part)), data);
                case "list_relationships": return GetPage(WordOpenXmlRelationships.GetRelationships(WordOpenXmlPackage.GetParent(package, WordOpenXmlJson.GetText(data, "parent_part", false, 2097152), cancellationToken)), data);
                case "add_part": return WordOpenXmlPackage.AddPart(package, data, cancellationToken);
                // Both deletions share one call; the flag is true only for delete_part.
                case "delete_part": case "delete_relationship": WordOpenXmlRelationships.Delete(package, data, request.Operation == "delete_part", cancellationToken); return new Dictionary<string, object> { { "deleted", true } };
                case "add_relationship": return WordOpenXmlRelationships.Add(package, data, cancellationToken);
            }
            return ExecutePartAction(WordOpenXmlPackage.GetPart(package, WordOpenXmlJson.GetText(data, "part", false, 2097152), cancellationToken), request, cancellationToken);
        }

        private static Dictionary<string, object> ExecutePartAction(DocumentFormat.OpenXml.Packaging.OpenXmlPart part, WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            switch (request.Operation)
            {
                case "read_part": return WordOpenXmlPackage.ReadPart(part, WordOpenXmlJson.GetText(request.Data, "format", false, 2097152));
                case "write_part": WordOpenXmlPackage.WritePart(part, request.Data); return WordOpenXmlPackage.DescribePart(part);
                case "query": return WordOpenXmlEditor.Query(part, request.Data, cancellationToken);
                case "read_text": return WordOpenXmlText.Read(part, request.Data, cancellationToken);
                case "replace_text": return WordOpenXmlText.Replace(part, request.Data, cancellationToken);
                // Any operation name not matched above, including an unrecognised one, is passed
                // to WordOpenXmlEditor.Update.
                default: return WordOpenXmlEditor.Update(part, request, cancellationToken);
            }
        }

        /// <summary>
        /// Takes one item past the limit to learn has_more without walking the whole sequence. For
        /// example, with offset 0, limit 50 and 51 items, 50 items are returned and has_more is
        /// true.
        /// </summary>
        private static Dictionary<string, object> GetPage(IEnumerable<object> values, Dictionary<string, object> data)
        {
            int offset = WordOpenXmlJson.GetInteger(data, "offset", 0, 100000);
            int limit = WordOpenXmlJson.GetInteger(data, "limit", 50, 1000);
            object[] page = values.Skip(offset).Take(limit + 1).ToArray();
            return new Dictionary<string, object> { { "items", page.Take(limit).ToArray() }, { "offset", offset }, { "has_more", page.Length > limit } };
        }

        /// <summary>
        /// Unwraps reflection wrappers to the real exception first. Only OfficeComException
        /// messages reach the caller, reworded for Word Open XML; other failures report just their
        /// type name.
        /// </summary>
        public static string GetError(Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
            if (exception is OfficeComException) return exception.Message.Replace("Office COM", "Word Open XML");
            if (exception is OperationCanceledException) return "The Word operation was cancelled. Completed batch actions are retained.";
            return "Word Open XML operation failed (" + exception.GetType().Name + "). Inspect the document before retrying changes.";
        }
    }
}
