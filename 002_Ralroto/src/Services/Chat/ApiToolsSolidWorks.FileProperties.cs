/*
 * Turns chat tool requests into SolidWorks operations and packs each outcome into a
 * ChatToolResultData whose payload is a dictionary with snake_case keys. It covers several tools:
 * reading custom properties per configuration, reporting the running or installed SolidWorks
 * version, inserting component files into the active assembly, reading and changing file
 * properties, and listing title block property links. The Register methods add lambdas to handler
 * and context-factory dictionaries keyed by tool-name constants, and the dispatcher calls those
 * lambdas with the tools instance. Most handlers check their arguments before they reach
 * SolidWorks through COM. Expected COM, cast and invalid-operation exceptions become "failed"
 * results rather than escaping the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ralroto.Models.Chat;
using ralroto.Models.SolidWorks;
using ralroto.Properties;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.FileProperties;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Provides <c>ApiTools_SolidWorks</c> public operations to the chat add-in.
    /// </summary>
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Goes through GetStringItems, so a null or non-array return from GetConfigurationNames
        /// gives an empty list, and empty entries inside an array are dropped.
        /// </summary>
        private static List<string> GetConfigurationNames(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            List<string> names = new List<string>();
            foreach (string name in GetStringItems(document.GetConfigurationNames()))
            {
                names.Add(name);
            }

            return names;
        }

        /// <summary>
        /// Builds one dictionary per configuration name, in the order of names, and includes that
        /// configuration's full property list. is_active uses an ordinal, case-sensitive
        /// comparison. For example, names ["Default", "Alt"] with active "Default" mark only the
        /// first entry true, while an active name of "default" would mark neither. property_count
        /// always equals the length of the properties array placed beside it.
        /// </summary>
        private static object[] BuildConfigurationList(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            List<string> names,
            string activeConfiguration)
        {
            List<object> configurations = new List<object>();
            foreach (string name in names)
            {
                object[] properties = BuildPropertyList(document, name);
                configurations.Add(new Dictionary<string, object>
                {
                    { "name", name },
                    { "is_active", string.Equals(name, activeConfiguration, StringComparison.Ordinal) },
                    { "property_count", properties.Length },
                    { "properties", properties }
                });
            }

            return configurations.ToArray();
        }

        /// <summary>
        /// An empty configuration name selects the document-level custom properties
        /// (GetCustomInfoNames); any other name selects that configuration's properties
        /// (GetCustomInfoNames2). configurationName must not be null, because its Length is read.
        /// </summary>
        private static object[] BuildPropertyList(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            string configurationName)
        {
            object value = configurationName.Length == 0
                ? document.GetCustomInfoNames()
                : document.GetCustomInfoNames2(configurationName);
            List<object> properties = new List<object>();
            foreach (string name in GetStringItems(value))
            {
                properties.Add(BuildProperty(document, configurationName, name));
            }

            return properties.ToArray();
        }

        /// <summary>
        /// Uses the same empty-name rule as BuildPropertyList: the CustomInfo indexer for
        /// document-level properties, and CustomInfo2 keyed by configuration for the rest. The
        /// resolved value always comes from GetCustomInfoValue with the configuration name, which
        /// may be empty. Null raw or resolved values become empty strings, so the payload never
        /// carries null for either field.
        /// </summary>
        private static Dictionary<string, object> BuildProperty(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            string configurationName,
            string name)
        {
            string rawValue = configurationName.Length == 0
                ? document.CustomInfo[name]
                : document.CustomInfo2[configurationName, name];
            return new Dictionary<string, object>
            {
                { "name", name },
                { "raw_value", rawValue ?? "" },
                { "resolved_value", document.GetCustomInfoValue(configurationName, name) ?? "" }
            };
        }

        /// <summary>
        /// Normalizes a COM variant into strings, lazily, as an iterator. A lone string is yielded
        /// as is, with no emptiness check. Null or any non-enumerable value yields nothing. For an
        /// array, each item goes through Convert.ToString, and null or empty results are skipped.
        /// For example, { "A", null, "" } yields only "A".
        /// </summary>
        private static IEnumerable<string> GetStringItems(object source)
        {
            if (source is string text)
            {
                yield return text;
                yield break;
            }

            if (!(source is IEnumerable items))
            {
                yield break;
            }

            foreach (object item in items)
            {
                string value = Convert.ToString(item);
                if (!string.IsNullOrEmpty(value))
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Treats a missing argument dictionary the same as one with zero entries.
        /// </summary>
        private static bool HasEmptyArguments(ChatToolRequest request)
        {
            return request.Arguments == null || request.Arguments.Count == 0;
        }

        /// <summary>
        /// Prefers the version of the SolidWorks instance that is running now. It falls back to the
        /// version resource of the installed executable, and returns null when neither source gives
        /// a version string.
        /// </summary>
        private static SolidWorksVersionData GetVersionData()
        {
            SolidWorksVersionData runningVersion = GetRunningVersionData();
            if (runningVersion != null)
            {
                return runningVersion;
            }

            return GetInstalledVersionData();
        }

        /// <summary>
        /// An empty revision string means no running instance could be read, so null is returned
        /// and the caller falls back to the installed version.
        /// </summary>
        private static SolidWorksVersionData GetRunningVersionData()
        {
            string rawVersion = GetRunningRevisionNumber();
            return rawVersion.Length == 0 ? null : CreateVersionData(rawVersion);
        }

        /// <summary>
        /// GetActiveObject looks up the ProgID in the running object table. It throws COMException
        /// when no instance is registered, and the cast throws InvalidCastException when the object
        /// does not expose the SldWorks interface. Both cases return an empty string; any other
        /// exception still propagates to the caller.
        /// </summary>
        private static string GetRunningRevisionNumber()
        {
            try
            {
                object application = System.Runtime.InteropServices.Marshal.GetActiveObject("SldWorks.Application");
                return Convert.ToString(((global::SolidWorks.Interop.sldworks.SldWorks)application).RevisionNumber()) ?? "";
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return "";
            }
            catch (InvalidCastException)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns null when no executable path is found. FileVersionInfo reads the version
        /// resource of the file that exists at the path.
        /// </summary>
        private static SolidWorksVersionData GetInstalledVersionData()
        {
            string applicationPath = GetSolidWorksApplicationPath();
            if (applicationPath.Length == 0)
            {
                return null;
            }

            FileVersionInfo version = FileVersionInfo.GetVersionInfo(applicationPath);
            string rawVersion = GetRawFileVersion(version);
            return rawVersion.Length == 0 ? null : CreateVersionData(rawVersion);
        }

        /// <summary>
        /// ProductVersion takes precedence and FileVersion is the fallback. Null or whitespace-only
        /// values count as absent, so the result is either a real version string or an empty
        /// string.
        /// </summary>
        private static string GetRawFileVersion(FileVersionInfo version)
        {
            if (!string.IsNullOrWhiteSpace(version.ProductVersion))
            {
                return version.ProductVersion;
            }

            return string.IsNullOrWhiteSpace(version.FileVersion) ? "" : version.FileVersion;
        }

        /// <summary>
        /// The solidworks_version setting is used as a path to the executable. File.Exists returns
        /// false for null, empty or missing paths, and in any of those cases the Program Files
        /// search runs instead.
        /// </summary>
        private static string GetSolidWorksApplicationPath()
        {
            string configuredPath = Settings.Default.solidworks_version;
            if (File.Exists(configuredPath))
            {
                return configuredPath;
            }

            return FindInstalledApplicationPath();
        }

        /// <summary>
        /// Probes each Program Files root in order for the fixed SOLIDWORKS
        /// Corp\SOLIDWORKS\SLDWORKS.exe layout. The first root containing the executable wins.
        /// Blank roots are skipped, and an empty string means nothing was found.
        /// </summary>
        private static string FindInstalledApplicationPath()
        {
            foreach (string programFilesPath in GetProgramFilesPaths())
            {
                if (string.IsNullOrWhiteSpace(programFilesPath))
                {
                    continue;
                }

                string executablePath = Path.Combine(programFilesPath, "SOLIDWORKS Corp", "SOLIDWORKS", "SLDWORKS.exe");
                if (File.Exists(executablePath))
                {
                    return executablePath;
                }
            }

            return "";
        }

        /// <summary>
        /// ProgramW6432 points at the 64-bit Program Files folder even inside a 32-bit process,
        /// while SpecialFolder.ProgramFiles follows the process bitness. The environment variable
        /// can be null, which the caller skips, and both entries may name the same folder, which is
        /// then simply probed twice.
        /// </summary>
        private static string[] GetProgramFilesPaths()
        {
            return new[]
            {
                Environment.GetEnvironmentVariable("ProgramW6432"),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
            };
        }

        /// <summary>
        /// Build keeps the raw string unchanged, while the version, major version and service pack
        /// texts are derived from it by SolidWorksVersionNumber.
        /// </summary>
        private static SolidWorksVersionData CreateVersionData(string rawVersion)
        {
            return new SolidWorksVersionData
            {
                Version = SolidWorksVersionNumber.GetVersionText(rawVersion),
                MajorVersion = SolidWorksVersionNumber.GetMajorVersionText(rawVersion),
                ServicePack = SolidWorksVersionNumber.GetServicePackText(rawVersion),
                Build = rawVersion
            };
        }

        /// <summary>
        /// version must be non-null, because CreateVersionResult reads its fields directly.
        /// </summary>
        private static ChatToolResultData CreateCompletedResult(
            ChatToolRequest request,
            SolidWorksVersionData version)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = CreateVersionResult(version)
            };
        }

        private static Dictionary<string, object> CreateVersionResult(SolidWorksVersionData version)
        {
            return new Dictionary<string, object>
            {
                { "version", version.Version },
                { "major_version", version.MajorVersion },
                { "service_pack", version.ServicePack },
                { "build", version.Build }
            };
        }

        /// <summary>
        /// Failed results carry an Error dictionary with a single "message" key and leave Result
        /// unset.
        /// </summary>
        private static ChatToolResultData CreateFailedResult(ChatToolRequest request, string message)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "failed",
                Error = new Dictionary<string, object> { { "message", message } }
            };
        }

        private static void RegisterAssemblyTools(Dictionary<string, ToolHandler> handlers)
        {
            // The lambda ignores the execution context.
            handlers.Add(InsertComponentsIntoAssemblyTool, (tools, request, context) => tools.InsertComponentsIntoAssembly(request));
        }

        /// <summary>
        /// Path validation runs before SolidWorks is contacted, so malformed arguments fail without
        /// any COM call. CaptureActiveAssembly returns null when the active document is not an
        /// assembly, and it also supplies the insertion point shared by every component. Failures
        /// of a single file are handled inside InsertComponent, so one bad file does not abort the
        /// rest. The catches here cover only reaching SolidWorks and the active assembly.
        /// </summary>
        private ChatToolResultData InsertComponentsIntoAssembly(ChatToolRequest request)
        {
            List<string> filePaths;
            string argumentError;
            if (!TryGetComponentPaths(request.Arguments, out filePaths, out argumentError))
            {
                return CreateFailedResult(request, argumentError);
            }

            try
            {
                global::SolidWorks.Interop.sldworks.SldWorks application = (global::SolidWorks.Interop.sldworks.SldWorks)System.Runtime.InteropServices.Marshal.GetActiveObject("SldWorks.Application");
                double[] insertionPoint;
                global::SolidWorks.Interop.sldworks.ModelDoc2 assembly = assemblyInsertionService.CaptureActiveAssembly(application, out insertionPoint);
                if (assembly == null)
                {
                    return CreateFailedResult(request, "The active SolidWorks document is not an assembly.");
                }

                return CreateInsertionResult(request, assembly, InsertComponents(application, assembly, filePaths, insertionPoint));
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return CreateFailedResult(request, "Unable to reach the active SolidWorks assembly.");
            }
            catch (InvalidCastException)
            {
                return CreateFailedResult(request, "Unable to connect to SolidWorks.");
            }
        }

        /// <summary>
        /// Produces exactly one result per requested path, in request order. This is why
        /// requested_count in the final payload equals the number of paths.
        /// </summary>
        private List<ComponentInsertionResult> InsertComponents(
            global::SolidWorks.Interop.sldworks.SldWorks application,
            global::SolidWorks.Interop.sldworks.ModelDoc2 assembly,
            List<string> filePaths,
            double[] insertionPoint)
        {
            List<ComponentInsertionResult> results = new List<ComponentInsertionResult>();
            foreach (string filePath in filePaths)
            {
                results.Add(InsertComponent(application, assembly, filePath, insertionPoint));
            }

            return results;
        }

        /// <summary>
        /// Rejections are checked first, without touching SolidWorks. A neutral-format file is
        /// imported into a model file, and that converted path is the one inserted. The result
        /// records both the requested path and the inserted path, plus whether an import happened.
        /// InvalidOperationException and COMException become per-file failures carrying the
        /// exception message.
        /// </summary>
        private ComponentInsertionResult InsertComponent(
            global::SolidWorks.Interop.sldworks.SldWorks application,
            global::SolidWorks.Interop.sldworks.ModelDoc2 assembly,
            string filePath,
            double[] insertionPoint)
        {
            string rejection = GetComponentRejection(filePath);
            if (rejection.Length > 0)
            {
                return ComponentInsertionResult.Failure(filePath, rejection);
            }

            try
            {
                bool isImported = NeutralFormatImportService.IsNeutralFormat(filePath);
                string modelFilePath = isImported ? importService.ImportAsModelFile(application, filePath) : filePath;
                assemblyInsertionService.InsertModelFile(application, assembly, modelFilePath, insertionPoint);
                return ComponentInsertionResult.Success(filePath, modelFilePath, isImported);
            }
            catch (InvalidOperationException exception)
            {
                return ComponentInsertionResult.Failure(filePath, exception.Message);
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                return ComponentInsertionResult.Failure(filePath, exception.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when the file is acceptable, otherwise a message for the user.
        /// Checks run in order: the file must exist, then either its extension appears in
        /// InsertableExtensions or the neutral-format check accepts it. For example, a missing
        /// .sldprt file gets "The file does not exist." before its extension is looked at.
        /// </summary>
        internal static string GetComponentRejection(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return "The file does not exist.";
            }

            string extension = Path.GetExtension(filePath) ?? "";
            if (InsertableExtensions.Contains(extension))
            {
                return "";
            }

            if (NeutralFormatImportService.IsNeutralFormat(filePath))
            {
                return "";
            }

            return "Only SolidWorks models and neutral CAD formats can be inserted. Supported: .sldprt, .sldasm, " + NeutralFormatImportService.GetSupportedFormatList() + ".";
        }

        /// <summary>
        /// Trims every entry and drops null or blank ones. The count is checked only after
        /// trimming, so [" a.sldprt ", "  "] becomes ["a.sldprt"] and passes. A list made only of
        /// blanks fails as empty, and a list longer than MaxInsertedComponentCount fails as well.
        /// Duplicate paths are kept and would be inserted once each.
        /// </summary>
        private static bool TryGetComponentPaths(
            Dictionary<string, object> arguments,
            out List<string> filePaths,
            out string error)
        {
            filePaths = new List<string>();
            foreach (string path in JsonObjectReader.GetStringList(arguments, "file_paths"))
            {
                string trimmed = (path ?? "").Trim();
                if (trimmed.Length > 0)
                {
                    filePaths.Add(trimmed);
                }
            }

            if (filePaths.Count == 0)
            {
                error = "Tool argument 'file_paths' must contain at least one file path.";
                return false;
            }

            if (filePaths.Count > MaxInsertedComponentCount)
            {
                error = "Tool argument 'file_paths' allows up to " + MaxInsertedComponentCount + " files per call.";
                return false;
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Builds one entry per attempt, whether it succeeded or failed, and counts the successes
        /// as inserted_count. assembly_saved is a fixed false, because nothing on this path saves
        /// the assembly. A null path from GetPathName becomes an empty string.
        /// </summary>
        private static ChatToolResultData CreateInsertionResult(
            ChatToolRequest request,
            global::SolidWorks.Interop.sldworks.ModelDoc2 assembly,
            List<ComponentInsertionResult> results)
        {
            List<object> components = new List<object>();
            int insertedCount = 0;
            foreach (ComponentInsertionResult item in results)
            {
                if (item.IsInserted)
                {
                    insertedCount++;
                }

                components.Add(new Dictionary<string, object>
                {
                    { "file_path", item.FilePath },
                    { "file_name", Path.GetFileName(item.FilePath) },
                    { "inserted", item.IsInserted },
                    { "imported", item.IsImported },
                    { "model_file_path", item.ModelFilePath },
                    { "error", item.ErrorMessage }
                });
            }

            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "assembly_file_path", Convert.ToString(assembly.GetPathName()) ?? "" },
                { "assembly_file_name", GetDocumentName(assembly) },
                { "assembly_saved", false },
                { "requested_count", results.Count },
                { "inserted_count", insertedCount },
                { "components", components }
            };
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = result,
                Error = null
            };
        }

        private static void RegisterFilePropertyTools(Dictionary<string, ToolHandler> handlers)
        {
            // The lambda ignores the execution context.
            handlers.Add(ManageFilePropertiesTool, (tools, request, context) => tools.ExecuteFileProperties(request));
        }

        private static void RegisterFilePropertyContexts(Dictionary<string, ContextFactory> factories)
        {
            // The file-properties tool always gets a context that records a decision of no
            // confirmation, so it runs without prompting the user.
            factories.Add(
                ManageFilePropertiesTool,
                (tools, request) => CreateFilePropertiesContext());
        }

        private static ChatToolExecutionContext CreateFilePropertiesContext()
        {
            return new ChatToolExecutionContext
            {
                HasConfirmationDecision = true,
                IsConfirmationRequired = false
            };
        }

        /// <summary>
        /// FilePropertyRequest.TryCreate validates the arguments first. The service then receives
        /// whatever GetRunningApplication returns and signals failure with a null report plus an
        /// error message. That same error variable is reused for both steps.
        /// </summary>
        private ChatToolResultData ExecuteFileProperties(ChatToolRequest request)
        {
            FilePropertyRequest filePropertyRequest;
            string error;
            if (!FilePropertyRequest.TryCreate(request.Arguments, out filePropertyRequest, out error))
            {
                return CreateFailedResult(request, error);
            }

            FilePropertyReport report = filePropertyService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                filePropertyRequest,
                out error);
            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            return ChatToolResultData.CreateCompleted(
                request.RequestId,
                request.ToolCallId,
                BuildFilePropertiesResult(report, filePropertyRequest));
        }

        /// <summary>
        /// Common document fields appear in every response. The rest of the payload depends on
        /// whether the request was a read or a change.
        /// </summary>
        private static Dictionary<string, object> BuildFilePropertiesResult(
            FilePropertyReport report,
            FilePropertyRequest request)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "action", report.Action },
                { "target", report.Target },
                { "document_name", report.DocumentName },
                { "document_path", report.DocumentPath },
                { "document_type", report.DocumentType },
                { "active_configuration", report.ActiveConfiguration },
                { "configuration_names", report.ConfigurationNames.ToArray() }
            };

            if (request.IsReadAction)
            {
                AddReadData(result, report, request);
                return result;
            }

            AddChangeData(result, report);
            return result;
        }

        /// <summary>
        /// Summary information and the list of editable summary field names are always included for
        /// reads. A summary-only target stops there. Other targets also get document-level
        /// properties and per-configuration properties.
        /// </summary>
        private static void AddReadData(
            Dictionary<string, object> result,
            FilePropertyReport report,
            FilePropertyRequest request)
        {
            result.Add("summary_information", BuildSummaryValues(report.SummaryValues));
            result.Add("summary_editable_fields", FilePropertyCatalog.GetEditableSummaryFieldNames().ToArray());
            if (request.IsSummaryTarget)
            {
                return;
            }

            result.Add("document_property_count", report.DocumentProperties.Count);
            result.Add("document_properties", BuildProperties(report.DocumentProperties));
            result.Add("configurations", BuildConfigurations(report.Configurations));
        }

        /// <summary>
        /// save_message is added only when non-empty, so clients should treat a missing key as no
        /// message. SaveMessage must not be null, because its Length is read.
        /// </summary>
        private static void AddChangeData(Dictionary<string, object> result, FilePropertyReport report)
        {
            result.Add("configuration", report.Configuration);
            result.Add("changed_count", report.ChangedCount);
            result.Add("failed_count", report.FailedCount);
            result.Add("results", BuildChanges(report.Changes));
            result.Add("document_saved", report.IsDocumentSaved);
            if (report.SaveMessage.Length > 0)
            {
                result.Add("save_message", report.SaveMessage);
            }
        }

        /// <summary>
        /// Keys are property names, assigned through the indexer, so a repeated name keeps the
        /// value of the last occurrence. For example, two "Author" entries "A" and then "B" give {
        /// Author: "B" }.
        /// </summary>
        private static Dictionary<string, object> BuildSummaryValues(
            System.Collections.Generic.IEnumerable<FilePropertyInfo> values)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (FilePropertyInfo value in values)
            {
                result[value.Name] = value.Value;
            }

            return result;
        }

        /// <summary>
        /// Each property becomes a dictionary with its name, type, stored value and resolved value,
        /// in input order.
        /// </summary>
        private static object[] BuildProperties(
            System.Collections.Generic.IEnumerable<FilePropertyInfo> properties)
        {
            List<object> result = new List<object>();
            foreach (FilePropertyInfo item in properties)
            {
                result.Add(new Dictionary<string, object>
                {
                    { "name", item.Name },
                    { "type", item.Type },
                    { "value", item.Value },
                    { "resolved_value", item.ResolvedValue }
                });
            }

            return result.ToArray();
        }

        /// <summary>
        /// property_count is taken from Properties.Count and always matches the length of the
        /// properties array built next to it.
        /// </summary>
        private static object[] BuildConfigurations(
            System.Collections.Generic.IEnumerable<FileConfigurationProperties> configurations)
        {
            List<object> result = new List<object>();
            foreach (FileConfigurationProperties configuration in configurations)
            {
                result.Add(new Dictionary<string, object>
                {
                    { "name", configuration.Name },
                    { "is_active", configuration.IsActive },
                    { "property_count", configuration.Properties.Count },
                    { "properties", BuildProperties(configuration.Properties) }
                });
            }

            return result.ToArray();
        }

        /// <summary>
        /// new_name and message are included only when non-empty, so a missing key stands for an
        /// empty value. Both fields must be non-null, because their Length is read.
        /// </summary>
        private static object[] BuildChanges(System.Collections.Generic.IEnumerable<FilePropertyChange> changes)
        {
            List<object> result = new List<object>();
            foreach (FilePropertyChange change in changes)
            {
                Dictionary<string, object> item = new Dictionary<string, object>
                {
                    { "name", change.Name },
                    { "status", change.Status },
                    { "configuration", change.Configuration },
                    { "value", change.Value }
                };
                if (change.NewName.Length > 0)
                {
                    item.Add("new_name", change.NewName);
                }

                if (change.Message.Length > 0)
                {
                    item.Add("message", change.Message);
                }

                result.Add(item);
            }

            return result.ToArray();
        }

        /// <summary>
        /// GetTitleBlockPropertyLinks is static, so the lambda uses neither the tools instance nor
        /// the context.
        /// </summary>
        private static void RegisterTitleBlockLinkTools(Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(
                GetTitleBlockPropertyLinksTool,
                (tools, request, context) => GetTitleBlockPropertyLinks(request));
        }

        private static void RegisterTitleBlockLinkContexts(Dictionary<string, ContextFactory> factories)
        {
            factories.Add(
                GetTitleBlockPropertyLinksTool,
                (tools, request) => tools.CreateTitleBlockLinksContext(request));
        }

        /// <summary>
        /// An empty path means the active drawing is used, so no file access is involved and no
        /// confirmation is needed. A malformed path is turned into a ValidationError here. A valid
        /// path gets an access plan from fileSystemScope, which is stored as ToolState.
        /// Confirmation is requested only when the plan succeeded and still requires it; a failed
        /// plan surfaces its own ErrorMessage instead.
        /// </summary>
        private ChatToolExecutionContext CreateTitleBlockLinksContext(ChatToolRequest request)
        {
            string filePath = GetTitleBlockFilePath(request);
            if (filePath.Length == 0)
            {
                return new ChatToolExecutionContext { HasConfirmationDecision = true };
            }

            string error;
            if (!IsSheetFormatPath(filePath, out error))
            {
                return new ChatToolExecutionContext { HasConfirmationDecision = true, ValidationError = error };
            }

            ChatFolderAccessPlan accessPlan = fileSystemScope.CreateFileAccessPlan(new[] { filePath });
            bool requiresConfirmation = accessPlan.IsSuccessful && accessPlan.RequiresConfirmation;
            return new ChatToolExecutionContext
            {
                ToolState = accessPlan,
                ValidationError = accessPlan.ErrorMessage,
                HasConfirmationDecision = true,
                IsConfirmationRequired = requiresConfirmation,
                ConfirmationMessage = requiresConfirmation
                    ? GetFolderAccessMessage(accessPlan, "Read the title block of the sheet format.")
                    : ""
            };
        }

        /// <summary>
        /// Trimming means a path made only of whitespace counts as empty, which selects the active
        /// drawing.
        /// </summary>
        private static string GetTitleBlockFilePath(ChatToolRequest request)
        {
            return JsonObjectReader.GetString(request.Arguments, TitleBlockFilePathArgument).Trim();
        }

        /// <summary>
        /// Checks run in order: a sheet-format extension, then an absolute path, then existence.
        /// For example, a relative "format.slddrt" passes the first check and fails with the
        /// absolute-path message.
        /// </summary>
        private static bool IsSheetFormatPath(string filePath, out string error)
        {
            error = "";
            if (!ralroto.Models.Drawings.DrawingTemplateRequest.IsSheetFormatFile(filePath))
            {
                error = "Argument 'file_path' must end with .slddrt or be omitted for the active drawing.";
                return false;
            }

            if (!Path.IsPathRooted(filePath))
            {
                error = "Argument 'file_path' must be an absolute path.";
                return false;
            }

            if (!File.Exists(filePath))
            {
                error = "The file in argument 'file_path' does not exist.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null arguments, or an empty dictionary, pass because All is true over no keys. The key
        /// comparison is ordinal, so a key differing only in case is treated as a disallowed
        /// argument.
        /// </summary>
        private static bool HasOnlyTitleBlockArguments(ChatToolRequest request)
        {
            if (request.Arguments == null)
            {
                return true;
            }

            return System.Linq.Enumerable.All(
                request.Arguments.Keys,
                key => string.Equals(key, TitleBlockFilePathArgument, StringComparison.Ordinal));
        }

        /// <summary>
        /// Runs the argument and path checks again at execution time instead of relying on the
        /// context factory having run them. SolidWorks must already be running.
        /// InvalidOperationException from the source lookup becomes a failed result with the
        /// exception's message.
        /// </summary>
        private static ChatToolResultData GetTitleBlockPropertyLinks(ChatToolRequest request)
        {
            if (!HasOnlyTitleBlockArguments(request))
            {
                return CreateFailedResult(request, "The only allowed argument is file_path.");
            }

            string filePath = GetTitleBlockFilePath(request);
            string error;
            if (filePath.Length > 0 && !IsSheetFormatPath(filePath, out error))
            {
                return CreateFailedResult(request, error);
            }

            global::SolidWorks.Interop.sldworks.SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            if (application == null)
            {
                return CreateFailedResult(request, "SolidWorks is not running.");
            }

            try
            {
                ralroto.Models.Windows.ModelPropertySource source = filePath.Length == 0
                    ? TitleBlockPropertySourceService.GetActiveDrawingSource(application)
                    : TitleBlockPropertySourceService.GetSheetFormatSource(application, filePath);
                return CreateDrawingToolResult(request, BuildTitleBlockLinksResult(source));
            }
            catch (InvalidOperationException exception)
            {
                return CreateFailedResult(request, exception.Message);
            }
        }

        /// <summary>
        /// Any source kind other than SheetFormat is reported as active_drawing. The file path is
        /// keyed with the same constant as the input argument, so the output key matches the
        /// request. model_property_names lists, in link order, the names of links that are not
        /// drawing properties, keeping any duplicates.
        /// </summary>
        private static Dictionary<string, object> BuildTitleBlockLinksResult(ralroto.Models.Windows.ModelPropertySource source)
        {
            List<object> links = new List<object>();
            foreach (ralroto.Models.Drawings.DrawingTitleBlockLink link in source.TitleBlockLinks)
            {
                links.Add(new Dictionary<string, object>
                {
                    { "name", link.Name },
                    { "keyword", link.Keyword },
                    { "is_drawing_property", link.IsDrawingProperty }
                });
            }

            return new Dictionary<string, object>
            {
                { "source", source.Kind == ralroto.Models.Windows.ModelPropertySourceKind.SheetFormat ? "sheet_format" : "active_drawing" },
                { "document_name", source.DocumentTitle },
                { TitleBlockFilePathArgument, source.FilePath },
                { "link_count", links.Count },
                { "links", links },
                { "model_property_names", System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(source.TitleBlockLinks, link => !link.IsDrawingProperty), link => link.Name)) },
                { "drawing_property_names", System.Linq.Enumerable.ToList(source.DrawingPropertyNames) }
            };
        }

        private static void RegisterDocumentTools(Dictionary<string, ToolHandler> handlers)
        {
            // Each document tool is mapped to its instance method. Only the template-saving
            // handler passes the execution context on to its method.
            handlers.Add(CreateAssemblyTool, (tools, request, context) => tools.CreateAssembly(request));
            handlers.Add(CreatePartTool, (tools, request, context) => tools.CreatePart(request));
            handlers.Add(CreateDrawingTool, (tools, request, context) => tools.CreateDrawing(request));
            handlers.Add(SaveDocumentTemplateTool, (tools, request, context) => tools.SaveDocumentTemplate(request, context));
            // RequireEmptyArguments wraps the rebuild handler, so this tool takes no arguments.
            handlers.Add(RebuildDocumentTool, RequireEmptyArguments((tools, request, context) => RebuildActiveDocument(request)));
        }

        /// <summary>
        /// Of the document tools, only template saving gets a context factory here, so it can build
        /// its context before execution.
        /// </summary>
        private static void RegisterDocumentContexts(Dictionary<string, ContextFactory> factories)
        {
            factories.Add(
                SaveDocumentTemplateTool,
                (tools, request) => tools.CreateDocumentTemplateContext(request));
        }
    }
}
