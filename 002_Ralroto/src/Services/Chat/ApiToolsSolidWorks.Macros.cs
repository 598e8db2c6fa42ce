/*
 * Turns SOLIDWORKS chat tool calls into service calls and turns the results into string-keyed
 * dictionaries for the chat. The tools cover drawing options, opening drawings, reading the
 * feature tree, assigning materials, running macros, parametric curves and preferences. Each
 * Register method adds lambdas, keyed by a tool-name constant, to a handler or context-factory
 * dictionary, and each lambda calls an instance method here. Most execute methods validate
 * arguments, get the running SolidWorks application and call one service. They return either
 * CreateFailedResult or a ChatToolResultData with status "completed". Macros run in two phases: a
 * context factory prepares the macro and decides on confirmation, then the handler reuses that
 * preparation and records a chat-wide grant in macroPermissionService.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.Chat;
using ralroto.Models.Drawings;
using ralroto.Models.Materials;
using ralroto.Models.SolidWorks;
using ralroto.Models.SolidWorks.Preferences;
using ralroto.Services.Materials;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Curves;
using ralroto.Services.SolidWorks.Preferences;
using sw = SolidWorks.Interop.sldworks;
namespace ralroto.Services.Chat
{
    /// <summary>
    /// Contains SOLIDWORKS chat tool cases and reusable SOLIDWORKS tool helpers.
    /// </summary>
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Parses the five option strings of one drawing plan item and copies them into request
        /// only when all five parse. An empty return string means success; any other text is the
        /// error message for the caller to report.
        /// </summary>
        private static string SetDrawingOptions(
            Dictionary<string, object> item,
            PreliminaryDrawingRequest request)
        {
            // These locals are left unassigned because each TryParse method sets its out parameter
            // on every path.
            ralroto.Models.Drawings.DrawingViewOrientation mainView;
            DrawingPictorialView pictorialView;
            DrawingDimensionStrategy dimensionStrategy;
            DrawingBomType bomType;
            DrawingSheetFormat? format;
            // The || chain short-circuits, so parsing stops at the first failure. For example,
            // "pictorial_view" = "oblique" stops there: dimensions, BOM type and format are not
            // parsed, and request keeps whatever values it already had.
            if (!TryParseMainView(JsonObjectReader.GetString(item, "main_view"), out mainView)
                || !TryParsePictorial(JsonObjectReader.GetString(item, "pictorial_view"), out pictorialView)
                || !TryParseDimensions(JsonObjectReader.GetString(item, "dimensions"), out dimensionStrategy)
                || !TryParseBomType(JsonObjectReader.GetString(item, "bom_type"), out bomType)
                || !TryParseFormat(JsonObjectReader.GetString(item, "format"), out format))
                return "A drawing plan contains an unsupported option value.";

            // Assignment happens only after every parse succeeded, so request is never left partly
            // updated by a rejected item.
            request.MainView = mainView;
            request.PictorialView = pictorialView;
            request.DimensionStrategy = dimensionStrategy;
            request.BomType = bomType;
            request.RequestedFormat = format;
            return "";
        }

        /// <summary>
        /// Opens the given drawing files in the running SolidWorks session. A problem with one
        /// drawing is reported inside that drawing's item, and the tool call itself still
        /// completes; only an empty path list fails the whole call.
        /// </summary>
        private ChatToolResultData OpenDrawings(ChatToolRequest request)
        {
            List<string> paths = JsonObjectReader.GetStringList(request.Arguments, "drawing_paths");
            // An empty list is rejected before SolidWorks is contacted, so the open service never
            // receives zero paths.
            if (paths.Count == 0)
                return CreateFailedResult(request, "Argument 'drawing_paths' must not be empty.");

            // The path list is passed through as given; how duplicates or missing files are
            // handled is left to drawingOpenService and shows up in the per-item statuses.
            List<DrawingOpenItemResult> results = drawingOpenService.Open(
                SolidWorksConnectionService.GetRunningApplication(),
                paths);
            return CreateDrawingToolResult(request, BuildOpenResult(results));
        }

        /// <summary>
        /// Flattens a batch creation result: counts and created paths come straight from the batch
        /// object, and items holds one dictionary per entry of Results, in the same order.
        /// </summary>
        private static Dictionary<string, object> BuildCreationResult(PreliminaryDrawingBatchResult result)
        {
            List<object> items = new List<object>();
            foreach (PreliminaryDrawingResult item in result.Results)
                items.Add(BuildCreationItem(item));

            return new Dictionary<string, object>
            {
                { "created_count", result.CreatedCount },
                { "failed_count", result.FailedCount },
                { "skipped_count", result.SkippedCount },
                { "created_drawing_paths", result.GetCreatedPaths().ToArray() },
                { "drawings_closed_after_save", true },
                { "items", items.ToArray() }
            };
        }

        /// <summary>
        /// Every item carries model path, drawing path, status and message; the extra layout fields
        /// are added only for created drawings.
        /// </summary>
        private static Dictionary<string, object> BuildCreationItem(
            PreliminaryDrawingResult item)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "model_path", item.ModelPath },
                { "drawing_path", item.DrawingPath },
                { "status", item.Status },
                { "message", item.Message }
            };
            // The == comparison is exact and case-sensitive, so a status such as "Created" or
            // "skipped" gets only the four base keys.
            if (item.Status == "created")
            {
                // ToString on the enum gives the member name, so the chat sees the format name
                // rather than its numeric value.
                result.Add("format", item.SheetFormat.ToString());
                result.Add("complexity", item.Complexity);
                result.Add("view_count", item.ViewCount);
                result.Add("bom_inserted", item.BomInserted);
            }
            return result;
        }

        /// <summary>
        /// Counts how many drawings opened and lists every item whatever its status. Example:
        /// statuses opened, failed, opened give opened_count 2 and three entries in items.
        /// </summary>
        private static Dictionary<string, object> BuildOpenResult(
            IList<DrawingOpenItemResult> results)
        {
            List<object> items = new List<object>();
            int openedCount = 0;
            foreach (DrawingOpenItemResult item in results)
            {
                // Only the exact text "opened" counts toward opened_count; every other status is
                // listed without being counted.
                if (item.Status == "opened")
                    openedCount++;
                items.Add(new Dictionary<string, object>
                {
                    { "drawing_path", item.DrawingPath },
                    { "status", item.Status },
                    { "message", item.Message }
                });
            }

            return new Dictionary<string, object>
            {
                { "opened_count", openedCount },
                { "items", items.ToArray() }
            };
        }

        /// <summary>
        /// Wraps a drawing result dictionary in a completed tool result that echoes the request and
        /// tool call ids, with Error explicitly null.
        /// </summary>
        private static ChatToolResultData CreateDrawingToolResult(
            ChatToolRequest request,
            Dictionary<string, object> result)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = result,
                Error = null
            };
        }

        /// <summary>
        /// Accepts only the four right-angle steps 0, 90, 180 and 270; for example 360, -90 and 45
        /// all return false.
        /// </summary>
        private static bool IsValidRotation(int rotation)
        {
            return rotation == 0 || rotation == 90 || rotation == 180 || rotation == 270;
        }

        /// <summary>
        /// Maps a lowercase view name to the orientation enum with exact, case-sensitive matches.
        /// result starts at Front so the out value is set on every path, but false is still
        /// returned for anything unmatched, including an empty string and "Front".
        /// </summary>
        private static bool TryParseMainView(string value, out ralroto.Models.Drawings.DrawingViewOrientation result)
        {
            result = ralroto.Models.Drawings.DrawingViewOrientation.Front;
            if (value == "front")
                return true;
            if (value == "back") { result = ralroto.Models.Drawings.DrawingViewOrientation.Back; return true; }
            if (value == "left") { result = ralroto.Models.Drawings.DrawingViewOrientation.Left; return true; }
            if (value == "right") { result = ralroto.Models.Drawings.DrawingViewOrientation.Right; return true; }
            if (value == "top") { result = ralroto.Models.Drawings.DrawingViewOrientation.Top; return true; }
            if (value == "bottom") { result = ralroto.Models.Drawings.DrawingViewOrientation.Bottom; return true; }
            return false;
        }

        /// <summary>
        /// Only "isometric" and "trimetric" are accepted; an empty string is rejected because it
        /// matches neither.
        /// </summary>
        private static bool TryParsePictorial(string value, out DrawingPictorialView result)
        {
            result = DrawingPictorialView.Isometric;
            if (value == "isometric")
                return true;
            if (value == "trimetric") { result = DrawingPictorialView.Trimetric; return true; }
            return false;
        }

        /// <summary>
        /// Accepts four exact strategy names; "model_items" maps to ModelItems, and an empty string
        /// is rejected.
        /// </summary>
        private static bool TryParseDimensions(string value, out DrawingDimensionStrategy result)
        {
            result = DrawingDimensionStrategy.Baseline;
            if (value == "baseline")
                return true;
            if (value == "chain") { result = DrawingDimensionStrategy.Chain; return true; }
            if (value == "ordinate") { result = DrawingDimensionStrategy.Ordinate; return true; }
            if (value == "model_items") { result = DrawingDimensionStrategy.ModelItems; return true; }
            return false;
        }

        /// <summary>
        /// Unlike the view and dimension parsers, an empty string succeeds here and yields
        /// Indented, the same as "indented".
        /// </summary>
        private static bool TryParseBomType(string value, out DrawingBomType result)
        {
            result = DrawingBomType.Indented;
            if (value == "indented" || value.Length == 0)
                return true;
            if (value == "top_level") { result = DrawingBomType.TopLevel; return true; }
            if (value == "parts_only") { result = DrawingBomType.PartsOnly; return true; }
            return false;
        }

        /// <summary>
        /// Both "auto" and an empty string succeed with a null format, which leaves the sheet
        /// format unrequested. Any other text goes to Enum.TryParse with ignoreCase true, so a
        /// member name matches regardless of letter case.
        /// </summary>
        private static bool TryParseFormat(string value, out DrawingSheetFormat? result)
        {
            result = null;
            if (value == "auto" || value.Length == 0)
                return true;
            DrawingSheetFormat parsed;
            // Enum.TryParse also accepts numeric text and comma-separated names, so the result
            // depends on what the DrawingSheetFormat enum defines.
            bool success = Enum.TryParse(value, true, out parsed);
            if (success)
                result = parsed;
            return success;
        }

        private static void RegisterFeatureTreeTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // The feature-tree handler ignores the execution context because this tool needs no
            // confirmation step.
            handlers.Add(ReadFeatureTreeTool, (tools, request, context) =>
            {
                return tools.ReadFeatureTree(request);
            });
        }

        /// <summary>
        /// Validates arguments, reads the active document's feature tree within the option limits
        /// and reports it. A null report from the service means failure, and its message comes back
        /// through the same argumentError variable.
        /// </summary>
        private ChatToolResultData ReadFeatureTree(ChatToolRequest request)
        {
            FeatureTreeReadOptions options;
            string argumentError;
            // Arguments are validated before SolidWorks is contacted, so bad limits fail without
            // reading any document.
            if (!FeatureTreeReadOptions.TryCreate(
                request.Arguments,
                out options,
                out argumentError))
                return CreateFailedResult(request, argumentError);

            FeatureTreeReport report = featureTreeReadService.Read(
                SolidWorksConnectionService.GetRunningApplication(),
                options,
                out argumentError);
            // The null check on report is the only success test; argumentError is used only on the
            // failure branch.
            return report != null
                ? CreateFeatureTreeResult(request, report, options)
                : CreateFailedResult(request, argumentError);
        }

        private static ChatToolResultData CreateFeatureTreeResult(
            ChatToolRequest request,
            FeatureTreeReport report,
            FeatureTreeReadOptions options)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = BuildFeatureTreeResult(report, options),
                Error = null
            };
        }

        /// <summary>
        /// Builds the top-level feature-tree answer. truncated is true when either the node limit
        /// or the depth limit was reached. max_nodes and max_depth echo the limits that applied, so
        /// the caller can retry with wider bounds.
        /// </summary>
        private static Dictionary<string, object> BuildFeatureTreeResult(
            FeatureTreeReport report,
            FeatureTreeReadOptions options)
        {
            return new Dictionary<string, object>
            {
                { "document_name", report.DocumentName },
                { "document_path", report.DocumentPath },
                { "document_type", report.DocumentType },
                { "active_configuration", report.ActiveConfiguration },
                { "node_count", report.NodeCount },
                { "truncated", report.IsNodeLimitReached || report.IsDepthLimitReached },
                { "node_limit_reached", report.IsNodeLimitReached },
                { "depth_limit_reached", report.IsDepthLimitReached },
                { "max_nodes", options.MaxNodes },
                { "max_depth", options.MaxDepth },
                { "tree", BuildFeatureTreeNode(report.Root) }
            };
        }

        /// <summary>
        /// Builds one node and, through BuildFeatureTreeChildren, its whole subtree recursively, so
        /// the nesting of the dictionaries mirrors the tree.
        /// </summary>
        private static Dictionary<string, object> BuildFeatureTreeNode(FeatureTreeNode node)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "name", node.Name },
                { "kind", node.Kind },
                { "children", BuildFeatureTreeChildren(node.Children) }
            };
            // Both helpers are called on every node, but each returns at once unless Kind matches
            // its own value, so at most one adds keys. A node of any other kind keeps only name,
            // kind and children.
            AddFeatureDetails(result, node);
            AddComponentDetails(result, node);
            return result;
        }

        /// <summary>
        /// Keeps the children in the order the report enumerates them; a node with no children gets
        /// an empty list, never a missing key.
        /// </summary>
        private static List<object> BuildFeatureTreeChildren(
            IEnumerable<FeatureTreeNode> children)
        {
            List<object> result = new List<object>();
            foreach (FeatureTreeNode child in children)
                result.Add(BuildFeatureTreeNode(child));
            return result;
        }

        /// <summary>
        /// Adds feature_type for feature nodes. is_suppressed is left out when it is unknown
        /// (null), and visibility is left out when it is empty, so absent keys mean no data rather
        /// than false.
        /// </summary>
        private static void AddFeatureDetails(
            Dictionary<string, object> item,
            FeatureTreeNode node)
        {
            if (node.Kind != "feature")
                return;

            item.Add("feature_type", node.FeatureType);
            if (node.IsSuppressed.HasValue)
                item.Add("is_suppressed", node.IsSuppressed.Value);
            if (node.Visibility.Length > 0)
                item.Add("visibility", node.Visibility);
        }

        /// <summary>
        /// Adds component fields for component nodes; visibility and is_virtual are optional in the
        /// same way as in AddFeatureDetails.
        /// </summary>
        private static void AddComponentDetails(
            Dictionary<string, object> item,
            FeatureTreeNode node)
        {
            if (node.Kind != "component")
                return;

            item.Add("component_name", node.ComponentName);
            // The key for the component's file path is the TitleBlockFilePathArgument constant, so
            // this key is shared with the title block tool arguments.
            item.Add(TitleBlockFilePathArgument, node.FilePath);
            item.Add("referenced_configuration", node.ReferencedConfiguration);
            item.Add("suppression_state", node.SuppressionState);
            if (node.Visibility.Length > 0)
                item.Add("visibility", node.Visibility);
            if (node.IsVirtual.HasValue)
                item.Add("is_virtual", node.IsVirtual.Value);
        }

        private static void RegisterMaterialTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // The material handler ignores the execution context; assignment needs no
            // confirmation.
            handlers.Add(ApplyMaterialToActivePartTool, (tools, request, context) =>
            {
                return tools.ExecuteMaterialTool(request);
            });
        }

        /// <summary>
        /// Uses ConnectToRunning instead of GetRunningApplication because its FailureReason allows
        /// a specific error message. The method then looks up the library and then the material,
        /// and a null from either lookup stops with a failure before anything is changed.
        /// </summary>
        private ChatToolResultData ExecuteMaterialTool(ChatToolRequest request)
        {
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            if (!connection.IsSuccessful)
                return CreateFailedResult(request, GetMaterialConnectionError(connection));

            MaterialLibraryInfo library = materialLibraryService.GetLibrary(
                connection.Application,
                GetArgumentText(request.Arguments, "library_id"));
            if (library == null)
                return CreateFailedResult(request, "Material library was not found.");

            // The category path and material name are passed as read, and GetMaterial decides how
            // they match inside the chosen library.
            string categoryPath = GetArgumentText(request.Arguments, "category_path");
            string materialName = GetArgumentText(request.Arguments, "material_name");
            MaterialInfo material = materialLibraryService.GetMaterial(library, categoryPath, materialName);
            if (material == null)
                return CreateFailedResult(request, "Material was not found.");

            return ApplyMaterialToActivePart(request, connection.Application, library, material);
        }

        /// <summary>
        /// Builds the assignment request from the library file and the material's name and
        /// appearance. force_appearance and save default to true when the caller omits them, so by
        /// default overrides are forced and the part is saved.
        /// </summary>
        private ChatToolResultData ApplyMaterialToActivePart(
            ChatToolRequest toolRequest,
            sw.SldWorks application,
            MaterialLibraryInfo library,
            MaterialInfo material)
        {
            MaterialAssignmentRequest request = new MaterialAssignmentRequest
            {
                ConfigurationName = GetArgumentText(toolRequest.Arguments, "configuration_name"),
                LibraryPath = library.FilePath,
                MaterialName = material.Name,
                Appearance = material.Appearance,
                ForceAppearance = GetOptionalBool(toolRequest.Arguments, "force_appearance", true),
                SaveDocument = GetOptionalBool(toolRequest.Arguments, "save", true)
            };
            MaterialAssignmentResult result = materialAssignmentService.ApplyToActivePart(
                application,
                request);
            // A failed assignment returns the service's own error message instead of a generic
            // one.
            if (!result.IsSuccessful)
                return CreateFailedResult(toolRequest, result.ErrorMessage);

            return CreateMaterialAssignmentResult(toolRequest, library, result);
        }

        /// <summary>
        /// Reports the library id from the lookup, but the material and configuration names as the
        /// assignment result reports them.
        /// </summary>
        private static ChatToolResultData CreateMaterialAssignmentResult(
            ChatToolRequest request,
            MaterialLibraryInfo library,
            MaterialAssignmentResult assignment)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = new Dictionary<string, object>
                {
                    { "library_id", library.Id },
                    { "material_name", assignment.MaterialName },
                    { "configuration", assignment.ConfigurationName },
                    { "cleared_appearance_overrides", assignment.ClearedAppearanceOverrides },
                    { "appearance_verified", assignment.AppearanceVerified },
                    { "saved", assignment.Saved }
                },
                Error = null
            };
        }

        /// <summary>
        /// Only MultipleInstances gets its own advice; every other failure reason falls through to
        /// the generic not-running message.
        /// </summary>
        private static string GetMaterialConnectionError(SolidWorksConnectionResult connection)
        {
            return connection.FailureReason == SolidWorksConnectionFailureReason.MultipleInstances
                ? "Close extra SolidWorks instances and try again."
                : "SolidWorks is not running or its API is unavailable.";
        }

        /// <summary>
        /// Returns fallback when arguments is null or the key is absent, and otherwise reads the
        /// value with JsonObjectReader.GetBool. Example: {"save": false} gives false, while {} with
        /// fallback true gives true.
        /// </summary>
        private static bool GetOptionalBool(
            Dictionary<string, object> arguments,
            string key,
            bool fallback)
        {
            return arguments == null || !arguments.ContainsKey(key)
                ? fallback
                : JsonObjectReader.GetBool(arguments, key);
        }

        private static void RegisterMacroTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // The macro handler is the only one here that passes context on, because execution
            // depends on the confirmation decision recorded there.
            handlers.Add(RunMacroTool, (tools, request, context) =>
            {
                return tools.ExecuteMacro(request, context);
            });
        }

        /// <summary>
        /// Registers a context factory under the same RunMacroTool key, so the context prepared
        /// before execution reaches the matching macro handler.
        /// </summary>
        private static void RegisterMacroContexts(
            Dictionary<string, ContextFactory> factories)
        {
            factories.Add(RunMacroTool, (tools, request) =>
            {
                return tools.CreateMacroExecutionContext(request);
            });
        }

        /// <summary>
        /// Prepares the macro before it runs so the confirmation prompt can name the real macro
        /// path and entry point. Confirmation is requested only if preparation succeeded and the
        /// permission service still needs it. A failed preparation produces no prompt, and
        /// ExecuteMacro then reports its error.
        /// </summary>
        private ChatToolExecutionContext CreateMacroExecutionContext(
            ChatToolRequest request)
        {
            SolidWorksMacroPreparation preparation = PrepareMacro(request);
            bool isConfirmationRequired = preparation.IsSuccessful
                && macroPermissionService.IsConfirmationRequired();
            // ToolState carries the preparation to ExecuteMacro, and HasConfirmationDecision tells
            // the caller that this context has already decided whether to ask.
            return new ChatToolExecutionContext
            {
                ToolState = preparation,
                HasConfirmationDecision = true,
                IsConfirmationRequired = isConfirmationRequired,
                ConfirmationMessage = isConfirmationRequired
                    ? GetMacroConfirmationMessage(preparation)
                    : ""
            };
        }

        /// <summary>
        /// Builds the text shown to the user. It names only the first macro, because once granted
        /// the permission covers later macros in the same chat.
        /// </summary>
        private static string GetMacroConfirmationMessage(
            SolidWorksMacroPreparation preparation)
        {
            return "Allow the assistant to run user macros in SOLIDWORKS for this chat?"
                + Environment.NewLine
                + "First macro: \"" + preparation.MacroPath + "\"" + Environment.NewLine
                + "Entry point: " + GetMacroEntryPoint(preparation) + Environment.NewLine
                + "Macros can modify documents and files. Other macros in this chat "
                + "will run without asking again.";
        }

        /// <summary>
        /// Formats the entry point as module.procedure, or just the procedure when the module name
        /// is empty. Example: module "Main" and procedure "Run" give "Main.Run".
        /// </summary>
        private static string GetMacroEntryPoint(SolidWorksMacroPreparation preparation)
        {
            return preparation.ModuleName.Length == 0
                ? preparation.ProcedureName
                : preparation.ModuleName + "." + preparation.ProcedureName;
        }

        /// <summary>
        /// Clears the grant held in macroPermissionService, the state that both
        /// CreateMacroExecutionContext and TryGrantMacroPermission consult.
        /// </summary>
        private void ClearMacroPermission()
        {
            macroPermissionService.Clear();
        }

        /// <summary>
        /// Runs the steps in a fixed order: get the preparation, check permission, then execute. A
        /// macro that cannot be prepared therefore fails without a grant ever being recorded.
        /// </summary>
        private ChatToolResultData ExecuteMacro(
            ChatToolRequest request,
            ChatToolExecutionContext context)
        {
            SolidWorksMacroPreparation preparation = GetMacroPreparation(request, context);
            if (!preparation.IsSuccessful)
                return CreateFailedResult(request, preparation.ErrorMessage);

            string errorMessage;
            // Permission is checked again here, not only in the context factory, because the
            // handler decides from the user's actual answer in context.
            if (!TryGrantMacroPermission(context, out errorMessage))
                return CreateFailedResult(request, errorMessage);

            // Execution gets the running application afresh and passes the preparation made
            // earlier.
            SolidWorksMacroExecutionResult execution = macroService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                preparation);
            if (!execution.IsSuccessful)
                return CreateFailedResult(request, execution.ErrorMessage);

            return CreateMacroResult(request, preparation, execution);
        }

        /// <summary>
        /// Reuses the preparation stored in the context's ToolState when it is a
        /// SolidWorksMacroPreparation. With a null context or any other ToolState, the macro is
        /// prepared again from the request arguments.
        /// </summary>
        private SolidWorksMacroPreparation GetMacroPreparation(
            ChatToolRequest request,
            ChatToolExecutionContext context)
        {
            SolidWorksMacroPreparation preparation = context == null
                ? null
                : context.ToolState as SolidWorksMacroPreparation;
            return preparation == null ? PrepareMacro(request) : preparation;
        }

        /// <summary>
        /// Reads the macro, module_name and procedure_name arguments and lets macroService resolve
        /// and check them against the running SolidWorks application.
        /// </summary>
        private SolidWorksMacroPreparation PrepareMacro(ChatToolRequest request)
        {
            return macroService.Prepare(
                SolidWorksConnectionService.GetRunningApplication(),
                JsonObjectReader.GetString(request.Arguments, "macro"),
                JsonObjectReader.GetString(request.Arguments, "module_name"),
                JsonObjectReader.GetString(request.Arguments, "procedure_name"));
        }

        /// <summary>
        /// error is set on every path. When no confirmation is required the method succeeds without
        /// granting anything. A user confirmation calls Grant, so later macros in the chat skip the
        /// prompt. Any other case fails with the refusal message.
        /// </summary>
        private bool TryGrantMacroPermission(ChatToolExecutionContext context, out string error)
        {
            error = "";
            if (!macroPermissionService.IsConfirmationRequired())
                return true;

            if (context != null && context.WasConfirmedByUser)
            {
                macroPermissionService.Grant();
                return true;
            }

            error = "[MACTOOL-001] The user did not allow macro execution in this chat.";
            return false;
        }

        /// <summary>
        /// Reports the resolved macro path, module and procedure along with the SolidWorks error
        /// code that execution returned.
        /// </summary>
        private static ChatToolResultData CreateMacroResult(
            ChatToolRequest request,
            SolidWorksMacroPreparation preparation,
            SolidWorksMacroExecutionResult execution)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = new Dictionary<string, object>
                {
                    { "macro_path", preparation.MacroPath },
                    { "module_name", preparation.ModuleName },
                    { "procedure_name", preparation.ProcedureName },
                    { "solidworks_error_code", execution.ErrorCode }
                }
            };
        }

        private static void RegisterParametricCurveTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // The parametric-curve handler ignores the context; this tool needs no confirmation
            // step.
            handlers.Add(ParametricCurveTool, (tools, request, context) =>
            {
                return tools.ExecuteParametricCurve(request);
            });
        }

        /// <summary>
        /// Follows the same two-stage pattern as ReadFeatureTree: request validation first, then
        /// the service call, whose null report carries its error through argumentError.
        /// </summary>
        private ChatToolResultData ExecuteParametricCurve(ChatToolRequest request)
        {
            ParametricCurveRequest curveRequest;
            string argumentError;
            if (!ParametricCurveRequest.TryCreate(
                request.Arguments,
                out curveRequest,
                out argumentError))
                return CreateFailedResult(request, argumentError);

            ParametricCurveReport report = parametricCurveService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                curveRequest,
                out argumentError);
            return report != null
                ? CreateParametricCurveResult(request, report)
                : CreateFailedResult(request, argumentError);
        }

        private static ChatToolResultData CreateParametricCurveResult(
            ChatToolRequest request,
            ParametricCurveReport report)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = BuildParametricCurveResult(report),
                Error = null
            };
        }

        /// <summary>
        /// Builds the curve answer. curve_count is the number of curve entries actually returned,
        /// reported beside the service's matched_count. The truncated key is added only when the
        /// report is truncated, so its absence means false.
        /// </summary>
        private static Dictionary<string, object> BuildParametricCurveResult(
            ParametricCurveReport report)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "action", report.Action },
                { "document_name", report.DocumentName },
                { "document_path", report.DocumentPath },
                { "document_type", report.DocumentType },
                { "length_unit", report.LengthUnit },
                { "matched_count", report.MatchedCount },
                { "curve_count", report.Curves.Count },
                { "curves", BuildCurveList(report.Curves) }
            };
            AddParametricCurveChanges(result, report);
            if (report.IsTruncated)
                result.Add("truncated", true);
            return result;
        }

        /// <summary>
        /// The action "list" adds nothing. Any other action adds changed_count and document_saved,
        /// and document_saved is always the literal false. Only "delete" also adds sketch_deleted.
        /// </summary>
        private static void AddParametricCurveChanges(
            Dictionary<string, object> result,
            ParametricCurveReport report)
        {
            // The comparison is ordinal and case-sensitive, so "List" is not treated as the list
            // action here and would get the change keys.
            if (string.Equals(report.Action, "list", StringComparison.Ordinal))
                return;

            result.Add("changed_count", report.ChangedCount);
            result.Add("document_saved", false);
            if (string.Equals(report.Action, "delete", StringComparison.Ordinal))
                result.Add("sketch_deleted", report.IsSketchDeleted);
        }

        /// <summary>
        /// Flattens each curve into a dictionary, keeping the report's order; length is reported in
        /// millimetres under length_mm.
        /// </summary>
        private static List<object> BuildCurveList(IEnumerable<ParametricCurveInfo> curves)
        {
            List<object> result = new List<object>();
            foreach (ParametricCurveInfo curve in curves)
            {
                result.Add(new Dictionary<string, object>
                {
                    { "name", curve.SketchName },
                    { "curve_index", curve.CurveIndex },
                    { "is_3d", curve.Is3D },
                    { "x", curve.X },
                    { "y", curve.Y },
                    { "z", curve.Z },
                    { "t_start", curve.TStart },
                    { "t_end", curve.TEnd },
                    { "length_mm", curve.LengthMm },
                    { "is_suppressed", curve.IsSuppressed }
                });
            }
            return result;
        }

        private static void RegisterPreferenceTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // System options and document properties share one execute method; GetPreferenceScope
            // tells them apart by the request's tool name.
            handlers.Add(SystemOptionsTool, (tools, request, context) =>
            {
                return tools.ExecutePreferenceTool(request);
            });
            handlers.Add(DocumentPropertiesTool, (tools, request, context) =>
            {
                return tools.ExecutePreferenceTool(request);
            });
        }

        /// <summary>
        /// Trims the action and matches it case-insensitively, so " Get " selects the get action.
        /// An unknown or empty action fails with a message listing the accepted values.
        /// </summary>
        private ChatToolResultData ExecutePreferenceTool(ChatToolRequest request)
        {
            SolidWorksPreferenceScope scope = GetPreferenceScope(request.Tool);
            string action = JsonObjectReader.GetString(request.Arguments, "action").Trim();
            if (string.Equals(action, "list", StringComparison.OrdinalIgnoreCase))
                return ListPreferences(request, scope);
            if (string.Equals(action, "get", StringComparison.OrdinalIgnoreCase))
                return GetPreferences(request, scope);
            if (string.Equals(action, "set", StringComparison.OrdinalIgnoreCase))
                return SetPreferences(request, scope);
            return CreateFailedResult(request, "Argument 'action' must be list, get or set.");
        }

        /// <summary>
        /// Only an exact, ordinal match with SystemOptionsTool gives SystemOptions; every other
        /// tool name maps to DocumentProperties.
        /// </summary>
        private static SolidWorksPreferenceScope GetPreferenceScope(string toolName)
        {
            return string.Equals(toolName, SystemOptionsTool, StringComparison.Ordinal)
                ? SolidWorksPreferenceScope.SystemOptions
                : SolidWorksPreferenceScope.DocumentProperties;
        }

        /// <summary>
        /// With neither group nor search set, returns the group overview instead of individual
        /// settings, which keeps the default answer small. Both values are trimmed, so
        /// whitespace-only text counts as absent.
        /// </summary>
        private ChatToolResultData ListPreferences(
            ChatToolRequest request,
            SolidWorksPreferenceScope scope)
        {
            string group = JsonObjectReader.GetString(request.Arguments, "group").Trim();
            string search = JsonObjectReader.GetString(request.Arguments, "search").Trim();
            if (group.Length == 0 && search.Length == 0)
                return CreatePreferenceResult(request, BuildGroupsResult(scope));

            // A filled group, search or both narrows the definitions through preferenceService;
            // the catalog's release year then marks version-limited settings.
            SolidWorksPreferenceCatalogView catalog = preferenceService.GetDefinitions(
                scope,
                group,
                search);
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "setting_count", catalog.Definitions.Count },
                { "settings", BuildDefinitionList(catalog.Definitions, catalog.ReleaseYear) }
            };
            AddSolidWorksVersion(result, catalog.ReleaseYear);
            return CreatePreferenceResult(request, result);
        }

        /// <summary>
        /// Lists each group with its setting count and adds a hint telling the caller how to get to
        /// the settings themselves.
        /// </summary>
        private Dictionary<string, object> BuildGroupsResult(SolidWorksPreferenceScope scope)
        {
            SolidWorksPreferenceCatalogView catalog = preferenceService.GetGroups(scope);
            List<object> groups = new List<object>();
            foreach (SolidWorksPreferenceGroup group in catalog.Groups)
            {
                groups.Add(new Dictionary<string, object>
                {
                    { "name", group.Name },
                    { "setting_count", group.Count }
                });
            }

            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "groups", groups.ToArray() },
                { "hint", "Pass 'group' or 'search' to list the settings themselves." }
            };
            AddSolidWorksVersion(result, catalog.ReleaseYear);
            return result;
        }

        /// <summary>
        /// Uses a fixed-size array filled by index, so the output keeps the order of definitions
        /// exactly.
        /// </summary>
        private static object[] BuildDefinitionList(
            List<SolidWorksPreferenceDefinition> definitions,
            int releaseYear)
        {
            object[] result = new object[definitions.Count];
            for (int index = 0; index < definitions.Count; index++)
                result[index] = BuildDefinition(definitions[index], releaseYear);
            return result;
        }

        /// <summary>
        /// Every definition gets key, group, title, value type and document types; limits and
        /// version fields are added only when they apply.
        /// </summary>
        private static Dictionary<string, object> BuildDefinition(
            SolidWorksPreferenceDefinition definition,
            int releaseYear)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "key", definition.Key },
                { "group", definition.Group },
                { "title", definition.Title },
                { "value_type", GetValueTypeName(definition) },
                { "document_types", GetDocumentTypeNames(definition.DocumentKinds) }
            };
            AddDefinitionLimits(result, definition);
            AddVersionRequirement(result, definition, releaseYear);
            return result;
        }

        /// <summary>
        /// Definitions with a minimum release year of 2012 or earlier get no version keys. Example:
        /// a minimum of 2020 adds minimum_solidworks_version 2020, plus available false only when
        /// IsAvailableIn(releaseYear) returns false; available true is never written.
        /// </summary>
        private static void AddVersionRequirement(
            Dictionary<string, object> item,
            SolidWorksPreferenceDefinition definition,
            int releaseYear)
        {
            if (definition.MinimumReleaseYear <= 2012)
                return;
            item.Add("minimum_solidworks_version", definition.MinimumReleaseYear);
            if (!definition.IsAvailableIn(releaseYear))
                item.Add("available", false);
        }

        /// <summary>
        /// Each limit is optional: allowed_values only for definitions with options, unit only when
        /// it is not None, and minimum or maximum only when that bound has a value.
        /// </summary>
        private static void AddDefinitionLimits(
            Dictionary<string, object> item,
            SolidWorksPreferenceDefinition definition)
        {
            if (definition.HasOptions)
                item.Add("allowed_values", GetOptionNames(definition));
            if (definition.Unit != SolidWorksPreferenceUnit.None)
                item.Add("unit", GetUnitName(definition.Unit));
            if (definition.Minimum.HasValue)
                item.Add("minimum", definition.Minimum.Value);
            if (definition.Maximum.HasValue)
                item.Add("maximum", definition.Maximum.Value);
        }

        /// <summary>
        /// Returns just the option names, in definition order, as the allowed values for choice
        /// settings.
        /// </summary>
        private static object[] GetOptionNames(SolidWorksPreferenceDefinition definition)
        {
            List<object> result = new List<object>();
            foreach (SolidWorksPreferenceOption option in definition.Options)
                result.Add(option.Name);
            return result.ToArray();
        }

        /// <summary>
        /// Tests the value kinds in turn. Any remaining kind is reported as "choice" when the
        /// definition has options and as "integer" otherwise.
        /// </summary>
        private static string GetValueTypeName(SolidWorksPreferenceDefinition definition)
        {
            if (definition.ValueKind == SolidWorksPreferenceValueKind.Toggle)
                return "boolean";
            if (definition.ValueKind == SolidWorksPreferenceValueKind.Double)
                return "number";
            if (definition.ValueKind == SolidWorksPreferenceValueKind.Text)
                return "text";
            if (definition.ValueKind == SolidWorksPreferenceValueKind.Font)
                return "font";
            return definition.HasOptions ? "choice" : "integer";
        }

        /// <summary>
        /// Maps Millimeters to "millimeters" and every other unit to "degrees"; None never reaches
        /// here because AddDefinitionLimits skips it.
        /// </summary>
        private static string GetUnitName(SolidWorksPreferenceUnit unit)
        {
            return unit == SolidWorksPreferenceUnit.Millimeters
                ? "millimeters" : "degrees";
        }
    }
}
