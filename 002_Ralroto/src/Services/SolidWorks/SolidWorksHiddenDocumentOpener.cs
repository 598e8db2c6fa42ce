/*
 * Finds and opens SolidWorks documents. FindOpenDocument looks for an already open document by
 * normalized path, and OpenHidden opens a document silently while visibility for its type is
 * switched off. IsAlreadyOpen tests the warning flags for an already open file, and
 * GetDocumentType maps a file extension to a document type. SolidWorksDocumentExportService calls
 * FindOpenDocument first and uses OpenHidden only when that returns null.
 */
using System;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>Opens documents without showing them in the SolidWorks window.
    /// The document type about to be opened is made invisible for the call and
    /// made visible again as soon as the call returns.</summary>
    internal static class SolidWorksHiddenDocumentOpener
    {
        public static ModelDoc2 FindOpenDocument(SldWorks application, string filePath)
        {
            Array openDocuments = application.GetDocuments() as Array;
            if (openDocuments == null)
            {
                return null;
            }
            // Both paths are normalized with the save service's helper and compared ignoring case,
            // and the first document that matches is returned.
            string wantedPath = SolidWorksDocumentSaveService.GetNormalizedPath(filePath);
            foreach (object item in openDocuments)
            {
                ModelDoc2 document = item as ModelDoc2;
                if (document != null && string.Equals(
                    SolidWorksDocumentSaveService.GetNormalizedPath(Convert.ToString(document.GetPathName()) ?? ""),
                    wantedPath, StringComparison.OrdinalIgnoreCase))
                {
                    return document;
                }
            }
            return null;
        }

        public static ModelDoc2 OpenHidden(SldWorks application, string filePath, int documentType, bool writable, out int errors, out int warnings)
        {
            errors = 0;
            warnings = 0;
            // Silent is always set, and ReadOnly is added unless writable is true.
            int options = (int)swOpenDocOptions_e.swOpenDocOptions_Silent;
            if (!writable)
            {
                options |= (int)swOpenDocOptions_e.swOpenDocOptions_ReadOnly;
            }
            // Visibility is set back in the finally block, so it returns even when OpenDoc6
            // throws. It is always set to true afterwards, not to whatever it was before the call.
            application.DocumentVisible(false, documentType);
            try
            {
                return application.OpenDoc6(filePath, documentType, options, "", ref errors, ref warnings);
            }
            finally
            {
                application.DocumentVisible(true, documentType);
            }
        }

        // The warning says SolidWorks handed back a document that was already open.
        public static bool IsAlreadyOpen(int warnings)
        {
            // True when the already-open bit is set in the warnings, whatever other bits are
            // present.
            return (warnings & (int)swFileLoadWarning_e.swFileLoadWarning_AlreadyOpen) != 0;
        }

        /// <summary>Zero when the extension names no document type SolidWorks
        /// can open.</summary>
        public static int GetDocumentType(string filePath)
        {
            // A null path is treated as "" and gives 0. The comparison ignores case, so "A.SLDDRW"
            // is read as a drawing.
            string extension = Path.GetExtension(filePath ?? "") ?? "";
            if (string.Equals(extension, ".slddrw", StringComparison.OrdinalIgnoreCase))
            {
                return (int)swDocumentTypes_e.swDocDRAWING;
            }
            if (string.Equals(extension, ".sldasm", StringComparison.OrdinalIgnoreCase))
            {
                return (int)swDocumentTypes_e.swDocASSEMBLY;
            }
            if (string.Equals(extension, ".sldprt", StringComparison.OrdinalIgnoreCase))
            {
                return (int)swDocumentTypes_e.swDocPART;
            }
            return 0;
        }
    }
}
