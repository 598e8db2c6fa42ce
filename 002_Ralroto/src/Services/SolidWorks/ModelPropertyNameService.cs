/*
 * Reads custom property names from a SolidWorks part or assembly: either the model active in a
 * running session, or a file on disk. Callers first get the application from GetRunningApplication
 * and pass it to GetActiveModelSource, GetRecentModelFiles or GetFileModelSource. A null
 * application is treated as SolidWorks not running. Both source paths end in GetPropertySource,
 * which pairs a path and a display title with the names GetPropertyNames collects from the file
 * level and every configuration. Failures surface as InvalidOperationException with a bracketed
 * code, except for the recent-files list, which falls back to an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;
using ralroto.Models.Windows;
using ralroto.Services.SolidWorks.FileProperties;

namespace ralroto.Services.SolidWorks
{
    internal static class ModelPropertyNameService
    {
        internal static SldWorks GetRunningApplication()
        {
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            if (!connection.IsSuccessful)
            {
                // With no SolidWorks process at all, the method returns null so callers can treat
                // SolidWorks as absent. A failure while one or more processes are running is
                // raised as an error.
                if (connection.ProcessCount == 0)
                {
                    return null;
                }
                throw new InvalidOperationException(
                    "[MODPROPNAME-001] Could not connect to SolidWorks: "
                    + connection.FailureReason);
            }
            return connection.Application;
        }

        internal static ModelPropertySource GetActiveModelSource(SldWorks application)
        {
            if (application == null)
            {
                return null;
            }

            try
            {
                var document = application.ActiveDoc as ModelDoc2;
                // Drawings and an empty session both give null rather than an error, because only
                // parts and assemblies carry the property names read here.
                return IsModelDocument(document) ? GetPropertySource(document) : null;
            }
            catch (COMException ex)
            {
                throw new InvalidOperationException(
                    "[MODPROPNAME-002] Could not read model property names.", ex);
            }
            catch (InvalidCastException ex)
            {
                throw new InvalidOperationException(
                    "[MODPROPNAME-003] Could not access the active model.", ex);
            }
        }

        internal static IList<RecentSolidWorksFile> GetRecentModelFiles(SldWorks application)
        {
            if (application == null)
            {
                return new List<RecentSolidWorksFile>();
            }
            try
            {
                return new SolidWorksFileSelectionService().GetRecentFiles(
                    application,
                    false);
            }
            catch (Exception ex)
            when (ex is COMException || ex is InvalidCastException)
            {
                // Only COM and cast failures are caught here. The list is optional, so a warning
                // is logged and an empty list lets the caller carry on.
                Trace.TraceWarning(
                    "[MODPROPNAME-009] Could not read recent model files: " + ex.Message);
                return new List<RecentSolidWorksFile>();
            }
        }

        internal static ModelPropertySource GetFileModelSource(
            SldWorks application,
            string filePath)
        {
            var fileSelection = new SolidWorksFileSelectionService();
            // The file check runs before the application check, so a bad path is reported as
            // unavailable even when SolidWorks is not running.
            if (fileSelection.GetSelectedFileError(filePath, false) != null)
            {
                throw new InvalidOperationException(
                    "[MODPROPNAME-006] The selected model file is unavailable.");
            }
            if (application == null)
            {
                throw new InvalidOperationException(
                    "[MODPROPNAME-007] SolidWorks is not available.");
            }

            var document = application.GetOpenDocumentByName(filePath) as ModelDoc2;
            // A document that is already open is reused and left open. Only a document opened here
            // is closed afterwards, so a model the user already has open stays open.
            bool opened = document == null;
            if (opened)
            {
                int type = Path.GetExtension(filePath).Equals(
                    ".sldasm", StringComparison.OrdinalIgnoreCase)
                    ? (int)swDocumentTypes_e.swDocASSEMBLY
                    : (int)swDocumentTypes_e.swDocPART;
                int errors = 0;
                int warnings = 0;
                // Any extension other than .sldasm, compared case-insensitively, is opened as a
                // part. The silent and read-only flags open the file without prompts. The numeric
                // code returned in errors goes into the exception message.
                document = application.OpenDoc6(
                    filePath,
                    type,
                    (int)(swOpenDocOptions_e.swOpenDocOptions_Silent
                        | swOpenDocOptions_e.swOpenDocOptions_ReadOnly),
                    "",
                    ref errors,
                    ref warnings);
                if (document == null)
                {
                    throw new InvalidOperationException(
                        "[MODPROPNAME-008] Could not open the selected model: " + errors);
                }
            }

            try
            {
                return GetPropertySource(document, filePath);
            }
            finally
            {
                // This runs in finally so the document opened above is closed even when reading
                // its properties throws.
                if (opened)
                {
                    application.CloseDoc(filePath);
                }
            }
        }

        private static ModelPropertySource GetPropertySource(
            ModelDoc2 document,
            string filePath = null)
        {
            // The path is taken from the explicit file path first, then from the document's saved
            // path, then empty. An empty path, as for an unsaved document, makes the title fall
            // back to the document's own title.
            string path = filePath ?? document.GetPathName() ?? "";
            string title = string.IsNullOrEmpty(path)
                ? document.GetTitle()
                : Path.GetFileName(path);
            return new ModelPropertySource(
                path,
                title,
                GetPropertyNames(document));
        }

        internal static List<string> GetPropertyNames(ModelDoc2 document)
        {
            if (document == null)
            {
                throw new InvalidOperationException(
                    "[MODPROPNAME-004] SolidWorks has no active model.");
            }
            if (!IsModelDocument(document))
            {
                throw new InvalidOperationException(
                    "[MODPROPNAME-005] Open a part or assembly in SolidWorks.");
            }

            // File-level names come first, read with an empty configuration name, and each
            // configuration's names are appended after them. Duplicates are kept, so a name set at
            // file level and in two configurations appears three times.
            List<string> names = FilePropertyReader.GetPropertyNames(
                FilePropertyReader.GetManager(document, ""));
            // A null configuration list becomes an empty array, which leaves only the file-level
            // names.
            foreach (string configurationName
                in document.GetConfigurationNames() as string[] ?? new string[0])
            {
                names.AddRange(FilePropertyReader.GetPropertyNames(
                    FilePropertyReader.GetManager(document, configurationName)));
            }
            return names;
        }

        private static bool IsModelDocument(ModelDoc2 document)
        {
            if (document == null)
            {
                return false;
            }
            // The cast selects the interop GetType, which returns the document type as an int,
            // rather than System.Object.GetType.
            int type = ((IModelDoc2)document).GetType();
            return type == (int)swDocumentTypes_e.swDocPART
                || type == (int)swDocumentTypes_e.swDocASSEMBLY;
        }
    }
}
