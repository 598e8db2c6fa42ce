/*
 * Turns the SolidWorks service reports for saving, exporting, appearance, sketch and extrude work
 * into dictionaries with snake_case keys that chat tool results carry, and wires those tools into
 * the handler and context-factory tables. Export is a two-stage tool: its context factory parses
 * the arguments, checks the output folder, builds a folder access plan and writes the confirmation
 * text, and the handler later re-parses, requires the user's confirmation and re-checks the active
 * document's folder before exporting. The appearance, sketch and extrude handlers parse their
 * arguments and call a service against the running SolidWorks instance. A null report becomes a
 * failed result carrying the service's error. Standard-part arguments are checked by running the
 * matching geometry builder and turning its ArgumentException into an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Chat;
using ralroto.Models.Export;
using ralroto.Models.SolidWorks;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Models.StandardProducts;
using ralroto.Services.Colors;
using ralroto.Services.Export;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Appearance;
using ralroto.Services.SolidWorks.Modeling;
using SolidWorksGenerators = ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.Chat
{
    internal sealed partial class ApiToolsSolidWorks
    {
            /// <summary>
            /// Maps each save result to a dictionary in report order; the three counts and the
            /// warnings come straight from the report and are not recounted from the results list.
            /// </summary>
            internal static Dictionary<string, object> BuildSaveDocumentsResult(DocumentSaveReport report)
            {
                var results = new List<object>();
                foreach (var result in report.Results)
                {
                    results.Add(BuildSaveDocumentItem(result));
                }

                return new Dictionary<string, object>
                {
                    ["results"] = results,
                    ["saved_count"] = report.SavedCount,
                    ["skipped_count"] = report.SkippedCount,
                    ["failed_count"] = report.FailedCount,
                    ["warnings"] = report.Warnings.ToArray()
                };
            }

            /// <summary>
            /// Copies one save outcome field by field, so a null or empty error passes through
            /// unchanged.
            /// </summary>
            private static Dictionary<string, object> BuildSaveDocumentItem(DocumentSaveResult result)
            {
                return new Dictionary<string, object>
                {
                    ["path"] = result.Path,
                    ["title"] = result.Title,
                    ["saved"] = result.Saved,
                    ["was_modified"] = result.WasModified,
                    ["read_only"] = result.ReadOnly,
                    ["error"] = result.Error
                };
            }

        /// <summary>
        /// The handler receives the confirmation context the host built for this call, which
        /// ExecuteExportDocuments needs in order to see whether the user agreed.
        /// </summary>
        private static void RegisterExportDocumentTools(
            Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(ExportDocumentsTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context)
                => tools.ExecuteExportDocuments(request, context));
        }

        /// <summary>
        /// Registered under the same tool name as the handler, so the host can build the
        /// confirmation context before the export runs.
        /// </summary>
        private static void RegisterExportDocumentContexts(Dictionary<string, ContextFactory> factories)
        {
            factories.Add(ExportDocumentsTool, (ApiToolsSolidWorks tools, ChatToolRequest request)
                => tools.CreateExportDocumentsContext(request));
        }

        /// <summary>
        /// Every returned context sets HasConfirmationDecision. Argument or output-folder errors
        /// return a context that has only a ValidationError and does not ask for confirmation.
        /// Otherwise the plan's ErrorMessage becomes the validation error, and confirmation is
        /// required exactly when the folder access plan succeeded. The plan travels in ToolState.
        /// </summary>
        private ChatToolExecutionContext CreateExportDocumentsContext(ChatToolRequest request)
        {
            if (!ExportDocumentsRequest.TryCreate(request.Arguments, out var parsed, out string error)) {
                return new ChatToolExecutionContext { HasConfirmationDecision = true, ValidationError = error };
            }
            if (!IsExistingOutputFolder(parsed, out error)) {
                return new ChatToolExecutionContext { HasConfirmationDecision = true, ValidationError = error };
            }

            // The active document path is looked up only for active-document requests. It is empty
            // when SolidWorks is not running or the COM call fails, and it is used both for the
            // access folders and for the file name in the message.
            string activePath = parsed.IsActiveDocument ? GetActiveDocumentPathForConfirmation() : "";
            var accessPlan = fileSystemScope.CreateFolderAccessPlan(parsed.GetAccessFolders(activePath));
            var message = GetExportDocumentsMessage(parsed, activePath);
            // When the folders also need an access grant, the export text is wrapped in the folder
            // access message, so one confirmation covers both the grant and the export.
            bool needsAccessTool = accessPlan.IsSuccessful && accessPlan.RequiresConfirmation;

            return new ChatToolExecutionContext {
                ToolState = accessPlan,
                ValidationError = accessPlan.ErrorMessage,
                HasConfirmationDecision = true,
                IsConfirmationRequired = accessPlan.IsSuccessful,
                ConfirmationMessage = needsAccessTool ? GetFolderAccessMessage(accessPlan, message) : message
            };
        }

        /// <summary>
        /// Passes when no output folder was given (each file goes next to its document) or the
        /// folder exists. The folder is never created here, so a missing one fails with
        /// EXPDOCTOOL-002.
        /// </summary>
        private static bool IsExistingOutputFolder(ExportDocumentsRequest request, out string error)
        {
            error = "";
            if (!request.HasOutputFolder || Directory.Exists(request.OutputFolder)) {
                return true;
            }
            error = $"[EXPDOCTOOL-002] The output folder does not exist: '{request.OutputFolder}'. "
                + "Create it first or omit output_folder.";
            return false;
        }

        /// <summary>
        /// A missing application and a failing COM call both give an empty path, so building the
        /// confirmation never throws for these cases.
        /// </summary>
        private static string GetActiveDocumentPathForConfirmation()
        {
            var application = SolidWorksConnectionService.GetRunningApplication();
            if (application == null) {
                return "";
            }

            try
            {
                return SolidWorksDocumentExportService.GetActiveDocumentPath(application, out _);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the text from a target line, a destination line, an overwrite line and optional
        /// details. Example: two document paths, no output folder and Overwrite false give "Export
        /// 2 SolidWorks document(s) as &lt;format&gt;?", then the file list, then "Each file will
        /// be written next to its document." and "Existing output files will be kept and skipped."
        /// </summary>
        internal static string GetExportDocumentsMessage(ExportDocumentsRequest request, string activeDocumentPath)
        {
            string lineBreak = Environment.NewLine;
            string target = request.IsActiveDocument
                ? $"Export {GetActiveExportTarget(activeDocumentPath)} as {request.Format.DisplayName}?"
                : $"Export {request.DocumentPaths.Count} SolidWorks document(s) as {request.Format.DisplayName}?" + lineBreak
                    + GetConfirmationFileList(request.DocumentPaths);

            string output = (request.HasOutputFolder
                ? $"Output folder: \"{request.OutputFolder}\"."
                : "Each file will be written next to its document.")
                + lineBreak
                + (request.Overwrite
                    ? "Existing output files will be replaced."
                    : "Existing output files will be kept and skipped.");

            // The details text already begins with its own line break, so it is appended directly.
            return target + lineBreak + output + GetExportDetailsMessage(request);
        }

        private static string GetActiveExportTarget(string activeDocumentPath)
        {
            // Path.GetFileName of "" is "", so a null or empty path falls back to the wording
            // without a file name.
            string fileName = System.IO.Path.GetFileName(activeDocumentPath ?? "");
            if (fileName.Length > 0) {
                return $"the active SolidWorks document \"{fileName}\"";
            }
            return "the active SolidWorks document";
        }

        private static string GetExportDetailsMessage(ExportDocumentsRequest request)
        {
            string message = "";
            // The sheet line appears only for PDF output with a sheet scope that applies. Current
            // says the current sheet only, and any other scope lists the SheetNames joined by ",
            // ", e.g. "Drawing sheets: A, B.".
            if (ExportFormatCatalog.IsPdf(request.Format) && request.Sheets != ExportSheetScope.NotApplicable) {
                message += Environment.NewLine + "Drawing sheets: " + (request.Sheets == ExportSheetScope.Current
                    ? "the current sheet only."
                    : string.Join(", ", request.SheetNames.ToArray()) + ".");
            }
            if (request.FileNameSuffix.Length > 0) {
                message += Environment.NewLine + $"File name suffix: \"{request.FileNameSuffix}\".";
            }
            return message;
        }

        /// <summary>
        /// Steps run in a fixed order: re-parse the arguments, require the user's confirmation,
        /// re-check the active document's folder, then export. The arguments are parsed again here
        /// rather than read from the context.
        /// </summary>
        private ChatToolResultData ExecuteExportDocuments(ChatToolRequest request, ChatToolExecutionContext context)
        {
            if (!ExportDocumentsRequest.TryCreate(request.Arguments, out var parsed, out string error)) {
                return CreateFailedResult(request, error);
            }
            if (context == null || !context.WasConfirmedByUser) {
                return CreateFailedResult(
                    request,
                    "[EXPDOCTOOL-001] The user did not allow exporting the documents.");
            }

            // The application may be null. The folder re-check lets a null application through,
            // and it is handed to the export service as is.
            var application = SolidWorksConnectionService.GetRunningApplication();
            if (!IsActiveDocumentFolderAllowed(application, parsed, out error)) {
                return CreateFailedResult(request, error);
            }

            // A null report means the whole export failed, with error set by the service. A
            // non-null report can still hold per-document failures and skips, which show up in its
            // counts.
            var report = documentExportService.Export(application, parsed, out error);
            if (report == null) {
                return CreateFailedResult(request, error);
            }
            return ChatToolResultData.CreateCompleted(request.RequestId, request.ToolCallId, BuildExportDocumentsResult(report));
        }

        /// <summary>
        /// Re-inspects the active document after the user accepts. If its folder is no longer within the
        /// allowed scope, the export stops. Returns false (with error set) when the folder is not allowed.
        /// </summary>
        private bool IsActiveDocumentFolderAllowed(SldWorks application, ExportDocumentsRequest request, out string error)
        {
            error = "";
            // Only active-document requests need the re-check, because only the active document
            // can change between confirmation and execution. Without a connection there is nothing
            // to inspect.
            if (application == null || !request.IsActiveDocument) {
                return true;
            }

            string path = SolidWorksDocumentExportService.GetActiveDocumentPath(application, out _);
            // An empty path (no active document was found) is not treated as a folder problem
            // here.
            if (path.Length == 0) {
                return true;
            }

            var accessPlan = fileSystemScope.CreateFolderAccessPlan(request.GetAccessFolders(path));
            // The folder passes only when the plan succeeds and would not ask for a new grant. A
            // failed plan, or one that needs fresh confirmation, means the document now differs
            // from what the user approved.
            if (accessPlan.IsSuccessful && !accessPlan.RequiresConfirmation) {
                return true;
            }
            error = "[EXPDOCTOOL-003] The active document changed after confirmation "
                + "and its folder is not allowed in this chat. Call the tool again.";
            return false;
        }

        /// <summary>
        /// Same shape as the save result, with exported_count in place of saved_count. The counts
        /// come from the report, not from the items.
        /// </summary>
        internal static Dictionary<string, object> BuildExportDocumentsResult(DocumentExportReport report)
        {
            var results = new List<object>();
            foreach (var result in report.Results) {
                results.Add(BuildExportDocumentItem(result));
            }

            return new Dictionary<string, object>
            {
                ["results"] = results,
                ["exported_count"] = report.ExportedCount,
                ["skipped_count"] = report.SkippedCount,
                ["failed_count"] = report.FailedCount,
                ["warnings"] = report.Warnings.ToArray()
            };
        }

        /// <summary>
        /// skipped_reason is filled only when the result is marked skipped. Otherwise it is "" even
        /// if SkippedReason holds text.
        /// </summary>
        private static Dictionary<string, object> BuildExportDocumentItem(DocumentExportResult result)
        {
            return new Dictionary<string, object>
            {
                ["document_path"] = result.DocumentPath,
                ["output_path"] = result.OutputPath,
                ["exported"] = result.Exported,
                ["skipped_reason"] = result.IsSkipped ? result.SkippedReason : "",
                ["error"] = result.Error,
                ["size_bytes"] = result.SizeBytes
            };
        }

        /// <summary>
        /// Builds the generic parameters, then, for tools NewStandardPartGenerators supports, sets
        /// "length" from the raw argument text when it is not blank. A blank or missing length
        /// leaves the generic parse result as it is.
        /// </summary>
        internal static StandardProductParameters CreateToolStandardProductParameters(ChatToolRequest request)
        {
            var parameters = CreateStandardProductParameters(request.Arguments);
            if (SolidWorksGenerators.NewStandardPartGenerators.IsSupportedTool(request.Tool))
            {
                string length = GetArgumentText(request.Arguments, "length");
                if (!string.IsNullOrWhiteSpace(length))
                {
                    parameters.SetValue("length", length);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Returns null for a null request, a tool that is not a supported new standard part, or
        /// parameters the geometry accepts. Only ArgumentException is turned into a message; any
        /// other exception propagates to the caller.
        /// </summary>
        internal static string GetAdditionalStandardPartArgumentError(ChatToolRequest request)
        {
            if (request == null || !SolidWorksGenerators.NewStandardPartGenerators.IsSupportedTool(request.Tool))
            {
                return null;
            }

            try
            {
                // The parameters are built the same way the generation path builds them, so
                // validation sees the same length override.
                ValidateAdditionalStandardPart(
                    request.Tool,
                    CreateToolStandardProductParameters(request));
                return null;
            }
            catch (ArgumentException exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// Each builder runs only to validate: it throws ArgumentException on bad input and its
        /// result is discarded. A tool with no case here passes without any check.
        /// </summary>
        private static void ValidateAdditionalStandardPart(
            string tool,
            StandardProductParameters parameters)
        {
            switch (tool)
            {
                case GenerateParallelBlockTool:
                    SolidWorksGenerators.ParallelBlockGeometry.Create(parameters);
                    break;
                case GenerateORingTool:
                    SolidWorksGenerators.ORingGeometry.Create(parameters);
                    break;
                case GenerateParallelKeyTool:
                    SolidWorksGenerators.ParallelKeyGeometry.Read(parameters);
                    break;
                case GenerateConicalSpringWasherTool:
                    SolidWorksGenerators.ConicalSpringWasherGeometry.Create(parameters);
                    break;
                case GenerateStudTool:
                    SolidWorksGenerators.StudGeometry.Create(parameters);
                    break;
                case GenerateSquareNutTool:
                    SolidWorksGenerators.SquareNutGeometry.Create(parameters);
                    break;
                case GenerateRoundSlottedNutTool:
                    SolidWorksGenerators.RoundSlottedNutGeometry.Read(parameters);
                    break;
                case GenerateTSlotNutTool:
                    SolidWorksGenerators.TSlotNutGeometry.Create(parameters);
                    break;
            }
        }

        /// <summary>
        /// Both tools share one executor and differ only in the write flag. The instance and the
        /// context are ignored, so no confirmation step precedes either tool.
        /// </summary>
        private static void RegisterAppearanceTools(Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add("desktop_solidworks_get_appearance", (tools, request, context) => ExecuteAppearance(request, false));
            handlers.Add("desktop_solidworks_set_appearance", (tools, request, context) => ExecuteAppearance(request, true));
        }

        /// <summary>
        /// Arguments are parsed before connecting, so bad arguments fail with APPEAR-002 without
        /// touching SolidWorks. A failed connection gives APPEAR-001. Only the four listed
        /// exception types are caught, and a new appearance service is created for every call.
        /// </summary>
        private static ChatToolResultData ExecuteAppearance(ChatToolRequest request, bool write)
        {
            try
            {
                var parsed = AppearanceRequest.Parse(request.Arguments, write);
                var connection = SolidWorksConnectionService.ConnectToRunning();
                if (!connection.IsSuccessful)
                {
                    return CreateFailedResult(request, "[APPEAR-001] " + GetMaterialConnectionError(connection));
                }

                var report = new SolidWorksAppearanceService().Execute(connection.Application, parsed);
                return new ChatToolResultData
                {
                    RequestId = request.RequestId,
                    ToolCallId = request.ToolCallId,
                    Status = "completed",
                    Result = BuildAppearanceResult(report, parsed),
                    Error = null
                };
            }
            catch (Exception exception) when (
                exception is ArgumentException
                || exception is InvalidOperationException
                || exception is NotSupportedException
                || exception is COMException)
            {
                return CreateFailedResult(request, "[APPEAR-002] " + exception.Message);
            }
        }

        /// <summary>
        /// Collects the per-face appearances. When there are no faces, the top-level Assigned value
        /// stands in, so that uniform and effective_color still describe something.
        /// </summary>
        internal static Dictionary<string, object> BuildAppearanceResult(
            AppearanceReport report,
            AppearanceRequest request)
        {
            var assignments = report.Faces.Select(face => face.Appearance).ToList();
            if (assignments.Count == 0)
            {
                // Assigned may be null, which leaves a list holding one null and makes uniform
                // false.
                assignments.Add(report.Assigned);
            }

            var first = assignments[0];
            // Uniform needs a first entry with a colour and every entry non-null with an equal
            // colour. Example: three faces coloured A, A, A give true with effective_color from A;
            // if any face has no appearance or a different colour, the result is false and
            // effective_color is null.
            bool uniform = first != null
                && first.Color.HasValue
                && assignments.All(value => value != null && value.Color.HasValue && value.Color.Value.Equals(first.Color.Value));
            return new Dictionary<string, object>
            {
                ["document_name"] = report.DocumentName,
                ["configuration_name"] = report.Configuration,
                ["display_state"] = report.DisplayState,
                ["scope"] = report.Scope,
                ["entity_ref"] = report.EntityReference,
                ["configuration_names"] = report.ConfigurationNames,
                ["display_states"] = report.DisplayStates,
                ["assigned"] = BuildAppearanceAssignment(report.Assigned),
                ["uniform"] = uniform,
                ["effective_color"] = uniform ? BuildAppearanceColor(first) : null,
                ["assignment_levels"] = assignments
                    .Where(value => value != null)
                    .Select(value => value.Level)
                    .Distinct()
                    .ToArray(),
                ["total_faces"] = report.Faces.Count,
                ["offset"] = request.Offset,
                ["has_more"] = (long)request.Offset + request.Limit < report.Faces.Count,
                ["faces"] = report.Faces.Skip(request.Offset).Take(request.Limit).Select(BuildAppearanceFace).ToArray(),
                ["appearance_verified"] = report.Verified,
                ["physical_material_unchanged"] = report.PhysicalMaterialUnchanged,
                ["recolored_overrides"] = report.RecoloredOverrides,
                ["saved"] = false
            };
        }

        private static Dictionary<string, object> BuildAppearanceFace(AppearanceFace face)
        {
            return new Dictionary<string, object>
            {
                ["entity_ref"] = face.EntityReference,
                ["body_ref"] = face.BodyReference,
                ["body_name"] = face.BodyName,
                ["feature_ref"] = face.FeatureReference,
                ["feature_name"] = face.FeatureName,
                ["appearance"] = BuildAppearanceAssignment(face.Appearance)
            };
        }

        /// <summary>
        /// A null assignment stays null in the result instead of producing an empty dictionary.
        /// </summary>
        private static Dictionary<string, object> BuildAppearanceAssignment(AppearanceAssignment assignment)
        {
            if (assignment == null)
            {
                return null;
            }
            return new Dictionary<string, object>
            {
                ["level"] = assignment.Level,
                ["entity_ref"] = assignment.EntityReference,
                ["color"] = BuildAppearanceColor(assignment),
                ["has_texture"] = assignment.HasTexture
            };
        }

        /// <summary>
        /// The colour block is null when the assignment has no colour. The caller must pass a
        /// non-null assignment, since Color is read directly.
        /// </summary>
        private static Dictionary<string, object> BuildAppearanceColor(AppearanceAssignment assignment)
        {
            if (!assignment.Color.HasValue)
            {
                return null;
            }
            return new Dictionary<string, object>
            {
                ["hex"] = RgbColorParser.GetHex(assignment.Color.Value),
                ["rgb"] = RgbColorParser.GetRgb(assignment.Color.Value)
            };
        }

        /// <summary>
        /// Extra values are written with the indexer, so a key that is already in the base result,
        /// such as warnings, is replaced rather than throwing as Add would.
        /// </summary>
        internal static ChatToolResultData CreateModelingFeatureResult(
            ChatToolRequest request,
            ModelingFeatureReport report,
            Dictionary<string, object> extraValues = null)
        {
            var result = BuildModelingFeatureResult(report);
            if (extraValues != null)
            {
                foreach (var pair in extraValues)
                {
                    result[pair.Key] = pair.Value;
                }
            }

            return ChatToolResultData.CreateCompleted(
                request.RequestId,
                request.ToolCallId,
                result);
        }

        /// <summary>
        /// document_saved is always false in this result. The feature and geometry sections may be
        /// null when the report lacks them.
        /// </summary>
        internal static Dictionary<string, object> BuildModelingFeatureResult(
            ModelingFeatureReport report)
        {
            return new Dictionary<string, object>
            {
                ["action"] = report.Action,
                ["document_name"] = report.DocumentName,
                ["document_path"] = report.DocumentPath,
                ["feature"] = BuildModelingFeature(report.Feature),
                ["geometry"] = BuildPartGeometrySummary(report.Geometry),
                ["document_saved"] = false,
                ["warnings"] = report.Warnings.ToArray()
            };
        }

        internal static Dictionary<string, object> BuildModelingFeature(
            ModelingFeatureInfo feature)
        {
            if (feature == null)
            {
                return null;
            }

            return new Dictionary<string, object>
            {
                ["name"] = feature.Name,
                ["type"] = feature.TypeName,
                ["error_code"] = feature.ErrorCode,
                ["error"] = feature.ErrorName,
                ["is_warning"] = feature.IsWarning,
                ["is_suppressed"] = feature.IsSuppressed
            };
        }

        internal static Dictionary<string, object> BuildPartGeometrySummary(
            PartGeometrySummary summary)
        {
            if (summary == null)
            {
                return null;
            }

            return new Dictionary<string, object>
            {
                ["solid_body_count"] = summary.SolidBodyCount,
                ["sheet_body_count"] = summary.SheetBodyCount,
                ["body_names"] = summary.BodyNames.ToArray(),
                ["bounding_box_mm"] = BuildModelingBox(summary.BoundingBox)
            };
        }

        /// <summary>
        /// min and max are passed through as the box's millimetre values, and size comes from
        /// GetSizeMm.
        /// </summary>
        internal static Dictionary<string, object> BuildModelingBox(ModelingBox box)
        {
            if (box == null)
            {
                return null;
            }

            return new Dictionary<string, object>
            {
                ["min"] = box.MinimumMm,
                ["max"] = box.MaximumMm,
                ["size"] = box.GetSizeMm()
            };
        }

        /// <summary>
        /// The context is ignored, so sketch actions run without a confirmation step.
        /// </summary>
        private static void RegisterPartSketchTools(
            Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(PartSketchTool, (tools, request, context)
                => tools.ExecutePartSketch(request));
        }

        /// <summary>
        /// Parses the arguments, runs the sketch service against the running application (possibly
        /// null, passed on unchanged), and turns a null report into a failure with the service's
        /// error. Otherwise the result shape depends on the parsed action.
        /// </summary>
        private ChatToolResultData ExecutePartSketch(ChatToolRequest request)
        {
            if (!PartSketchRequest.TryCreate(request.Arguments, out var parsed, out string error))
            {
                return CreateFailedResult(request, error);
            }

            var report = partSketchService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                parsed,
                out error);
            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            return CreatePartSketchResult(request, parsed.Action, report);
        }

        /// <summary>
        /// List, Read and Frame each get their own read-only shape. Any other action is reported as
        /// a modeling change: a feature result plus changed_count and, when the report carries a
        /// sketch, the sketch details with their length unit.
        /// </summary>
        private static ChatToolResultData CreatePartSketchResult(
            ChatToolRequest request,
            PartSketchAction action,
            PartSketchReport report)
        {
            if (action == PartSketchAction.List)
            {
                return CreateSketchCompletedResult(request, BuildSketchListResult(report));
            }
            if (action == PartSketchAction.Read)
            {
                return CreateSketchCompletedResult(request, BuildSketchReadResult(report));
            }
            if (action == PartSketchAction.Frame)
            {
                return CreateSketchCompletedResult(request, BuildSketchFrameResult(report));
            }

            var extra = new Dictionary<string, object>
            {
                ["changed_count"] = report.ChangedCount
            };
            if (report.Sketch != null)
            {
                extra.Add("length_unit", PartSketchLengthUnit);
                extra.Add("sketch", BuildSketchInfo(report.Sketch));
            }
            return CreateModelingFeatureResult(request, report.FeatureReport, extra);
        }

        private static ChatToolResultData CreateSketchCompletedResult(
            ChatToolRequest request,
            Dictionary<string, object> result)
        {
            return ChatToolResultData.CreateCompleted(
                request.RequestId,
                request.ToolCallId,
                result);
        }

        /// <summary>
        /// Each listed sketch is summarised without its entities. truncated passes on whether the
        /// service cut the list short.
        /// </summary>
        private static Dictionary<string, object> BuildSketchListResult(PartSketchReport report)
        {
            var sketches = new List<object>();
            foreach (var item in report.Sketches)
            {
                sketches.Add(new Dictionary<string, object>
                {
                    ["name"] = item.Name,
                    ["constrained_status"] = item.ConstrainedStatus,
                    ["entity_count"] = item.EntityCount,
                    ["is_used_by_feature"] = item.IsUsedByFeature
                });
            }

            return new Dictionary<string, object>
            {
                ["action"] = report.FeatureReport.Action,
                ["document_name"] = report.FeatureReport.DocumentName,
                ["document_path"] = report.FeatureReport.DocumentPath,
                ["sketches"] = sketches,
                ["truncated"] = report.IsTruncated
            };
        }

        /// <summary>
        /// Read relies on report.Sketch being non-null, because BuildSketchInfo reads its members
        /// directly.
        /// </summary>
        private static Dictionary<string, object> BuildSketchReadResult(PartSketchReport report)
        {
            return new Dictionary<string, object>
            {
                ["action"] = report.FeatureReport.Action,
                ["document_name"] = report.FeatureReport.DocumentName,
                ["document_path"] = report.FeatureReport.DocumentPath,
                ["length_unit"] = PartSketchLengthUnit,
                ["sketch"] = BuildSketchInfo(report.Sketch),
                ["warnings"] = report.Warnings.ToArray()
            };
        }

        /// <summary>
        /// Frame also needs report.Sketch to be non-null, but its Frame may be null, which gives a
        /// null frame.
        /// </summary>
        private static Dictionary<string, object> BuildSketchFrameResult(PartSketchReport report)
        {
            return new Dictionary<string, object>
            {
                ["action"] = report.FeatureReport.Action,
                ["document_name"] = report.FeatureReport.DocumentName,
                ["document_path"] = report.FeatureReport.DocumentPath,
                ["length_unit"] = PartSketchLengthUnit,
                ["reference"] = report.Sketch.Reference,
                ["frame"] = BuildSketchFrame(report.Sketch.Frame),
                ["warnings"] = report.Warnings.ToArray()
            };
        }

        private static Dictionary<string, object> BuildSketchInfo(PartSketchInfo sketch)
        {
            var result = new Dictionary<string, object>
            {
                ["name"] = sketch.Name,
                ["reference"] = sketch.Reference,
                ["constrained_status"] = sketch.ConstrainedStatus,
                ["is_used_by_feature"] = sketch.IsUsedByFeature,
                ["frame"] = BuildSketchFrame(sketch.Frame),
                ["entity_count"] = sketch.EntityCount,
                ["entities"] = BuildSketchEntities(sketch.Entities),
                ["dimensions"] = BuildSketchDimensions(sketch.Dimensions),
                ["relations"] = BuildSketchRelations(sketch.Relations)
            };
            // The entities_truncated key is added only when the sketch was cut short. It is absent
            // rather than false otherwise.
            if (sketch.IsTruncated)
            {
                result.Add("entities_truncated", true);
            }
            return result;
        }

        private static Dictionary<string, object> BuildSketchFrame(PartSketchFrame frame)
        {
            if (frame == null)
            {
                return null;
            }

            return new Dictionary<string, object>
            {
                ["origin_mm"] = frame.OriginMm,
                ["x_direction"] = frame.XDirection,
                ["y_direction"] = frame.YDirection,
                ["normal"] = frame.Normal
            };
        }

        /// <summary>
        /// Optional data is left out instead of being written as null. id appears only when
        /// non-empty, the points only when non-null, radius and length only when they have a value,
        /// and direction only when non-empty. Example: an entity with StartMm and EndMm set and
        /// CenterMm and AtMm null gets only start and end point keys. Id and Direction must be
        /// non-null, since their Length is read.
        /// </summary>
        private static List<object> BuildSketchEntities(
            IEnumerable<PartSketchEntityInfo> entities)
        {
            var result = new List<object>();
            foreach (var entity in entities)
            {
                var item = new Dictionary<string, object>
                {
                    ["name"] = entity.Name
                };
                if (entity.Id.Length > 0)
                {
                    item.Add("id", entity.Id);
                }
                item.Add("type", entity.Type);
                item.Add("construction", entity.IsConstruction);
                AddSketchPointValue(item, "start", entity.StartMm);
                AddSketchPointValue(item, "end", entity.EndMm);
                AddSketchPointValue(item, "center", entity.CenterMm);
                AddSketchPointValue(item, "at", entity.AtMm);
                if (entity.RadiusMm.HasValue)
                {
                    item.Add("radius_mm", entity.RadiusMm.Value);
                }
                if (entity.LengthMm.HasValue)
                {
                    item.Add("length_mm", entity.LengthMm.Value);
                }
                if (entity.Direction.Length > 0)
                {
                    item.Add("direction", entity.Direction);
                }

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Adds the point only when it exists, so missing points leave no key at all.
        /// </summary>
        private static void AddSketchPointValue(
            Dictionary<string, object> item,
            string key,
            double[] value)
        {
            if (value != null)
            {
                item.Add(key, value);
            }
        }

        /// <summary>
        /// Copies each dimension field by field in input order. Value and unit are passed on
        /// exactly as the service reported them.
        /// </summary>
        private static List<object> BuildSketchDimensions(
            IEnumerable<PartSketchDimensionInfo> dimensions)
        {
            var result = new List<object>();
            foreach (var dimension in dimensions)
            {
                result.Add(new Dictionary<string, object>
                {
                    ["name"] = dimension.Name,
                    ["full_name"] = dimension.FullName,
                    ["type"] = dimension.Type,
                    ["value"] = dimension.Value,
                    ["unit"] = dimension.Unit,
                    ["is_driven"] = dimension.IsDriven
                });
            }

            return result;
        }

        /// <summary>
        /// Copies each relation's index and type and turns its entity list into an array.
        /// </summary>
        private static List<object> BuildSketchRelations(
            IEnumerable<PartSketchRelationInfo> relations)
        {
            var result = new List<object>();
            foreach (var relation in relations)
            {
                result.Add(new Dictionary<string, object>
                {
                    ["index"] = relation.Index,
                    ["type"] = relation.Type,
                    ["entities"] = relation.Entities.ToArray()
                });
            }

            return result;
        }

        /// <summary>
        /// Like the sketch tool, the extrude handler ignores the context, so no confirmation is
        /// asked.
        /// </summary>
        private static void RegisterPartExtrudeTools(
            Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(PartExtrudeTool, (tools, request, context)
                => tools.ExecutePartExtrude(request));
        }

        /// <summary>
        /// Follows the same parse, execute, null-check pattern as the sketch tool. A successful
        /// extrude becomes a modeling feature result built from report.Feature, with
        /// extrude-specific values added on top.
        /// </summary>
        private ChatToolResultData ExecutePartExtrude(ChatToolRequest request)
        {
            if (!PartExtrudeRequest.TryCreate(
                request.Arguments,
                out var parsed,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            var report = partExtrudeService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                parsed,
                out error);
            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            return CreateModelingFeatureResult(
                request,
                report.Feature,
                BuildPartExtrudeValues(report));
        }

    }
}
