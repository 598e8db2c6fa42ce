using System;
using System.Collections.Generic;
using System.IO;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.FileProperties
{
    internal sealed class FilePropertyService
    {
        /// <summary>
        /// Three collaborators: the reader is used for read requests, the writer for custom
        /// property changes, and the summary service for summary information.
        /// </summary>
        private readonly FilePropertyReader reader = new FilePropertyReader();
        private readonly FilePropertyWriter writer = new FilePropertyWriter();
        private readonly FileSummaryInfoService summaryInfoService = new FileSummaryInfoService();

        /// <summary>
        /// Returns null with a coded error when the request cannot run. On success, error is "".
        /// Failures of single properties are reported inside the report's changes and do not appear
        /// in error. Only COMException is caught; other exceptions propagate.
        /// </summary>
        public FilePropertyReport Execute(global::SolidWorks.Interop.sldworks.SldWorks application, FilePropertyRequest request, out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[FILEPROP-001] SolidWorks is not running.";
                return null;
            }

            if (request == null)
            {
                error = "[FILEPROP-002] The document property request is empty.";
                return null;
            }

            try
            {
                global::SolidWorks.Interop.sldworks.ModelDoc2 document = GetDocument(application, request.FilePath, out error);
                // A null document means GetDocument has already set error.
                return document == null ? null : GetReport(document, request, out error);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                error = "[FILEPROP-003] SolidWorks could not process the document properties: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Configurations are resolved before the report is created, so an unknown configuration
        /// name produces no report at all. A read returns right after the read data is filled in. A
        /// change also goes through the save handling.
        /// </summary>
        private FilePropertyReport GetReport(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request, out string error)
        {
            List<string> configurations;
            if (!TryGetConfigurations(document, request, out configurations, out error))
            {
                return null;
            }

            FilePropertyReport report = CreateReport(document, request);
            if (request.IsReadAction)
            {
                SetReadData(document, request, report, configurations);
                return report;
            }

            SetChanges(document, request, report, configurations);
            SetSaveState(document, request, report);
            return report;
        }

        private static global::SolidWorks.Interop.sldworks.ModelDoc2 GetDocument(global::SolidWorks.Interop.sldworks.SldWorks application, string filePath, out string error)
        {
            error = "";
            if (filePath.Length == 0)
            {
                global::SolidWorks.Interop.sldworks.ModelDoc2 activeDocument = application.ActiveDoc as global::SolidWorks.Interop.sldworks.ModelDoc2;
                if (activeDocument != null)
                {
                    return activeDocument;
                }

                error = "[FILEPROP-004] SolidWorks has no active document.";
                return null;
            }

            global::SolidWorks.Interop.sldworks.ModelDoc2 openedDocument = FindOpenDocument(application, filePath);
            if (openedDocument != null)
            {
                return openedDocument;
            }

            // Documents are only looked up here and never opened, so a path that is not open
            // always ends in FILEPROP-005.
            error = "[FILEPROP-005] The document '" + filePath + "' is not open in SolidWorks. Open it first and repeat the request.";
            return null;
        }

        /// <summary>
        /// Makes a single pass over the open documents. An exact path match, ignoring case, is
        /// returned at once; otherwise the first match by file name is remembered. For example,
        /// when searching for C:\a\Part.sldprt among [D:\b\Part.SLDPRT, C:\A\PART.SLDPRT], the
        /// second document is returned even though the first one matched by name earlier.
        /// </summary>
        private static global::SolidWorks.Interop.sldworks.ModelDoc2 FindOpenDocument(global::SolidWorks.Interop.sldworks.SldWorks application, string filePath)
        {
            Array documents = application.GetDocuments() as Array;
            if (documents == null)
            {
                return null;
            }

            global::SolidWorks.Interop.sldworks.ModelDoc2 nameMatch = null;
            foreach (object item in documents)
            {
                global::SolidWorks.Interop.sldworks.ModelDoc2 document = item as global::SolidWorks.Interop.sldworks.ModelDoc2;
                // Items that are not ModelDoc2, and documents with no saved path, give "".
                // IsSameDocument rejects "", so unsaved documents never match a path.
                string path = document == null ? "" : Convert.ToString(document.GetPathName()) ?? "";
                if (path.Length > 0 && string.Equals(path, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    return document;
                }

                if (nameMatch == null && IsSameDocument(path, filePath))
                {
                    nameMatch = document;
                }
            }

            return nameMatch;
        }

        private static bool IsSameDocument(string openPath, string filePath)
        {
            if (openPath.Length == 0)
            {
                return false;
            }

            if (string.Equals(openPath, filePath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Matching falls back to the bare file name, so "C:\a\Part.sldprt" matches an open
            // "D:\b\Part.SLDPRT". An exact path match is preferred by the caller; otherwise, with
            // two open files of the same name, the first one in GetDocuments order wins.
            return string.Equals(Path.GetFileName(openPath), Path.GetFileName(filePath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Summary targets get an empty list, because custom configurations are not used for them.
        /// With all configurations, every name is taken. A change fails with FILEPROP-006 if there
        /// are none, but a read may go ahead with an empty list. With no named configuration, a
        /// change gets the single entry "", which the writer treats as the document itself, and a
        /// read gets an empty list. A named configuration goes through TryAddNamedConfiguration.
        /// </summary>
        private static bool TryGetConfigurations(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request, out List<string> configurations, out string error)
        {
            configurations = new List<string>();
            error = "";
            if (request.IsSummaryTarget)
            {
                return true;
            }

            List<string> names = GetConfigurationNames(document);
            if (request.IsAllConfigurations)
            {
                configurations.AddRange(names);
                return request.IsReadAction || IsConfigurationListFilled(configurations, out error);
            }

            if (request.Configuration.Length == 0)
            {
                if (!request.IsReadAction)
                {
                    configurations.Add("");
                }

                return true;
            }

            return TryAddNamedConfiguration(names, request, configurations, out error);
        }

        private static bool IsConfigurationListFilled(List<string> configurations, out string error)
        {
            error = "";
            if (configurations.Count > 0)
            {
                return true;
            }

            error = "[FILEPROP-006] The document has no configurations to change.";
            return false;
        }

        /// <summary>
        /// Matching ignores case, but the document's own spelling is stored. For example, a request
        /// for "default" adds "Default".
        /// </summary>
        private static bool TryAddNamedConfiguration(List<string> names, FilePropertyRequest request, List<string> configurations, out string error)
        {
            error = "";
            foreach (string name in names)
            {
                if (string.Equals(name, request.Configuration, StringComparison.OrdinalIgnoreCase))
                {
                    configurations.Add(name);
                    return true;
                }
            }

            error = "[FILEPROP-007] The document has no configuration '" + request.Configuration + "'.";
            return false;
        }

        /// <summary>
        /// A null result gives an empty list, and blank names are dropped, so "" never appears here
        /// as a configuration name.
        /// </summary>
        private static List<string> GetConfigurationNames(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            List<string> names = new List<string>();
            Array values = document.GetConfigurationNames() as Array;
            if (values == null)
            {
                return names;
            }

            foreach (object value in values)
            {
                string name = Convert.ToString(value) ?? "";
                if (name.Length > 0)
                {
                    names.Add(name);
                }
            }

            return names;
        }

        /// <summary>
        /// Gives "" when there is no configuration manager or no active configuration.
        /// </summary>
        private static string GetActiveConfigurationName(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            global::SolidWorks.Interop.sldworks.ConfigurationManager manager = document.ConfigurationManager;
            global::SolidWorks.Interop.sldworks.Configuration configuration = manager == null ? null : manager.ActiveConfiguration;
            return configuration == null ? "" : configuration.Name ?? "";
        }

        /// <summary>
        /// The document name and path come from the document itself, not from the request path.
        /// ConfigurationNames lists every configuration, whichever ones the request touches.
        /// </summary>
        private static FilePropertyReport CreateReport(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request)
        {
            FilePropertyReport report = new FilePropertyReport
            {
                Action = FilePropertyRequest.GetActionName(request.Action),
                Target = request.Target,
                Configuration = request.Configuration,
                DocumentName = Convert.ToString(document.GetTitle()) ?? "",
                DocumentPath = Convert.ToString(document.GetPathName()) ?? "",
                DocumentType = GetDocumentTypeName(document),
                ActiveConfiguration = GetActiveConfigurationName(document)
            };
            report.ConfigurationNames.AddRange(GetConfigurationNames(document));
            return report;
        }

        private static string GetDocumentTypeName(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            // The cast to IModelDoc2 calls the SolidWorks GetType, not object.GetType. The values
            // 1, 2 and 3 are the SolidWorks document types part, assembly and drawing; any other
            // value gives "".
            int type = ((global::SolidWorks.Interop.sldworks.IModelDoc2)document).GetType();
            if (type == 1)
            {
                return "part";
            }

            if (type == 2)
            {
                return "assembly";
            }

            return type == 3 ? "drawing" : "";
        }

        /// <summary>
        /// Summary values are read for every read, even for a custom target. Document-level
        /// properties are read with the configuration "". Then the chosen configurations are read,
        /// with the active configuration name passed along.
        /// </summary>
        private void SetReadData(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request, FilePropertyReport report, List<string> configurations)
        {
            report.SummaryValues.AddRange(summaryInfoService.GetValues(document));
            if (request.IsSummaryTarget)
            {
                return;
            }

            report.DocumentProperties.AddRange(reader.GetProperties(document, ""));
            report.Configurations.AddRange(reader.GetConfigurations(document, configurations, report.ActiveConfiguration));
        }

        /// <summary>
        /// For a summary target the configuration list is ignored. Otherwise the changes of each
        /// configuration are appended in list order. The list is never empty for a change, because
        /// TryGetConfigurations either fails or adds at least one entry.
        /// </summary>
        private void SetChanges(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request, FilePropertyReport report, List<string> configurations)
        {
            if (request.IsSummaryTarget)
            {
                report.Changes.AddRange(GetSummaryChanges(document, request));
                return;
            }

            foreach (string configuration in configurations)
            {
                report.Changes.AddRange(GetCustomChanges(document, request, configuration));
            }
        }

        private List<FilePropertyChange> GetSummaryChanges(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request)
        {
            // Any action other than Set clears the named summary fields.
            return request.Action == FilePropertyAction.Set ? summaryInfoService.SetValues(document, request.Items) : summaryInfoService.ClearValues(document, request.Names);
        }

        private List<FilePropertyChange> GetCustomChanges(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request, string configuration)
        {
            if (request.Action == FilePropertyAction.Set)
            {
                return writer.SetProperties(document, configuration, request.Items);
            }

            if (request.Action == FilePropertyAction.Rename)
            {
                return writer.RenameProperties(document, configuration, request.Items);
            }

            // Set, Rename and Delete are matched explicitly; any other action clears the named
            // properties.
            return request.Action == FilePropertyAction.Delete
                ? writer.DeleteProperties(document, configuration, request.Names)
                : writer.ClearProperties(document, configuration, request.Names);
        }

        /// <summary>
        /// With no counted changes, nothing is flagged or saved. Otherwise the document is marked
        /// as modified in SolidWorks even when no save is requested. A document with no path is
        /// never saved here.
        /// </summary>
        private static void SetSaveState(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyRequest request, FilePropertyReport report)
        {
            if (report.ChangedCount == 0)
            {
                report.SaveMessage = "Nothing was changed, so the document was not saved.";
                return;
            }

            document.SetSaveFlag();
            if (!request.IsSaveRequested)
            {
                report.SaveMessage = "The changes stay in the open document until it is saved.";
                return;
            }

            if (report.DocumentPath.Length == 0)
            {
                report.SaveMessage = "[FILEPROP-008] The document has no file path yet, so it was not saved.";
                return;
            }

            SetSavedDocument(document, report);
        }

        private static void SetSavedDocument(global::SolidWorks.Interop.sldworks.ModelDoc2 document, FilePropertyReport report)
        {
            int errors = 0;
            int warnings = 0;
            // This is a silent save. errors receives the SolidWorks error code, and warnings is
            // not used. IsDocumentSaved is left unchanged on every path that does not reach this
            // call.
            report.IsDocumentSaved = document.Save3((int)global::SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
            if (!report.IsDocumentSaved)
            {
                report.SaveMessage = "[FILEPROP-009] SolidWorks could not save the document, error code " + errors + ".";
            }
        }
    }
}
