/*
 * Opens a list of SolidWorks part, assembly and drawing files and makes each one the active
 * document, returning one result per distinct path in input order. Each path is typed by its
 * extension and validated before any SolidWorks call. A document already open under the same path
 * is activated as it is rather than reopened. A failure is reported per path with status "failed"
 * and a coded message, so one bad path does not stop the rest; "opened" and "already_open" mark
 * the two successful cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Opens SolidWorks documents and activates them. Open documents are activated without reloading.
    /// </summary>
    internal sealed class SolidWorksDrawingOpenService
    {
        public List<DrawingOpenItemResult> Open(SldWorks application, IEnumerable<string> documentPaths)
        {
            List<DrawingOpenItemResult> results = new List<DrawingOpenItemResult>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (documentPaths == null) return results;

            foreach (string path in documentPaths)
            {
                // Duplicates are compared case-insensitively, and a null path is keyed as the
                // empty string, so only the first null or empty entry produces a result.
                if (!seen.Add(path ?? "")) continue;
                results.Add(OpenOne(application, path));
            }
            return results;
        }

        private static DrawingOpenItemResult OpenOne(SldWorks application, string path)
        {
            int documentType = GetDocumentType(path);
            string validationError = Validate(application, path, documentType);
            // A validation failure returns before any SolidWorks call is made.
            if (validationError.Length > 0) return CreateResult(path, "failed", validationError);

            // COM exceptions raised while looking up, opening or activating the document become a
            // failed result instead of propagating.
            try { return OpenValidated(application, path, documentType); }
            catch (COMException exception) { return CreateResult(path, "failed", "[DRAWOPEN-006] SolidWorks open error: " + exception.Message); }
        }

        private static DrawingOpenItemResult OpenValidated(SldWorks application, string path, int documentType)
        {
            ModelDoc2 document = GetOpenDocument(application, path);
            string status = "already_open";
            if (document == null)
            {
                string errorMessage;
                document = OpenDocument(application, path, documentType, out errorMessage);
                if (document == null) return CreateResult(path, "failed", errorMessage);
                status = "opened";
            }
            return ActivateDocument(application, document, path, status);
        }

        private static ModelDoc2 OpenDocument(SldWorks application, string path, int documentType, out string errorMessage)
        {
            int error = 0;
            int warning = 0;
            // Opens silently with an empty configuration name; on failure, the numeric error and
            // warning codes from SolidWorks go into the message.
            ModelDoc2 document = application.OpenDoc6(path, documentType, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref error, ref warning);
            errorMessage = document == null ? "[DRAWOPEN-001] SolidWorks error " + error + ", warning " + warning + "." : "";
            return document;
        }

        private static DrawingOpenItemResult ActivateDocument(SldWorks application, ModelDoc2 document, string path, string status)
        {
            int activationError = 0;
            // Activates by title without rebuilding; success is judged by whether a ModelDoc2
            // comes back, otherwise the activation error code is reported.
            object activated = application.ActivateDoc3(document.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref activationError);
            return activated is ModelDoc2
                ? CreateResult(path, status, "")
                : CreateResult(path, "failed", "[DRAWOPEN-007] SolidWorks activation error " + activationError + ".");
        }

        private static string Validate(SldWorks application, string path, int documentType)
        {
            // The checks run in this order, so a disconnected application is reported before any
            // path problem, and an unknown extension before the absolute-path and existence
            // checks.
            if (application == null) return "[DRAWOPEN-002] SolidWorks is not connected.";
            if (documentType == 0) return "[DRAWOPEN-003] A SolidWorks model or drawing path is required.";
            if (!DrawingCreationSettingsService.IsAbsolutePath(path)) return "[DRAWOPEN-005] An absolute file path is required.";
            if (!File.Exists(path)) return "[DRAWOPEN-004] The SolidWorks file does not exist.";
            return "";
        }

        private static int GetDocumentType(string path)
        {
            string extension;
            // A path for which Path.GetExtension throws ArgumentException is treated as untyped,
            // like a null path or an unrecognised extension, and Validate then rejects it as type
            // 0.
            try { extension = Path.GetExtension(path ?? ""); }
            catch (ArgumentException) { return (int)swDocumentTypes_e.swDocNONE; }

            // The comparison is case-insensitive, so ".sldprt" and ".SLDPRT" both map to a part.
            switch ((extension ?? "").ToUpperInvariant())
            {
                case ".SLDPRT": return (int)swDocumentTypes_e.swDocPART;
                case ".SLDASM": return (int)swDocumentTypes_e.swDocASSEMBLY;
                case ".SLDDRW": return (int)swDocumentTypes_e.swDocDRAWING;
                default: return (int)swDocumentTypes_e.swDocNONE;
            }
        }

        private static ModelDoc2 GetOpenDocument(SldWorks application, string path)
        {
            Array documents = application.GetDocuments() as Array;
            if (documents == null) return null;
            foreach (object rawDocument in documents)
            {
                ModelDoc2 document = rawDocument as ModelDoc2;
                // Matches the saved full path case-insensitively, so unsaved documents, whose path
                // is empty, never match a validated path.
                if (document != null && string.Equals(Convert.ToString(document.GetPathName()), path, StringComparison.OrdinalIgnoreCase)) return document;
            }
            return null;
        }

        private static DrawingOpenItemResult CreateResult(string path, string status, string message)
        {
            // A null path or message becomes an empty string, so every result carries non-null
            // text.
            return new DrawingOpenItemResult { DrawingPath = path ?? "", Status = status, Message = message ?? "" };
        }
    }
}
