/*
 * Runs SolidWorks "Save As" on an open document. IsValidTargetFile checks the target path on disk:
 * the folder must exist, the path must not be a folder, and an existing file may be replaced only
 * if overwrite is allowed and the file is not read-only. TryResolve finds the document, either the
 * active one, one matched by full path, or one matched by a single unambiguous name. It then
 * checks that the document type equals the requested type and that the target is neither the
 * document's own file nor another open document. FindTarget stops after resolving and describes
 * the document. Save runs the file check, resolves and saves silently, optionally as a copy,
 * collecting warnings in a report.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Saves a document of the current add-in session into another file: SolidWorks "Save As".
    /// </summary>
    internal sealed class SolidWorksDocumentSaveAsService
    {
        /// <summary>
        /// Caps how many open-document titles the no-match error lists.
        /// </summary>
        private const int OpenDocumentNameLimit = 20;

        public static bool IsValidTargetFile(SaveDocumentAsRequest request, out bool isExistingFile, out string error)
        {
            error = "";
            isExistingFile = false;
            // A bare file name such as "part.sldprt" gives an empty folder and is rejected, as is
            // a folder that does not exist.
            string folder = Path.GetDirectoryName(request.FilePath) ?? "";
            if (folder.Length == 0 || !Directory.Exists(folder))
            {
                error = "[SAVEAS-001] The folder does not exist: " + folder + ". The tool does not create folders; pass a path in an existing folder.";
                return false;
            }
            if (Directory.Exists(request.FilePath))
            {
                error = "[SAVEAS-002] The path is a folder, not a file: " + request.FilePath + ".";
                return false;
            }
            // Set before the replace check so Save can report that an existing file was replaced.
            isExistingFile = File.Exists(request.FilePath);
            return !isExistingFile || IsReplaceableFile(request, out error);
        }

        private static bool IsReplaceableFile(SaveDocumentAsRequest request, out string error)
        {
            error = "";
            if (!request.IsOverwriteAllowed)
            {
                error = "[SAVEAS-003] The file already exists: " + request.FilePath + ". Pass overwrite=true to replace it or choose another file name.";
                return false;
            }
            // A read-only existing file is refused here rather than left for SolidWorks to fail
            // on.
            if ((File.GetAttributes(request.FilePath) & FileAttributes.ReadOnly) != 0)
            {
                error = "[SAVEAS-004] The existing file is read-only and cannot be replaced: " + request.FilePath + ".";
                return false;
            }
            return true;
        }

        public DocumentSaveAsTarget FindTarget(SldWorks application, SaveDocumentAsRequest request, out string error)
        {
            error = "";
            if (application == null)
            {
                // A missing application yields null with an empty error text.
                return null;
            }
            try
            {
                ModelDoc2 document;
                return TryResolve(application, request, out document, out error) ? CreateTarget(document) : null;
            }
            catch (COMException ex)
            {
                error = "[SAVEAS-005] SolidWorks error: " + ex.Message;
                return null;
            }
        }

        private static bool TryResolve(SldWorks application, SaveDocumentAsRequest request, out ModelDoc2 document, out string error)
        {
            // Either the active document or a lookup by name or path; a null result from either
            // becomes the matching error below.
            document = request.IsActiveDocument ? application.ActiveDoc as ModelDoc2 : FindOpenDocument(application, request.Document);
            if (document == null)
            {
                error = GetMissingDocumentError(application, request);
                return false;
            }
            string documentType = GetDocumentType(document);
            // The document's own type must equal the requested type exactly, so an unsupported
            // document type never resolves.
            if (!string.Equals(documentType, request.DocumentType, StringComparison.Ordinal))
            {
                error = GetTypeMismatchError(document, documentType);
                return false;
            }
            return IsFreeTargetPath(application, document, request.FilePath, out error);
        }

        private static string GetTypeMismatchError(ModelDoc2 document, string documentType)
        {
            string title = Convert.ToString(document.GetTitle()) ?? "";
            if (documentType.Length == 0)
            {
                return "[SAVEAS-006] The document \"" + title + "\" is not a part, an assembly or a drawing.";
            }
            // "an assembly", but "a part" and "a drawing".
            string article = documentType == "assembly" ? "an " : "a ";
            return "[SAVEAS-007] The document \"" + title + "\" is " + article + documentType + ": 'file_path' must end with " + SaveDocumentAsRequest.GetExtension(documentType) + ".";
        }

        private static bool IsFreeTargetPath(SldWorks application, ModelDoc2 document, string filePath, out string error)
        {
            error = "";
            // Saving onto the document's own file is rejected; unsaved documents have a blank
            // path, which never matches.
            if (IsSamePath(Convert.ToString(document.GetPathName()) ?? "", filePath))
            {
                error = "[SAVEAS-008] 'file_path' is the document's own file. Use desktop_solidworks_save_documents to save it in place.";
                return false;
            }
            // Any other open document already using the target path blocks the save.
            ModelDoc2 openDocument = FindDocumentByPath(application, filePath);
            if (openDocument == null)
            {
                return true;
            }
            error = "[SAVEAS-009] The file is open in SolidWorks as \"" + Convert.ToString(openDocument.GetTitle()) + "\". Close that document or choose another file name.";
            return false;
        }

        private static DocumentSaveAsTarget CreateTarget(ModelDoc2 document)
        {
            return new DocumentSaveAsTarget
            {
                DocumentType = GetDocumentType(document),
                DocumentTitle = Convert.ToString(document.GetTitle()) ?? "",
                DocumentPath = Convert.ToString(document.GetPathName()) ?? ""
            };
        }

        private static ModelDoc2 FindOpenDocument(SldWorks application, string name)
        {
            // A rooted name matches an open document by its full path.
            if (Path.IsPathRooted(name))
            {
                // A rooted name is compared only by path; titles are not tried.
                return FindDocumentByPath(application, name);
            }
            List<ModelDoc2> matches = new List<ModelDoc2>();
            foreach (ModelDoc2 document in GetOpenDocuments(application))
            {
                if (IsNamedDocument(document, name))
                {
                    matches.Add(document);
                }
            }
            // Only one match is accepted. Zero matches, or two (for example two open documents
            // both titled "Part1"), return null, and the error then lists the open titles.
            return matches.Count == 1 ? matches[0] : null;
        }

        private static bool IsNamedDocument(ModelDoc2 document, string name)
        {
            string wanted = GetNameKey(name);
            string title = Convert.ToString(document.GetTitle()) ?? "";
            string fileName = Path.GetFileName(Convert.ToString(document.GetPathName()) ?? "");
            // A name matches the window title, the title without its " - sheet" suffix, or the
            // file name, each without a SolidWorks extension and ignoring case. The file name is
            // tried only when the document has been saved.
            return IsSameName(title, wanted) || IsSameName(GetDrawingTitle(title), wanted)
                || (fileName.Length > 0 && IsSameName(fileName, wanted));
        }

        private static bool IsSameName(string name, string wantedKey)
        {
            return string.Equals(GetNameKey(name), wantedKey, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A drawing window is titled "Drawing1 - Sheet1", while its file name uses "Drawing1".
        /// </summary>
        private static string GetDrawingTitle(string title)
        {
            int separator = title.LastIndexOf(" - ", StringComparison.Ordinal);
            // "Drawing1 - Sheet1" gives "Drawing1"; a title that starts with " - " is kept whole
            // because the separator index is then 0.
            return separator > 0 ? title.Substring(0, separator) : title;
        }

        /// <summary>
        /// The file name without a dot and an extension of a SolidWorks type, so "Part1" and "Part1.sldprt" match.
        /// </summary>
        private static string GetNameKey(string name)
        {
            string trimmed = (name ?? "").Trim();
            string extension = Path.GetExtension(trimmed);
            // The extension is removed only when it maps to a SolidWorks document type, so
            // "Part1.sldprt" becomes "Part1" while "Part1.txt" stays unchanged.
            return SaveDocumentAsRequest.GetDocumentTypeByExtension(extension).Length > 0
                ? trimmed.Substring(0, trimmed.Length - extension.Length)
                : trimmed;
        }

        private static ModelDoc2 FindDocumentByPath(SldWorks application, string path)
        {
            foreach (ModelDoc2 document in GetOpenDocuments(application))
            {
                string documentPath = Convert.ToString(document.GetPathName()) ?? "";
                if (IsSamePath(documentPath, path))
                {
                    return document;
                }
            }
            return null;
        }

        private static List<ModelDoc2> GetOpenDocuments(SldWorks application)
        {
            List<ModelDoc2> result = new List<ModelDoc2>();
            // A result that is not an object array yields an empty list, and non-document items
            // are skipped.
            object[] documents = application.GetDocuments() as object[];
            if (documents == null)
            {
                return result;
            }
            foreach (object item in documents)
            {
                ModelDoc2 document = item as ModelDoc2;
                if (document != null)
                {
                    result.Add(document);
                }
            }
            return result;
        }

        private static string GetMissingDocumentError(SldWorks application, SaveDocumentAsRequest request)
        {
            if (request.IsActiveDocument)
            {
                return "[SAVEAS-010] SolidWorks has no active document.";
            }

            List<string> openDocuments = new List<string>();
            foreach (ModelDoc2 document in GetOpenDocuments(application))
            {
                // Stops adding titles once the limit is reached, keeping the message bounded.
                if (openDocuments.Count == OpenDocumentNameLimit)
                {
                    break;
                }
                openDocuments.Add(Convert.ToString(document.GetTitle()) ?? "");
            }
            return "[SAVEAS-011] No single open SolidWorks document matches \"" + request.Document + "\". Pass the window title or the full path of one of the open documents: " + string.Join(", ", openDocuments.ToArray()) + ".";
        }

        public DocumentSaveAsReport Save(SldWorks application, SaveDocumentAsRequest request, out string error)
        {
            if (application == null)
            {
                error = "[SAVEAS-012] SolidWorks is not running.";
                return null;
            }
            bool isExistingFile;
            // The file-system check runs before SolidWorks is touched, so a bad path fails without
            // resolving a document.
            if (!IsValidTargetFile(request, out isExistingFile, out error))
            {
                return null;
            }
            try
            {
                ModelDoc2 document;
                // Resolution and saving both sit inside the try, so a COM failure in either
                // becomes SAVEAS-013 instead of an exception.
                return TryResolve(application, request, out document, out error) ? SaveDocument(document, request, isExistingFile, out error) : null;
            }
            catch (COMException ex)
            {
                error = "[SAVEAS-013] SolidWorks error: " + ex.Message;
                return null;
            }
        }

        private static DocumentSaveAsReport SaveDocument(ModelDoc2 document, SaveDocumentAsRequest request, bool isExistingFile, out string error)
        {
            // The open document: a copy keeps its own path, a rename follows the saved file.
            DocumentSaveAsReport report = new DocumentSaveAsReport
            {
                DocumentType = request.DocumentType,
                FilePath = request.FilePath,
                PreviousPath = Convert.ToString(document.GetPathName()) ?? "",
                IsCopy = request.IsCopy,
                IsReplaced = isExistingFile
            };

            // SaveAs fills these as bit masks of swFileSaveError_e and swFileSaveWarning_e values.
            int fileError = 0;
            int fileWarning = 0;
            bool isSaved = document.Extension.SaveAs(request.FilePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, GetSaveOptions(request), null, ref fileError, ref fileWarning);
            // Each set warning flag adds its own report line, so two flags give two lines.
            AddSaveWarnings(report, fileWarning);
            if (!IsFileSaved(isSaved, fileError, request.FilePath, out error))
            {
                return null;
            }

            // Read after the save, so a renamed document reports its new title.
            report.DocumentTitle = Convert.ToString(document.GetTitle()) ?? "";
            string currentPath = Convert.ToString(document.GetPathName()) ?? "";
            AddDocumentPathWarning(report, currentPath);
            // A renamed document reports its path in the spelling SolidWorks uses.
            if (!report.IsCopy && IsSamePath(currentPath, report.FilePath))
            {
                report.FilePath = currentPath;
            }
            return report;
        }

        private static int GetSaveOptions(SaveDocumentAsRequest request)
        {
            // Silent suppresses SolidWorks dialogs; Copy writes the file but leaves the open
            // document on its previous path.
            int options = (int)swSaveAsOptions_e.swSaveAsOptions_Silent;
            if (request.IsCopy)
            {
                options |= (int)swSaveAsOptions_e.swSaveAsOptions_Copy;
            }
            return options;
        }

        private static bool IsFileSaved(bool isSaved, int errors, string filePath, out string error)
        {
            error = "";
            // Success needs all three: a true return, an empty error mask and the file actually
            // present on disk.
            if (isSaved && errors == 0 && File.Exists(filePath))
            {
                return true;
            }
            error = isSaved && errors == 0
                ? "[SAVEAS-014] SolidWorks reported success, but the file was not found: " + filePath + "."
                : "[SAVEAS-015] SolidWorks could not save the document as " + filePath + ": " + GetFlagText(typeof(swFileSaveError_e), errors) + ".";
            return false;
        }

        /// <summary>
        /// Warns when the open document does not refer to the expected file after "Save As".
        /// </summary>
        private static void AddDocumentPathWarning(DocumentSaveAsReport report, string documentPath)
        {
            // After a copy the document should still point at its old path; after a rename it
            // should point at the new file. Both blank counts as expected, because IsSamePath
            // returns false for blank paths.
            string expectedPath = report.IsCopy ? report.PreviousPath : report.FilePath;
            if ((documentPath.Length == 0 && expectedPath.Length == 0) || IsSamePath(documentPath, expectedPath))
            {
                return;
            }
            report.Warnings.Add("[SAVEAS-016] The open document now refers to \"" + documentPath + "\" instead of \"" + expectedPath + "\".");
        }

        internal static string GetDocumentType(ModelDoc2 document)
        {
            // The cast selects the SolidWorks document-type method, not object.GetType; any other
            // document type maps to an empty string.
            switch (((IModelDoc2)document).GetType())
            {
                case (int)swDocumentTypes_e.swDocPART:
                    return "part";
                case (int)swDocumentTypes_e.swDocASSEMBLY:
                    return "assembly";
                case (int)swDocumentTypes_e.swDocDRAWING:
                    return "drawing";
                default:
                    return "";
            }
        }

        private static bool IsSamePath(string path, string otherPath)
        {
            // Blank paths never match anything, including each other.
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(otherPath))
            {
                return false;
            }
            // Both sides go through the save service's normalization and are then compared
            // ignoring case, so spelling and case differences do not matter.
            return string.Equals(SolidWorksDocumentSaveService.GetNormalizedPath(path), SolidWorksDocumentSaveService.GetNormalizedPath(otherPath), StringComparison.OrdinalIgnoreCase);
        }

        internal static string GetFlagText(Type enumType, int flags)
        {
            List<string> names = GetFlagNames(enumType, flags);
            if (names.Count > 0)
            {
                // Named flags give text such as "NameA, NameB (6)"; a non-zero mask with no named
                // bits gives "code 6"; zero gives the no-error-code text.
                return string.Join(", ", names.ToArray()) + " (" + flags.ToString() + ")";
            }
            return flags != 0 ? "code " + flags.ToString() : "SolidWorks returned no error code";
        }

        private static void AddSaveWarnings(DocumentSaveAsReport report, int warnings)
        {
            foreach (string warningText in GetFlagNames(typeof(swFileSaveWarning_e), warnings))
            {
                report.Warnings.Add("SolidWorks save warning " + warningText + ".");
            }
        }

        private static List<string> GetFlagNames(Type enumType, int flags)
        {
            List<string> result = new List<string>();
            foreach (object item in Enum.GetValues(enumType))
            {
                int value = (int)item;
                // Zero-valued members are skipped because every mask would contain them, and a
                // multi-bit member is listed only when all of its bits are set.
                if (value != 0 && (flags & value) == value)
                {
                    result.Add(Enum.GetName(enumType, item));
                }
            }
            return result;
        }
    }
}
