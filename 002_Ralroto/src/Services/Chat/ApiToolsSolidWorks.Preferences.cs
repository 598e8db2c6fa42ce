/*
 * Turns chat tool requests into calls on the SolidWorks preference, folder-access,
 * project-organization and standard-part generation services, and turns their results into nested
 * dictionaries of plain values for the chat tool result. Preference reads and writes check their
 * arguments, call preferenceService with a scope, and build payloads that add the version and
 * document blocks only when those values are present. Confirmation contexts are built before a
 * tool runs: each stores a prepared plan in ToolState with a message for the user, and the
 * execution methods later read that state back rather than preparing it again. Standard-part
 * generation runs a chain of argument checks, stops at the first error, and then chooses
 * generation options by tool name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.Chat
{
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Maps the flags value to lowercase names in the fixed order part, assembly, drawing; for
        /// example Part|Drawing gives ["part","drawing"], and a value with none of the three flags
        /// gives an empty array. It returns object[] so the result can go straight into a payload
        /// dictionary.
        /// </summary>
        private static object[] GetDocumentTypeNames(Models.SolidWorks.Preferences.SolidWorksDocumentKinds kinds)
        {
            var names = new List<object>();
            if ((kinds & Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part) != 0)
                names.Add("part");
            if ((kinds & Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly) != 0)
                names.Add("assembly");
            if ((kinds & Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Drawing) != 0)
                names.Add("drawing");
            return names.ToArray();
        }
        /// <summary>
        /// Either 'keys' or 'group' must be non-empty. Both may be passed, and both go to GetValues
        /// together. The group is trimmed, so a group made only of whitespace counts as absent. A
        /// failure from the service is passed back with its own message.
        /// </summary>
        private ChatToolResultData GetPreferences(Models.Chat.ChatToolRequest request, Models.SolidWorks.Preferences.SolidWorksPreferenceScope scope)
        {
            var keys = JsonObjectReader.GetStringList(request.Arguments, "keys");
            var group = JsonObjectReader.GetString(request.Arguments, "group").Trim();
            if (keys.Count == 0 && group.Length == 0)
                return CreateFailedResult(request, "Pass 'keys' or 'group' to read settings.");

            var result = preferenceService.GetValues(scope, keys, group);
            if (!result.IsSuccessful)
                return CreateFailedResult(request, result.ErrorMessage);
            return CreatePreferenceResult(request, BuildReadResult(result));
        }

        /// <summary>
        /// The settings array keeps the order of result.Values, and setting_count is its length.
        /// unknown_keys is always present, even when empty. unavailable, solidworks_version and
        /// document are added only when they have content, so readers must treat those keys as
        /// optional.
        /// </summary>
        private static Dictionary<string, object> BuildReadResult(Models.SolidWorks.Preferences.SolidWorksPreferenceReadResult result)
        {
            var items = new List<object>();
            foreach (var value in result.Values)
                items.Add(BuildValue(value));
            var payload = new Dictionary<string, object>
            {
                { "setting_count", items.Count },
                { "settings", items.ToArray() },
                { "unknown_keys", result.UnknownKeys.ToArray() }
            };
            AddUnavailableSettings(payload, result);
            AddSolidWorksVersion(payload, result.ReleaseYear);
            AddDocumentInfo(payload, result.Target);
            return payload;
        }

        /// <summary>
        /// The "unavailable" key is left out entirely when nothing is unavailable, rather than
        /// being sent as an empty array.
        /// </summary>
        private static void AddUnavailableSettings(Dictionary<string, object> payload,
            Models.SolidWorks.Preferences.SolidWorksPreferenceReadResult result)
        {
            if (result.Unavailable.Count == 0)
                return;
            var items = new List<object>();
            foreach (var unavailable in result.Unavailable)
            {
                var item = new Dictionary<string, object>
                {
                    { "key", unavailable.Definition.Key },
                    { "reason", unavailable.Reason }
                };
                // Only entries flagged as needing a newer release carry the minimum year. Other
                // unavailable entries give just their key and reason.
                if (unavailable.RequiresNewerVersion)
                    item.Add("minimum_solidworks_version", unavailable.Definition.MinimumReleaseYear);
                items.Add(item);
            }
            payload.Add("unavailable", items.ToArray());
        }

        /// <summary>
        /// For settings with options, "value" holds the option name (through GetPayloadValue) and
        /// raw_value keeps the stored value. "unit" appears only for a unit other than None, named
        /// by GetUnitName.
        /// </summary>
        private static Dictionary<string, object> BuildValue(Models.SolidWorks.Preferences.SolidWorksPreferenceValue value)
        {
            var item = new Dictionary<string, object>
            {
                { "key", value.Definition.Key },
                { "group", value.Definition.Group },
                { "value", GetPayloadValue(value) }
            };
            if (value.Definition.HasOptions)
                item.Add("raw_value", value.Value);
            if (value.Definition.Unit != Models.SolidWorks.Preferences.SolidWorksPreferenceUnit.None)
                item.Add("unit", GetUnitName(value.Definition.Unit));
            return item;
        }

        /// <summary>
        /// Falls back to the stored value when the definition has options but OptionName is empty,
        /// so "value" is never an empty name.
        /// </summary>
        private static object GetPayloadValue(Models.SolidWorks.Preferences.SolidWorksPreferenceValue value)
        {
            if (value.Definition.HasOptions && value.OptionName.Length > 0)
                return value.OptionName;
            return value.Value;
        }

        /// <summary>
        /// Fails with a usage message when no usable update is found. This includes a 'settings'
        /// list whose every item lacks a key or a value. The service result is then split into
        /// applied and skipped entries by BuildWriteResult.
        /// </summary>
        private ChatToolResultData SetPreferences(Models.Chat.ChatToolRequest request, Models.SolidWorks.Preferences.SolidWorksPreferenceScope scope)
        {
            var updates = GetPreferenceUpdates(request.Arguments);
            if (updates.Count == 0)
                return CreateFailedResult(request, "Argument 'settings' must contain items with 'key' and 'value'.");

            var result = preferenceService.SetValues(scope, updates);
            if (!result.IsSuccessful)
                return CreateFailedResult(request, result.ErrorMessage);
            return CreatePreferenceResult(request, BuildWriteResult(result));
        }

        /// <summary>
        /// Items with a blank key or no "value" entry are dropped silently and are not reported as
        /// skipped. A "value" entry that is present but null is kept, because TryGetValue still
        /// succeeds. Duplicate keys are all kept, in request order.
        /// </summary>
        private static List<Models.SolidWorks.Preferences.SolidWorksPreferenceUpdate> GetPreferenceUpdates(Dictionary<string, object> arguments)
        {
            var updates = new List<Models.SolidWorks.Preferences.SolidWorksPreferenceUpdate>();
            foreach (var raw in JsonObjectReader.GetObjectList(arguments, "settings"))
            {
                var key = JsonObjectReader.GetString(raw, "key").Trim();
                object value;
                if (key.Length != 0 && raw.TryGetValue("value", out value))
                    updates.Add(new Models.SolidWorks.Preferences.SolidWorksPreferenceUpdate(key, value));
            }
            return updates;
        }

        /// <summary>
        /// Splits the changes by IsApplied, keeping their order within each list. Skipped entries
        /// carry only the key and the reason, with no previous value.
        /// </summary>
        private static Dictionary<string, object> BuildWriteResult(Models.SolidWorks.Preferences.SolidWorksPreferenceWriteResult result)
        {
            var applied = new List<object>();
            var skipped = new List<object>();
            foreach (var change in result.Changes)
            {
                if (change.IsApplied)
                    applied.Add(BuildAppliedChange(change));
                else
                    skipped.Add(new Dictionary<string, object> { { "key", change.Key }, { "reason", change.Reason } });
            }
            return BuildWritePayload(result, applied, skipped);
        }

        /// <summary>
        /// Each count equals the length of its array. Unlike the read payload, there is no
        /// unknown-key or unavailable section; unmatched keys show up only as skipped entries.
        /// </summary>
        private static Dictionary<string, object> BuildWritePayload(Models.SolidWorks.Preferences.SolidWorksPreferenceWriteResult result,
            List<object> applied, List<object> skipped)
        {
            var payload = new Dictionary<string, object>
            {
                { "applied_count", applied.Count },
                { "applied", applied.ToArray() },
                { "skipped_count", skipped.Count },
                { "skipped", skipped.ToArray() }
            };
            AddSolidWorksVersion(payload, result.ReleaseYear);
            AddDocumentInfo(payload, result.Target);
            return payload;
        }

        private static Dictionary<string, object> BuildAppliedChange(Models.SolidWorks.Preferences.SolidWorksPreferenceChange change)
        {
            var item = new Dictionary<string, object>
            {
                { "key", change.Key },
                { "previous_value", change.PreviousValue },
                { "value", change.Value }
            };
            // value_name is added only when the change resolved to a named option.
            if (change.OptionName.Length > 0)
                item.Add("value_name", change.OptionName);
            return item;
        }

        private static void AddSolidWorksVersion(Dictionary<string, object> payload, int releaseYear)
        {
            // A release year of 0 is treated as unknown, so the key is left out rather than sent
            // as 0.
            if (releaseYear == 0)
                return;
            payload.Add("solidworks_version", releaseYear);
        }

        /// <summary>
        /// A null target, such as a scope not tied to a document, adds no "document" block. The
        /// path goes under the key named by TitleBlockFilePathArgument, the same name
        /// CreateModelGeometryContext reads its path from.
        /// </summary>
        private static void AddDocumentInfo(Dictionary<string, object> payload, Models.SolidWorks.Preferences.SolidWorksPreferenceTargetInfo target)
        {
            if (target == null)
                return;
            payload.Add("document", new Dictionary<string, object>
            {
                { "file_name", target.DocumentName },
                { TitleBlockFilePathArgument, target.DocumentPath },
                { "document_type", target.DocumentType }
            });
        }

        /// <summary>
        /// Success envelope that echoes the request and tool-call ids, so the reply can be matched
        /// to its call.
        /// </summary>
        private static ChatToolResultData CreatePreferenceResult(Models.Chat.ChatToolRequest request, Dictionary<string, object> result)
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
        /// Dictionary.Add throws ArgumentException when a name is already registered, so each
        /// Register method may run only once per dictionary.
        /// </summary>
        private static void RegisterProjectFileTools(Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(OrganizeActiveAssemblyFilesTool, (tools, request, context) => tools.OrganizeActiveAssemblyFiles(request, context));
        }

        /// <summary>
        /// The preparation this factory stores in ToolState is what OrganizeActiveAssemblyFiles
        /// later executes.
        /// </summary>
        private static void RegisterProjectFileContexts(Dictionary<string, ContextFactory> factories)
        {
            factories.Add(OrganizeActiveAssemblyFilesTool, (tools, request) => tools.CreateOrganizationContext(request));
        }

        /// <summary>
        /// Prepares the move plan before execution so the user can confirm it. Confirmation is
        /// required only when preparation succeeded and has at least one move. A failed preparation
        /// is still stored, so execution reports its error rather than preparing again.
        /// </summary>
        private ChatToolExecutionContext CreateOrganizationContext(Models.Chat.ChatToolRequest request)
        {
            var preparation = projectFileOrganizationService.Prepare(GetOrganizationOptions(request));
            var plan = preparation.Plan;
            return new ChatToolExecutionContext
            {
                ToolState = preparation,
                HasConfirmationDecision = true,
                IsConfirmationRequired = preparation.IsSuccessful && plan.Moves.Count > 0,
                ConfirmationMessage = GetOrganizationConfirmationMessage(preparation)
            };
        }

        /// <summary>
        /// Reads model_path from each 'models' item and asks for access to those files. The message
        /// gives the model count and the available sheet formats, joined by ", ", or "none" when no
        /// format is available.
        /// </summary>
        private ChatToolExecutionContext CreateDrawingConfirmationContext(Models.Chat.ChatToolRequest request)
        {
            var models = JsonObjectReader.GetObjectList(request.Arguments, "models");
            var paths = models.Select(model => JsonObjectReader.GetString(model, "model_path"))
                .ToList();
            var plan = fileSystemScope.CreateFileAccessPlan(paths);
            var settings = drawingSettingsService.GetSettings();
            // GetAvailableFormats is read from the current drawing settings each time, so the
            // message reflects the templates available at confirmation time.
            var formatNames = string.Join(", ", settings.GetAvailableFormats()
                .Select(format => format.ToString())
                .ToArray());
            var message = "Create and save " + models.Count + " preliminary SolidWorks drawing file(s). Existing drawings will not be overwritten." +
                Environment.NewLine + "Only available sheet format templates will be used: " +
                (formatNames.Length == 0 ? "none" : formatNames) + ". If a required size is unavailable, the largest available format will be used.";
            return CreateFolderAccessContext(plan, message);
        }

        private ChatToolExecutionContext CreateModelGeometryContext(Models.Chat.ChatToolRequest request)
        {
            var path = JsonObjectReader.GetString(request.Arguments, TitleBlockFilePathArgument).Trim();
            // An empty or relative path yields a bare context with no plan. ApplyFolderAccess then
            // returns null for it, and no folder access is granted.
            if (path.Length == 0 || !System.IO.Path.IsPathRooted(path))
                return new ChatToolExecutionContext();
            var plan = fileSystemScope.CreateFileAccessPlan(new[] { path });
            return CreateFolderAccessContext(plan, "The model geometry views will be sent to AI for analysis.");
        }

        private ChatToolExecutionContext CreateOpenDrawingsContext(Models.Chat.ChatToolRequest request)
        {
            var paths = JsonObjectReader.GetStringList(request.Arguments, "drawing_paths");
            // All paths in drawing_paths go into one access plan, so a single confirmation covers
            // every folder involved.
            var plan = fileSystemScope.CreateFileAccessPlan(paths);
            return CreateFolderAccessContext(plan, "The listed drawings will be opened in SolidWorks.");
        }

        /// <summary>
        /// The plan is stored even when it failed, so ApplyFolderAccess can return its error. The
        /// message is built only when a confirmation will be shown; otherwise it is empty.
        /// </summary>
        private static ChatToolExecutionContext CreateFolderAccessContext(ChatFolderAccessPlan plan, string operationMessage)
        {
            var shouldConfirm = plan.IsSuccessful && plan.RequiresConfirmation;
            return new ChatToolExecutionContext
            {
                ToolState = plan,
                HasConfirmationDecision = true,
                IsConfirmationRequired = shouldConfirm,
                ConfirmationMessage = shouldConfirm ? GetFolderAccessMessage(plan, operationMessage) : ""
            };
        }

        private static string GetFolderAccessMessage(ChatFolderAccessPlan plan, string operationMessage)
        {
            // Puts each folder in quotes on its own line; folders A and B give "A", a newline,
            // then "B". An empty folder list gives a lone pair of quotes.
            var folders = "\"" + string.Join("\"" + Environment.NewLine + "\"", plan.Folders.ToArray()) + "\"";
            return "Allow the assistant to read and change every file in these folders for this chat?" + Environment.NewLine + folders +
                Environment.NewLine + "This includes all subfolders and will not be requested again in this chat." +
                Environment.NewLine + operationMessage;
        }

        /// <summary>
        /// Returns an empty message in the same cases where CreateOrganizationContext does not
        /// require confirmation: a null or failed preparation, or zero moves.
        /// </summary>
        private static string GetOrganizationConfirmationMessage(Ralroto.ProjectOrganization.ProjectFileOrganizationPreparation preparation)
        {
            if (preparation == null || !preparation.IsSuccessful)
                return "";
            var fileCount = preparation.Plan.Moves.Count;
            if (fileCount == 0)
                return "";
            return "This operation will move " + fileCount + " original SolidWorks project files and update their references." +
                Environment.NewLine + "No copies of the original files will be kept. Continue?";
        }

        /// <summary>
        /// A null return means the caller may go on, either because the context holds no folder
        /// plan or because access was granted. A non-null result is a failure to return instead of
        /// running the tool. A failed plan is checked first, then user approval, and only then is
        /// the plan applied.
        /// </summary>
        private ChatToolResultData ApplyFolderAccess(Models.Chat.ChatToolRequest request, ChatToolExecutionContext context)
        {
            var plan = context == null ? null : context.ToolState as ChatFolderAccessPlan;
            if (plan == null)
                return null;

            if (!plan.IsSuccessful)
                return CreateFailedResult(request, plan.ErrorMessage);
            if (plan.RequiresConfirmation && !context.WasConfirmedByUser)
                return CreateFailedResult(request, "Folder access was not approved by the user.");

            string errorMessage;
            if (!fileSystemScope.ApplyAccessPlan(plan, out errorMessage))
                return CreateFailedResult(request, errorMessage);
            return null;
        }

        /// <summary>
        /// Any argument other than subassembly_folders is rejected before any preparation or file
        /// move happens.
        /// </summary>
        private ChatToolResultData OrganizeActiveAssemblyFiles(Models.Chat.ChatToolRequest request, ChatToolExecutionContext context)
        {
            if (!HasOnlyOrganizationArguments(request))
                return CreateFailedResult(request, "The only allowed argument is subassembly_folders.");

            // Prefers the preparation stored at confirmation time, so the moves that run are the
            // ones the user approved.
            var preparation = GetOrganizationPreparation(request, context);
            if (!preparation.IsSuccessful)
                return CreateFailedResult(request, preparation.ErrorMessage);

            // The returned result is built from result.Plan, not from preparation.Plan.
            var result = projectFileOrganizationService.Organize(preparation.Plan);
            if (!result.IsSuccessful)
                return CreateFailedResult(request, result.ErrorMessage);
            return CreateOrganizationResult(request, result);
        }

        /// <summary>
        /// Prepares again when the context is missing or its ToolState holds some other type; that
        /// path runs without a confirmation step.
        /// </summary>
        private Ralroto.ProjectOrganization.ProjectFileOrganizationPreparation GetOrganizationPreparation(Models.Chat.ChatToolRequest request, Services.Chat.ChatToolExecutionContext context)
        {
            var preparation = context == null ? null : context.ToolState as Ralroto.ProjectOrganization.ProjectFileOrganizationPreparation;
            if (preparation == null)
                preparation = projectFileOrganizationService.Prepare(GetOrganizationOptions(request));
            return preparation;
        }

        /// <summary>
        /// A null request, a missing argument or a null value all give false for
        /// subassembly_folders.
        /// </summary>
        private static Ralroto.ProjectOrganization.ProjectFileOrganizationOptions GetOrganizationOptions(Models.Chat.ChatToolRequest request)
        {
            var subassemblyFolders = request == null ? null : JsonObjectReader.GetNullableBool(request.Arguments, SubassemblyFoldersArgument);
            return new Ralroto.ProjectOrganization.ProjectFileOrganizationOptions(subassemblyFolders ?? false);
        }

        /// <summary>
        /// Null arguments and an empty dictionary both pass, since All is true over no keys. The
        /// key match is ordinal, so a name that differs only by case fails.
        /// </summary>
        private static bool HasOnlyOrganizationArguments(Models.Chat.ChatToolRequest request)
        {
            if (request.Arguments == null)
                return true;
            return request.Arguments.Keys.All(key => string.Equals(key, SubassemblyFoldersArgument, StringComparison.Ordinal));
        }

        /// <summary>
        /// "organized" is false when there were no moves. A move that is neither a drawing nor a
        /// companion counts as a model. A move flagged as both drawing and companion counts in both
        /// of those totals, so the three counts need not add up to moved_file_count. parts_folder
        /// and standard_folder are built from ProjectFolder, not read from the moves.
        /// </summary>
        private static ChatToolResultData CreateOrganizationResult(Models.Chat.ChatToolRequest request, Ralroto.ProjectOrganization.ProjectFileOrganizationResult result)
        {
            var plan = result.Plan;
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = new Dictionary<string, object>
                {
                    { "organized", plan.Moves.Count > 0 },
                    { "main_assembly_path", plan.MainAssemblyPath },
                    { "project_folder", plan.ProjectFolder },
                    { "moved_file_count", plan.Moves.Count },
                    { "moved_model_count", plan.Moves.Count(move => !move.IsDrawing && !move.IsCompanion) },
                    { "moved_drawing_count", plan.Moves.Count(move => move.IsDrawing) },
                    { "moved_companion_count", plan.Moves.Count(move => move.IsCompanion) },
                    { "updated_reference_count", plan.ReferenceChanges.Count },
                    { "skipped_external_count", plan.SkippedExternalCount },
                    { "skipped_virtual_count", plan.SkippedVirtualCount },
                    { "parts_folder", System.IO.Path.Combine(plan.ProjectFolder, "parts") },
                    { "standard_folder", System.IO.Path.Combine(plan.ProjectFolder, "standard") },
                    { "moved_files", GetMovedFilePayload(plan.Moves) },
                    { "reopen_errors", result.ReopenErrors.ToArray() }
                },
                Error = null
            };
        }

        /// <summary>
        /// Builds one entry per move, in plan order, with both paths, the category and both flags.
        /// </summary>
        private static List<object> GetMovedFilePayload(IEnumerable<Ralroto.ProjectOrganization.ProjectFileMove> moves)
        {
            var files = new List<object>();
            foreach (var move in moves)
                files.Add(new Dictionary<string, object>
                {
                    { "source_path", move.SourcePath },
                    { "destination_path", move.DestinationPath },
                    { "category", move.Category },
                    { "is_drawing", move.IsDrawing },
                    { "is_companion", move.IsCompanion }
                });
            return files;
        }

        /// <summary>
        /// Every generator name shares one handler that ignores the context. The tool name in the
        /// request decides the checks and options later on.
        /// </summary>
        private static void RegisterStandardProductTools(Dictionary<string, ToolHandler> handlers)
        {
            foreach (var toolName in GetStandardProductGeneratorTools())
                handlers.Add(toolName, (tools, request, context) => tools.GenerateStandardProduct(request));
        }

        /// <summary>
        /// Registration uses Dictionary.Add, so a repeated name in this array would throw when the
        /// handlers are registered.
        /// </summary>
        private static string[] GetStandardProductGeneratorTools()
        {
            return new[] { GenerateWasherTool, GenerateSquareWasherTool, GenerateLockWasherTool, GenerateHexNutTool, GenerateUnchamferedHexNutTool,
                GenerateHexNutWithInsertTool, GenerateWingNutTool, GenerateRetainingWasherTool,
                GenerateShaftRetainingRingTool, GenerateBoreRetainingRingTool, GenerateClevisPinTool,
                GenerateHeadlessClevisPinTool, GenerateParallelPinTool, GenerateSplitPinTool,
                GenerateParallelPinWithInternalThreadTool, GenerateSpringPinTool, GenerateRadialBearingTool,
                GenerateSocketHeadCapScrewTool, GenerateSocketCountersunkHeadScrewTool,
                GenerateSocketButtonHeadScrewTool, GenerateShoulderScrewTool, GenerateSetScrewTool,
                GeneratePanHeadScrewTool,
                GenerateHexHeadBoltTool, GenerateHexHeadScrewTool,
                GenerateLiftingEyeBoltTool, GeneratePlasterboardScrewTool,
                GenerateRectangularHollowProfileTool, GenerateRoundHollowProfileTool,
                GenerateEllipticalHollowProfileTool, GenerateChannelProfileTool,
                GenerateIBeamProfileTool, GenerateParallelBlockTool, GenerateORingTool,
                GenerateParallelKeyTool, GenerateConicalSpringWasherTool, GenerateStudTool,
                GenerateSquareNutTool, GenerateRoundSlottedNutTool, GenerateTSlotNutTool };
        }

        /// <summary>
        /// The checks are chained with ??, so the first non-null error is returned and later checks
        /// do not run. Each check returns null for tools it does not cover. The Generate overload
        /// depends on whether options were built. Any status other than Created is reported as a
        /// failure through GetGenerationError.
        /// </summary>
        private ChatToolResultData GenerateStandardProduct(Models.Chat.ChatToolRequest request)
        {
            var nutArgumentError = GetNutArgumentError(request);
            var setScrewArgumentError = nutArgumentError ?? GetSetScrewArgumentError(request);
            var additional = setScrewArgumentError ?? GetAdditionalStandardPartArgumentError(request);
            var argumentError = additional ?? GetPanHeadScrewArgumentError(request);
            if (argumentError != null)
                return CreateFailedResult(request, argumentError);
            var item = CreateStandardProduct(request);
            var generationOptions = CreateGenerationOptions(request);
            var result = generationOptions == null ? modelGenerationService.Generate(item) : modelGenerationService.Generate(item, generationOptions);
            if (result.Status != StandardProductModelGenerationStatus.Created)
                return CreateFailedResult(request, GetGenerationError(result));
            return CreateCompletedGenerationResult(request, result);
        }

        /// <summary>
        /// Only the hex nut and hex nut with insert tools are checked here; every other tool, and a
        /// null request, gives null.
        /// </summary>
        internal static string GetNutArgumentError(Models.Chat.ChatToolRequest request)
        {
            if (request == null)
                return null;
            if (string.Equals(request.Tool, GenerateHexNutTool, StringComparison.Ordinal))
                return GetChamferedNutArgumentError(CreateStandardProductParameters(request.Arguments));
            if (string.Equals(request.Tool, GenerateHexNutWithInsertTool, StringComparison.Ordinal))
                return GetInsertNutArgumentError(CreateStandardProductParameters(request.Arguments));
            return null;
        }

        /// <summary>
        /// Rejects a nut with both faces flat and points to the unchamfered tool. Otherwise it
        /// checks spherical-face codes on chamfer_1 and then chamfer_2, and the first error wins.
        /// </summary>
        private static string GetChamferedNutArgumentError(Models.StandardProducts.StandardProductParameters parameters)
        {
            if (HexNutGeometry.IsUnchamferedRow(parameters))
                return "chamfer_1 and chamfer_2 cannot both be 0 or empty: a nut with both faces flat is built by desktop_solidworks_generate_unchamfered_hex_nut.";
            return GetSphericalFaceCodeError(parameters, "chamfer_1") ?? GetSphericalFaceCodeError(parameters, "chamfer_2");
        }

        /// <summary>
        /// A row that is not prevailing-torque is rejected as lacking nut_body_height. A spherical
        /// code on either face is also rejected, because this nut needs chamfer angles on both
        /// faces.
        /// </summary>
        private static string GetInsertNutArgumentError(Models.StandardProducts.StandardProductParameters parameters)
        {
            if (!HexNutGeometry.IsPrevailingTorqueRow(parameters))
                return "nut_body_height is required for a hex nut with a non-metallic insert.";
            var sphericalFace = HexNutSphericalFace.IsSphericalCode(parameters.GetValue("chamfer_1")) ||
                HexNutSphericalFace.IsSphericalCode(parameters.GetValue("chamfer_2"));
            return sphericalFace ? "A hex nut with a non-metallic insert needs chamfer angles on both faces; a nut with a spherical face such as r17d14 is built by desktop_solidworks_generate_hex_nut." : null;
        }

        /// <summary>
        /// Values that are not spherical codes pass here. A spherical code is parsed with the
        /// parameters' unit, and an ArgumentException message becomes the error. Other exception
        /// types are not caught.
        /// </summary>
        private static string GetSphericalFaceCodeError(Models.StandardProducts.StandardProductParameters parameters, string key)
        {
            var value = parameters.GetValue(key);
            if (!HexNutSphericalFace.IsSphericalCode(value))
                return null;
            try
            {
                HexNutSphericalFace.Parse(value, parameters.Unit, key);
                return null;
            }
            catch (ArgumentException exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// point_type must parse. point_length is required for a dog point and forbidden for every
        /// other point; a value made only of whitespace counts as absent. For example, cone with
        /// point_length "2" fails, and dog with no point_length fails.
        /// </summary>
        internal static string GetSetScrewArgumentError(Models.Chat.ChatToolRequest request)
        {
            if (request == null || !string.Equals(request.Tool, GenerateSetScrewTool, StringComparison.Ordinal))
                return null;
            var parameters = CreateStandardProductParameters(request.Arguments);
            SetScrewPointType pointType;
            if (!SetScrewModelGenerator.TryParsePointType(parameters.GetValue("point_type"), out pointType))
                return "point_type must be one of: cone, flat, dog, cup.";
            var hasLength = parameters.GetValue("point_length").Trim().Length > 0;
            if (pointType == SetScrewPointType.Dog && !hasLength)
                return "point_length, the dog length z, is required for a dog point set screw.";
            if (pointType != SetScrewPointType.Dog && hasLength)
                return "point_length is used only by the dog point; omit it or pass null for cone, flat and cup points.";
            return null;
        }

        /// <summary>
        /// Only checks that recess_type parses as H or Z; the parsed value is discarded.
        /// </summary>
        internal static string GetPanHeadScrewArgumentError(Models.Chat.ChatToolRequest request)
        {
            if (request == null || !string.Equals(request.Tool, GeneratePanHeadScrewTool, StringComparison.Ordinal))
                return null;
            CrossRecessType recess;
            if (!CrossRecessTypes.TryParse(GetArgumentText(request.Arguments, "recess_type"), out recess))
                return "recess_type must be one of: H, Z.";
            return null;
        }

        /// <summary>
        /// Tools are checked in order: bearing, the two retaining rings, plasterboard screw, then
        /// profiles. Every other tool gets null and uses the Generate overload without options.
        /// </summary>
        private static Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions CreateGenerationOptions(Models.Chat.ChatToolRequest request)
        {
            if (string.Equals(request.Tool, GenerateRadialBearingTool, StringComparison.Ordinal))
                return CreateRadialBearingOptions(request);
            if (string.Equals(request.Tool, GenerateShaftRetainingRingTool, StringComparison.Ordinal) ||
                string.Equals(request.Tool, GenerateBoreRetainingRingTool, StringComparison.Ordinal))
                return CreateRetainingRingOptions(request);
            if (string.Equals(request.Tool, GeneratePlasterboardScrewTool, StringComparison.Ordinal))
                return CreatePlasterboardScrewOptions(request);
            if (!IsProfileGenerator(request.Tool))
                return null;
            return CreateProfileOptions(request);
        }

        /// <summary>
        /// Unlike the other builders, this starts from a plain new options object rather than
        /// CreateNewPart. A missing or unparsable length leaves Length null. allow_sharp_corners is
        /// true only for the text "true" in any letter case; any other value gives false.
        /// </summary>
        private static Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions CreateProfileOptions(Models.Chat.ChatToolRequest request)
        {
            decimal length;
            // Parsing uses the invariant culture, so "12.5" reads as 12.5 whatever the machine's
            // locale, and a comma is read as a thousands separator, not as a decimal point.
            var hasLength = decimal.TryParse(GetArgumentText(request.Arguments, "length"), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out length);
            var options = new Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions();
            options.BuildTarget = Services.SolidWorks3DModelsGenerator.StandardProductBuildTargets.Parse(GetArgumentText(request.Arguments, "build_target"));
            options.Length = hasLength ? length : (decimal?)null;
            options.Unit = GetArgumentText(request.Arguments, "unit");
            options.AllowSharpProfileCorners = string.Equals(GetArgumentText(request.Arguments, "allow_sharp_corners"), "true", StringComparison.OrdinalIgnoreCase);
            return options;
        }

        /// <summary>
        /// The parsed detail level is expanded by GetBuildLevels into the set of levels to build,
        /// on top of new-part options.
        /// </summary>
        private static Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions CreateRadialBearingOptions(Models.Chat.ChatToolRequest request)
        {
            var options = Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions.CreateNewPart();
            options.BearingDetailLevels = Services.SolidWorks3DModelsGenerator.RadialBearingDetailLevels.GetBuildLevels(
                Services.SolidWorks3DModelsGenerator.RadialBearingDetailLevels.Parse(GetArgumentText(request.Arguments, "detail_level")));
            return options;
        }

        /// <summary>
        /// Both shaft and bore ring tools read 'design' through ShaftRetainingRingDesigns.
        /// </summary>
        private static Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions CreateRetainingRingOptions(Models.Chat.ChatToolRequest request)
        {
            var options = Services.SolidWorks3DModelsGenerator.StandardProductModelGenerationOptions.CreateNewPart();
            options.RingDesign = Services.SolidWorks3DModelsGenerator.ShaftRetainingRingDesigns.Parse(GetArgumentText(request.Arguments, "design"));
            return options;
        }
    }
}
