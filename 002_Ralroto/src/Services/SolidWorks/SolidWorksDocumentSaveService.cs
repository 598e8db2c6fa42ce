/*
 * Saves documents that are already open in SolidWorks in place, and records one DocumentSaveResult
 * per document. Save either takes the active document or looks up each requested path among the
 * open documents; it never opens files from disk. SaveDocument reads the path, title, modified
 * flag and read-only state, and refuses documents that have no file or are read-only. It can skip
 * unmodified documents, rebuilds modified drawings, and calls Save3 silently. The error and
 * warning bit flags that come back are turned into enum member names. Paths are matched through
 * GetNormalizedPath, which SolidWorksHiddenDocumentOpener also uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksDocumentSaveService
    {
        /// <summary>
        /// A null report only means SolidWorks is absent, there is no active document, or a
        /// COMException escaped; problems with single documents are kept in their results.
        /// </summary>
        public DocumentSaveReport Save(SldWorks application, SaveDocumentsRequest request, out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[DOCSAVE-001] SolidWorks is not running.";
                return null;
            }
            try
            {
                // In active-document mode, the error from SaveActiveDocument is passed straight to
                // the caller.
                return request.IsActiveDocument
                    ? SaveActiveDocument(application, request.OnlyIfModified, out error)
                    : SaveDocumentsByPath(application, request);
            }
            catch (COMException exception)
            {
                error = "[DOCSAVE-002] SolidWorks error: " + exception.Message;
                return null;
            }
        }

        private DocumentSaveReport SaveActiveDocument(SldWorks application, bool onlyIfModified, out string error)
        {
            error = "";
            ModelDoc2 document = application.ActiveDoc as ModelDoc2;
            if (document == null)
            {
                error = "[DOCSAVE-003] SolidWorks has no active document.";
                return null;
            }
            DocumentSaveReport report = new DocumentSaveReport();
            // In this mode the report always holds exactly one result.
            report.Add(SaveDocument(document, onlyIfModified));
            return report;
        }

        private DocumentSaveReport SaveDocumentsByPath(SldWorks application, SaveDocumentsRequest request)
        {
            DocumentSaveReport report = new DocumentSaveReport();
            // The open documents are collected once, before the loop, and every requested path is
            // looked up in that snapshot.
            Dictionary<string, ModelDoc2> openDocuments = GetOpenDocuments(application);
            foreach (string path in request.DocumentPaths)
            {
                ModelDoc2 document;
                // The requested path is normalized the same way as the keys, and the keys ignore
                // case. For example, "C:\Parts\a.sldprt" matches an open "c:\parts\A.SLDPRT".
                if (openDocuments.TryGetValue(GetNormalizedPath(path), out document))
                {
                    report.Add(SaveDocument(document, request.OnlyIfModified));
                    continue;
                }
                // Results follow the order of the request. A path listed twice is looked up, and
                // saved, twice.
                report.Add(new DocumentSaveResult
                {
                    Path = path,
                    Error = "The document is not open in SolidWorks."
                });
            }
            return report;
        }

        private static Dictionary<string, ModelDoc2> GetOpenDocuments(SldWorks application)
        {
            Dictionary<string, ModelDoc2> documents = new Dictionary<string, ModelDoc2>(StringComparer.OrdinalIgnoreCase);
            // When GetDocuments yields no array, the map is empty and every requested path is
            // reported as not open.
            Array openDocuments = application.GetDocuments() as Array;
            if (openDocuments == null)
            {
                return documents;
            }
            foreach (object item in openDocuments)
            {
                ModelDoc2 document = item as ModelDoc2;
                if (document == null)
                {
                    continue;
                }
                string path = GetNormalizedPath(Convert.ToString(document.GetPathName()) ?? "");
                // Documents without a file path are left out, and when two open documents
                // normalize to the same path the first one is kept.
                if (path.Length > 0 && !documents.ContainsKey(path))
                {
                    documents.Add(path, document);
                }
            }
            return documents;
        }

        /// <summary>
        /// Returns "" for null or whitespace. Relative paths resolve against the process's current
        /// directory. When GetFullPath rejects the path, the input is returned unchanged so that
        /// matching can still compare it as written.
        /// </summary>
        internal static string GetNormalizedPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return "";
            }
            try
            {
                return Path.GetFullPath(path);
            }
            catch (ArgumentException)
            {
                return path;
            }
            catch (NotSupportedException)
            {
                return path;
            }
            catch (PathTooLongException)
            {
                return path;
            }
        }

        /// <summary>Saves one open document in place.</summary>
        public DocumentSaveResult SaveDocument(ModelDoc2 document, bool onlyIfModified)
        {
            // If a COMException occurs, the fields read before it stay set, the error becomes
            // DOCSAVE-004, and Saved stays false.
            DocumentSaveResult result = new DocumentSaveResult();
            try
            {
                ReadDocumentState(document, result);
                if (CanSave(result, onlyIfModified))
                {
                    SaveChanges(document, result);
                }
            }
            catch (COMException exception)
            {
                result.Error = "[DOCSAVE-004] SolidWorks error: " + exception.Message;
            }
            return result;
        }

        private static void ReadDocumentState(ModelDoc2 document, DocumentSaveResult result)
        {
            result.Path = Convert.ToString(document.GetPathName()) ?? "";
            result.Title = Convert.ToString(document.GetTitle()) ?? "";
            result.WasModified = document.GetSaveFlag();
            // Both read-only and view-only documents count as read-only, and either one blocks
            // saving.
            result.ReadOnly = document.IsOpenedReadOnly() || document.IsOpenedViewOnly();
        }

        private static bool CanSave(DocumentSaveResult result, bool onlyIfModified)
        {
            // The missing-path check runs before the read-only check, so a document with both
            // problems reports only the missing path.
            if (result.Path.Length == 0)
            {
                result.Error = "The document has no file yet: save it manually with a file name.";
                return false;
            }
            if (result.ReadOnly)
            {
                result.Error = "The document is opened read-only.";
                AddLockFileWarning(result);
                return false;
            }
            // A skipped document gets no error and Saved stays false. For example, with
            // onlyIfModified true and WasModified false this returns false; with onlyIfModified
            // false it returns true.
            return !(onlyIfModified && !result.WasModified);
        }

        private static void SaveChanges(ModelDoc2 document, DocumentSaveResult result)
        {
            // A failed rebuild only adds a warning, and the save still goes ahead.
            RebuildChangedDrawing(document, result);
            int errors = 0;
            int warnings = 0;
            bool saved = document.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
            // Warnings are recorded whether or not the save succeeds.
            AddSaveWarnings(result, warnings);
            // Success needs both a true return value and an error code of 0.
            if (saved && errors == 0)
            {
                result.Saved = true;
                return;
            }
            result.Error = "[DOCSAVE-005] SolidWorks could not save the document: " + GetSaveErrorText(errors) + ".";
        }

        private static void RebuildChangedDrawing(ModelDoc2 document, DocumentSaveResult result)
        {
            // Only modified drawings are rebuilt. The cast makes GetType the SolidWorks
            // document-type method that returns an int, not Object.GetType.
            if (!result.WasModified || ((IModelDoc2)document).GetType() != (int)swDocumentTypes_e.swDocDRAWING)
            {
                return;
            }
            if (document.EditRebuild3())
            {
                return;
            }
            result.Warnings.Add("[DOCSAVE-006] The drawing could not be rebuilt before saving.");
        }

        internal static string GetSaveErrorText(int errors)
        {
            // With known flag bits set, the result reads "NameA, NameB (code)". A nonzero code
            // with no known flag gives "error code N". A code of 0 gives the no-code text, which
            // happens when Save3 returned false without reporting an error.
            List<string> names = GetFlagNames(typeof(swFileSaveError_e), errors);
            if (names.Count > 0)
            {
                return string.Join(", ", names.ToArray()) + " (" + errors.ToString() + ")";
            }
            return errors != 0 ? "error code " + errors.ToString() : "SolidWorks returned no error code";
        }

        private static void AddSaveWarnings(DocumentSaveResult result, int warnings)
        {
            foreach (string name in GetFlagNames(typeof(swFileSaveWarning_e), warnings))
            {
                result.Warnings.Add("SolidWorks save warning " + name + ".");
            }
        }

        /// <summary>
        /// Lists every nonzero enum member whose bits are all set in flags. A member with several
        /// bits needs all of them. Zero members are skipped because they would match any value.
        /// </summary>
        private static List<string> GetFlagNames(Type enumType, int flags)
        {
            List<string> names = new List<string>();
            foreach (object value in Enum.GetValues(enumType))
            {
                int flag = (int)value;
                if (flag != 0 && (flags & flag) == flag)
                {
                    names.Add(Enum.GetName(enumType, value));
                }
            }
            return names;
        }

        // ~$<file name> is the lock file SolidWorks leaves next to an open or
        // crashed document.
        internal static string GetLockFilePath(string documentPath)
        {
            try
            {
                // For example, "C:\Parts\a.sldprt" gives "C:\Parts\~$a.sldprt". A null directory,
                // as for a root path, is treated as "", and a malformed path gives "".
                return Path.Combine(Path.GetDirectoryName(documentPath) ?? "", "~$" + Path.GetFileName(documentPath));
            }
            catch (ArgumentException)
            {
                return "";
            }
            catch (PathTooLongException)
            {
                return "";
            }
        }

        private static void AddLockFileWarning(DocumentSaveResult result)
        {
            string lockFile = GetLockFilePath(result.Path);
            // The warning is added only when the lock file actually exists on disk.
            if (lockFile.Length == 0 || !File.Exists(lockFile))
            {
                return;
            }
            result.Warnings.Add("Lock file " + lockFile + " exists next to the document. If no other SolidWorks session uses the file, close the document, delete the lock file and open the document again.");
        }
    }
}
