/*
 * Saves the active SolidWorks document as a part, assembly or drawing template, in two steps.
 * CreatePlan checks the active document, resolves the target folder from the request or the
 * settings, builds the file name and extension, and checks whether overwriting is allowed. Its
 * result holds either a template path or an error message. Save then reads the active document
 * again, refuses if its type no longer matches the plan, and writes a silent copy with SaveAs.
 * Failures come back as text, where "" means success, and COM reads fall back to "" or 0.
 */
using System;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// FileName and FolderPath may be null or blank. A blank name falls back to the document title,
    /// and a blank folder falls back to the templates folder from the settings.
    /// </summary>
    internal sealed class DocumentTemplateSaveRequest
    {
        public string FileName { get; set; }
        public string FolderPath { get; set; }
        public bool IsOverwriteAllowed { get; set; }
    }

    /// <summary>
    /// A failed plan has ErrorMessage set, empty strings in the other text fields and
    /// IsExistingFile false.
    /// </summary>
    internal sealed class DocumentTemplateSavePlan
    {
        public string DocumentType { get; set; }
        public string DocumentTitle { get; set; }
        public string TemplatePath { get; set; }
        public bool IsExistingFile { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsSuccessful { get { return string.IsNullOrEmpty(ErrorMessage); } }
    }

    internal sealed class SolidWorksDocumentTemplateService
    {
        public DocumentTemplateSavePlan CreatePlan(SldWorks application, DocumentTemplateSaveRequest request)
        {
            // A null application also gives a null document here, so a missing SolidWorks is
            // reported as DOCTPL-001.
            ModelDoc2 document = GetActiveDocument(application);
            if (document == null)
            {
                return CreateFailedPlan("[DOCTPL-001] SolidWorks has no active document.");
            }

            // The type is "" both for other document kinds and when reading the type throws,
            // because GetInt then yields 0.
            string documentType = GetDocumentType(document);
            if (documentType.Length == 0)
            {
                return CreateFailedPlan("[DOCTPL-002] The active document is not a part, an assembly or a drawing.");
            }

            return CreatePlan(document, documentType, request);
        }

        private static DocumentTemplateSavePlan CreatePlan(ModelDoc2 document, string documentType, DocumentTemplateSaveRequest request)
        {
            string title = GetText(() => document.GetTitle());
            // The folder is trimmed, so a path made only of whitespace falls back to the settings
            // folder.
            string folder = (request.FolderPath ?? "").Trim();
            if (folder.Length == 0)
            {
                folder = DrawingCreationSettingsService.GetTemplatesFolder();
            }
            if (folder.Length == 0)
            {
                return CreateFailedPlan("[DOCTPL-003] No target folder. Pass 'folder_path' or choose the RALROTO resources folder in the settings.");
            }
            if (!Directory.Exists(folder))
            {
                return CreateFailedPlan("[DOCTPL-004] The target folder does not exist: " + folder + ".");
            }

            return CreatePlan(documentType, title, folder, request);
        }

        private static DocumentTemplateSavePlan CreatePlan(string documentType, string title, string folder, DocumentTemplateSaveRequest request)
        {
            // For example, with a blank file_name and the title "Bracket.SLDPRT", this gives
            // "Bracket"; for a part the path ends in "Bracket.prtdot". A requested "Base.prtdot"
            // also becomes "Base".
            string fileName = GetFileName(request.FileName, title);
            if (!ralroto.Services.Files.FileSystemPathGuard.IsValidFileName(fileName + GetExtension(documentType)))
            {
                return CreateFailedPlan("[DOCTPL-005] Argument 'file_name' is not a valid file name.");
            }

            string templatePath = Path.Combine(folder, fileName + GetExtension(documentType));
            // An existing file passes only when overwriting is allowed, and IsExistingFile then
            // marks the save as a replacement.
            if (File.Exists(templatePath) && !request.IsOverwriteAllowed)
            {
                return CreateFailedPlan("[DOCTPL-006] The template already exists: " + templatePath + ". Pass 'overwrite' to replace it.");
            }

            return new DocumentTemplateSavePlan
            {
                DocumentType = documentType,
                DocumentTitle = title,
                TemplatePath = templatePath,
                IsExistingFile = File.Exists(templatePath),
                ErrorMessage = ""
            };
        }

        // The template is saved as a copy, so the active document stays on its
        // own file.
        public string Save(SldWorks application, DocumentTemplateSavePlan plan)
        {
            ModelDoc2 document = GetActiveDocument(application);
            if (document == null)
            {
                return "[DOCTPL-007] SolidWorks has no active document.";
            }
            // Only the type is compared, so a different document of the same type would still pass
            // this check.
            if (!string.Equals(GetDocumentType(document), plan.DocumentType, StringComparison.Ordinal))
            {
                return "[DOCTPL-008] The active document changed before saving the template.";
            }
            return SaveCopy(document, plan.TemplatePath);
        }

        private static string SaveCopy(ModelDoc2 document, string templatePath)
        {
            int errors = 0;
            int warnings = 0;
            try
            {
                // Only the error code is used in the message below.
                bool saved = document.Extension.SaveAs(
                    templatePath,
                    (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                    (int)swSaveAsOptions_e.swSaveAsOptions_Silent | (int)swSaveAsOptions_e.swSaveAsOptions_Copy,
                    null,
                    ref errors,
                    ref warnings);
                return saved ? "" : "[DOCTPL-009] SolidWorks did not save the template. Error " + errors.ToString() + ".";
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                return "[DOCTPL-010] SolidWorks error: " + exception.Message;
            }
        }

        private static ModelDoc2 GetActiveDocument(SldWorks application)
        {
            if (application == null)
            {
                return null;
            }
            try
            {
                return application.ActiveDoc as ModelDoc2;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        private static string GetDocumentType(ModelDoc2 document)
        {
            // The cast selects the SolidWorks document-type method rather than Object.GetType, and
            // a COMException yields 0, which maps to "".
            int type = GetInt(((IModelDoc2)document).GetType);
            if (type == (int)swDocumentTypes_e.swDocPART)
            {
                return "part";
            }
            if (type == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                return "assembly";
            }
            return type == (int)swDocumentTypes_e.swDocDRAWING ? "drawing" : "";
        }

        public static string GetExtension(string documentType)
        {
            if (documentType == "part")
            {
                return ".prtdot";
            }
            // Any value other than "part" or "assembly", including "" or an unknown type, maps to
            // ".drwdot".
            return documentType == "assembly" ? ".asmdot" : ".drwdot";
        }

        private static string GetFileName(string fileName, string title)
        {
            string requestedName = (fileName ?? "").Trim();
            if (requestedName.Length == 0)
            {
                requestedName = title;
            }
            // This also drops any folder part. For example, "sub\x.prtdot" gives "x".
            return Path.GetFileNameWithoutExtension(requestedName) ?? "";
        }

        private static DocumentTemplateSavePlan CreateFailedPlan(string errorMessage)
        {
            return new DocumentTemplateSavePlan { DocumentType = "", DocumentTitle = "", TemplatePath = "", ErrorMessage = errorMessage };
        }

        private static string GetText(Func<string> read)
        {
            try { return read() ?? ""; }
            catch (System.Runtime.InteropServices.COMException) { return ""; }
        }

        private static int GetInt(Func<int> read)
        {
            try { return read(); }
            catch (System.Runtime.InteropServices.COMException) { return 0; }
        }
    }
}
