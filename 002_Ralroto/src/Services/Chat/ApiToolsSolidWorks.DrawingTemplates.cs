/*
 * Turns drawing-table and drawing-template reports into nested snake_case dictionaries for the
 * chat tool result. It also decides whether a drawing-table or drawing-template tool call needs
 * user confirmation, and builds the text of that prompt. A context factory parses the arguments,
 * gets a folder access plan from fileSystemScope and a permission target from the permission
 * services, and returns a ChatToolExecutionContext carrying that state as ToolState. The matching
 * handler later reads that context, checks WasConfirmedByUser, and runs the edit service against
 * the running SolidWorks application. It grants the drawing permission only after a report comes
 * back, then serializes the report. The preliminary-drawing tools are registered here as well,
 * with their argument parsing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using global::SolidWorks.Interop.sldworks;
using global::SolidWorks.Interop.swconst;
using ralroto.Models.Chat;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Templates;

namespace ralroto.Services.Chat
{
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Flattens one table into a dictionary whose keys are the tool's JSON names. Columns are
        /// always listed. Rows come either as full detail or as hidden indices only, depending on
        /// includeCells. The table_format key appears only when a format exists. Each key is added
        /// once, because Dictionary.Add throws on a duplicate.
        /// </summary>
        private static Dictionary<string, object> BuildTableItem(
            DrawingTableInfo table, bool includeCells)
        {
            var item = new Dictionary<string, object>
            {
                { "sheet_name", table.SheetName },
                { "view_name", table.ViewName },
                { "name", table.Name },
                { "type", table.Type },
                { "title", table.Title },
                { "title_visible", table.TitleVisible },
                { "row_count", table.RowCount },
                { "column_count", table.ColumnCount },
                { "visible_row_count", table.VisibleRowCount },
                { "visible_column_count", table.VisibleColumnCount },
                { "header_count", table.HeaderCount },
                { "anchor_type", table.AnchorType },
                { "anchored", table.Anchored },
                { "visibility", table.Visibility },
                { "position_x_mm", table.PositionXMm },
                { "position_y_mm", table.PositionYMm },
                { "columns", BuildColumnList(table.Columns) }
            };
            // Runs after the initializer and adds exactly one of "rows" or "hidden_rows", never
            // both.
            AddRowPayload(item, table, includeCells);
            AddTableFormat(item, table);
            return item;
        }

        private static void AddRowPayload(
            Dictionary<string, object> item, DrawingTableInfo table, bool includeCells)
        {
            // Full detail carries cells, heights and formats for every row. The summary branch
            // keeps only the indices of hidden rows, so the caller still learns which rows are
            // invisible without the cell payload.
            if (includeCells)
            {
                item.Add("rows", BuildRowList(table.Rows));
                return;
            }

            // Example: rows with indices 0, 1, 2, 3, where rows 1 and 3 are hidden, produce
            // hidden_rows [1, 3]. When no row is hidden, the key is still present with an empty
            // array.
            var hiddenRows = new List<object>();
            foreach (var row in table.Rows)
            {
                if (row.Hidden)
                {
                    hiddenRows.Add(row.Index);
                }
            }
            item.Add("hidden_rows", hiddenRows.ToArray());
        }

        private static List<object> BuildColumnList(
            IEnumerable<DrawingTableColumnInfo> columns)
        {
            var list = new List<object>();
            foreach (var column in columns)
            {
                var item = new Dictionary<string, object>
                {
                    { "index", column.Index },
                    { "title", column.Title },
                    { "hidden", column.Hidden },
                    { "width_mm", column.WidthMm }
                };
                // The property key is left out entirely when the column has no property text.
                // Consumers must read an absent key as having no property.
                if (!string.IsNullOrEmpty(column.Property))
                {
                    item.Add("property", column.Property);
                }
                list.Add(item);
            }
            return list;
        }

        private static List<object> BuildRowList(
            IEnumerable<DrawingTableRowInfo> rows)
        {
            var list = new List<object>();
            foreach (var row in rows)
            {
                // A null Cells becomes an empty array, so every row item carries a "cells" list.
                var item = new Dictionary<string, object>
                {
                    { "index", row.Index },
                    { "hidden", row.Hidden },
                    { "height_mm", row.HeightMm },
                    { "cells", row.Cells ?? new string[0] }
                };
                // raw_cells is omitted only when null; an empty array is still included.
                if (row.RawCells != null)
                {
                    item.Add("raw_cells", row.RawCells);
                }
                // Appends cell_formats, one entry per element of row.CellFormats in the same
                // order, or nothing when that list is null.
                AddCellFormats(item, row);
                list.Add(item);
            }
            return list;
        }

        private static void AddTableFormat(
            Dictionary<string, object> item, DrawingTableInfo table)
        {
            // BuildTextFormat does not check for null itself, so callers guard before passing a
            // format.
            if (table.TableFormat == null)
            {
                return;
            }
            item.Add("table_format", BuildTextFormat(table.TableFormat));
        }

        private static void AddCellFormats(
            Dictionary<string, object> item, DrawingTableRowInfo row)
        {
            if (row.CellFormats == null)
            {
                return;
            }
            var list = new List<object>();
            foreach (var format in row.CellFormats)
            {
                list.Add(BuildTextFormat(format));
            }
            item.Add("cell_formats", list);
        }

        /// <summary>
        /// Copies the font height in both points and millimetres, along with the height_in_points
        /// flag, so the receiver can tell which unit the format uses.
        /// </summary>
        internal static Dictionary<string, object> BuildTextFormat(
            DrawingTableTextFormat format)
        {
            return new Dictionary<string, object>
            {
                { "font_name", format.FontName },
                { "font_height_pt", format.FontHeightPt },
                { "font_height_mm", format.FontHeightMm },
                { "height_in_points", format.HeightInPoints },
                { "bold", format.Bold },
                { "italic", format.Italic },
                { "underline", format.Underline },
                { "use_document_font", format.UseDocumentFont },
                { "vertical_justification", format.VerticalJustification },
                { "horizontal_justification", format.HorizontalJustification }
            };
        }

        /// <summary>
        /// Builds the confirmation decision for a drawing-table request that names a file. The save
        /// target is looked up only when the request saves the document. A failed access plan
        /// yields a ValidationError and never asks for confirmation. A successful plan asks when
        /// the plan itself needs folder confirmation, or when the drawing or its save target needs
        /// permission.
        /// </summary>
        private ChatToolExecutionContext CreateDrawingFileTableContext(
            ChatToolRequest request, DrawingTableRequest parsed)
        {
            ChatFolderAccessPlan plan = fileSystemScope.CreateFileAccessPlan(parsed.GetAccessPaths());
            ChatDrawingPermissionTarget target =
                drawingTablePermissionService.GetDrawingTarget(parsed.DrawingPath);
            ChatDrawingPermissionTarget saveTarget =
                GetDrawingTableSaveTarget(parsed, target);
            // Example: the plan succeeds without folder confirmation, and the action is a read.
            // isTemplateSave is false and IsDrawingTablePermissionRequired returns false, so no
            // confirmation is asked and the message is empty.
            bool isTemplateSave = plan.IsSuccessful && plan.RequiresConfirmation;
            bool isConfirmationRequired =
                plan.IsSuccessful && (isTemplateSave || IsDrawingTablePermissionRequired(
                    parsed, target, saveTarget));
            string operationMessage = GetDrawingFileOperationMessage(
                request, parsed, target, saveTarget);
            // The message is empty when no confirmation is needed. It is wrapped by
            // GetFolderAccessMessage when the plan itself needs folder confirmation, and is the
            // bare operation text otherwise.
            return new ChatToolExecutionContext
            {
                ToolState = plan,
                ValidationError = plan.ErrorMessage,
                HasConfirmationDecision = true,
                IsConfirmationRequired = isConfirmationRequired,
                ConfirmationMessage = !isConfirmationRequired
                    ? ""
                    : isTemplateSave
                        ? GetFolderAccessMessage(plan, operationMessage)
                        : operationMessage
            };
        }

        /// <summary>
        /// Returns null when the request does not save. IsPermissionRequired treats null as "no
        /// permission needed", and the outcome text uses the null to tell that nothing is written
        /// to disk.
        /// </summary>
        private ChatDrawingPermissionTarget GetDrawingTableSaveTarget(
            DrawingTableRequest parsed, ChatDrawingPermissionTarget target)
        {
            if (!parsed.SaveDocument)
            {
                return null;
            }
            return drawingTablePermissionService.GetSaveTarget(target);
        }

        private static bool IsDrawingTablePermissionRequired(
            DrawingTableRequest parsed, ChatDrawingPermissionTarget target,
            ChatDrawingPermissionTarget saveTarget)
        {
            // Read actions never need drawing permission, and SaveAsTemplate always does. Any
            // other action needs it when either the drawing or its save target requires it.
            if (parsed.IsReadAction)
            {
                return false;
            }
            if (parsed.Action == DrawingTableAction.SaveAsTemplate)
            {
                return true;
            }
            return IsPermissionRequired(target) || IsPermissionRequired(saveTarget);
        }

        private static bool IsPermissionRequired(ChatDrawingPermissionTarget target)
        {
            // A null target counts as not requiring permission, which lets callers pass the save
            // target unchecked.
            return target != null && target.IsPermissionRequired;
        }

        private static string GetDrawingFileOperationMessage(
            ChatToolRequest request, DrawingTableRequest parsed,
            ChatDrawingPermissionTarget target, ChatDrawingPermissionTarget saveTarget)
        {
            // Follows the same branch order as IsDrawingTablePermissionRequired, so the prompt
            // text matches the case that triggered it.
            if (parsed.IsReadAction)
            {
                return DrawingTableReadMessage;
            }
            if (parsed.Action == DrawingTableAction.SaveAsTemplate)
            {
                return GetDrawingTableTemplateSaveMessage(request, target);
            }
            return GetDrawingTableChangeMessage(target, saveTarget);
        }

        private static string GetDrawingTableChangeMessage(
            ChatDrawingPermissionTarget target, ChatDrawingPermissionTarget saveTarget)
        {
            // There are four cases. Neither target needs permission: empty text. Only saving needs
            // it: the save-only text. Only the drawing needs it: the question ends with "?". Both
            // need it: the question ends with " and save the file to disk?" and gains an extra
            // sentence about saving.
            bool needsSavePermission = IsPermissionRequired(saveTarget);
            if (!IsPermissionRequired(target))
            {
                // saveTarget is non-null here whenever needsSavePermission is true, because
                // IsPermissionRequired returns false for null.
                return needsSavePermission
                    ? GetDrawingTableSaveOnlyMessage(saveTarget) : "";
            }
            string savePart = needsSavePermission
                ? " and save the file to disk?" : "?";
            string saveSentence = needsSavePermission
                ? " Saving this drawing to disk is allowed for the current chat as well."
                : "";
            // The outcome line depends on saveTarget != null, that is, whether the request saves
            // at all. Whether save permission is still missing does not matter here.
            return "Allow the assistant to change drawing tables or save a table " +
                "template from " + target.DisplayName + savePart +
                Environment.NewLine +
                "This permission covers every table operation on this drawing in the " +
                "current chat." + saveSentence +
                Environment.NewLine + GetDrawingTableOutcomeMessage(saveTarget != null);
        }

        private static string GetDrawingTableSaveOnlyMessage(
            ChatDrawingPermissionTarget saveTarget)
        {
            // Only reached when the drawing is already allowed but saving is not, so the outcome
            // always describes an overwrite on disk.
            return "Allow the assistant to change drawing tables in " +
                saveTarget.DisplayName + " and save the file to disk?" +
                Environment.NewLine +
                "Changing this drawing is already allowed in the current chat; this " +
                "permission adds saving it to disk for the current chat." +
                Environment.NewLine + GetDrawingTableOutcomeMessage(true);
        }

        /// <summary>
        /// Describes what happens to the file: kept open and unsaved when the request does not
        /// save, overwritten on disk when it does.
        /// </summary>
        private static string GetDrawingTableOutcomeMessage(bool savesDocument)
        {
            if (!savesDocument)
            {
                return "Changes stay in the open document until you save it; a drawing " +
                    "opened only for this operation is closed without saving.";
            }
            return "The drawing file on disk will be overwritten after the change.";
        }

        /// <summary>
        /// A template update always asks for confirmation when the access plan succeeds, even when
        /// no folder access is needed. A failed plan only reports its ValidationError.
        /// </summary>
        private ChatToolExecutionContext CreateDrawingTableTemplateUpdateContext(
            DrawingTableRequest parsed)
        {
            ChatFolderAccessPlan plan = fileSystemScope.CreateFileAccessPlan(parsed.GetAccessPaths());
            string message = GetDrawingTableTemplateUpdateMessage(parsed);
            bool needsFolderAccess = plan.IsSuccessful && plan.RequiresConfirmation;
            return new ChatToolExecutionContext
            {
                ToolState = plan,
                ValidationError = plan.ErrorMessage,
                HasConfirmationDecision = true,
                IsConfirmationRequired = plan.IsSuccessful,
                ConfirmationMessage = needsFolderAccess
                    ? GetFolderAccessMessage(plan, message)
                    : message
            };
        }

        private static string GetDrawingTableTemplateUpdateMessage(
            DrawingTableRequest parsed)
        {
            // Chooses the backup sentence from the request's Backup flag, so the prompt states
            // whether a copy is made before the file is replaced.
            string backup = parsed.Backup
                ? "A backup copy is written to the '_backup' subfolder next to it first."
                : "No backup copy is made ('backup' is false).";
            return "Update the table template file in place?" + Environment.NewLine +
                parsed.TemplatePath + Environment.NewLine + backup +
                Environment.NewLine +
                "The existing template file will be replaced. The change is made in a " +
                "temporary hidden drawing; no drawing is changed or saved.";
        }

        /// <summary>
        /// Dereferences report.TemplateUpdate, so the report must carry an update result.
        /// template_saved is reported as true unconditionally, next to before and after summaries
        /// of the template.
        /// </summary>
        private static Dictionary<string, object> BuildTemplateUpdateResult(
            DrawingTableEditReport report, DrawingTableRequest request)
        {
            DrawingTableTemplateUpdateResult update = report.TemplateUpdate;
            var result = new Dictionary<string, object>
            {
                { "action", report.Action },
                { "template_path", request.TemplatePath },
                { "backup_path", update.BackupPath },
                { "template_saved", true },
                { "before", BuildTemplateSummary(update.Before) },
                { "after", BuildTemplateSummary(update.After) }
            };
            AddChangeSummary(result, report, request);
            return result;
        }

        /// <summary>
        /// row_heights_mm is boxed into a List&lt;object&gt; through ConvertAll, one element per
        /// height in order. TableFormat is passed to BuildTextFormat without a null check.
        /// </summary>
        internal static Dictionary<string, object> BuildTemplateSummary(
            DrawingTableTemplateSummary summary)
        {
            return new Dictionary<string, object>
            {
                { "row_count", summary.RowCount },
                { "column_count", summary.ColumnCount },
                { "cell_count", summary.CellCount },
                { "table_format", BuildTextFormat(summary.TableFormat) },
                { "use_document_font_count", summary.UseDocumentFontCount },
                { "fonts", BuildValueCounts(summary.Fonts, "font_name") },
                { "font_heights_pt", BuildValueCounts(summary.FontHeightsPt, "height_pt") },
                {
                    "row_heights_mm",
                    summary.RowHeightsMm.ConvertAll(delegate (double height) { return (object)height; })
                },
                { "vertical_justifications", BuildValueCounts(
                    summary.VerticalJustifications, "name") }
            };
        }

        /// <summary>
        /// Turns value/count pairs into small dictionaries. valueKey lets one helper label fonts as
        /// "font_name", heights as "height_pt" and justifications as "name". Example: a single pair
        /// ("Arial", 12) under "font_name" becomes [{font_name: "Arial", count: 12}].
        /// </summary>
        private static List<object> BuildValueCounts<T>(
            IEnumerable<DrawingTableTemplateValueCount<T>> counts, string valueKey)
        {
            var list = new List<object>();
            foreach (var count in counts)
            {
                list.Add(new Dictionary<string, object>
                {
                    { valueKey, count.Value },
                    { "count", count.Count }
                });
            }
            return list;
        }

        /// <summary>
        /// Each handler receives the ApiToolsSolidWorks instance as an argument, so the map can be
        /// filled by a static method. Add throws if the tool name is already registered.
        /// </summary>
        private static void RegisterDrawingTemplateTools(Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(DrawingTemplateTool,
                new ToolHandler(delegate (ApiToolsSolidWorks tools,
                    ChatToolRequest request, ChatToolExecutionContext context)
                {
                    return tools.ExecuteDrawingTemplate(request, context);
                }));
        }

        /// <summary>
        /// The factory builds the confirmation context before the handler runs. Its ToolState later
        /// reaches ExecuteDrawingTemplate through the context argument.
        /// </summary>
        private static void RegisterDrawingTemplateContexts(
            Dictionary<string, ContextFactory> factories)
        {
            factories.Add(DrawingTemplateTool,
                new ContextFactory(delegate (ApiToolsSolidWorks tools,
                    ChatToolRequest request)
                {
                    return tools.CreateDrawingTemplateContext(request);
                }));
        }

        /// <summary>
        /// Sorts a drawing-template request into three cases, checked in order. Any file, template
        /// or drafting-standard path, or a batch action, uses the file-access plan. A "list" action
        /// without such paths needs no confirmation. Everything else targets the active drawing. A
        /// parse failure returns only a ValidationError.
        /// </summary>
        private ChatToolExecutionContext CreateDrawingTemplateContext(ChatToolRequest request)
        {
            DrawingTemplateRequest parsed; string error;
            if (!DrawingTemplateRequest.TryCreate(request.Arguments, out parsed, out error))
            {
                return new ChatToolExecutionContext
                {
                    HasConfirmationDecision = true,
                    ValidationError = error
                };
            }
            // The path arguments are read and trimmed directly from the raw arguments, so a value
            // of whitespace only counts as absent.
            string filePath = JsonObjectReader.GetString(
                request.Arguments, TitleBlockFilePathArgument).Trim();
            string templatePath = JsonObjectReader.GetString(
                request.Arguments, "template_path").Trim();
            if (filePath.Length > 0 || templatePath.Length > 0 ||
                parsed.DraftingStandardPath.Length > 0 ||
                parsed.Action == DrawingTemplateAction.Batch)
            {
                return CreateTemplateFileContext(request, filePath, templatePath);
            }
            // This read path sets no ToolState, so ExecuteDrawingTemplate falls back to its own
            // target lookup.
            if (IsDrawingTemplateReadRequest(request))
            {
                return new ChatToolExecutionContext { HasConfirmationDecision = true };
            }
            return CreateActiveDrawingContext();
        }

        /// <summary>
        /// Stores the active-drawing target as ToolState. ExecuteDrawingTemplate then checks and
        /// grants the same drawing that the user confirmed, even if the active document changes in
        /// between.
        /// </summary>
        private ChatToolExecutionContext CreateActiveDrawingContext()
        {
            ChatDrawingPermissionTarget target =
                drawingTemplatePermissionService.GetActiveDrawingTarget();
            return new ChatToolExecutionContext
            {
                ToolState = target,
                HasConfirmationDecision = true,
                IsConfirmationRequired = target.IsPermissionRequired,
                ConfirmationMessage = target.IsPermissionRequired
                    ? GetDrawingTemplateConfirmationMessage(target)
                    : ""
            };
        }

        /// <summary>
        /// Re-parses the arguments and ignores the result, because the caller has already validated
        /// them. Confirmation is required when the plan succeeds and the request needs folder
        /// access, saves or runs a batch, or is not a read action.
        /// </summary>
        private ChatToolExecutionContext CreateTemplateFileContext(
            ChatToolRequest request, string filePath, string templatePath)
        {
            DrawingTemplateRequest parsed; string error;
            DrawingTemplateRequest.TryCreate(request.Arguments, out parsed, out error);
            ChatFolderAccessPlan plan = fileSystemScope.CreateFileAccessPlan(
                parsed.GetAccessPaths());
            bool isSave = IsDrawingTemplateSaveRequest(request) ||
                parsed.Action == DrawingTemplateAction.Batch;
            // Example: a list action on a file inside an already accessible folder, with
            // IsReadAction true. needsFolderAccess and isSave are both false, so no confirmation
            // is asked.
            bool needsFolderAccess = plan.IsSuccessful && plan.RequiresConfirmation;
            return new ChatToolExecutionContext
            {
                ToolState = plan,
                ValidationError = plan.ErrorMessage,
                HasConfirmationDecision = true,
                IsConfirmationRequired = plan.IsSuccessful &&
                    (needsFolderAccess || isSave || !parsed.IsReadAction),
                ConfirmationMessage = GetTemplateFileMessage(
                    plan, request, isSave, needsFolderAccess)
            };
        }

        private static string GetTemplateFileMessage(
            ChatFolderAccessPlan plan, ChatToolRequest request,
            bool isSave, bool needsFolderAccess)
        {
            // Save and batch requests get the write or batch text. A "list" request gets the read
            // text. Any other request is described as an edit in a retained session that does not
            // save the source file.
            string operation = isSave
                ? GetDrawingTemplateSaveMessage(request)
                : IsDrawingTemplateReadRequest(request)
                    ? "Read the drawing template."
                    : "Edit the drawing template in a retained session; the source file " +
                      "will not be saved automatically.";
            return needsFolderAccess ? GetFolderAccessMessage(plan, operation) : operation;
        }

        /// <summary>
        /// Only the exact, case-sensitive action "list", after trimming, counts as a read in this
        /// check.
        /// </summary>
        private static bool IsDrawingTemplateReadRequest(ChatToolRequest request)
        {
            string action = JsonObjectReader.GetString(request.Arguments, "action").Trim();
            return string.Equals(action, "list", StringComparison.Ordinal);
        }

        /// <summary>
        /// Only the exact, case-sensitive action "save", after trimming, matches here.
        /// </summary>
        private static bool IsDrawingTemplateSaveRequest(ChatToolRequest request)
        {
            string action = JsonObjectReader.GetString(request.Arguments, "action").Trim();
            return string.Equals(action, "save", StringComparison.Ordinal);
        }

        private static string GetDrawingTemplateConfirmationMessage(
            ChatDrawingPermissionTarget target)
        {
            return "Allow the assistant to change the sheet format and the sheet content " +
                "of " + target.DisplayName + "?" + Environment.NewLine +
                "This permission covers every drawing-template operation on this drawing " +
                "in the current chat." + Environment.NewLine +
                "Changes stay in the open document until you save it.";
        }

        private static string GetDrawingTemplateSaveMessage(ChatToolRequest request)
        {
            // A batch prompt lists every path from GetAccessPaths, one per line, under the
            // question.
            if (JsonObjectReader.GetString(request.Arguments, "action") == "batch")
            {
                DrawingTemplateRequest parsed; string error;
                DrawingTemplateRequest.TryCreate(request.Arguments, out parsed, out error);
                return "Run the drawing-template batch and save the requested outputs?" +
                    Environment.NewLine + string.Join(
                        Environment.NewLine, parsed.GetAccessPaths());
            }
            // template_path takes precedence; the title-block file path argument is used only when
            // template_path is empty after trimming.
            string path = JsonObjectReader.GetString(
                request.Arguments, "template_path").Trim();
            if (path.Length == 0)
            {
                path = JsonObjectReader.GetString(request.Arguments,
                    TitleBlockFilePathArgument).Trim();
            }
            // The overwrite flag only changes the wording; the prompt states whether an existing
            // file at the path is replaced.
            string overwrite = JsonObjectReader.GetBool(request.Arguments, "overwrite")
                ? "An existing file at this path will be replaced."
                : "An existing file at this path will not be replaced.";
            return "Write the drawing template file?" + Environment.NewLine + path +
                Environment.NewLine + overwrite;
        }

        /// <summary>
        /// Parses the request, resolves the target, and checks the confirmation outcome before
        /// touching SolidWorks. permissionError is reused as the out parameter of the edit service,
        /// so a null report returns that service's error. Grant runs only after a report is
        /// returned.
        /// </summary>
        private ChatToolResultData ExecuteDrawingTemplate(
            ChatToolRequest request, ChatToolExecutionContext context)
        {
            DrawingTemplateRequest parsed; string parseError;
            if (!DrawingTemplateRequest.TryCreate(request.Arguments, out parsed, out parseError))
            {
                return CreateFailedResult(request, parseError);
            }
            ChatDrawingPermissionTarget target = GetDrawingTemplateTarget(parsed, context);
            string permissionError;
            if (!IsDrawingTemplateAllowed(target, context, out permissionError))
            {
                return CreateFailedResult(request, permissionError);
            }
            DrawingTemplateEditReport report = drawingTemplateEditService.Execute(
                SolidWorksConnectionService.GetRunningApplication(), parsed, out permissionError);
            if (report == null)
            {
                return CreateFailedResult(request, permissionError);
            }
            drawingTemplatePermissionService.Grant(target);
            return CreateDrawingToolResult(request, BuildTemplateResult(report, parsed));
        }

        /// <summary>
        /// Read actions and file-based requests have no drawing target. Otherwise the target stored
        /// by the context factory is preferred, and the current active drawing is used only when no
        /// context target exists.
        /// </summary>
        private ChatDrawingPermissionTarget GetDrawingTemplateTarget(
            DrawingTemplateRequest templateRequest, ChatToolExecutionContext context)
        {
            if (templateRequest.IsReadAction || templateRequest.FilePath.Length > 0)
            {
                return null;
            }
            ChatDrawingPermissionTarget target =
                context == null ? null : context.ToolState as ChatDrawingPermissionTarget;
            return target ?? drawingTemplatePermissionService.GetActiveDrawingTarget();
        }

        /// <summary>
        /// The checks run in order. Explicit user confirmation allows the call. A context that
        /// required confirmation but did not receive it denies the call. Otherwise the call is
        /// allowed unless the target requires permission. Example: with a null context and an
        /// active drawing that needs permission, the call is denied.
        /// </summary>
        private static bool IsDrawingTemplateAllowed(
            ChatDrawingPermissionTarget target, ChatToolExecutionContext context,
            out string error)
        {
            error = "";
            if (context != null && context.WasConfirmedByUser)
            {
                return true;
            }
            if (context != null && context.IsConfirmationRequired)
            {
                error = GetDrawingTemplateDenial();
                return false;
            }
            if (target == null || !target.IsPermissionRequired)
            {
                return true;
            }
            error = GetDrawingTemplateDenial();
            return false;
        }

        private static string GetDrawingTemplateDenial()
        {
            return "[DRAWTPLTOOL-001] The user did not allow the requested " +
                "drawing-template operation.";
        }

        /// <summary>
        /// opened_temporarily is true only when the tool opened the document and no session is kept
        /// open afterwards.
        /// </summary>
        private static Dictionary<string, object> BuildTemplateResult(
            DrawingTemplateEditReport report, DrawingTemplateRequest request)
        {
            var result = new Dictionary<string, object>
            {
                { "action", report.Action },
                { "target", report.Target },
                { "document_name", report.DocumentName },
                { "document_path", report.DocumentPath },
                { "source_path", report.SourcePath },
                { "opened_temporarily",
                    report.WasOpenedByTool && !report.SessionOpen },
                { "session_open", report.SessionOpen },
                { "pending_changes", report.PendingChanges },
                { "sheet_name", report.SheetName },
                { "sheet_format", report.SheetFormatName },
                { "sheet_format_file", report.TemplateName },
                { "sheet_width_mm", report.SheetWidthMm },
                { "sheet_height_mm", report.SheetHeightMm }
            };
            // For a batch, each step report is serialized recursively with the sub-request at the
            // same index, so Steps must not outnumber Actions. completed is true only when every
            // action produced a step and no warnings were raised. Example: three actions with two
            // steps gives false.
            if (request.Action == DrawingTemplateAction.Batch)
            {
                var actions = new List<object>();
                for (int index = 0; index < report.Steps.Count; index++)
                {
                    actions.Add(BuildTemplateResult(report.Steps[index], request.Actions[index]));
                }
                result.Add("actions", actions);
                result.Add("completed", report.Steps.Count == request.Actions.Count &&
                    report.Warnings.Count == 0);
            }
            AddTemplateContent(result, report, request);
            AddTemplateChangeSummary(result, report, request);
            return result;
        }

        private static void AddTemplateContent(
            Dictionary<string, object> result, DrawingTemplateEditReport report,
            DrawingTemplateRequest request)
        {
            // Segments and notes are reported only for List and Get.
            if (request.Action != DrawingTemplateAction.List &&
                request.Action != DrawingTemplateAction.Get)
            {
                return;
            }
            result.Add("matched_count", report.MatchedCount);
            result.Add("segment_count", report.Segments.Count);
            result.Add("segments", BuildSegmentList(report.Segments));
            result.Add("note_count", report.Notes.Count);
            result.Add("notes", BuildNoteList(report.Notes));
            // truncated and limit are added only when the report was cut short, so their absence
            // means the full content was returned.
            if (!report.IsTruncated)
            {
                return;
            }
            result.Add("truncated", true);
            result.Add("limit", request.Limit);
        }

        private static void AddTemplateChangeSummary(
            Dictionary<string, object> result, DrawingTemplateEditReport report,
            DrawingTemplateRequest request)
        {
            // Warnings are added for any action, including reads.
            if (report.Warnings.Count > 0)
            {
                result.Add("warnings", report.Warnings.ToArray());
            }
            // Change fields appear only for actions other than List and Get. document_saved is
            // always false here, and the template save fields appear only for Save.
            if (request.Action == DrawingTemplateAction.List ||
                request.Action == DrawingTemplateAction.Get)
            {
                return;
            }
            result.Add("changed_count", report.ChangedCount);
            result.Add("document_saved", false);
            if (request.Action == DrawingTemplateAction.Save)
            {
                result.Add("template_saved", report.IsSaved);
                result.Add("template_path", report.SavedPath);
            }
        }

        private static List<object> BuildSegmentList(
            IEnumerable<DrawingTemplateSegmentInfo> segments)
        {
            var list = new List<object>();
            foreach (DrawingTemplateSegmentInfo segment in segments)
            {
                var item = new Dictionary<string, object>
                {
                    { "name", segment.Name },
                    { "type", segment.Type },
                    { "layer", segment.Layer },
                    { "construction", segment.Construction },
                    { "length_mm", segment.LengthMm }
                };
                AddSegmentGeometry(item, segment);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Each coordinate is added only when it has a value, so a segment item carries just the
        /// geometry its report filled in.
        /// </summary>
        private static void AddSegmentGeometry(
            Dictionary<string, object> item, DrawingTemplateSegmentInfo segment)
        {
            AddValue(item, "x1_mm", segment.X1Mm);
            AddValue(item, "y1_mm", segment.Y1Mm);
            AddValue(item, "x2_mm", segment.X2Mm);
            AddValue(item, "y2_mm", segment.Y2Mm);
            AddValue(item, "center_x_mm", segment.CenterXMm);
            AddValue(item, "center_y_mm", segment.CenterYMm);
            AddValue(item, "radius_mm", segment.RadiusMm);
        }

        private static void AddValue(
            Dictionary<string, object> item, string key, double? value)
        {
            if (!value.HasValue)
            {
                return;
            }
            item.Add(key, value.Value);
        }

        private static List<object> BuildNoteList(
            IEnumerable<DrawingTemplateNoteInfo> notes)
        {
            var list = new List<object>();
            foreach (DrawingTemplateNoteInfo note in notes)
            {
                var item = new Dictionary<string, object>
                {
                    { "note_id", note.NoteId },
                    { "name", note.Name },
                    { "text", note.Text },
                    { "layer", note.Layer },
                    { "x_mm", note.XMm },
                    { "y_mm", note.YMm },
                    { "height_mm", note.HeightMm },
                    { "width_mm", note.WidthMm },
                    { "word_wrap", note.WordWrap },
                    { "angle_deg", note.AngleDegrees },
                    { "font", note.FontName },
                    { "bold", note.Bold },
                    { "italic", note.Italic },
                    { "lock_position", note.LockPosition }
                };
                // note.LinkedText is dereferenced, so it must not be null. The key appears only
                // when the text is non-empty.
                if (note.LinkedText.Length > 0)
                {
                    item.Add("linked_text", note.LinkedText);
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Only the candidates tool is wrapped with RequireEmptyArguments. Its method repeats the
        /// empty-argument check before doing any work.
        /// </summary>
        private static void RegisterDrawingTools(Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(GetPreliminaryDrawingCandidatesTool,
                RequireEmptyArguments(new ToolHandler(delegate (
                    ApiToolsSolidWorks tools, ChatToolRequest request,
                    ChatToolExecutionContext context)
                {
                    return tools.GetPreliminaryDrawingCandidates(request);
                })));
            handlers.Add(CreatePreliminaryDrawingsTool,
                new ToolHandler(delegate (ApiToolsSolidWorks tools,
                    ChatToolRequest request, ChatToolExecutionContext context)
                {
                    return tools.CreatePreliminaryDrawings(request);
                }));
            handlers.Add(OpenDrawingsTool,
                new ToolHandler(delegate (ApiToolsSolidWorks tools,
                    ChatToolRequest request, ChatToolExecutionContext context)
                {
                    return tools.OpenDrawings(request);
                }));
        }

        /// <summary>
        /// Only the create and open tools get context factories here; the candidates tool has none
        /// in this map.
        /// </summary>
        private static void RegisterDrawingContexts(
            Dictionary<string, ContextFactory> factories)
        {
            factories.Add(CreatePreliminaryDrawingsTool,
                new ContextFactory(delegate (
                    ApiToolsSolidWorks tools, ChatToolRequest request)
                {
                    return tools.CreateDrawingConfirmationContext(request);
                }));
            factories.Add(OpenDrawingsTool,
                new ContextFactory(delegate (
                    ApiToolsSolidWorks tools, ChatToolRequest request)
                {
                    return tools.CreateOpenDrawingsContext(request);
                }));
        }

        private ChatToolResultData GetPreliminaryDrawingCandidates(
            ChatToolRequest request)
        {
            // Rejects any argument before connecting to SolidWorks. A null report from the service
            // returns the error it set.
            if (!HasEmptyArguments(request))
            {
                return CreateFailedResult(request, "Tool arguments are not allowed.");
            }
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            string error;
            DrawingCandidateReport report = drawingCandidateService.GetFromActiveAssembly(
                application, out error);
            if (report != null)
            {
                return CreateDrawingToolResult(request,
                    ApiToolsRALROTO.BuildDrawingCandidates(report));
            }
            return CreateFailedResult(request, error);
        }

        private ChatToolResultData CreatePreliminaryDrawings(ChatToolRequest request)
        {
            List<PreliminaryDrawingRequest> requests;
            // An empty error string means every model entry parsed, and only then is the batch
            // passed to the creation service.
            string error = TryReadDrawingRequests(request.Arguments, out requests);
            if (error.Length > 0)
            {
                return CreateFailedResult(request, error);
            }
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            PreliminaryDrawingBatchResult value = drawingCreationService.Create(
                application, requests, drawingSettingsService.GetSettings(), true);
            return CreateDrawingToolResult(request, BuildCreationResult(value));
        }

        /// <summary>
        /// Stops at the first invalid entry and returns its error, leaving requests with only the
        /// entries before it. An empty or missing "models" list yields the "at least one drawing
        /// plan" error. Success returns "".
        /// </summary>
        private static string TryReadDrawingRequests(
            Dictionary<string, object> arguments,
            out List<PreliminaryDrawingRequest> requests)
        {
            requests = new List<PreliminaryDrawingRequest>();
            foreach (Dictionary<string, object> item
                in JsonObjectReader.GetObjectList(arguments, "models"))
            {
                PreliminaryDrawingRequest value;
                string error = TryReadDrawingRequest(item, out value);
                if (error.Length > 0)
                {
                    return error;
                }
                requests.Add(value);
            }
            return requests.Count == 0
                ? "Argument 'models' must contain at least one drawing plan."
                : "";
        }

        private static string TryReadDrawingRequest(
            Dictionary<string, object> item, out PreliminaryDrawingRequest request)
        {
            // The request object is built before any validation, so the out value is never null,
            // even when an error is returned.
            request = new PreliminaryDrawingRequest
            {
                ModelPath = JsonObjectReader.GetString(item, "model_path"),
                RotationDegrees = JsonObjectReader.GetInt(item, "rotation_degrees"),
                IncludeProjectedLeft = JsonObjectReader.GetBool(item, "projected_left"),
                IncludeProjectedDown = JsonObjectReader.GetBool(item, "projected_down")
            };
            // The checks run in order: an absolute, supported model path first, then a valid
            // rotation. The remaining options are left to SetDrawingOptions, whose error text, or
            // "", becomes the result.
            if (!DrawingCreationSettingsService.IsAbsolutePath(request.ModelPath) ||
                !DrawingCreationSettingsService.IsSupportedModelPath(request.ModelPath))
            {
                return "Argument 'model_path' must be an absolute SolidWorks model path.";
            }
            if (!IsValidRotation(request.RotationDegrees))
            {
                return "Argument 'rotation_degrees' must be 0, 90, 180, or 270.";
            }
            return SetDrawingOptions(item, request);
        }
    }
}
