/*
 * Carries the SolidWorks application and the callbacks used while processing drawings: opening,
 * warnings, progress, cancellation, failures and document notifications. It also remembers which
 * documents it opened itself, keyed by path. OpenDocument reuses a document that is already open
 * and records only the ones it opens. CloseDocument with the same path therefore closes only
 * those, and documents the user already had open stay open. KeepDocumentOpen removes a path from
 * that record so that a later CloseDocument leaves it open.
 */
using System;
using System.Collections.Generic;
using SldWorks=global::SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    sealed class DrawingProcessingContext
    {
        readonly DrawingDocumentOpener _openDocument;
        readonly Action<string> _reportWarning;
        readonly Action<int, int> _reportProgress;
        readonly Func<bool> _isCancelled;
        readonly Action<string, string> _reportFailure;
        readonly Action<string> _reportDocument;
        /// <summary>
        /// Maps a path, compared case-insensitively, to the title of a document this context
        /// opened. CloseDoc needs the title, not the path.
        /// </summary>
        readonly Dictionary<string, string> _openedDocumentTitles
            = new Dictionary<string, string>(
                StringComparer.OrdinalIgnoreCase);

        public DrawingProcessingContext(
            SldWorks.SldWorks application,
            DrawingDocumentOpener openDocument,
            Action<string> reportWarning,
            Action<int, int> reportProgress,
            Func<bool> isCancelled,
            Action<string, string> reportFailure = null,
            Action<string> reportDocument = null)
        {
            Application = application;
            _openDocument = openDocument;
            _reportWarning = reportWarning;
            _reportProgress = reportProgress;
            _isCancelled = isCancelled;
            _reportFailure = reportFailure;
            _reportDocument = reportDocument;
        }

        public SldWorks.SldWorks Application { get; private set; }

        /// <summary>
        /// The document callback is notified before any lookup, even for documents that are already
        /// open. A document that is already open is returned without being recorded, so closing it
        /// later does nothing.
        /// </summary>
        public SldWorks.ModelDoc2 OpenDocument(string path)
        {
            var key = path ?? "";
            if (_reportDocument != null)
            {
                _reportDocument(key);
            }
            SldWorks.ModelDoc2 document;
            // canRestore is false when the open documents could not be listed. A document opened
            // in that case is not recorded and stays open after CloseDocument.
            var canRestore = TryGetOpenDocument(key, out document);
            if (document != null)
            {
                return document;
            }
            if (_openDocument == null)
            {
                return null;
            }
            try
            {
                document = _openDocument(Application, key);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ReportWarning("[DRAWCTX-006] Cannot open drawing: "
                    + key + ". " + ex.Message);
                return null;
            }
            if (document != null && canRestore)
            {
                RememberOpenedDocument(key, document);
            }
            return document;
        }

        /// <summary>
        /// The entry is removed before closing, so a close that fails is reported once and not
        /// tried again.
        /// </summary>
        public void CloseDocument(string path)
        {
            var key = path ?? "";
            string title;
            if (Application == null || !_openedDocumentTitles.TryGetValue(key, out title))
            {
                return;
            }
            _openedDocumentTitles.Remove(key);
            try
            {
                Application.CloseDoc(title);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ReportWarning("[DRAWCTX-003] Could not restore the drawing's closed state: " + ex.Message);
            }
        }

        public void KeepDocumentOpen(string path)
        {
            _openedDocumentTitles.Remove(path ?? "");
        }

        /// <summary>
        /// Returns true whenever the document list could be read, even if nothing matched. It
        /// returns false only with no application or after a COM failure.
        /// </summary>
        bool TryGetOpenDocument(string path, out SldWorks.ModelDoc2 document)
        {
            document = null;
            if (Application == null)
            {
                return false;
            }
            try
            {
                var documents = Application.GetDocuments() as Array;
                if (documents == null)
                {
                    return true;
                }
                foreach (var item in documents)
                {
                    var candidate = item as SldWorks.ModelDoc2;
                    if (candidate != null && IsSameDocument(candidate, path))
                    {
                        document = candidate;
                        return true;
                    }
                }
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ReportWarning("[DRAWCTX-001] Could not inspect open SolidWorks documents: "
                    + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A document with an empty title is not recorded, so CloseDocument leaves it open.
        /// </summary>
        void RememberOpenedDocument(string path, SldWorks.ModelDoc2 document)
        {
            try
            {
                var title = Convert.ToString(document.GetTitle()) ?? "";
                if (title.Length > 0)
                {
                    _openedDocumentTitles[path] = title;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ReportWarning("[DRAWCTX-002] Could not remember the opened drawing: "
                    + ex.Message);
            }
        }

        /// <summary>
        /// Compares the document's full path name with the key, ignoring case. A document that was
        /// never saved has an empty path and matches only an empty key.
        /// </summary>
        static bool IsSameDocument(SldWorks.ModelDoc2 document, string path)
        {
            return string.Equals(Convert.ToString(document.GetPathName()) ?? "",
                path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Activates the document by title without a rebuild. The result is returned only when it
        /// is the document at this path; otherwise a warning carries the SolidWorks error code and
        /// null is returned.
        /// </summary>
        public SldWorks.ModelDoc2 ActivateDocument(SldWorks.ModelDoc2 document, string path)
        {
            if (Application == null || document == null)
            {
                return null;
            }
            try
            {
                int errors = 0;
                var active = Application.ActivateDoc3(
                    Convert.ToString(document.GetTitle()) ?? "", false,
                    (int)global::SolidWorks.Interop.swconst.swRebuildOnActivation_e.swDontRebuildActiveDoc, ref errors)
                    as SldWorks.ModelDoc2;
                if (active != null && IsSameDocument(active, path))
                {
                    return active;
                }
                ReportWarning("[DRAWCTX-004] Could not activate the drawing "
                    + path + ": SolidWorks error " + errors + ".");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ReportWarning("[DRAWCTX-005] Could not activate the drawing "
                    + path + ": " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Saves silently. The result is true only when Save3 succeeds and reports no errors; save
        /// warnings are ignored. A null document returns false with errors set to 0.
        /// </summary>
        public static bool SaveDocument(SldWorks.ModelDoc2 document, out int errors)
        {
            errors = 0;
            int warnings = 0;
            return document != null
                && document.Save3((int)global::SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent,
                    ref errors, ref warnings)
                && errors == 0;
        }

        /// <summary>
        /// Writable here means a drawing that was opened neither read-only nor view-only and that
        /// has a path on disk.
        /// </summary>
        public static bool IsWritableDrawing(SldWorks.ModelDoc2 document)
        {
            return document is SldWorks.DrawingDoc
                && !document.IsOpenedReadOnly()
                && !document.IsOpenedViewOnly()
                && !string.IsNullOrWhiteSpace(document.GetPathName());
        }

        /// <summary>
        /// The report methods do nothing when their callback is missing, and they replace null
        /// strings with empty ones.
        /// </summary>
        public void ReportWarning(string message)
        {
            if (_reportWarning != null)
            {
                _reportWarning(message ?? "");
            }
        }

        public void ReportFailure(string path, string message)
        {
            if (_reportFailure != null)
            {
                _reportFailure(path ?? "", message ?? "");
            }
        }

        public void ReportProgress(int maximum, int value)
        {
            if (_reportProgress != null)
            {
                _reportProgress(maximum, value);
            }
        }

        /// <summary>
        /// Without a cancellation callback the context is never cancelled.
        /// </summary>
        public bool IsCancelled()
        {
            return _isCancelled != null && _isCancelled();
        }
    }
}
