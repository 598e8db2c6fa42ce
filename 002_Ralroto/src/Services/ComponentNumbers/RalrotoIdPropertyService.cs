/*
 * Reads and writes the ralroto_id custom property of SOLIDWORKS documents, always through the
 * empty configuration name. Identifiers are GUID strings in "D" format. Read and Write act on a
 * ModelDoc2 that is already open. The file methods go through OpenedDocument, which reuses a
 * document SOLIDWORKS already has open or opens one hidden and closes it on dispose. Every write
 * passes through SetProperty, which reports Failed, Unchanged or Changed, and WriteAndSave saves
 * only on Changed. Problems are either traced as coded warnings or returned as coded error
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.FileProperties;

namespace ralroto.Services.ComponentNumbers
{
    /// <summary>
    /// Читает и сохраняет идентификатор ralroto_id в файловом свойстве SOLIDWORKS.
    /// </summary>
    internal sealed class RalrotoIdPropertyService
    {
        private const string PropertyName = "ralroto_id";
        /// <summary>
        /// Passed as the configuration name to the property reader and writer; an empty name
        /// selects the document's own property set rather than a configuration's.
        /// </summary>
        private const string DocumentConfiguration = "";

        private readonly FilePropertyWriter writer = new FilePropertyWriter();
        private readonly SolidWorksDocumentSaveService saveService = new SolidWorksDocumentSaveService();

        /// <summary>
        /// Создаёт новый канонический идентификатор RALROTO.
        /// </summary>
        public static string CreateRalrotoId()
        {
            // "D" format is 32 lowercase hex digits in hyphen-separated groups of 8-4-4-4-12.
            return Guid.NewGuid().ToString("D");
        }

        /// <summary>
        /// Проверяет, что значение является UUID в каноническом формате.
        /// </summary>
        public static bool IsValidRalrotoId(string value)
        {
            // Only "D" format passes, with outer whitespace allowed; braced or hyphen-less GUIDs
            // are rejected.
            return !string.IsNullOrWhiteSpace(value) && Guid.TryParseExact(value.Trim(), "D", out _);
        }

        /// <summary>
        /// Возвращает канонический идентификатор либо пустую строку.
        /// </summary>
        public static string NormalizeRalrotoId(string value)
        {
            // Re-formats any valid input in lowercase "D" form, so upper-case input is normalized
            // and invalid input becomes "".
            return Guid.TryParseExact((value ?? "").Trim(), "D", out Guid result)
                ? result.ToString("D")
                : "";
        }

        /// <summary>
        /// Читает ralroto_id без сохранения или пересборки модели.
        /// </summary>
        public string Read(ModelDoc2 document)
        {
            // A missing property, a null document and a COM error all yield "", so only the trace
            // tells them apart.
            if (document == null)
                return "";

            try
            {
                CustomPropertyManager manager = FilePropertyReader.GetManager(document, DocumentConfiguration);
                return FilePropertyReader.HasProperty(manager, PropertyName)
                    ? FilePropertyReader.GetRawValue(manager, PropertyName).Trim()
                    : "";
            }
            catch (COMException exception)
            {
                ReportWarning("[TSFPID-001] Could not read the ralroto_id property: " + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Записывает ralroto_id в свойства документа и при фактическом изменении помечает его как изменённый.
        /// </summary>
        public bool Write(ModelDoc2 document, string ralrotoId)
        {
            // Unchanged counts as success; Failed also covers a null document or an identifier
            // that does not normalize.
            return SetProperty(document, ralrotoId) != WriteOutcome.Failed;
        }

        private WriteOutcome SetProperty(ModelDoc2 document, string ralrotoId)
        {
            // Normalizing first means the stored value is always lowercase canonical and invalid
            // values never reach the writer.
            string normalizedId = NormalizeRalrotoId(ralrotoId);
            if (document == null || normalizedId.Length == 0)
                return WriteOutcome.Failed;

            try
            {
                List<FilePropertyChange> changes = writer.SetProperties(
                    document,
                    DocumentConfiguration,
                    new[] { CreatePropertyItem(normalizedId) });
                // Any failed change aborts before the save flag is touched.
                FilePropertyChange failed = changes.Find(change => change.IsFailed);
                if (failed != null)
                {
                    ReportWarning("[TSFPID-002] Could not write the ralroto_id property: " + failed.Message);
                    return WriteOutcome.Failed;
                }

                if (!changes.Exists(change => change.IsChanged))
                    return WriteOutcome.Unchanged;

                // The document is marked dirty only when the value actually changed.
                document.SetSaveFlag();
                return WriteOutcome.Changed;
            }
            catch (COMException exception)
            {
                ReportWarning("[TSFPID-003] Could not write the ralroto_id property: " + exception.Message);
                return WriteOutcome.Failed;
            }
        }

        private static FilePropertyItem CreatePropertyItem(string value)
        {
            return new FilePropertyItem
            {
                Name = PropertyName,
                Value = value,
                HasValue = true,
                Type = "text"
            };
        }

        /// <summary>
        /// Читает идентификатор из файла, открывая и закрывая документ прозрачно при необходимости.
        /// </summary>
        public string ReadFromFile(SldWorks application, string path)
        {
            string error;
            // Opened read-only. Dispose closes the document only if it was opened here, and the
            // using block ends before the warning is reported.
            using (OpenedDocument document = OpenedDocument.Open(application, path, false, out error))
            {
                if (document != null)
                    return Read(document.Document);
            }

            // Reached only when Open returned null, with the reason in error.
            ReportWarning("[TSFPID-004] Could not read ralroto_id from the file: " + error);
            return "";
        }

        /// <summary>
        /// Записывает и сохраняет идентификатор в конкретный файл деталей, сборок или чертежей.
        /// </summary>
        public bool WriteToFile(SldWorks application, string path, string ralrotoId, out string error)
        {
            error = "";
            // Validation happens before the file is opened, so an invalid value never causes a
            // document to be opened.
            if (!IsValidRalrotoId(ralrotoId))
            {
                error = "[TSFPID-005] The ralroto_id value is not a valid UUID.";
                return false;
            }

            using (OpenedDocument document = OpenedDocument.Open(application, path, true, out error))
            {
                return document != null && WriteAndSave(document.Document, ralrotoId, out error);
            }
        }

        /// <summary>
        /// Возвращает файловый идентификатор, присваивая новый только отсутствующему свойству.
        /// </summary>
        public string EnsureInFile(SldWorks application, string path, string newRalrotoId, out string error)
        {
            // A valid existing identifier is returned without writing. If newRalrotoId is not a
            // valid GUID, WriteAndSave fails and "" is returned with its error.
            using (OpenedDocument document = OpenedDocument.Open(application, path, true, out error))
            {
                if (document == null)
                    return "";

                // A present but non-UUID value counts as missing and gets replaced by newRalrotoId.
                string existing = NormalizeRalrotoId(Read(document.Document));
                if (existing.Length > 0)
                    return existing;

                return WriteAndSave(document.Document, newRalrotoId, out error)
                    ? NormalizeRalrotoId(newRalrotoId)
                    : "";
            }
        }

        /// <summary>
        /// Unchanged returns true without saving; only Changed leads to a save through saveService.
        /// </summary>
        private bool WriteAndSave(ModelDoc2 document, string ralrotoId, out string error)
        {
            error = "";
            WriteOutcome outcome = SetProperty(document, ralrotoId);
            if (outcome == WriteOutcome.Failed)
            {
                error = "[TSFPID-006] SolidWorks did not write the ralroto_id property.";
                return false;
            }

            if (outcome == WriteOutcome.Unchanged)
                return true;

            DocumentSaveResult result = saveService.SaveDocument(document, false);
            if (result.Saved)
                return true;

            error = "[TSFPID-007] The document was not saved: " + result.Error;
            return false;
        }

        private static void ReportWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        /// <summary>
        /// Wraps a document for a using block; titleToClose is non-empty only when this code opened
        /// the document hidden, so Dispose never closes a document the user already had open.
        /// </summary>
        private sealed class OpenedDocument : IDisposable
        {
            private readonly SldWorks application;
            private readonly string titleToClose;

            private OpenedDocument(SldWorks application, ModelDoc2 document, string titleToClose)
            {
                this.application = application;
                this.titleToClose = titleToClose ?? "";
                Document = document;
            }

            public ModelDoc2 Document { get; private set; }

            public static OpenedDocument Open(SldWorks application, string path, bool writable, out string error)
            {
                // The application, the file's existence and its document type are checked before
                // any SOLIDWORKS call.
                error = GetPathError(application, path);
                if (error.Length > 0)
                    return null;

                try
                {
                    // An already-open document is used as it is, with an empty title so that it
                    // stays open; the writable flag is not applied to it.
                    ModelDoc2 open = SolidWorksHiddenDocumentOpener.FindOpenDocument(application, path);
                    return open != null
                        ? new OpenedDocument(application, open, "")
                        : OpenHidden(application, path, writable, out error);
                }
                catch (COMException exception)
                {
                    error = "[TSFPID-008] SolidWorks error: " + exception.Message;
                    return null;
                }
            }

            private static string GetPathError(SldWorks application, string path)
            {
                if (application == null)
                    return "[TSFPID-009] SolidWorks is not running.";
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    return "[TSFPID-010] The file does not exist: " + path;
                // Rejected when GetDocumentType reports swDocNONE for the path.
                if (SolidWorksHiddenDocumentOpener.GetDocumentType(path) == (int)swDocumentTypes_e.swDocNONE)
                    return "[TSFPID-011] The file is not a SolidWorks part, assembly or drawing: " + path;
                return "";
            }

            private static OpenedDocument OpenHidden(SldWorks application, string path, bool writable,
                out string error)
            {
                error = "";
                int openError;
                int openWarning;
                ModelDoc2 document = SolidWorksHiddenDocumentOpener.OpenHidden(
                    application,
                    path,
                    SolidWorksHiddenDocumentOpener.GetDocumentType(path),
                    writable,
                    out openError,
                    out openWarning);
                if (document == null)
                {
                    // openError is the numeric code reported by SOLIDWORKS.
                    error = "[TSFPID-012] SolidWorks could not open the file, error " + openError + ".";
                    return null;
                }

                // If the open warning says the document was already open, an empty title is kept
                // so that Dispose leaves it open.
                bool alreadyOpen = SolidWorksHiddenDocumentOpener.IsAlreadyOpen(openWarning);
                return new OpenedDocument(application, document, alreadyOpen
                    ? ""
                    : Convert.ToString(document.GetTitle()) ?? "");
            }

            public void Dispose()
            {
                if (titleToClose.Length == 0)
                    return;

                try
                {
                    // A COM failure while closing is traced, not thrown, so Dispose does not raise
                    // from a using block.
                    application.CloseDoc(titleToClose);
                }
                catch (COMException exception)
                {
                    ReportWarning("[TSFPID-013] Could not close the document: " + exception.Message);
                }
                Document = null;
            }
        }

        /// <summary>
        /// Unchanged is kept apart from Changed so that WriteAndSave can skip saving when nothing
        /// changed.
        /// </summary>
        private enum WriteOutcome
        {
            Failed,
            Unchanged,
            Changed
        }
    }
}
