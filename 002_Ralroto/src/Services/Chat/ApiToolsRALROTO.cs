/*
 * Routes chat tool calls, each identified by a fixed string name, to actions on the main parts
 * table, drawing resources, material libraries, properties, the drawings table and RAL color
 * lookup, and turns each outcome into a ChatToolResultData. The constructor fills one
 * ordinal-keyed dictionary of ChatToolHandler delegates through a series of Add...Handlers
 * methods, and Execute looks up the request's Tool name there and invokes the handler. Handlers
 * read arguments from the request's Arguments dictionary through JsonObjectReader and small local
 * helpers, then call AppServices, the SolidWorks connection or feature services. Results go back
 * as plain nested dictionaries, lists and arrays with snake_case keys, marked "completed" or built
 * with CreateFailed. Material tools connect to a running SolidWorks instance on every call and
 * share one MaterialLibraryService per instance of the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ralroto.AddIn;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Chat;
using ralroto.Models.Drawings;
using ralroto.Models.Materials;
using ralroto.Models.SolidWorks;
using ralroto.Services.Colors;
using ralroto.Services.Drawings;
using ralroto.Services.Materials;
using ralroto.Services.SolidWorks;
using SolidWorks.Interop.sldworks;
using CellUpdate = ralroto.Models.CellUpdate;
using CellWriteIssue = ralroto.Models.CellWriteIssue;
using ColumnVisibilityUpdate = ralroto.Models.ColumnVisibilityUpdate;
using TableColumnInfo = ralroto.Models.TableColumnInfo;
using TableSnapshot = ralroto.Models.TableSnapshot;
using TableWriteResult = ralroto.Models.TableWriteResult;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Holds the tool registry for one session. Apart from the material library service, handlers
    /// keep no state of their own and read or change application state through static services.
    /// </summary>
    internal sealed class ApiToolsRALROTO
    {
        #region Фиксированные имена инструментов

        /// <summary>
        /// The names in this region are the exact keys the chat side must send. Lookup is
        /// case-sensitive because the registry uses StringComparer.Ordinal.
        /// </summary>
        private const string LoadActiveModelToTableTool = "desktop_ralroto_load_active_model_to_table";
        private const string LoadActiveAssemblyToTableTool = "desktop_ralroto_load_active_assembly_to_table";
        private const string GetTableTool = "desktop_ralroto_get_table";
        private const string SetTableValuesTool = "desktop_ralroto_set_table_values";
        private const string SetAlwaysOnTopTool = "desktop_ralroto_set_always_on_top";
        private const string SetPreviewWindowTool = "desktop_ralroto_set_preview_window";

        #endregion

        /// <summary>
        /// Filled once in the constructor and only read after that. Keys are tool names and values
        /// are the delegates that build each result.
        /// </summary>
        private readonly Dictionary<string, ChatToolHandler> handlers;

        #region Константы

        /// <summary>
        /// Tool names for reading and writing drawing creation settings and for listing the drawing
        /// candidates of the current selection.
        /// </summary>
        private const string GetDrawingResourcesTool = "desktop_ralroto_get_drawing_resources";

        private const string SetDrawingResourcesTool = "desktop_ralroto_set_drawing_resources";

        private const string GetSelectedDrawingModelsTool = "desktop_ralroto_get_selected_drawing_models";
        /// <summary>
        /// Static, so every instance of this class reads and writes drawing settings through the
        /// same service object.
        /// </summary>
        private static readonly DrawingCreationSettingsService DrawingSettingsService = new DrawingCreationSettingsService();

        #endregion

        #region Feature: DrawingResources

        /// <summary>
        /// The get and list tools refuse any arguments through AddToolWithoutArguments. The set
        /// tool is registered directly because it needs the resource fields.
        /// </summary>
        private static void AddDrawingHandlers(Dictionary<string, ChatToolHandler> toolHandlers)
        {
            AddToolWithoutArguments(toolHandlers, GetDrawingResourcesTool, GetDrawingResources);
            toolHandlers[SetDrawingResourcesTool] = SetDrawingResources;
            AddToolWithoutArguments(toolHandlers, GetSelectedDrawingModelsTool, GetSelectedDrawingModels);
        }

        #endregion

        /// <summary>
        /// Ordinal comparison makes tool names case-sensitive, so "Desktop_ralroto_get_table" would
        /// not match. Registration uses the indexer in most places, so a later Add...Handlers call
        /// would silently replace an earlier entry with the same name. AddColorHandlers uses
        /// Dictionary.Add, which throws on a duplicate.
        /// </summary>
        public ApiToolsRALROTO()
        {
            handlers = new Dictionary<string, ChatToolHandler>(StringComparer.Ordinal);
            AddTableHandlers(handlers);
            AddMainTableActionHandlers(handlers);
            AddPropertiesHandlers(handlers);
            // AddMaterialHandlers is an instance method because its handlers use the
            // materialLibraryService field. Field initializers run before the constructor body, so
            // that field is already set when the handlers are bound.
            AddMaterialHandlers(handlers);
            AddColorHandlers(handlers);
            AddDrawingHandlers(handlers);
            AddDrawingsTableHandlers(handlers);
        }

        /// <summary>
        /// Copies the keys into a new array on every call, so callers can keep or change the result
        /// without touching the registry. The order follows the dictionary's enumeration order, not
        /// a sorted list.
        /// </summary>
        public string[] GetSupportedToolNames()
        {
            return new List<string>(handlers.Keys).ToArray();
        }

        /// <summary>
        /// Uses the same null checks and lookup as Execute, so a true result here means Execute
        /// will find a handler for the same request.
        /// </summary>
        public bool IsSupported(ChatToolRequest request)
        {
            if (request == null || request.Tool == null)
            {
                return false;
            }

            return handlers.ContainsKey(request.Tool);
        }

        /// <summary>
        /// A null request, a null Tool or an unknown name all produce the same failure. Request and
        /// call ids fall back to empty strings when there is no request, so the failure can still
        /// be serialized.
        /// </summary>
        public ChatToolResultData Execute(ChatToolRequest request)
        {
            ChatToolHandler handler;
            if (request == null || request.Tool == null || !handlers.TryGetValue(request.Tool, out handler))
            {
                return ChatToolResultData.CreateFailed(
                    request == null ? "" : request.RequestId,
                    request == null ? "" : request.ToolCallId,
                    "RALROTO tool is not supported.");
            }

            // The handler gets the whole request so it can echo RequestId and ToolCallId and read
            // Arguments itself. Exceptions thrown inside handlers are not caught here; only
            // ResolveRalColor catches its own.
            return handler(request);
        }

        /// <summary>
        /// Wraps a handler so it runs only when Arguments is null or empty. A request carrying any
        /// key at all, even one the tool would ignore, gets "Tool arguments are not allowed." and
        /// the inner handler is never called.
        /// </summary>
        private static void AddToolWithoutArguments(Dictionary<string, ChatToolHandler> toolHandlers, string tool, ChatToolHandler handler)
        {
            toolHandlers[tool] = delegate(ChatToolRequest request)
            {
                return request.Arguments == null || request.Arguments.Count == 0
                    ? handler(request)
                    : ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, "Tool arguments are not allowed.");
            };
        }

        /// <summary>
        /// Every successful tool funnels through here, so all completed results share the status
        /// text "completed", a null Error and the caller's ids. Failures use
        /// ChatToolResultData.CreateFailed instead.
        /// </summary>
        private static ChatToolResultData CreateCompletedResult(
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
        /// The load tools replace the main table's contents through AppServices.load. Only the
        /// assembly loader accepts options; the single-model loader is wrapped so it takes no
        /// arguments.
        /// </summary>
        private static void AddTableHandlers(Dictionary<string, ChatToolHandler> toolHandlers)
        {
            AddToolWithoutArguments(toolHandlers, LoadActiveModelToTableTool, delegate(ChatToolRequest request)
            {
                return CreateLoadResult(request, AppServices.load.LoadActiveModel());
            });
            toolHandlers[LoadActiveAssemblyToTableTool] = delegate(ChatToolRequest request)
            {
                return CreateLoadResult(request, AppServices.load.LoadActiveAssembly(ParseAssemblyOptions(request.Arguments)));
            };
            AddToolWithoutArguments(toolHandlers, GetTableTool, GetTable);
            toolHandlers[SetTableValuesTool] = SetTableValues;
            // Both window tools share SetWindowFlag and differ only in the AppServices setter and
            // the key that names the resulting flag in the reply.
            toolHandlers[SetAlwaysOnTopTool] = delegate(ChatToolRequest request)
            {
                return SetWindowFlag(request, AppServices.SetMainWindowAlwaysOnTop, "always_on_top");
            };
            toolHandlers[SetPreviewWindowTool] = delegate(ChatToolRequest request)
            {
                return SetWindowFlag(request, AppServices.SetPreviewWindow, "preview_window_open");
            };
        }

        /// <summary>
        /// Starts from AssemblyLoadOptions.Default() and returns it unchanged only when there are
        /// no arguments at all. Once any arguments exist, all three options are overwritten, so a
        /// missing key still resets that option to what the parsers give for it.
        /// </summary>
        private static AssemblyLoadOptions ParseAssemblyOptions(Dictionary<string, object> arguments)
        {
            AssemblyLoadOptions options = AssemblyLoadOptions.Default();
            if (arguments == null)
            {
                return options;
            }
            options.Scope = ParseScope(JsonObjectReader.GetString(arguments, "scope"));
            // Only the text "top", in any letter case, sets TopLevelOnly. Any other value, or a
            // missing "levels", leaves it false, even if Default() had set it.
            options.TopLevelOnly = string.Equals(
                JsonObjectReader.GetString(arguments, "levels"), "top", StringComparison.OrdinalIgnoreCase);
            options.IncludeConfigurations = JsonObjectReader.GetBool(arguments, "include_configurations");
            return options;
        }

        /// <summary>
        /// Case-insensitive match on "parts" or "assemblies". Anything else, including null or a
        /// misspelling, falls back to Both instead of failing, so a typo widens the load rather
        /// than rejecting it.
        /// </summary>
        private static AssemblyComponentScope ParseScope(string value)
        {
            if (string.Equals(value, "parts", StringComparison.OrdinalIgnoreCase))
            {
                return AssemblyComponentScope.Parts;
            }
            if (string.Equals(value, "assemblies", StringComparison.OrdinalIgnoreCase))
            {
                return AssemblyComponentScope.Assemblies;
            }
            return AssemblyComponentScope.Both;
        }

        /// <summary>
        /// Nothing reaches AppServices.SetTableValues unless every update parsed. A length mismatch
        /// in any table row fails the whole call before any cell is written.
        /// </summary>
        private static ChatToolResultData SetTableValues(ChatToolRequest request)
        {
            List<CellUpdate> updates;
            string parseError = TryParseCellUpdates(request.Arguments, out updates);
            if (parseError != null)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, parseError);
            }
            return BuildWriteResult(request, AppServices.SetTableValues(updates));
        }

        /// <summary>
        /// Collects updates from two request shapes into one list. 'cells' holds single
        /// row/column/value objects, and 'table' holds a column list with rows of values. Both may
        /// be sent together. The message returned is null on success; otherwise it is the text of
        /// the error, and the list should then be ignored.
        /// </summary>
        private static string TryParseCellUpdates(
            Dictionary<string, object> arguments,
            out List<CellUpdate> updates)
        {
            updates = new List<CellUpdate>();
            if (arguments == null)
            {
                return "No cell updates were provided. Send 'cells' and/or 'table'.";
            }
            // Cell updates are added first, so they precede table-derived updates in the list
            // handed to AppServices. If both shapes name the same cell, both entries are kept.
            AddCellUpdates(arguments, updates);
            string tableError = AddTableUpdates(arguments, updates);
            if (tableError != null)
            {
                return tableError;
            }
            // Reached when neither shape produced an update, for example when 'cells' is empty and
            // 'table' has no usable columns. This reports the same message as missing arguments.
            if (updates.Count == 0)
            {
                return "No cell updates were provided. Send 'cells' and/or 'table'.";
            }
            return null;
        }

        /// <summary>
        /// Row, column and value are taken as JsonObjectReader returns them, without range checks.
        /// Whether a coordinate is valid is decided later by SetTableValues, which reports bad
        /// cells as skipped.
        /// </summary>
        private static void AddCellUpdates(
            Dictionary<string, object> arguments,
            List<CellUpdate> updates)
        {
            foreach (Dictionary<string, object> cell in JsonObjectReader.GetObjectList(arguments, "cells"))
            {
                updates.Add(new CellUpdate(
                    JsonObjectReader.GetInt(cell, "row"),
                    JsonObjectReader.GetInt(cell, "column"),
                    JsonObjectReader.GetString(cell, "value")));
            }
        }

        /// <summary>
        /// Expands a column-oriented block into single cell updates. For example, columns [2, 4]
        /// and a row {row: 7, values: ["a", "b"]} become (7, 2, "a") and (7, 4, "b").
        /// </summary>
        private static string AddTableUpdates(
            Dictionary<string, object> arguments,
            List<CellUpdate> updates)
        {
            Dictionary<string, object> table = JsonObjectReader.GetObject(arguments, "table");
            List<int> columns = GetIntList(table, "columns");
            // An empty or missing column list makes the whole 'table' block a no-op rather than an
            // error, so any rows sent with it are ignored.
            if (columns.Count == 0)
            {
                return null;
            }
            foreach (Dictionary<string, object> row in JsonObjectReader.GetObjectList(table, "rows"))
            {
                int rowNumber = JsonObjectReader.GetInt(row, "row");
                List<string> values = JsonObjectReader.GetStringList(row, "values");
                // Each row must supply exactly one value per listed column. The first mismatched
                // row stops parsing, and its row number is quoted in the error.
                if (values.Count != columns.Count)
                {
                    return "Row " + rowNumber + ": 'values' length must match 'columns' length.";
                }
                for (int i = 0; i < columns.Count; i++)
                {
                    updates.Add(new CellUpdate(rowNumber, columns[i], values[i]));
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the list as strings and keeps only the items that int.TryParse accepts. For
        /// example, ["3", "x", "5"] yields [3, 5], and the bad item is dropped without an error.
        /// </summary>
        private static List<int> GetIntList(Dictionary<string, object> data, string key)
        {
            List<int> result = new List<int>();
            foreach (string item in JsonObjectReader.GetStringList(data, key))
            {
                int number;
                if (int.TryParse(item, out number))
                {
                    result.Add(number);
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the write outcome into a reply: updated_cells is the count written, and each
        /// skipped cell is listed with its row, column and reason. skipped_count repeats the list
        /// length for the caller.
        /// </summary>
        private static ChatToolResultData BuildWriteResult(
            ChatToolRequest request,
            TableWriteResult result)
        {
            List<object> skipped = new List<object>();
            foreach (CellWriteIssue issue in result.Skipped)
            {
                skipped.Add(new Dictionary<string, object>
                {
                    { "row", issue.Row },
                    { "column", issue.Column },
                    { "reason", issue.Reason }
                });
            }
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "updated_cells", result.UpdatedCells },
                { "skipped_count", result.Skipped.Count },
                { "skipped", skipped }
            };
            return CreateCompletedResult(request, data);
        }

        /// <summary>
        /// Applies an on/off window setting. 'enabled' is read with JsonObjectReader.GetBool, so a
        /// missing key gives whatever that reader returns for an absent value. The reply reports
        /// IsEnabled from the setter's result, which is the state actually in effect, not an echo
        /// of the request.
        /// </summary>
        private static ChatToolResultData SetWindowFlag(
            ChatToolRequest request,
            Func<bool, WindowSettingResult> applySetting,
            string resultKey)
        {
            bool enabled = JsonObjectReader.GetBool(request.Arguments, "enabled");
            WindowSettingResult settingResult = applySetting(enabled);
            if (!settingResult.IsSuccessful)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, settingResult.ErrorMessage);
            }
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { resultKey, settingResult.IsEnabled }
            };
            return CreateCompletedResult(request, data);
        }

        /// <summary>
        /// A failed load becomes a failed tool result carrying the loader's own message. On
        /// success, the reply identifies the loaded document and how many rows now fill the table.
        /// </summary>
        private static ChatToolResultData CreateLoadResult(
            ChatToolRequest request,
            ActiveModelLoadResult result)
        {
            if (!result.IsSuccessful)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, result.ErrorMessage);
            }
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "file_name", result.FileName },
                { "file_path", result.FilePath },
                { "document_type", result.DocumentType },
                { "rows_loaded", result.RowsLoaded }
            };
            return CreateCompletedResult(request, data);
        }

        /// <summary>
        /// Returns the whole current table in one reply. Together with set_table_values, this lets
        /// the chat side read row and column indexes before writing.
        /// </summary>
        private static ChatToolResultData GetTable(ChatToolRequest request)
        {
            Dictionary<string, object> data = BuildTableResult(AppServices.GetTableSnapshot());
            return CreateCompletedResult(request, data);
        }

        /// <summary>
        /// Each column carries its index, internal name, display title, value type and editability,
        /// so a caller can pick writable columns. Rows are sent as string arrays in snapshot order,
        /// and repeated_rows passes the snapshot's list of repeated rows through as an array.
        /// </summary>
        private static Dictionary<string, object> BuildTableResult(TableSnapshot snapshot)
        {
            List<object> columns = new List<object>();
            foreach (TableColumnInfo column in snapshot.Columns)
            {
                columns.Add(new Dictionary<string, object>
                {
                    { "index", column.Index },
                    { "name", column.Name },
                    { "title", column.Title },
                    { "value_type", column.ValueType },
                    { "editable", column.Editable },
                    { "additional_property", column.IsAdditionalProperty }
                });
            }
            List<object> rows = new List<object>();
            foreach (List<string> row in snapshot.Rows)
            {
                rows.Add(row.ToArray());
            }
            return new Dictionary<string, object>
            {
                { "row_count", snapshot.Rows.Count },
                { "column_count", snapshot.Columns.Count },
                { "columns", columns },
                { "rows", rows },
                { "repeated_rows", snapshot.RepeatedRows.ToArray() }
            };
        }

        #region Обработчики инструментов Drawings

        /// <summary>
        /// Reads the stored drawing settings through the shared static service and reports them
        /// with derived availability and error lists.
        /// </summary>
        private static ChatToolResultData GetDrawingResources(ChatToolRequest request)
        {
            return CreateCompletedResult(request, BuildDrawingResources(DrawingSettingsService.GetSettings()));
        }

        /// <summary>
        /// Builds the requested settings, asks the service to store them and replies with what the
        /// service returned as saved, not with the request. Any non-empty error text turns the call
        /// into a failure.
        /// </summary>
        private static ChatToolResultData SetDrawingResources(ChatToolRequest request)
        {
            DrawingResourceSettings requested = ReadDrawingResources(request.Arguments);
            string error;
            DrawingResourceSettings saved = DrawingSettingsService.SetSettings(requested, out error);
            if (error.Length > 0)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, error);
            }
            return CreateCompletedResult(request, BuildDrawingResources(saved));
        }

        /// <summary>
        /// Only templates_folder has a fallback: when the key is absent, the currently stored
        /// folder is kept. The drafting standard and the a0 to a4 sheet format values are passed
        /// exactly as GetString returns them for present or absent keys.
        /// </summary>
        private static DrawingResourceSettings ReadDrawingResources(Dictionary<string, object> arguments)
        {
            string templatesFolder = JsonObjectReader.HasValue(arguments, "templates_folder")
                ? JsonObjectReader.GetString(arguments, "templates_folder")
                : DrawingCreationSettingsService.GetTemplatesFolder();
            return new DrawingResourceSettings(
                JsonObjectReader.GetString(arguments, "drafting_standard"),
                JsonObjectReader.GetString(arguments, "a0"),
                JsonObjectReader.GetString(arguments, "a1"),
                JsonObjectReader.GetString(arguments, "a2"),
                JsonObjectReader.GetString(arguments, "a3"),
                JsonObjectReader.GetString(arguments, "a4"),
                templatesFolder);
        }

        /// <summary>
        /// Reports the raw settings together with derived views: configuration state, formats split
        /// into available and unavailable, configuration errors and missing resources.
        /// resource_folder_tool names the separate tool the chat side can call to choose a resource
        /// folder.
        /// </summary>
        private static Dictionary<string, object> BuildDrawingResources(DrawingResourceSettings settings)
        {
            List<string> available = GetFormatNames(settings, true);
            List<string> unavailable = GetFormatNames(settings, false);
            return new Dictionary<string, object>
            {
                { "drafting_standard", settings.DraftingStandard },
                { "a0", settings.GetSheetFormat(DrawingSheetFormat.A0) },
                { "a1", settings.GetSheetFormat(DrawingSheetFormat.A1) },
                { "a2", settings.GetSheetFormat(DrawingSheetFormat.A2) },
                { "a3", settings.GetSheetFormat(DrawingSheetFormat.A3) },
                { "a4", settings.GetSheetFormat(DrawingSheetFormat.A4) },
                { "is_configured", settings.IsConfigured },
                { "available_formats", available.ToArray() },
                { "unavailable_formats", unavailable.ToArray() },
                { "configuration_errors", settings.GetConfigurationErrors().ToArray() },
                { "missing", settings.GetMissingResources().ToArray() },
                { "templates_folder", settings.TemplatesFolder },
                { "resource_folder_tool", "desktop_windows_select_drawing_resources_folder" }
            };
        }

        /// <summary>
        /// Keeps DrawingResourceSettings.GetFormats() order and filters by membership in
        /// GetAvailableFormats(). The getAvailable flag picks the side. For example, if only A3 and
        /// A4 are available, true yields ["A3", "A4"] and false yields the remaining formats in
        /// their listed order.
        /// </summary>
        private static List<string> GetFormatNames(DrawingResourceSettings settings, bool getAvailable)
        {
            List<DrawingSheetFormat> availableFormats = settings.GetAvailableFormats();
            List<string> result = new List<string>();
            foreach (DrawingSheetFormat format in DrawingResourceSettings.GetFormats())
            {
                if (availableFormats.Contains(format) == getAvailable)
                {
                    result.Add(format.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Takes no arguments; the report comes from AppServices based on the current selection.
        /// </summary>
        private static ChatToolResultData GetSelectedDrawingModels(ChatToolRequest request)
        {
            return CreateCompletedResult(
                request,
                BuildDrawingCandidates(AppServices.GetSelectedDrawingModels()));
        }

        /// <summary>
        /// Internal so other code can build the same reply shape. A null AssemblyPath is reported
        /// as an empty string. Each list is sent with a separate count so a caller can check sizes
        /// without walking the arrays.
        /// </summary>
        internal static Dictionary<string, object> BuildDrawingCandidates(
            DrawingCandidateReport report)
        {
            return new Dictionary<string, object>
            {
                { "assembly_path", report.AssemblyPath ?? "" },
                { "candidate_count", report.Candidates.Count },
                { "candidates", report.Candidates.ToArray() },
                { "existing_drawing_count", report.ExistingDrawings.Count },
                { "existing_drawings", report.ExistingDrawings.ToArray() },
                { "standard_model_count", report.StandardModels.Count },
                { "standard_models", report.StandardModels.ToArray() },
                { "ignored_model_count", report.IgnoredModels.Count },
                { "ignored_models", report.IgnoredModels.ToArray() }
            };
        }

        #endregion
        #region Feature: Materials

        /// <summary>
        /// Material tool names. The folder picker tool is not handled here; its name is only
        /// returned to the caller in ListMaterialLibraries.
        /// </summary>
        private const string ListMaterialLibrariesTool = "desktop_ralroto_list_material_libraries";
        private const string ListMaterialCategoriesTool = "desktop_ralroto_list_material_categories";
        private const string ListMaterialsTool = "desktop_ralroto_list_materials";
        private const string GetMaterialTool = "desktop_ralroto_get_material";
        private const string EnsureCustomMaterialTool = "desktop_ralroto_ensure_custom_material";
        private const string UpdateCustomMaterialTool = "desktop_ralroto_update_custom_material";
        private const string DeleteCustomMaterialsTool = "desktop_ralroto_delete_custom_materials";
        private const string ApplyMaterialToTableTool = "desktop_ralroto_apply_material_to_table";
        private const string SelectMaterialLibraryFolderName = "desktop_windows_select_material_library_folder";
        /// <summary>
        /// One service per instance of this class, shared by every material handler.
        /// </summary>
        private readonly MaterialLibraryService materialLibraryService = new MaterialLibraryService();

        private void AddMaterialHandlers(Dictionary<string, ChatToolHandler> toolHandlers)
        {
            toolHandlers[ListMaterialLibrariesTool] = ListMaterialLibraries;
            toolHandlers[ListMaterialCategoriesTool] = ListMaterialCategories;
            toolHandlers[ListMaterialsTool] = ListMaterials;
            toolHandlers[GetMaterialTool] = GetMaterial;
            toolHandlers[EnsureCustomMaterialTool] = EnsureCustomMaterial;
            toolHandlers[UpdateCustomMaterialTool] = UpdateCustomMaterial;
            toolHandlers[DeleteCustomMaterialsTool] = DeleteCustomMaterials;
            toolHandlers[ApplyMaterialToTableTool] = ApplyMaterialToTable;
        }

        /// <summary>
        /// Connects to SolidWorks first, so every material tool fails early with a connection
        /// message if no usable instance is running.
        /// </summary>
        private ChatToolResultData ListMaterialLibraries(ChatToolRequest request)
        {
            SldWorks application;
            ChatToolResultData connectionFailure;
            if (!TryGetApplication(request, out application, out connectionFailure))
            {
                return connectionFailure;
            }

            bool customOnly = JsonObjectReader.GetBool(request.Arguments, "custom_only");
            List<MaterialLibraryInfo> libraries = materialLibraryService.GetLibraries(application);
            if (customOnly)
            {
                // With custom_only, non-custom libraries are removed before serialization, so the
                // returned list and the count-related flags below both describe the filtered set.
                libraries = libraries.Where(item => item.IsCustom).ToList();
            }
            List<object> serializedLibraries = libraries.Select(SerializeLibrary).Cast<object>().ToList();
            // Computed after the filter. With custom_only set, this is true exactly when at least
            // one library is returned; without it, it tells whether any custom library exists at
            // all.
            bool customExists = libraries.Any(item => item.IsCustom);
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "libraries", serializedLibraries.ToArray() },
                { "custom_library_exists", customExists },
                { "recommended_custom_library_folder", materialLibraryService.GetRecommendedFolder() },
                { "folder_picker_tool", SelectMaterialLibraryFolderName }
            });
        }

        /// <summary>
        /// Without library_id, the reply lists the categories of every library, or of every custom
        /// library when custom_only is set. With library_id, matching uses exact, case-sensitive
        /// equality on Id.
        /// </summary>
        private ChatToolResultData ListMaterialCategories(ChatToolRequest request)
        {
            SldWorks application;
            ChatToolResultData connectionFailure;
            if (!TryGetApplication(request, out application, out connectionFailure))
            {
                return connectionFailure;
            }

            string libraryId = JsonObjectReader.GetString(request.Arguments, "library_id");
            bool customOnly = JsonObjectReader.GetBool(request.Arguments, "custom_only");
            List<MaterialLibraryInfo> libraries = materialLibraryService.GetLibraries(application);
            if (libraryId.Length > 0)
            {
                libraries = libraries.Where(item => item.Id == libraryId).ToList();
            }
            if (customOnly)
            {
                libraries = libraries.Where(item => item.IsCustom).ToList();
            }
            // The not-found error comes up only when a library_id was given and nothing survived
            // both filters. A non-custom library requested with custom_only therefore also reports
            // "Material library was not found."
            if (libraryId.Length > 0 && libraries.Count == 0)
            {
                return CreateMaterialFailure(request, "Material library was not found.");
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "categories", SerializeCategories(libraries).ToArray() }
            });
        }

        /// <summary>
        /// TryGetLibrary resolves both the SolidWorks connection and the library named by
        /// library_id. The category_path is passed to the service as given and echoed back so the
        /// caller can match the reply to its request.
        /// </summary>
        private ChatToolResultData ListMaterials(ChatToolRequest request)
        {
            SldWorks application;
            MaterialLibraryInfo library;
            ChatToolResultData failure;
            if (!TryGetLibrary(request, out application, out library, out failure))
            {
                return failure;
            }

            string categoryPath = JsonObjectReader.GetString(request.Arguments, "category_path");
            List<object> materials = materialLibraryService.GetMaterials(library, categoryPath)
                .Select(SerializeMaterialSummary)
                .Cast<object>()
                .ToList();
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "library_id", library.Id },
                { "category_path", categoryPath },
                { "materials", materials.ToArray() }
            });
        }

        /// <summary>
        /// Looks up one material by category path and name within the resolved library. A null from
        /// the service is the only not-found signal.
        /// </summary>
        private ChatToolResultData GetMaterial(ChatToolRequest request)
        {
            SldWorks application;
            MaterialLibraryInfo library;
            ChatToolResultData failure;
            if (!TryGetLibrary(request, out application, out library, out failure))
            {
                return failure;
            }

            MaterialInfo material = materialLibraryService.GetMaterial(
                library,
                JsonObjectReader.GetString(request.Arguments, "category_path"),
                JsonObjectReader.GetString(request.Arguments, "material_name"));
            if (material == null)
            {
                return CreateMaterialFailure(request, "Material was not found.");
            }

            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "library_id", library.Id },
                { "material", SerializeMaterial(material) }
            });
        }

        /// <summary>
        /// Creates or, when update_existing is set, updates a material in a custom library. The
        /// library is chosen by library_id, and the folder and name fields in ParseEnsureMutation
        /// can point the service at another library.
        /// </summary>
        private ChatToolResultData EnsureCustomMaterial(ChatToolRequest request)
        {
            SldWorks application;
            ChatToolResultData failure;
            if (!TryGetApplication(request, out application, out failure))
            {
                return failure;
            }

            MaterialLibraryMutation mutation = ParseEnsureMutation(request.Arguments);
            MaterialLibraryMutationResult result = materialLibraryService.EnsureCustomMaterial(
                application,
                JsonObjectReader.GetString(request.Arguments, "library_id"),
                mutation);
            return CreateMutationResult(request, result);
        }

        /// <summary>
        /// Changes an existing custom material. ParseUpdateMutation sets RequireExisting, so the
        /// service is asked to update and not to create.
        /// </summary>
        private ChatToolResultData UpdateCustomMaterial(ChatToolRequest request)
        {
            SldWorks application;
            ChatToolResultData failure;
            if (!TryGetApplication(request, out application, out failure))
            {
                return failure;
            }

            MaterialLibraryMutation mutation = ParseUpdateMutation(request.Arguments);
            MaterialLibraryMutationResult result = materialLibraryService.UpdateCustomMaterial(
                application,
                JsonObjectReader.GetString(request.Arguments, "library_id"),
                mutation);
            return CreateMutationResult(request, result);
        }

        /// <summary>
        /// Reads the full material from 'material' and uses its own name as the name of the
        /// existing entry to look for. Both replace flags are always true, so supplied physical
        /// properties and sources replace the stored ones instead of merging.
        /// </summary>
        private static MaterialLibraryMutation ParseEnsureMutation(Dictionary<string, object> arguments)
        {
            MaterialInfo material = ParseMaterial(JsonObjectReader.GetObject(arguments, "material"));
            return new MaterialLibraryMutation
            {
                LibraryFolder = JsonObjectReader.GetString(arguments, "library_folder"),
                LibraryName = JsonObjectReader.GetString(arguments, "library_name"),
                CategoryPath = JsonObjectReader.GetString(arguments, "category_path"),
                ExistingMaterialName = material.Name,
                Material = material,
                ReplacePhysicalProperties = true,
                ReplaceSources = true,
                UpdateExisting = JsonObjectReader.GetBool(arguments, "update_existing")
            };
        }

        /// <summary>
        /// 'material_name' names the entry to change, and 'changes' holds the new values. A blank
        /// name in changes takes material_name, so Material.Name always has a value. A non-blank
        /// name is kept as given, so it can differ from ExistingMaterialName. Replace flags default
        /// to whatever GetBool returns for absent keys.
        /// </summary>
        private static MaterialLibraryMutation ParseUpdateMutation(Dictionary<string, object> arguments)
        {
            string materialName = JsonObjectReader.GetString(arguments, "material_name");
            MaterialInfo material = ParseMaterial(JsonObjectReader.GetObject(arguments, "changes"));
            if (string.IsNullOrWhiteSpace(material.Name))
            {
                material.Name = materialName;
            }
            return new MaterialLibraryMutation
            {
                CategoryPath = JsonObjectReader.GetString(arguments, "category_path"),
                ExistingMaterialName = materialName,
                Material = material,
                ReplacePhysicalProperties = JsonObjectReader.GetBool(arguments, "replace_physical_properties"),
                ReplaceSources = JsonObjectReader.GetBool(arguments, "replace_sources"),
                UpdateExisting = true,
                RequireExisting = true
            };
        }

        /// <summary>
        /// Deletes the named materials from one category of the library selected by library_id.
        /// Names are passed through as a list without local checks.
        /// </summary>
        private ChatToolResultData DeleteCustomMaterials(ChatToolRequest request)
        {
            SldWorks application;
            ChatToolResultData failure;
            if (!TryGetApplication(request, out application, out failure))
            {
                return failure;
            }

            string categoryPath = JsonObjectReader.GetString(request.Arguments, "category_path");
            MaterialLibraryDeletion deletion = new MaterialLibraryDeletion
            {
                CategoryPath = categoryPath,
                MaterialNames = JsonObjectReader.GetStringList(request.Arguments, "material_names")
            };
            MaterialLibraryDeletionResult result = materialLibraryService.DeleteCustomMaterials(
                application,
                JsonObjectReader.GetString(request.Arguments, "library_id"),
                deletion);
            return CreateDeletionResult(request, categoryPath, result);
        }

        /// <summary>
        /// Splits the outcome into deleted and not-found names, each with a count. backup_created
        /// is true only when the service reported a non-empty backup path; warning is passed
        /// through as the service set it.
        /// </summary>
        private static ChatToolResultData CreateDeletionResult(
            ChatToolRequest request,
            string categoryPath,
            MaterialLibraryDeletionResult result)
        {
            if (!result.IsSuccessful)
            {
                return CreateMaterialFailure(request, result.ErrorMessage);
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "library_id", result.Library.Id },
                { "library_name", result.Library.Name },
                { "category_path", categoryPath },
                { "deleted_count", result.DeletedNames.Count },
                { "deleted", result.DeletedNames.ToArray() },
                { "not_found_count", result.NotFoundNames.Count },
                { "not_found", result.NotFoundNames.ToArray() },
                { "backup_created", result.BackupPath.Length > 0 },
                { "warning", result.Warning }
            });
        }

        /// <summary>
        /// Resolves the material from the library first, so a wrong name fails before anything in
        /// the table changes.
        /// </summary>
        private ChatToolResultData ApplyMaterialToTable(ChatToolRequest request)
        {
            SldWorks application;
            MaterialLibraryInfo library;
            ChatToolResultData failure;
            if (!TryGetLibrary(request, out application, out library, out failure))
            {
                return failure;
            }

            string categoryPath = JsonObjectReader.GetString(request.Arguments, "category_path");
            string materialName = JsonObjectReader.GetString(request.Arguments, "material_name");
            MaterialInfo material = materialLibraryService.GetMaterial(library, categoryPath, materialName);
            if (material == null)
            {
                return CreateMaterialFailure(request, "Material was not found.");
            }

            // Unlike the other parsers here, this comparison is case-sensitive: only the exact
            // text "all" selects every row. "All" falls back to the 'rows' list.
            bool allRows = string.Equals(
                JsonObjectReader.GetString(request.Arguments, "scope"),
                "all", StringComparison.Ordinal);
            List<int> rows = GetIntList(request.Arguments, "rows");
            // Both flags default to true when their keys are absent. An explicit false is needed
            // to skip forcing the appearance or saving the files.
            bool forceAppearance = GetBool(request.Arguments, "force_appearance", true);
            bool save = GetBool(request.Arguments, "save", true);
            // The library file path and the material's appearance go with the name; material.Name
            // is passed for two parameters of AppServices.ApplyMaterialToTable.
            TableMaterialAssignmentResult result = AppServices.ApplyMaterialToTable(
                application,
                library.FilePath,
                material.Name,
                material.Name,
                material.Appearance,
                allRows,
                rows,
                forceAppearance,
                save,
                null);
            return CreateTableAssignmentResult(request, result);
        }

        /// <summary>
        /// Applied and Skipped are enumerated as key/value pairs whose key is the row. Each applied
        /// row reports its configuration, whether appearance overrides were cleared, whether the
        /// appearance was verified and whether it was saved.
        /// </summary>
        private static ChatToolResultData CreateTableAssignmentResult(
            ChatToolRequest request,
            TableMaterialAssignmentResult result)
        {
            List<object> applied = result.Applied.Select(item => (object)new Dictionary<string, object>
            {
                { "row", item.Key },
                { "configuration", item.Value.ConfigurationName },
                { "cleared_appearance_overrides", item.Value.ClearedAppearanceOverrides },
                { "appearance_verified", item.Value.AppearanceVerified },
                { "saved", item.Value.Saved }
            }).ToList();
            List<object> skipped = result.Skipped.Select(item => (object)new Dictionary<string, object>
            {
                { "row", item.Key },
                { "reason", item.Value }
            }).ToList();
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "applied_count", applied.Count },
                { "applied", applied.ToArray() },
                { "skipped_count", skipped.Count },
                { "skipped", skipped.ToArray() }
            });
        }

        /// <summary>
        /// Any optional section that is absent or null becomes null in the MaterialInfo. Only Name
        /// is always read. The service receives null for every section the caller left out,
        /// separately from an empty list or default values.
        /// </summary>
        private static MaterialInfo ParseMaterial(Dictionary<string, object> data)
        {
            return new MaterialInfo
            {
                Name = JsonObjectReader.GetString(data, "name"),
                Description = HasArgumentValue(data, "description")
                    ? JsonObjectReader.GetString(data, "description")
                    : null,
                PhysicalProperties = HasArgumentValue(data, "physical_properties")
                    ? ParsePhysicalProperties(data)
                    : null,
                Appearance = HasArgumentValue(data, "appearance")
                    ? ParseAppearance(JsonObjectReader.GetObject(data, "appearance"))
                    : null,
                Hatch = HasArgumentValue(data, "hatch")
                    ? ParseHatch(JsonObjectReader.GetObject(data, "hatch"))
                    : null,
                Sources = HasArgumentValue(data, "sources")
                    ? ParseSources(data)
                    : null
            };
        }

        /// <summary>
        /// Codes are upper-cased with invariant culture so "dens" and "DENS" give the same code.
        /// Values go through GetInvariantText, so a number such as 7850.5 becomes "7850.5" whatever
        /// the machine's culture.
        /// </summary>
        private static List<MaterialPhysicalProperty> ParsePhysicalProperties(Dictionary<string, object> data)
        {
            List<MaterialPhysicalProperty> result = new List<MaterialPhysicalProperty>();
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "physical_properties"))
            {
                result.Add(new MaterialPhysicalProperty
                {
                    Code = JsonObjectReader.GetString(item, "code").ToUpperInvariant(),
                    DisplayName = JsonObjectReader.GetString(item, "display_name"),
                    Value = GetInvariantText(item, "value")
                });
            }
            return result;
        }

        /// <summary>
        /// Starts from MaterialAppearance.CreateDefault() and overrides only the keys present. An
        /// object with just {red: 200} keeps every other default. Colour channels are read as ints;
        /// lighting values use GetDouble, which also keeps the default when a value does not parse.
        /// </summary>
        private static MaterialAppearance ParseAppearance(Dictionary<string, object> data)
        {
            MaterialAppearance appearance = MaterialAppearance.CreateDefault();
            if (HasArgumentValue(data, "red"))
            {
                appearance.Red = JsonObjectReader.GetInt(data, "red");
            }
            if (HasArgumentValue(data, "green"))
            {
                appearance.Green = JsonObjectReader.GetInt(data, "green");
            }
            if (HasArgumentValue(data, "blue"))
            {
                appearance.Blue = JsonObjectReader.GetInt(data, "blue");
            }
            appearance.Ambient = GetDouble(data, "ambient", appearance.Ambient);
            appearance.Transparency = GetDouble(data, "transparency", appearance.Transparency);
            appearance.Diffuse = GetDouble(data, "diffuse", appearance.Diffuse);
            appearance.Specularity = GetDouble(data, "specularity", appearance.Specularity);
            appearance.Shininess = GetDouble(data, "shininess", appearance.Shininess);
            appearance.Emission = GetDouble(data, "emission", appearance.Emission);
            return appearance;
        }

        /// <summary>
        /// Same pattern as appearance: defaults first, then only supplied or parsable values
        /// replace them.
        /// </summary>
        private static MaterialHatch ParseHatch(Dictionary<string, object> data)
        {
            MaterialHatch hatch = MaterialHatch.CreateDefault();
            if (HasArgumentValue(data, "name"))
            {
                hatch.Name = JsonObjectReader.GetString(data, "name");
            }
            hatch.Angle = GetDouble(data, "angle", hatch.Angle);
            hatch.Scale = GetDouble(data, "scale", hatch.Scale);
            return hatch;
        }

        /// <summary>
        /// Reads each source's title, URL and retrieval text as plain strings without validation.
        /// </summary>
        private static List<MaterialSource> ParseSources(Dictionary<string, object> data)
        {
            return JsonObjectReader.GetObjectList(data, "sources").Select(item => new MaterialSource
            {
                Title = JsonObjectReader.GetString(item, "title"),
                Url = JsonObjectReader.GetString(item, "url"),
                RetrievedAt = JsonObjectReader.GetString(item, "retrieved_at")
            }).ToList();
        }

        /// <summary>
        /// Summarises a library with counts only; categories and materials are fetched through
        /// their own tools.
        /// </summary>
        private static Dictionary<string, object> SerializeLibrary(MaterialLibraryInfo library)
        {
            return new Dictionary<string, object>
            {
                { "id", library.Id },
                { "name", library.Name },
                { "custom", library.IsCustom },
                { "writable", library.IsWritable },
                { "category_count", library.Categories.Count },
                { "material_count", library.MaterialCount }
            };
        }

        /// <summary>
        /// Flattens categories across all given libraries, tagging each with its library so items
        /// from different libraries stay distinguishable. The sequence is lazy, so it is enumerated
        /// only when ToArray runs in the caller.
        /// </summary>
        private static IEnumerable<object> SerializeCategories(IEnumerable<MaterialLibraryInfo> libraries)
        {
            foreach (MaterialLibraryInfo library in libraries)
            foreach (MaterialCategoryInfo category in library.Categories)
            {
                yield return new Dictionary<string, object>
                {
                    { "library_id", library.Id },
                    { "library_name", library.Name },
                    { "custom_library", library.IsCustom },
                    { "name", category.Name },
                    { "path", category.Path },
                    { "material_count", category.MaterialCount }
                };
            }
        }

        /// <summary>
        /// The summary shape is reused as the base of SerializeMaterial, so both replies share
        /// these three keys.
        /// </summary>
        private static Dictionary<string, object> SerializeMaterialSummary(MaterialInfo material)
        {
            return new Dictionary<string, object>
            {
                { "name", material.Name },
                { "description", material.Description },
                { "material_id", material.MaterialId }
            };
        }

        /// <summary>
        /// Extends the summary with the detailed sections. Appearance and hatch may come out as
        /// null through their serializers; property and source lists are always written as arrays.
        /// </summary>
        private static Dictionary<string, object> SerializeMaterial(MaterialInfo material)
        {
            Dictionary<string, object> data = SerializeMaterialSummary(material);
            data.Add("category_path", material.CategoryPath);
            data.Add("physical_properties", material.PhysicalProperties.Select(SerializeProperty).Cast<object>().ToArray());
            data.Add("appearance", SerializeAppearance(material.Appearance));
            data.Add("hatch", SerializeHatch(material.Hatch));
            data.Add("sources", material.Sources.Select(SerializeSource).Cast<object>().ToArray());
            return data;
        }

        private static Dictionary<string, object> SerializeProperty(MaterialPhysicalProperty property)
        {
            return new Dictionary<string, object>
            {
                { "code", property.Code },
                { "display_name", property.DisplayName },
                { "value", property.Value }
            };
        }

        /// <summary>
        /// Returns object rather than a dictionary so a missing appearance is sent as a JSON null
        /// instead of an empty object.
        /// </summary>
        private static object SerializeAppearance(MaterialAppearance appearance)
        {
            if (appearance == null)
            {
                return null;
            }
            return new Dictionary<string, object>
            {
                { "red", appearance.Red },
                { "green", appearance.Green },
                { "blue", appearance.Blue },
                { "ambient", appearance.Ambient },
                { "transparency", appearance.Transparency },
                { "diffuse", appearance.Diffuse },
                { "specularity", appearance.Specularity },
                { "shininess", appearance.Shininess },
                { "emission", appearance.Emission }
            };
        }

        private static object SerializeHatch(MaterialHatch hatch)
        {
            if (hatch == null)
            {
                return null;
            }
            return new Dictionary<string, object>
            {
                { "name", hatch.Name },
                { "angle", hatch.Angle },
                { "scale", hatch.Scale }
            };
        }

        private static Dictionary<string, object> SerializeSource(MaterialSource source)
        {
            return new Dictionary<string, object>
            {
                { "title", source.Title },
                { "url", source.Url },
                { "retrieved_at", source.RetrievedAt }
            };
        }

        /// <summary>
        /// A failed mutation becomes a failure with the service's message. On success, the reply
        /// tells whether a library and a material were created, echoes the stored material, reports
        /// a backup when BackupPath is non-empty, and passes through restart_required and any
        /// warning.
        /// </summary>
        private static ChatToolResultData CreateMutationResult(
            ChatToolRequest request,
            MaterialLibraryMutationResult result)
        {
            if (!result.IsSuccessful)
            {
                return CreateMaterialFailure(request, result.ErrorMessage);
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "library_id", result.Library.Id },
                { "library_name", result.Library.Name },
                { "library_created", result.LibraryCreated },
                { "material_created", result.MaterialCreated },
                { "material", SerializeMaterial(result.Material) },
                { "backup_created", result.BackupPath.Length > 0 },
                { "restart_required", result.RestartRequired },
                { "warning", result.Warning }
            });
        }

        /// <summary>
        /// library is cleared first because out parameters must be set on every return path,
        /// including the connection failure. The library is looked up by the library_id argument,
        /// and a null lookup yields the material-style not-found failure.
        /// </summary>
        private bool TryGetLibrary(
            ChatToolRequest request,
            out SldWorks application,
            out MaterialLibraryInfo library,
            out ChatToolResultData failure)
        {
            library = null;
            if (!TryGetApplication(request, out application, out failure))
            {
                return false;
            }
            string libraryId = JsonObjectReader.GetString(request.Arguments, "library_id");
            library = materialLibraryService.GetLibrary(application, libraryId);
            if (library == null)
            {
                failure = CreateMaterialFailure(request, "Material library was not found.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Connects on each call instead of caching the application, so every request sees the
        /// current SolidWorks state. The failure message depends only on whether the cause was
        /// multiple instances; every other reason gets the generic not-running text.
        /// </summary>
        private static bool TryGetApplication(
            ChatToolRequest request,
            out SldWorks application,
            out ChatToolResultData failure)
        {
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            application = connection.Application;
            failure = null;
            if (connection.IsSuccessful)
            {
                return true;
            }
            string message = connection.FailureReason == SolidWorksConnectionFailureReason.MultipleInstances
                ? "Close extra SolidWorks instances and try again."
                : "SolidWorks is not running or its API is unavailable.";
            failure = CreateMaterialFailure(request, message);
            return false;
        }

        private static ChatToolResultData CreateMaterialFailure(ChatToolRequest request, string message)
        {
            return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, message);
        }

        /// <summary>
        /// Missing data, a missing key or a null value give an empty string. IFormattable values
        /// such as boxed numbers are formatted with invariant culture so the decimal separator is
        /// always a dot. Other values, strings included, go through Convert.ToString.
        /// </summary>
        private static string GetInvariantText(Dictionary<string, object> data, string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value) || value == null)
            {
                return "";
            }
            IFormattable formattable = value as IFormattable;
            return formattable != null
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : (Convert.ToString(value) ?? "");
        }

        /// <summary>
        /// True only when the key exists and its value is not null, so an explicit JSON null counts
        /// as absent.
        /// </summary>
        private static bool HasArgumentValue(Dictionary<string, object> data, string key)
        {
            object value;
            return data != null && data.TryGetValue(key, out value) && value != null;
        }

        /// <summary>
        /// Parses with NumberStyles.Float and invariant culture. "0.25" gives 0.25, while "0,5" or
        /// an empty string fails and returns fallback, so bad input keeps the previous value
        /// instead of raising an error.
        /// </summary>
        private static double GetDouble(Dictionary<string, object> data, string key, double fallback)
        {
            double result;
            return double.TryParse(GetInvariantText(data, key), NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                ? result
                : fallback;
        }

        /// <summary>
        /// Unlike HasArgumentValue, this tests only that the key exists, so a key present with a
        /// null value is still handed to JsonObjectReader.GetBool and does not get the fallback.
        /// </summary>
        private static bool GetBool(Dictionary<string, object> data, string key, bool fallback)
        {
            return data != null && data.ContainsKey(key) ? JsonObjectReader.GetBool(data, key) : fallback;
        }

        #endregion

        #region Feature: MainTableActions

        private const string SelectMainTableRowsTool = "desktop_ralroto_select_main_table_rows";
        private const string FillPositionsTool = "desktop_ralroto_fill_main_table_positions";
        private const string FillResponsiblePersonsTool = "desktop_ralroto_fill_main_table_responsible_persons";
        private const string FillDateTool = "desktop_ralroto_fill_main_table_date";
        private const string FillMaterialLinkTool = "desktop_ralroto_fill_main_table_material_link";
        private const string FillMassLinkTool = "desktop_ralroto_fill_main_table_mass_link";
        private const string FillVolumeLinkTool = "desktop_ralroto_fill_main_table_volume_link";
        private const string FillSurfaceAreaLinkTool = "desktop_ralroto_fill_main_table_surface_area_link";
        private const string FillDensityLinkTool = "desktop_ralroto_fill_main_table_density_link";
        private const string FillCenterOfMassLinkTool = "desktop_ralroto_fill_main_table_center_of_mass_link";
        private const string SaveMainTableToFilesTool = "desktop_ralroto_save_main_table_to_files";
        /// <summary>
        /// Cap on row numbers listed in a selection reply; the full count is still reported next to
        /// the list.
        /// </summary>
        private const int MaxReportedRows = 200;

        /// <summary>
        /// Fill tools take no arguments and act on the rows currently selected in the main table.
        /// The centre-of-mass tool is registered directly because it needs its 'axes' argument.
        /// </summary>
        private static void AddMainTableActionHandlers(Dictionary<string, ChatToolHandler> toolHandlers)
        {
            toolHandlers[SelectMainTableRowsTool] = SelectMainTableRows;
            AddToolWithoutArguments(toolHandlers, FillPositionsTool,
                delegate(ChatToolRequest request)
                {
                    return CreateFillResult(request, AppServices.FillMainTablePositions(), false);
                });
            AddToolWithoutArguments(toolHandlers, FillResponsiblePersonsTool,
                delegate(ChatToolRequest request)
                {
                    return CreateFillResult(request, AppServices.FillMainTableResponsiblePersons(), false);
                });
            AddToolWithoutArguments(toolHandlers, FillDateTool,
                delegate(ChatToolRequest request)
                {
                    return CreateFillResult(request, AppServices.FillMainTableDate(), false);
                });
            AddPropertyLinkTool(toolHandlers, FillMaterialLinkTool, AppServices.link_type_e.material);
            AddPropertyLinkTool(toolHandlers, FillMassLinkTool, AppServices.link_type_e.mass);
            AddPropertyLinkTool(toolHandlers, FillVolumeLinkTool, AppServices.link_type_e.volume);
            AddPropertyLinkTool(toolHandlers, FillSurfaceAreaLinkTool, AppServices.link_type_e.surface);
            AddPropertyLinkTool(toolHandlers, FillDensityLinkTool, AppServices.link_type_e.density);
            toolHandlers[FillCenterOfMassLinkTool] = FillCenterOfMassLink;
            AddToolWithoutArguments(toolHandlers, SaveMainTableToFilesTool, SaveMainTableToFiles);
        }

        /// <summary>
        /// Each property-link tool is the same no-argument wrapper around
        /// FillMainTablePropertyLink; the captured link type is the only difference. The result is
        /// marked as having values only after save.
        /// </summary>
        private static void AddPropertyLinkTool(
            Dictionary<string, ChatToolHandler> toolHandlers,
            string tool,
            AppServices.link_type_e type)
        {
            AddToolWithoutArguments(toolHandlers, tool,
                delegate(ChatToolRequest request)
                {
                    return CreateFillResult(request, AppServices.FillMainTablePropertyLink(type), true);
                });
        }

        /// <summary>
        /// Validates the mode before touching the table. 'rows' is always parsed, but it is
        /// required to be non-empty only for mode "rows".
        /// </summary>
        private static ChatToolResultData SelectMainTableRows(ChatToolRequest request)
        {
            MainTableSelectionMode mode;
            if (!TryParseSelectionMode(JsonObjectReader.GetString(request.Arguments, "mode"), out mode))
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "Argument 'mode' must be one of: all, none, parts, assemblies, rows.");
            }
            List<int> rows = GetIntList(request.Arguments, "rows");
            if (mode == MainTableSelectionMode.Rows && rows.Count == 0)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "Mode 'rows' requires a non-empty 'rows' array.");
            }
            // With 'add' true the selection is passed to AppServices as an addition; how it
            // combines with the current selection is decided there.
            bool add = JsonObjectReader.GetBool(request.Arguments, "add");
            MainTableSelectionResult result = AppServices.SelectMainTableRows(mode, rows, add);
            if (!result.IsSuccessful)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, result.ErrorMessage);
            }
            return CreateCompletedResult(request, BuildSelectionResult(result));
        }

        /// <summary>
        /// Case-insensitive match on five words. Null or any other text returns false, and mode is
        /// left at All only because an out parameter must be assigned.
        /// </summary>
        private static bool TryParseSelectionMode(string value, out MainTableSelectionMode mode)
        {
            mode = MainTableSelectionMode.All;
            if (string.Equals(value, "all", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase))
            {
                mode = MainTableSelectionMode.None;
                return true;
            }
            if (string.Equals(value, "parts", StringComparison.OrdinalIgnoreCase))
            {
                mode = MainTableSelectionMode.Parts;
                return true;
            }
            if (string.Equals(value, "assemblies", StringComparison.OrdinalIgnoreCase))
            {
                mode = MainTableSelectionMode.Assemblies;
                return true;
            }
            if (string.Equals(value, "rows", StringComparison.OrdinalIgnoreCase))
            {
                mode = MainTableSelectionMode.Rows;
                return true;
            }
            return false;
        }

        /// <summary>
        /// selected_row_count is always the full count, while selected_rows lists at most
        /// MaxReportedRows. For example, 350 selected rows give a count of 350, the first 200 row
        /// numbers and selected_rows_truncated true. unknown_rows lists row numbers AppServices
        /// could not match.
        /// </summary>
        private static Dictionary<string, object> BuildSelectionResult(MainTableSelectionResult result)
        {
            return new Dictionary<string, object>
            {
                { "selected_row_count", result.SelectedRows.Count },
                { "selected_rows", GetReportedRows(result.SelectedRows) },
                { "selected_rows_truncated", result.SelectedRows.Count > MaxReportedRows },
                { "unknown_rows", result.UnknownRows.ToArray() }
            };
        }

        /// <summary>
        /// Copies the first min(count, 200) entries into an object array so the serializer gets
        /// boxed ints.
        /// </summary>
        private static object[] GetReportedRows(List<int> rows)
        {
            int count = Math.Min(rows.Count, MaxReportedRows);
            object[] result = new object[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = rows[i];
            }
            return result;
        }

        /// <summary>
        /// Every fill reply carries whether it was applied, the reason, the counts and the current
        /// column states, including hidden column names. The after-save flag is added only for link
        /// tools and is absent, not false, for the others.
        /// </summary>
        private static ChatToolResultData CreateFillResult(
            ChatToolRequest request,
            MainTableFillResult result,
            bool valuesAreCalculatedAfterSave)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "applied", result.IsApplied },
                { "reason", result.Reason },
                { "selected_rows", result.SelectedRowCount },
                { "updated_cells", result.UpdatedCells },
                { "skipped_rows", result.SkippedRows },
                { "columns", BuildColumnList(result.Columns) },
                { "hidden_columns", GetHiddenColumnNames(result.Columns) }
            };
            if (valuesAreCalculatedAfterSave)
            {
                data.Add("calculated_values_available_after_save", true);
            }
            return CreateCompletedResult(request, data);
        }

        /// <summary>
        /// Case-insensitive so "X" and "x" both map to the same link type.
        /// </summary>
        private static readonly Dictionary<string, AppServices.link_type_e> CenterOfMassLinks =
            new Dictionary<string, AppServices.link_type_e>(StringComparer.OrdinalIgnoreCase)
            {
                { "x", AppServices.link_type_e.center_of_mass_x },
                { "y", AppServices.link_type_e.center_of_mass_y },
                { "z", AppServices.link_type_e.center_of_mass_z }
            };

        /// <summary>
        /// A null from GetCenterOfMassLinks covers both an empty list and an unknown axis, so both
        /// get the same error text.
        /// </summary>
        private static ChatToolResultData FillCenterOfMassLink(ChatToolRequest request)
        {
            List<AppServices.link_type_e> links = GetCenterOfMassLinks(request.Arguments);
            if (links == null)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "[MAINTOOL-001] Argument 'axes' must be a non-empty array of: x, y, z.");
            }
            return CreateFillResult(request, AppServices.FillMainTablePropertyLinks(links), true);
        }

        /// <summary>
        /// Returns null when 'axes' is empty or any item is not x, y or z. Otherwise it drops
        /// duplicates while keeping first-seen order, so ["Z", "x", "z"] yields [center_of_mass_z,
        /// center_of_mass_x].
        /// </summary>
        internal static List<AppServices.link_type_e> GetCenterOfMassLinks(
            Dictionary<string, object> arguments)
        {
            List<string> axes = JsonObjectReader.GetStringList(arguments, "axes");
            if (axes.Count == 0)
            {
                return null;
            }
            List<AppServices.link_type_e> result = new List<AppServices.link_type_e>();
            foreach (string axis in axes)
            {
                AppServices.link_type_e link;
                if (!CenterOfMassLinks.TryGetValue(axis, out link))
                {
                    return null;
                }
                if (!result.Contains(link))
                {
                    result.Add(link);
                }
            }
            return result;
        }

        /// <summary>
        /// Failure is decided by a non-empty ErrorMessage, not by IsApplied. A save that did
        /// nothing without an error still completes, with saved false and a reason.
        /// </summary>
        private static ChatToolResultData SaveMainTableToFiles(ChatToolRequest request)
        {
            MainTableSaveResult result = AppServices.SaveMainTableToFiles();
            if (result.ErrorMessage.Length > 0)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, result.ErrorMessage);
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "saved", result.IsApplied },
                { "reason", result.Reason },
                { "saved_rows", result.SavedRowCount }
            });
        }

        #endregion
        #region Feature: Properties

        /// <summary>
        /// Property tools read and write stored responsible persons, the date template, main table
        /// column visibility and additional property columns.
        /// </summary>
        private const string GetResponsiblePersonsTool = "desktop_ralroto_get_properties_responsible_persons";
        private const string SetResponsiblePersonsTool = "desktop_ralroto_set_properties_responsible_persons";
        private const string GetDateTemplateTool = "desktop_ralroto_get_properties_date_template";
        private const string SetDateTemplateTool = "desktop_ralroto_set_properties_date_template";
        private const string GetColumnsVisibilityTool = "desktop_ralroto_get_properties_main_table_columns_visibility";
        private const string SetColumnsVisibilityTool = "desktop_ralroto_set_properties_main_table_columns_visibility";
        private const string AddMainTablePropertyTool = "desktop_ralroto_add_main_table_property";
        private const string DeleteMainTablePropertyTool = "desktop_ralroto_delete_main_table_property";

        private static void AddPropertiesHandlers(Dictionary<string, ChatToolHandler> toolHandlers)
        {
            AddToolWithoutArguments(toolHandlers, GetResponsiblePersonsTool, GetResponsiblePersons);
            toolHandlers[SetResponsiblePersonsTool] = SetResponsiblePersons;
            AddToolWithoutArguments(toolHandlers, GetDateTemplateTool, GetDateTemplate);
            toolHandlers[SetDateTemplateTool] = SetDateTemplate;
            AddToolWithoutArguments(toolHandlers, GetColumnsVisibilityTool, GetColumnsVisibility);
            toolHandlers[SetColumnsVisibilityTool] = SetColumnsVisibility;
            toolHandlers[AddMainTablePropertyTool] = AddMainTableProperty;
            toolHandlers[DeleteMainTablePropertyTool] = DeleteMainTableProperty;
        }

        private static ChatToolResultData GetResponsiblePersons(ChatToolRequest request)
        {
            return CreateCompletedResult(request,
                BuildResponsiblePersonsResult(RalrotoPropertiesService.GetResponsiblePersons()));
        }

        /// <summary>
        /// GetOptionalString returns null only for absent keys, so the service can tell a field
        /// left out from one given as empty. At least one of the three keys must be present.
        /// </summary>
        private static ChatToolResultData SetResponsiblePersons(ChatToolRequest request)
        {
            string author = GetOptionalString(request.Arguments, "author");
            string checkedBy = GetOptionalString(request.Arguments, "checked_by");
            string approvedBy = GetOptionalString(request.Arguments, "approved_by");
            if (author == null && checkedBy == null && approvedBy == null)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "Provide at least one of 'author', 'checked_by', 'approved_by'.");
            }
            return CreateCompletedResult(request,
                BuildResponsiblePersonsResult(RalrotoPropertiesService.SetResponsiblePersons(author, checkedBy, approvedBy)));
        }

        /// <summary>
        /// The stored checker and approver are exposed under the request's key names checked_by and
        /// approved_by, so a get and a set use the same keys.
        /// </summary>
        private static Dictionary<string, object> BuildResponsiblePersonsResult(ResponsiblePersonsSettings settings)
        {
            return new Dictionary<string, object>
            {
                { "author", settings.Author },
                { "checked_by", settings.Checker },
                { "approved_by", settings.Approver },
                { "is_configured", settings.IsConfigured },
                { "missing", settings.GetMissingFields().ToArray() }
            };
        }

        private static ChatToolResultData GetDateTemplate(ChatToolRequest request)
        {
            return CreateCompletedResult(request, BuildDateTemplateResult(RalrotoPropertiesService.GetDateTemplate()));
        }

        /// <summary>
        /// The template is handed to the service first, and validity is judged from the settings it
        /// returns. An invalid format turns into a failure reply.
        /// </summary>
        private static ChatToolResultData SetDateTemplate(ChatToolRequest request)
        {
            DateTemplateSettings settings = RalrotoPropertiesService.SetDateTemplate(
                JsonObjectReader.GetString(request.Arguments, "template"));
            if (!settings.IsValid)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "Argument 'template' is not a valid .NET date format.");
            }
            return CreateCompletedResult(request, BuildDateTemplateResult(settings));
        }

        /// <summary>
        /// is_configured mirrors IsValid, and example is taken from the service's settings for the
        /// caller to show.
        /// </summary>
        private static Dictionary<string, object> BuildDateTemplateResult(DateTemplateSettings settings)
        {
            return new Dictionary<string, object>
            {
                { "template", settings.Template },
                { "example", settings.Example },
                { "is_configured", settings.IsValid }
            };
        }

        /// <summary>
        /// 'visible' defaults to true when there are no arguments or the key is absent. A null
        /// column signals failure with the service's error. 'created' comes from the service as
        /// well, so a completed reply may still report created false.
        /// </summary>
        private static ChatToolResultData AddMainTableProperty(ChatToolRequest request)
        {
            string name = JsonObjectReader.GetString(request.Arguments, "name");
            bool visible = request.Arguments == null || !request.Arguments.ContainsKey("visible")
                || JsonObjectReader.GetBool(request.Arguments, "visible");
            bool created;
            string error;
            MainTableColumnState column = MainTableColumnsService.CreateAdditionalPropertyColumn(
                name, visible, out created, out error);
            if (column == null)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, error);
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "created", created },
                { "column", BuildColumn(column) }
            });
        }

        /// <summary>
        /// On success, the reply includes the full column list read after deletion, so the caller
        /// sees the new layout without another call.
        /// </summary>
        private static ChatToolResultData DeleteMainTableProperty(ChatToolRequest request)
        {
            string name = JsonObjectReader.GetString(request.Arguments, "name");
            string error;
            if (!MainTableColumnsService.DeleteAdditionalPropertyColumn(name, out error))
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, error);
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "deleted", true },
                { "name", name },
                { "columns", BuildColumnList(MainTableColumnsService.GetColumns()) }
            });
        }

        /// <summary>
        /// Lists every column and, separately, the names of hidden ones, for a quick read of what
        /// is switched off.
        /// </summary>
        private static ChatToolResultData GetColumnsVisibility(ChatToolRequest request)
        {
            List<MainTableColumnState> columns = MainTableColumnsService.GetColumns();
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "columns", BuildColumnList(columns) },
                { "hidden_columns", GetHiddenColumnNames(columns) }
            });
        }

        /// <summary>
        /// Items without a name are dropped while parsing. If none remain, the call fails before
        /// the service is reached. Names the service does not know come back in unknown_columns
        /// instead of failing the call.
        /// </summary>
        private static ChatToolResultData SetColumnsVisibility(ChatToolRequest request)
        {
            List<ColumnVisibilityUpdate> updates = GetVisibilityUpdates(request.Arguments);
            if (updates.Count == 0)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "Argument 'columns' must contain items with 'name' and 'visible'.");
            }
            ColumnsVisibilityResult result = MainTableColumnsService.SetVisibility(updates);
            if (!result.IsSuccessful)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, result.ErrorMessage);
            }
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "columns", BuildColumnList(result.Columns) },
                { "hidden_columns", GetHiddenColumnNames(result.Columns) },
                { "unknown_columns", result.UnknownColumns.ToArray() }
            });
        }

        /// <summary>
        /// An item's 'visible' is read with GetBool and has no local default; only the name is
        /// checked.
        /// </summary>
        private static List<ColumnVisibilityUpdate> GetVisibilityUpdates(Dictionary<string, object> arguments)
        {
            List<ColumnVisibilityUpdate> result = new List<ColumnVisibilityUpdate>();
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(arguments, "columns"))
            {
                string name = JsonObjectReader.GetString(item, "name");
                if (name.Length > 0)
                {
                    result.Add(new ColumnVisibilityUpdate(name, JsonObjectReader.GetBool(item, "visible")));
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps the service's column order, so array positions match the order of the list passed
        /// in.
        /// </summary>
        private static object[] BuildColumnList(List<MainTableColumnState> columns)
        {
            object[] result = new object[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                result[i] = BuildColumn(columns[i]);
            }
            return result;
        }

        private static Dictionary<string, object> BuildColumn(MainTableColumnState column)
        {
            return new Dictionary<string, object>
            {
                { "index", column.Index },
                { "name", column.Name },
                { "title", column.Title },
                { "visible", column.IsVisible },
                { "additional_property", column.IsAdditionalProperty }
            };
        }

        /// <summary>
        /// Returns object[] of names so the result can be placed straight into reply dictionaries.
        /// </summary>
        private static object[] GetHiddenColumnNames(List<MainTableColumnState> columns)
        {
            List<object> result = new List<object>();
            foreach (MainTableColumnState column in columns)
            {
                if (!column.IsVisible)
                {
                    result.Add(column.Name);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns null when arguments are missing or the key is absent; otherwise it returns
        /// GetString's value, which lets callers treat "not sent" differently from "sent empty".
        /// </summary>
        private static string GetOptionalString(Dictionary<string, object> arguments, string key)
        {
            return arguments == null || !arguments.ContainsKey(key)
                ? null
                : JsonObjectReader.GetString(arguments, key);
        }

        #endregion
        #region Feature: DrawingsTableActions

        private const string OpenDrawingsTableTool = "desktop_ralroto_open_drawings_table";
        private const string GetDrawingsTableTool = "desktop_ralroto_get_drawings_table";
        private const string SetDrawingsTablePropertiesTool = "desktop_ralroto_set_drawings_table_properties";
        private const string RunDrawingsTableCommandTool = "desktop_ralroto_run_drawings_table_command";
        /// <summary>
        /// Shared by the set and command tools when the drawings mode is closed; its text tells the
        /// caller which tool opens it.
        /// </summary>
        private const string DrawingsTableNotOpenError =
            "[DRAWTOOL-001] The drawings mode is not open. Call desktop_ralroto_open_drawings_table first.";

        /// <summary>
        /// Case-insensitive command names mapped to DrawingsTableCommand values. The keys also form
        /// the list quoted in the error for an unknown command.
        /// </summary>
        private static readonly Dictionary<string, DrawingsTableCommand> DrawingsTableCommands =
            new Dictionary<string, DrawingsTableCommand>(StringComparer.OrdinalIgnoreCase)
            {
                { "save_properties", DrawingsTableCommand.SaveProperties },
                { "delete_all_properties", DrawingsTableCommand.DeleteAllProperties },
                { "replace_drafting_standard", DrawingsTableCommand.ReplaceDraftingStandard },
                { "replace_sheet_formats", DrawingsTableCommand.ReplaceSheetFormats },
                { "replace_tables", DrawingsTableCommand.ReplaceTables },
                { "export_pdf", DrawingsTableCommand.ExportPdf },
                { "create_drawings", DrawingsTableCommand.CreateDrawings }
            };

        private static void AddDrawingsTableHandlers(Dictionary<string, ChatToolHandler> toolHandlers)
        {
            AddToolWithoutArguments(toolHandlers, OpenDrawingsTableTool, OpenDrawingsTable);
            AddToolWithoutArguments(toolHandlers, GetDrawingsTableTool, GetDrawingsTable);
            toolHandlers[SetDrawingsTablePropertiesTool] = SetDrawingsTableProperties;
            toolHandlers[RunDrawingsTableCommandTool] = RunDrawingsTableCommand;
        }

        /// <summary>
        /// Needs the main form, since only it can open drawing mode. After EnsureDrawingModeOpen,
        /// the reply reads the shared DrawingsTableService state, and row_count is 0 whenever it
        /// still reports closed.
        /// </summary>
        private static ChatToolResultData OpenDrawingsTable(ChatToolRequest request)
        {
            MainForm form = AppServices.main_form;
            if (form == null)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "[DRAWTOOL-002] The RALROTO main window is not available.");
            }
            form.EnsureDrawingModeOpen();
            DrawingsTableService service = DrawingsTableService.Current;
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "is_open", service.IsOpen },
                { "row_count", service.IsOpen ? service.Rows.Count : 0 }
            });
        }

        /// <summary>
        /// A closed drawings table is not an error here. The reply is built from a snapshot
        /// constructed with null arguments, with is_open false, so readers get a consistent shape
        /// in both cases.
        /// </summary>
        private static ChatToolResultData GetDrawingsTable(ChatToolRequest request)
        {
            DrawingsTableService service = DrawingsTableService.Current;
            if (!service.IsOpen)
            {
                return CreateCompletedResult(request,
                    BuildDrawingsTableResult(new DrawingsTableSnapshot(null, null), false));
            }
            return CreateCompletedResult(request, BuildDrawingsTableResult(service.GetSnapshot(), true));
        }

        /// <summary>
        /// selected_rows lists the Index of each selected row in snapshot order, so a caller can
        /// reuse them as 'rows' for run_drawings_table_command.
        /// </summary>
        internal static Dictionary<string, object> BuildDrawingsTableResult(
            DrawingsTableSnapshot snapshot, bool isOpen)
        {
            return new Dictionary<string, object>
            {
                { "is_open", isOpen },
                { "row_count", snapshot.Rows.Count },
                { "column_count", snapshot.Columns.Count },
                { "columns", snapshot.Columns.Select(BuildDrawingsTableColumn).ToArray() },
                { "rows", snapshot.Rows.Select(BuildDrawingsTableRow).ToArray() },
                { "selected_rows", snapshot.Rows
                    .Where(row => row.IsSelected)
                    .Select(row => (object)row.Index)
                    .ToArray() }
            };
        }

        private static object BuildDrawingsTableColumn(DrawingsTableColumnInfo column)
        {
            return new Dictionary<string, object>
            {
                { "id", column.Id },
                { "title", column.Title },
                { "property_column", column.IsPropertyColumn },
                { "visible", column.IsVisible }
            };
        }

        /// <summary>
        /// Properties are copied into a new string-keyed dictionary with object values for
        /// serialization. modified_properties names the properties that are modified on that row.
        /// </summary>
        private static object BuildDrawingsTableRow(DrawingsTableRow row)
        {
            return new Dictionary<string, object>
            {
                { "row", row.Index },
                { "name", row.Name },
                { "model_path", row.ModelPath },
                { "drawing_path", row.DrawingPath },
                { "sheet_name", row.SheetName },
                { "sheet_names", row.SheetNames.Cast<object>().ToArray() },
                { "drawing_exists", row.DrawingExists },
                { "can_create_drawing", row.CanCreateDrawing },
                { "drafting_standard", row.DraftingStandard },
                { "sheet_template", row.SheetTemplatePath },
                { "sheet_template_state", row.SheetTemplateState },
                { "loading", row.IsLoading },
                { "busy", row.IsBusy },
                { "error", row.StatusError },
                { "repeated", row.IsRepeated },
                { "selected", row.IsSelected },
                { "properties", row.Properties.ToDictionary(
                    item => item.Key, item => (object)item.Value) },
                { "modified_properties", row.ModifiedProperties.Cast<object>().ToArray() }
            };
        }

        /// <summary>
        /// Arguments are parsed before the open check, so malformed input is reported even when the
        /// drawings mode is closed.
        /// </summary>
        private static ChatToolResultData SetDrawingsTableProperties(ChatToolRequest request)
        {
            List<DrawingPropertyUpdate> updates;
            string parseError = TryParseDrawingPropertyUpdates(request.Arguments, out updates);
            if (parseError != null)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, parseError);
            }
            if (!DrawingsTableService.Current.IsOpen)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    DrawingsTableNotOpenError);
            }
            DrawingsTableWriteResult result = DrawingsTableService.Current.SetProperties(updates);
            return CreateCompletedResult(request, new Dictionary<string, object>
            {
                { "updated_cells", result.UpdatedCells },
                { "skipped_count", result.Skipped.Count },
                { "skipped", result.Skipped.Select(BuildDrawingWriteIssue).ToArray() }
            });
        }

        /// <summary>
        /// Every cell needs an integer 'row'. Parsing stops at the first item without one, and that
        /// message is returned. Name and value are taken as read, without checks. An empty 'cells'
        /// array is also rejected.
        /// </summary>
        internal static string TryParseDrawingPropertyUpdates(
            Dictionary<string, object> arguments, out List<DrawingPropertyUpdate> updates)
        {
            updates = new List<DrawingPropertyUpdate>();
            foreach (Dictionary<string, object> cell in JsonObjectReader.GetObjectList(arguments, "cells"))
            {
                int? row = JsonObjectReader.GetNullableInt(cell, "row");
                if (!row.HasValue)
                {
                    return "[DRAWTOOL-003] Every item of 'cells' needs an integer 'row'.";
                }
                updates.Add(new DrawingPropertyUpdate(row.Value,
                    JsonObjectReader.GetString(cell, "name"), JsonObjectReader.GetString(cell, "value")));
            }
            return updates.Count > 0 ? null
                : "[DRAWTOOL-004] No property updates were provided. Send a non-empty 'cells' array.";
        }

        private static object BuildDrawingWriteIssue(DrawingWriteIssue issue)
        {
            return new Dictionary<string, object>
            {
                { "row", issue.Row },
                { "name", issue.Name },
                { "reason", issue.Reason }
            };
        }

        /// <summary>
        /// Order of checks: the command name is checked first, then that the mode is open, and only
        /// then are rows read and the command run.
        /// </summary>
        private static ChatToolResultData RunDrawingsTableCommand(ChatToolRequest request)
        {
            DrawingsTableCommand command;
            if (!TryParseDrawingsTableCommand(JsonObjectReader.GetString(request.Arguments, "command"), out command))
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    "[DRAWTOOL-005] Argument 'command' must be one of: "
                    + string.Join(", ", DrawingsTableCommands.Keys) + ".");
            }
            if (!DrawingsTableService.Current.IsOpen)
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    DrawingsTableNotOpenError);
            }
            List<int> rows = GetDrawingsTableRows(request.Arguments);
            // Blocks this handler until the async command finishes, through DispatcherTaskWaiter.
            // No cancellation is possible, since CancellationToken.None is passed.
            DrawingsCommandResult result = DispatcherTaskWaiter.Wait(
                DrawingsTableService.Current.RunCommandAsync(command, rows, null, CancellationToken.None, true));
            // Only four message codes count as failure. A result with another message completes
            // even if IsSuccessful is false, and the caller must read 'successful'. On failure,
            // the joined error lines are preferred over the message.
            if (IsDrawingsCommandFailure(result))
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId,
                    result.Errors.Count > 0
                        ? string.Join(Environment.NewLine, result.Errors.ToArray())
                        : result.Message);
            }
            return CreateCompletedResult(request, BuildDrawingsCommandResult(request, result));
        }

        /// <summary>
        /// Trims surrounding whitespace and treats null as empty, so " Export_PDF " matches
        /// export_pdf, while an empty value fails.
        /// </summary>
        internal static bool TryParseDrawingsTableCommand(string value, out DrawingsTableCommand command)
        {
            return DrawingsTableCommands.TryGetValue((value ?? "").Trim(), out command);
        }

        /// <summary>
        /// Returns null when 'rows' is absent or null, separately from a present but empty list;
        /// both are passed to RunCommandAsync as they are.
        /// </summary>
        internal static List<int> GetDrawingsTableRows(Dictionary<string, object> arguments)
        {
            return JsonObjectReader.HasValue(arguments, "rows")
                ? JsonObjectReader.GetIntList(arguments, "rows")
                : null;
        }

        /// <summary>
        /// Compares exact, case-sensitive codes that the drawings service puts into Message.
        /// </summary>
        private static bool IsDrawingsCommandFailure(DrawingsCommandResult result)
        {
            return result.Message == "not_open"
                || result.Message == "busy"
                || result.Message == "solidworks_unavailable"
                || result.Message == "failed";
        }

        /// <summary>
        /// The echoed command is the trimmed, lower-cased argument, so " Export_PDF " is reported
        /// as "export_pdf", matching the dictionary key.
        /// </summary>
        private static Dictionary<string, object> BuildDrawingsCommandResult(
            ChatToolRequest request, DrawingsCommandResult result)
        {
            return new Dictionary<string, object>
            {
                { "command", JsonObjectReader.GetString(request.Arguments, "command").Trim().ToLowerInvariant() },
                { "successful", result.IsSuccessful },
                { "processed_count", result.ProcessedCount },
                { "total_count", result.TotalCount },
                { "errors", result.Errors.Cast<object>().ToArray() },
                { "message", result.Message }
            };
        }

        #endregion
        #region Feature: Colors

        /// <summary>
        /// Uses Dictionary.Add rather than the indexer, so registering this name a second time
        /// would throw ArgumentException.
        /// </summary>
        private static void AddColorHandlers(Dictionary<string, ChatToolHandler> toolHandlers) {
            toolHandlers.Add("desktop_ralroto_resolve_ral_color", new ChatToolHandler(ResolveRalColor));
        }

        /// <summary>
        /// Accepts only 'code' and 'palette', each a string or null. Any other key or a non-string
        /// value throws ArgumentException. That exception and any InvalidOperationException, from
        /// these checks or from RalColorService.Resolve, become a failure prefixed with
        /// [RALCOLOR-001]; other exception types propagate.
        /// </summary>
        private static ChatToolResultData ResolveRalColor(ChatToolRequest request) {
            try {
                // Null arguments are swapped for an empty dictionary so the loop just skips, and
                // the call goes on to Resolve.
                foreach (KeyValuePair<string, object> argument in request.Arguments ?? new Dictionary<string, object>()) {
                    if (argument.Key != "code" && argument.Key != "palette")
                        throw new ArgumentException("Unknown RAL argument: " + argument.Key);
                    if (argument.Value != null && !(argument.Value is string))
                        throw new ArgumentException(argument.Key + " must be a string.");
                }
                return CreateCompletedResult(request, RalColorService.Resolve(
                    JsonObjectReader.GetString(request.Arguments, "code"),
                    JsonObjectReader.GetString(request.Arguments, "palette")));
            } catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException) {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, "[RALCOLOR-001] " + exception.Message);
            }
        }

        #endregion
    }
}
