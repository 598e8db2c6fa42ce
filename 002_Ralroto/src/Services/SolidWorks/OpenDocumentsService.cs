/*
 * Lists, saves, closes and reopens the documents open in SolidWorks. GetVisibleDocuments snapshots
 * visible documents into OpenDocumentInfo records. Later calls find a live document again only by
 * its title, so a record stays usable only while that title is open. SaveAndCloseDocument saves,
 * optionally under a new path, before closing; GetReopenPaths maps closed paths through renames,
 * and OpenDocument reopens through the drawing open service. The string-returning methods report
 * failure as message text and success as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;
using SwConst = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>Descriptive metadata for a visible SolidWorks document.</summary>
    internal sealed class OpenDocumentInfo
    {
        public OpenDocumentInfo(string title, string filePath, int documentType, bool isActive)
        {
            Title = title ?? "";
            FilePath = filePath ?? "";
            DocumentType = documentType;
            IsActive = isActive;
        }

        public string Title { get; private set; }
        public string FilePath { get; private set; }
        public int DocumentType { get; private set; }
        public bool IsActive { get; private set; }
        /// <summary>
        /// Unsaved documents have an empty path and so no file.
        /// </summary>
        public bool HasFile { get { return !string.IsNullOrWhiteSpace(FilePath); } }

        public string FileExtension
        {
            get
            {
                // Any type other than assembly or drawing, including an unknown one, maps to
                // .sldprt.
                switch (DocumentType)
                {
                    case (int)SwConst.swDocumentTypes_e.swDocASSEMBLY: return ".sldasm";
                    case (int)SwConst.swDocumentTypes_e.swDocDRAWING: return ".slddrw";
                    default: return ".sldprt";
                }
            }
        }
    }

    /// <summary>Inspects, saves, closes and reopens SolidWorks documents.</summary>
    internal sealed class OpenDocumentsService
    {
        public IList<OpenDocumentInfo> GetVisibleDocuments(SldWorks application)
        {
            var result = new List<OpenDocumentInfo>();
            if (application == null)
                return result;

            try
            {
                var documents = application.GetDocuments() as Array;
                if (documents == null)
                    return result;

                // The active document is recognised by title, not by reference. When nothing is
                // active the title is empty.
                string activeTitle = GetTitle(application.ActiveDoc as ModelDoc2);
                foreach (object item in documents)
                {
                    var document = item as ModelDoc2;
                    // Documents that are not visible are left out; GetDocumentByTitle applies the
                    // same filter, so both see the same set.
                    if (document != null && document.Visible)
                        result.Add(CreateInfo(document, activeTitle));
                }
            }
            catch (Exception ex) when (IsSolidWorksException(ex))
            {
                // Treat an unreadable collection as no visible document information.
            }

            return result;
        }

        private static OpenDocumentInfo CreateInfo(ModelDoc2 document, string activeTitle)
        {
            string title = GetTitle(document);
            return new OpenDocumentInfo(
                title,
                Convert.ToString(document.GetPathName()),
                document.GetType(),
                title.Length > 0 && title == activeTitle);
        }

        private static string GetTitle(ModelDoc2 document)
        {
            return document == null ? "" : Convert.ToString(document.GetTitle()) ?? "";
        }

        public string SaveAndCloseDocument(
            SldWorks application,
            OpenDocumentInfo info,
            string newFilePath)
        {
            if (application == null || info == null)
                return "[OPENDOCS-002] SolidWorks is not available.";

            try
            {
                ModelDoc2 document = GetDocumentByTitle(application, info.Title);
                // A document no longer open under this title counts as already handled, so the
                // empty success string is returned.
                if (document == null)
                    return "";

                // The close happens only after a successful save, so a failed save leaves the
                // document open and returns its message.
                string saveError = SaveDocument(document, newFilePath);
                if (!string.IsNullOrEmpty(saveError))
                    return saveError;

                // Closed by the document's title read after the save, not by the title stored in
                // info.
                application.CloseDoc(GetTitle(document));
                return "";
            }
            catch (Exception ex) when (IsSolidWorksException(ex))
            {
                return "[OPENDOCS-003] Failed to save and close the document: " + ex.Message;
            }
        }

        public void CloseUnmodifiedDocuments(SldWorks application)
        {
            if (application == null)
                return;

            try
            {
                // Skipped when nothing is open. The false argument excludes documents with unsaved
                // changes, matching the method's name.
                if (application.GetDocumentCount() > 0)
                    application.CloseAllDocuments(false);
            }
            catch (Exception ex) when (IsSolidWorksException(ex))
            {
                // Documents SolidWorks refuses to close stay open.
            }
        }

        private static string SaveDocument(ModelDoc2 document, string newFilePath)
        {
            int error = 0, warning = 0;
            bool saved;

            // A non-blank new path forces a save-as even when nothing changed. Otherwise a save
            // happens only when the document's save flag shows changes.
            if (!string.IsNullOrWhiteSpace(newFilePath))
            {
                const int SilentSaveMode = 1;
                saved = document.Extension.SaveAs(
                    newFilePath, 0, SilentSaveMode, null, ref error, ref warning);
            }
            else if (!document.GetSaveFlag())
            {
                return ""; // Nothing changed since the file was last saved.
            }
            else
            {
                const int SilentSaveMode = 1;
                saved = document.Save3(SilentSaveMode, ref error, ref warning);
            }

            // Example: a failed save with error 1 and warning 0 returns "[OPENDOCS-005] SolidWorks
            // could not save the document (error 1, warning 0)."
            return saved ? "" :
                "[OPENDOCS-005] SolidWorks could not save the document " +
                "(error " + error + ", warning " + warning + ").";
        }

        private static ModelDoc2 GetDocumentByTitle(SldWorks application, string title)
        {
            // Titles are compared exactly and case-sensitively, and the first visible match is
            // returned.
            var documents = application.GetDocuments() as Array;
            if (documents == null)
                return null;

            foreach (object item in documents)
            {
                var document = item as ModelDoc2;
                if (document != null && document.Visible && GetTitle(document) == title)
                    return document;
            }

            return null;
        }

        /// <summary>
        /// Marks the failures these methods absorb; any other exception propagates.
        /// </summary>
        private static bool IsSolidWorksException(Exception exception)
        {
            return exception is System.Runtime.InteropServices.COMException ||
                exception is InvalidCastException;
        }

        public static List<string> GetReopenPaths(
            IEnumerable<string> closedPaths,
            IEnumerable<string[]> renames)
        {
            var mapped = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each rename is a two-element array of old path then new path. Malformed entries are
            // ignored, old paths match case-insensitively, and a later rename of the same old path
            // replaces an earlier one.
            foreach (string[] rename in renames ?? new List<string[]>())
            {
                if (rename != null && rename.Length == 2)
                    mapped[rename[0]] = rename[1];
            }

            var result = new List<string>();
            foreach (string path in closedPaths ?? new List<string>())
            {
                string newPath;
                // The new path is used only when it exists and the old one does not. Example: with
                // a rename from C:\p\a.slddrw to C:\p\b.slddrw, a.slddrw becomes b.slddrw only if
                // b exists and a is gone. The order and duplicates of closedPaths are kept.
                result.Add(mapped.TryGetValue(path, out newPath) &&
                    File.Exists(newPath) && !File.Exists(path) ? newPath : path);
            }
            return result;
        }

        public string OpenDocument(SldWorks application, string path)
        {
            // Opens the single path through the drawing open service and returns the first item
            // whose status is exactly "failed" as "path: message", or empty when none failed.
            IList<DrawingOpenItemResult> results =
                new SolidWorksDrawingOpenService().Open(application, new[] { path });
            foreach (DrawingOpenItemResult result in results)
                if (result.Status == "failed")
                    return result.DrawingPath + ": " + result.Message;
            return "";
        }
    }
}
