/*
 * Runs chat tool calls against a running SolidWorks session: rebuilding the active document,
 * saving it as a document template, creating blank parts, assemblies and drawings, reading drawing
 * content, and working with drawing tables. Tools that need consent work in two steps. A context
 * factory first builds a ChatToolExecutionContext that holds a plan or permission target in
 * ToolState and says whether the user must confirm. The executing method then reuses that state,
 * or rebuilds it when it is absent, and checks the confirmation before doing any work. Results are
 * flattened into nested dictionaries and lists keyed by snake_case names and returned as tool
 * output. Drawing-table permissions granted after successful edits last until
 * ClearConversationState resets them, together with template and macro state.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.Chat;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Preferences;
using ralroto.Services.SolidWorks.Tables;
using ralroto.Services.SolidWorks.Templates;

namespace ralroto.Services.Chat
{
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Status is derived only from the rebuild service's error list, and document_saved is
        /// reported false because nothing here saves. When no SolidWorks instance is found,
        /// activeDoc is null and the rebuild service decides what to report for it. Only COM and
        /// cast failures are turned into a failed result; any other exception reaches the caller.
        /// </summary>
        private static ChatToolResultData RebuildActiveDocument(ChatToolRequest request)
        {
            try
            {
                SldWorks application = SolidWorksConnectionService.GetRunningApplication();
                // The "as" cast yields null instead of throwing when ActiveDoc is not a ModelDoc2,
                // so that case also ends up in the rebuild service as a null document.
                ModelDoc2 activeDoc = application != null ? application.ActiveDoc as ModelDoc2 : null;
                SolidWorksDocumentRebuildResult result = SolidWorksDocumentRebuildService.Rebuild(activeDoc);
                ChatToolResultData resultData = new ChatToolResultData
                {
                    RequestId = request.RequestId,
                    ToolCallId = request.ToolCallId
                };
                // For example, two errors produce status "failed" and an error message of both
                // texts joined by a newline, while the Result dictionary is still filled so the
                // caller sees how far the rebuild got.
                resultData.Status = result.Errors.Count == 0 ? "completed" : "failed";
                resultData.Result = new Dictionary<string, object>
                {
                    { "document_title", result.DocumentTitle },
                    { "document_path", result.DocumentPath },
                    { "rebuilt", result.Rebuilt },
                    { "graphics_redrawn", result.GraphicsRedrawn },
                    { "document_saved", false }
                };
                resultData.Error = result.Errors.Count == 0 ? null : new Dictionary<string, object>
                {
                    { "message", string.Join(Environment.NewLine, result.Errors) }
                };
                return resultData;
            }
            catch (Exception ex)
            when (ex is COMException || ex is InvalidCastException)
            {
                return CreateFailedResult(request, "[SWREBUILD-004] Unable to access the active SolidWorks document: " + ex.Message);
            }
        }

        /// <summary>
        /// The plan is resolved before the user is asked, so the prompt shows the exact target
        /// path. A plan that failed requires no confirmation; SaveDocumentTemplate then reports
        /// plan.ErrorMessage without prompting. The plan rides in ToolState so that the path saved
        /// is the one the user approved.
        /// </summary>
        private ChatToolExecutionContext CreateDocumentTemplateContext(ChatToolRequest request)
        {
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            DocumentTemplateSavePlan plan = documentTemplateService.CreatePlan(application, ReadTemplateRequest(request));
            return new ChatToolExecutionContext
            {
                ToolState = plan,
                HasConfirmationDecision = true,
                IsConfirmationRequired = plan.IsSuccessful,
                ConfirmationMessage = plan.IsSuccessful ? GetTemplateMessage(plan) : ""
            };
        }

        /// <summary>
        /// For an existing file the prompt has four lines: the question, the template path, the
        /// replacement warning and the note that the document stays open. For a new file the
        /// replacement line is empty and the prompt has three lines.
        /// </summary>
        private static string GetTemplateMessage(DocumentTemplateSavePlan plan)
        {
            string replacement = plan.IsExistingFile
                ? Environment.NewLine + "The existing template file will be replaced."
                : "";
            return "Save the active " + plan.DocumentType + " \"" + plan.DocumentTitle + "\" as a SolidWorks document template?" +
                Environment.NewLine + plan.TemplatePath + replacement + Environment.NewLine +
                "Your document stays open and unchanged.";
        }

        /// <summary>
        /// Only file_name, folder_path and overwrite are read from the arguments. How missing keys
        /// are turned into values is decided by JsonObjectReader.
        /// </summary>
        private static DocumentTemplateSaveRequest ReadTemplateRequest(ChatToolRequest request)
        {
            return new DocumentTemplateSaveRequest
            {
                FileName = JsonObjectReader.GetString(request.Arguments, "file_name"),
                FolderPath = JsonObjectReader.GetString(request.Arguments, "folder_path"),
                IsOverwriteAllowed = JsonObjectReader.GetBool(request.Arguments, "overwrite")
            };
        }

        /// <summary>
        /// Plan validity is checked before confirmation, so an invalid plan reports its own error
        /// even if the user never answered. A null context counts as not confirmed. The template
        /// service returns an empty string on success and an error text otherwise; that text is
        /// passed through unchanged.
        /// </summary>
        private ChatToolResultData SaveDocumentTemplate(
            ChatToolRequest request,
            ChatToolExecutionContext context)
        {
            DocumentTemplateSavePlan plan = GetTemplatePlan(request, context);
            if (!plan.IsSuccessful)
            {
                return CreateFailedResult(request, plan.ErrorMessage);
            }

            if (context == null || !context.WasConfirmedByUser)
            {
                return CreateFailedResult(request, "[DOCTPL-011] The user did not allow saving the template.");
            }

            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            string error = documentTemplateService.Save(application, plan);
            return error.Length == 0
                ? CreateTemplateResult(request, plan)
                : CreateFailedResult(request, error);
        }

        /// <summary>
        /// The plan stored by CreateDocumentTemplateContext is preferred. A fresh plan is created
        /// against the current SolidWorks state only when the context is null or its ToolState
        /// holds something other than a DocumentTemplateSavePlan.
        /// </summary>
        private DocumentTemplateSavePlan GetTemplatePlan(
            ChatToolRequest request,
            ChatToolExecutionContext context)
        {
            DocumentTemplateSavePlan plan = context == null ? null : context.ToolState as DocumentTemplateSavePlan;
            return plan ?? documentTemplateService.CreatePlan(SolidWorksConnectionService.GetRunningApplication(), ReadTemplateRequest(request));
        }

        private static ChatToolResultData CreateTemplateResult(
            ChatToolRequest request,
            DocumentTemplateSavePlan plan)
        {
            // replaced mirrors IsExistingFile from the plan, meaning a file existed at planning
            // time; default_template_setting names the preference key matching the document type.
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = new Dictionary<string, object>
                {
                    { "saved", true },
                    { "document_type", plan.DocumentType },
                    { "document_title", plan.DocumentTitle },
                    { "template_path", plan.TemplatePath },
                    { "replaced", plan.IsExistingFile },
                    { "default_template_setting", GetDefaultTemplateKey(plan.DocumentType) }
                },
                Error = null
            };
        }

        /// <summary>
        /// Any document type other than "part" or "assembly", including null, maps to the drawing
        /// template key.
        /// </summary>
        private static string GetDefaultTemplateKey(string documentType)
        {
            if (documentType == "part") return "default_part_template";
            if (documentType == "assembly") return "default_assembly_template";
            return "default_drawing_template";
        }

        /// <summary>
        /// The three create tools differ only in the creation delegate and the type label used in
        /// results and error messages.
        /// </summary>
        private ChatToolResultData CreateAssembly(ChatToolRequest request)
        {
            return CreateDocument(request, documentCreationService.CreateAssembly, "assembly");
        }

        private ChatToolResultData CreatePart(ChatToolRequest request)
        {
            return CreateDocument(request, documentCreationService.CreatePart, "part");
        }

        private ChatToolResultData CreateDrawing(ChatToolRequest request)
        {
            return CreateDocument(request, documentCreationService.CreateDrawing, "drawing");
        }

        /// <summary>
        /// SolidWorks is obtained through the running object table with Marshal.GetActiveObject,
        /// not through SolidWorksConnectionService. When no instance is registered, that call
        /// throws a COMException, which surfaces as "Unable to create a SolidWorks &lt;type&gt;."
        /// An InvalidOperationException from the creation service passes its own message through. A
        /// cast failure is reported as a connection problem.
        /// </summary>
        private static ChatToolResultData CreateDocument(
            ChatToolRequest request,
            Func<SldWorks, ModelDoc2> createDocument,
            string documentType)
        {
            // Requests that fail the HasEmptyArguments check are rejected before SolidWorks is
            // touched.
            if (!HasEmptyArguments(request)) return CreateFailedResult(request, "Tool arguments are not allowed.");
            try
            {
                SldWorks application = (SldWorks)Marshal.GetActiveObject("SldWorks.Application");
                ModelDoc2 document = createDocument(application);
                return CreateDocumentResult(request, document, documentType);
            }
            catch (InvalidOperationException ex)
            {
                return CreateFailedResult(request, ex.Message);
            }
            catch (COMException)
            {
                return CreateFailedResult(request, "Unable to create a SolidWorks " + documentType + ".");
            }
            catch (InvalidCastException)
            {
                return CreateFailedResult(request, "Unable to connect to SolidWorks.");
            }
        }

        private static ChatToolResultData CreateDocumentResult(
            ChatToolRequest request,
            ModelDoc2 document,
            string documentType)
        {
            // is_active_document is reported true and saved false without querying SolidWorks; the
            // title is the only value read from the new document.
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = new Dictionary<string, object>
                {
                    { "created", true },
                    { "document_type", documentType },
                    { "document_title", Convert.ToString(document.GetTitle()) ?? "" },
                    { "is_active_document", true },
                    { "saved", false }
                },
                Error = null
            };
        }

        /// <summary>
        /// The handler is keyed by ReadDrawingTool, the same key used by
        /// RegisterDrawingContentContexts, so the context built for a request is handed to its
        /// handler. Dictionary.Add throws on a duplicate key, so each registration may run only
        /// once per dictionary.
        /// </summary>
        private static void RegisterDrawingContentTools(Dictionary<string, ApiToolsSolidWorks.ToolHandler> handlers)
        {
            handlers.Add(
                ReadDrawingTool,
                (tools, request, context) => tools.ReadDrawing(request));
        }

        private static void RegisterDrawingContentContexts(Dictionary<string, ApiToolsSolidWorks.ContextFactory> factories)
        {
            factories.Add(
                ReadDrawingTool,
                (tools, request) => tools.CreateReadDrawingContext(request));
        }

        /// <summary>
        /// An empty or relative drawing_path gets a plain context with no file-access plan;
        /// ReadDrawing's own argument validation then reports the problem. A rooted path is checked
        /// against fileSystemScope, and the prompt warns that the content goes to the AI.
        /// </summary>
        private ChatToolExecutionContext CreateReadDrawingContext(ChatToolRequest request)
        {
            string drawingPath = JsonObjectReader.GetString(request.Arguments, "drawing_path").Trim();
            if (drawingPath.Length == 0 || !Path.IsPathRooted(drawingPath))
            {
                return new ChatToolExecutionContext();
            }

            return CreateFolderAccessContext(
                fileSystemScope.CreateFileAccessPlan(new[] { drawingPath }),
                "The drawing content will be read and sent to AI.");
        }

        /// <summary>
        /// Arguments are parsed again here rather than taken from the context. The read service
        /// signals failure by returning a null report and setting error, which becomes the failed
        /// result.
        /// </summary>
        private ChatToolResultData ReadDrawing(ChatToolRequest request)
        {
            DrawingContentRequest contentRequest;
            string error;
            if (!DrawingContentRequest.TryCreate(request.Arguments, out contentRequest, out error))
            {
                return CreateFailedResult(request, error);
            }

            DrawingContentReport report = drawingContentReadService.Read(
                SolidWorksConnectionService.GetRunningApplication(),
                contentRequest,
                out error);
            return report == null
                ? CreateFailedResult(request, error)
                : CreateDrawingToolResult(request, BuildContentResult(report, contentRequest));
        }

        /// <summary>
        /// The common fields are written first and AddActionResult then adds the keys for the
        /// requested action. warnings appears only when at least one warning exists, so an absent
        /// key means none.
        /// </summary>
        private static Dictionary<string, object> BuildContentResult(
            DrawingContentReport report,
            DrawingContentRequest contentRequest)
        {
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "action", DrawingContentRequest.GetActionName(contentRequest.Action) },
                { "drawing_path", report.DrawingPath },
                { "drawing_name", report.DrawingName },
                { "active_sheet", report.ActiveSheetName },
                { "opened_temporarily", report.WasOpenedByTool },
                { "matched_count", report.MatchedCount },
                { "returned_count", GetReturnedCount(report, contentRequest) },
                { "truncated", report.IsTruncated },
                { "limit", contentRequest.Limit }
            };
            AddActionResult(result, report, contentRequest);
            if (report.Warnings.Count > 0)
            {
                result.Add("warnings", report.Warnings.ToArray());
            }

            return result;
        }

        /// <summary>
        /// For example, a Fonts request with FontName "" returns the number of distinct fonts; with
        /// FontName "Arial" it returns the count of matching font items. Any action other than
        /// Tables, Annotations and Fonts falls back to the sheet count.
        /// </summary>
        private static int GetReturnedCount(
            DrawingContentReport report,
            DrawingContentRequest contentRequest)
        {
            if (contentRequest.Action == DrawingContentAction.Tables) return report.Tables.Count;
            if (contentRequest.Action == DrawingContentAction.Annotations) return report.Annotations.Count;
            if (contentRequest.Action == DrawingContentAction.Fonts)
            {
                return contentRequest.FontName.Length == 0 ? report.Fonts.Count : report.FontItems.Count;
            }

            return report.Sheets.Count;
        }

        /// <summary>
        /// Exactly one branch runs. Top-level tables include their cells, while tables nested under
        /// sheets are listed without cells through BuildSheets.
        /// </summary>
        private static void AddActionResult(
            Dictionary<string, object> result,
            DrawingContentReport report,
            DrawingContentRequest contentRequest)
        {
            if (contentRequest.Action == DrawingContentAction.Tables)
            {
                result.Add("table_count", report.Tables.Count);
                result.Add("tables", BuildTables(report.Tables, true));
            }
            else if (contentRequest.Action == DrawingContentAction.Annotations)
            {
                result.Add("annotation_count", report.Annotations.Count);
                result.Add("annotations", BuildAnnotations(report.Annotations));
            }
            else if (contentRequest.Action == DrawingContentAction.Fonts)
            {
                AddFontsResult(result, report, contentRequest);
            }
            else
            {
                result.Add("sheet_count", report.Sheets.Count);
                result.Add("sheets", BuildSheets(report.Sheets));
            }
        }

        /// <summary>
        /// Each sheet lists its views and a cell-less table summary; view_count and table_count
        /// come from those same collections.
        /// </summary>
        private static List<object> BuildSheets(IEnumerable<DrawingSheetContent> sheets)
        {
            List<object> items = new List<object>();
            foreach (DrawingSheetContent item in sheets)
            {
                items.Add(new Dictionary<string, object>
                {
                    { "name", item.Name },
                    { "paper_size", item.PaperSize },
                    { "width_mm", item.WidthMm },
                    { "height_mm", item.HeightMm },
                    { "scale", item.Scale },
                    { "projection_angle", item.ProjectionAngle },
                    { "sheet_format", item.SheetFormatName },
                    { "template", item.TemplateName },
                    { "view_count", item.Views.Count },
                    { "table_count", item.Tables.Count },
                    { "annotation_count", item.AnnotationCount },
                    { "element_counts", item.ElementCounts },
                    { "views", BuildViews(item.Views) },
                    { "tables", BuildTables(item.Tables, false) }
                });
            }

            return items;
        }

        /// <summary>
        /// Each view becomes a flat dictionary of scalars; annotation_count and table_count are
        /// copied counts, not nested lists.
        /// </summary>
        private static List<object> BuildViews(IEnumerable<DrawingViewContent> views)
        {
            List<object> items = new List<object>();
            foreach (DrawingViewContent item in views)
            {
                items.Add(new Dictionary<string, object>
                {
                    { "name", item.Name },
                    { "type", item.Type },
                    { "is_sheet", item.IsSheet },
                    { "model_path", item.ModelPath },
                    { "configuration", item.Configuration },
                    { "scale", item.Scale },
                    { "position_x_mm", item.PositionXMm },
                    { "position_y_mm", item.PositionYMm },
                    { "annotation_count", item.AnnotationCount },
                    { "table_count", item.TableCount }
                });
            }

            return items;
        }

        /// <summary>
        /// withCells adds rows and raw_rows to each table's metadata dictionary from BuildTable.
        /// </summary>
        private static List<object> BuildTables(IEnumerable<DrawingTableContent> tables, bool withCells)
        {
            List<object> items = new List<object>();
            foreach (DrawingTableContent item in tables)
            {
                Dictionary<string, object> content = BuildTable(item);
                if (withCells) AddTableCells(content, item);
                items.Add(content);
            }

            return items;
        }

        /// <summary>
        /// column_titles is copied to an array so the result holds a snapshot rather than the
        /// report's list.
        /// </summary>
        private static Dictionary<string, object> BuildTable(DrawingTableContent table)
        {
            return new Dictionary<string, object>
            {
                { "sheet_name", table.SheetName },
                { "view_name", table.ViewName },
                { "name", table.Name },
                { "type", table.Type },
                { "title", table.Title },
                { "row_count", table.RowCount },
                { "column_count", table.ColumnCount },
                { "header_count", table.HeaderCount },
                { "column_titles", table.ColumnTitles.ToArray() }
            };
        }

        /// <summary>
        /// rows is always emitted, even when it is empty. raw_rows is added only when non-empty, so
        /// its absence means no raw data was captured.
        /// </summary>
        private static void AddTableCells(Dictionary<string, object> item, DrawingTableContent table)
        {
            item.Add("rows", table.Rows.ToArray());
            if (table.RawRows.Count > 0)
            {
                item.Add("raw_rows", table.RawRows.ToArray());
            }
        }

        /// <summary>
        /// Order follows the report's annotation sequence; no filtering or sorting happens here.
        /// </summary>
        private static List<object> BuildAnnotations(IEnumerable<DrawingAnnotationContent> annotations)
        {
            List<object> items = new List<object>();
            foreach (DrawingAnnotationContent item in annotations) items.Add(BuildAnnotation(item));
            return items;
        }

        /// <summary>
        /// The base keys are always present; the optional detail keys are added afterward by
        /// AddAnnotationDetails.
        /// </summary>
        private static Dictionary<string, object> BuildAnnotation(DrawingAnnotationContent annotation)
        {
            Dictionary<string, object> item = new Dictionary<string, object>
            {
                { "sheet_name", annotation.SheetName },
                { "view_name", annotation.ViewName },
                { "type", annotation.Type },
                { "name", annotation.Name },
                { "text", annotation.Text },
                { "position_x_mm", annotation.PositionXMm },
                { "position_y_mm", annotation.PositionYMm }
            };
            AddAnnotationDetails(item, annotation);
            return item;
        }

        /// <summary>
        /// Optional keys are left out instead of being written with blank values: an empty linked
        /// text or dimension name, or a null value, adds nothing.
        /// </summary>
        private static void AddAnnotationDetails(
            Dictionary<string, object> item,
            DrawingAnnotationContent annotation)
        {
            if (annotation.LinkedText.Length > 0) item.Add("linked_text", annotation.LinkedText);
            if (annotation.DimensionName.Length > 0) item.Add("dimension_name", annotation.DimensionName);
            if (annotation.Value.HasValue) item.Add("value", annotation.Value.Value);
        }

        /// <summary>
        /// items is added only when a font name filter was given, matching GetReturnedCount, which
        /// counts FontItems in exactly that case.
        /// </summary>
        private static void AddFontsResult(
            Dictionary<string, object> result,
            DrawingContentReport report,
            DrawingContentRequest contentRequest)
        {
            result.Add("font_count", report.Fonts.Count);
            result.Add("fonts", BuildFonts(report.Fonts));
            result.Add("document_fonts", BuildDocumentFonts(report.DocumentFonts));
            if (contentRequest.FontName.Length > 0) result.Add("items", BuildFontItems(report.FontItems));
        }

        /// <summary>
        /// installed, usage_count and use_document_font_count are copied as the read service
        /// computed them; each font's sources are broken down by type.
        /// </summary>
        private static List<object> BuildFonts(IEnumerable<DrawingFontUsage> fonts)
        {
            List<object> items = new List<object>();
            foreach (DrawingFontUsage item in fonts)
            {
                items.Add(new Dictionary<string, object>
                {
                    { "font_name", item.FontName },
                    { "installed", item.Installed },
                    { "usage_count", item.UsageCount },
                    { "use_document_font_count", item.UseDocumentFontCount },
                    { "sources", BuildFontSources(item.Sources) }
                });
            }

            return items;
        }

        private static List<object> BuildFontSources(IEnumerable<DrawingFontSource> sources)
        {
            List<object> items = new List<object>();
            foreach (DrawingFontSource item in sources)
            {
                items.Add(new Dictionary<string, object>
                {
                    { "type", item.Type },
                    { "count", item.Count },
                    { "use_document_font_count", item.UseDocumentFontCount }
                });
            }

            return items;
        }

        /// <summary>
        /// The converter's key/value pairs are merged flat next to setting. Dictionary.Add throws
        /// if the converter yields a "setting" key or the same key twice.
        /// </summary>
        private static List<object> BuildDocumentFonts(IEnumerable<DrawingDocumentFont> fonts)
        {
            List<object> items = new List<object>();
            foreach (DrawingDocumentFont item in fonts)
            {
                Dictionary<string, object> content = new Dictionary<string, object>
                {
                    { "setting", item.Setting }
                };
                foreach (KeyValuePair<string, object> pair in SolidWorksPreferenceValueConverter.GetFontValue(item.Format))
                {
                    content.Add(pair.Key, pair.Value);
                }

                items.Add(content);
            }

            return items;
        }

        /// <summary>
        /// Each item carries its location (sheet, view) and text; table-cell coordinates are added
        /// only for items that come from a table.
        /// </summary>
        private static List<object> BuildFontItems(IEnumerable<DrawingFontItem> fontItems)
        {
            List<object> items = new List<object>();
            foreach (DrawingFontItem item in fontItems)
            {
                Dictionary<string, object> content = new Dictionary<string, object>
                {
                    { "sheet_name", item.SheetName },
                    { "view_name", item.ViewName },
                    { "type", item.Type },
                    { "name", item.Name },
                    { "text", item.Text }
                };
                AddTableCellDetails(content, item);
                items.Add(content);
            }

            return items;
        }

        /// <summary>
        /// table_name is added when non-empty, but row and column are added only as a pair. For
        /// example, Row 3 with Column null adds neither.
        /// </summary>
        private static void AddTableCellDetails(
            Dictionary<string, object> item,
            DrawingFontItem fontItem)
        {
            if (fontItem.TableName.Length > 0) item.Add("table_name", fontItem.TableName);
            if (!fontItem.Row.HasValue || !fontItem.Column.HasValue) return;

            item.Add("row", fontItem.Row.Value);
            item.Add("column", fontItem.Column.Value);
        }

        /// <summary>
        /// Resets the per-conversation state held by the table permission, template permission and
        /// template edit services, plus the macro permission.
        /// </summary>
        public void ClearConversationState()
        {
            this.drawingTablePermissionService.Clear();
            this.drawingTemplatePermissionService.Clear();
            this.drawingTemplateEditService.ClearConversationState();
            this.ClearMacroPermission();
        }

        /// <summary>
        /// The drawing table handler receives the context built by CreateDrawingTableContext, which
        /// is registered under the same DrawingTableTool key.
        /// </summary>
        private static void RegisterDrawingTableTools(Dictionary<string, ApiToolsSolidWorks.ToolHandler> handlers)
        {
            handlers.Add(
                DrawingTableTool,
                (tools, request, context) => tools.ExecuteDrawingTable(request, context));
        }

        private static void RegisterDrawingTableContexts(Dictionary<string, ApiToolsSolidWorks.ContextFactory> factories)
        {
            factories.Add(
                DrawingTableTool,
                (tools, request) => tools.CreateDrawingTableContext(request));
        }

        /// <summary>
        /// The order of the checks matters. A parse failure becomes a ValidationError. Any request
        /// with a drawing path goes to the file-based context before its action is looked at.
        /// UpdateTemplate, read actions and SaveAsTemplate each take their own path. Only the
        /// remaining edit actions reach the active-drawing permission check.
        /// </summary>
        private ChatToolExecutionContext CreateDrawingTableContext(ChatToolRequest request)
        {
            DrawingTableRequest tableRequest;
            string error;
            bool parsed = DrawingTableRequest.TryCreate(request.Arguments, out tableRequest, out error);
            if (!parsed)
            {
                return new ChatToolExecutionContext
                {
                    HasConfirmationDecision = true,
                    ValidationError = error
                };
            }

            if (tableRequest.HasDrawingPath)
            {
                return this.CreateDrawingFileTableContext(request, tableRequest);
            }

            if (tableRequest.Action == DrawingTableAction.UpdateTemplate)
            {
                return this.CreateDrawingTableTemplateUpdateContext(tableRequest);
            }

            if (tableRequest.IsReadAction)
            {
                // Read actions record a decision that needs no confirmation, so they run without
                // prompting.
                return new ChatToolExecutionContext
                {
                    HasConfirmationDecision = true
                };
            }

            ChatDrawingPermissionTarget target = this.drawingTablePermissionService.GetActiveDrawingTarget();
            if (tableRequest.Action == DrawingTableAction.SaveAsTemplate)
            {
                return this.CreateDrawingTableTemplateSaveContext(request, target);
            }

            // The save target is derived from the request and the active target. Confirmation is
            // required when either target still needs permission; otherwise the edit runs without
            // a prompt.
            ChatDrawingPermissionTarget saveTarget = GetDrawingTableSaveTarget(tableRequest, target);
            bool isConfirmationRequired =
                IsPermissionRequired(target) ||
                IsPermissionRequired(saveTarget);
            // The active target travels in ToolState so ExecuteDrawingTable checks and grants
            // permission for the drawing that was active when the prompt was built.
            return new ChatToolExecutionContext
            {
                ToolState = target,
                HasConfirmationDecision = true,
                IsConfirmationRequired = isConfirmationRequired,
                ConfirmationMessage = isConfirmationRequired
                    ? GetDrawingTableChangeMessage(target, saveTarget)
                    : ""
            };
        }

        /// <summary>
        /// Confirmation is required whenever the access plan succeeded, even when folder access
        /// itself needs no prompt. When it does, the save prompt is wrapped in the folder-access
        /// message so the user answers both at once. A failed plan reports its error as
        /// ValidationError.
        /// </summary>
        private ChatToolExecutionContext CreateDrawingTableTemplateSaveContext(
            ChatToolRequest request,
            ChatDrawingPermissionTarget target)
        {
            string templatePath = JsonObjectReader.GetString(request.Arguments, "template_path").Trim();
            ChatFolderAccessPlan accessPlan = this.fileSystemScope.CreateFileAccessPlan(new[] { templatePath });
            string confirmationMessage = GetDrawingTableTemplateSaveMessage(request, target);
            bool promptsForAccess = accessPlan.IsSuccessful && accessPlan.RequiresConfirmation;
            return new ChatToolExecutionContext
            {
                ToolState = accessPlan,
                ValidationError = accessPlan.ErrorMessage,
                HasConfirmationDecision = true,
                IsConfirmationRequired = accessPlan.IsSuccessful,
                ConfirmationMessage = promptsForAccess
                    ? GetFolderAccessMessage(accessPlan, confirmationMessage)
                    : confirmationMessage
            };
        }

        /// <summary>
        /// The overwrite argument only changes the wording; the prompt always states that the
        /// drawing itself is not saved.
        /// </summary>
        private static string GetDrawingTableTemplateSaveMessage(
            ChatToolRequest request,
            ChatDrawingPermissionTarget target)
        {
            string templatePath = JsonObjectReader.GetString(request.Arguments, "template_path").Trim();
            string replacement = JsonObjectReader.GetBool(request.Arguments, "overwrite")
                ? "An existing file at this path will be replaced."
                : "An existing file at this path will not be replaced.";
            return "Save the selected table from " + target.DisplayName + " as a template file?" +
                Environment.NewLine + templatePath + Environment.NewLine +
                replacement + Environment.NewLine +
                "The drawing itself will not be saved.";
        }

        /// <summary>
        /// Arguments are parsed again and the permission decision is evaluated before any
        /// SolidWorks call. Permission for both the target and the save target is granted only
        /// after the edit service returns a report, so a failed edit grants nothing.
        /// </summary>
        private ChatToolResultData ExecuteDrawingTable(
            ChatToolRequest request,
            ChatToolExecutionContext context)
        {
            DrawingTableRequest tableRequest;
            string error;
            bool parsed = DrawingTableRequest.TryCreate(request.Arguments, out tableRequest, out error);
            if (!parsed) return CreateFailedResult(request, error);

            ChatDrawingPermissionTarget target = this.GetDrawingTableTarget(tableRequest, context);
            ChatDrawingPermissionTarget saveTarget = GetDrawingTableSaveTarget(tableRequest, target);
            if (!IsDrawingTableAllowed(target, saveTarget, context, out error))
            {
                return CreateFailedResult(request, error);
            }

            DrawingTableEditReport report = this.drawingTableEditService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                tableRequest,
                out error);
            if (report == null) return CreateFailedResult(request, error);

            this.drawingTablePermissionService.Grant(target);
            this.drawingTablePermissionService.Grant(saveTarget);
            return CreateDrawingToolResult(request, BuildTableResult(report, tableRequest));
        }

        /// <summary>
        /// Read and template-file actions return no target. A drawing path resolves to that file's
        /// target. Otherwise the target captured in the context wins, and the currently active
        /// drawing is used only when none was captured.
        /// </summary>
        private ChatDrawingPermissionTarget GetDrawingTableTarget(
            DrawingTableRequest tableRequest,
            ChatToolExecutionContext context)
        {
            if (tableRequest.IsReadAction || tableRequest.IsTemplateFileAction) return null;
            if (tableRequest.HasDrawingPath)
            {
                return this.drawingTablePermissionService.GetDrawingTarget(tableRequest.DrawingPath);
            }

            ChatDrawingPermissionTarget target = context == null
                ? null
                : context.ToolState as ChatDrawingPermissionTarget;
            return target ?? this.drawingTablePermissionService.GetActiveDrawingTarget();
        }

        /// <summary>
        /// error starts empty, so callers receive an empty string on success. When the context
        /// demanded confirmation, only the user's answer decides (code 001). Otherwise the
        /// operation is allowed when neither target needs permission, or when the user confirmed
        /// anyway. For example, a null context with a target that needs permission fails with code
        /// 002.
        /// </summary>
        private static bool IsDrawingTableAllowed(
            ChatDrawingPermissionTarget target,
            ChatDrawingPermissionTarget saveTarget,
            ChatToolExecutionContext context,
            out string error)
        {
            error = "";
            if (context != null && context.IsConfirmationRequired)
            {
                if (context.WasConfirmedByUser) return true;

                error = "[DRAWTABTOOL-001] The user did not allow the requested drawing-table operation.";
                return false;
            }

            if (!IsPermissionRequired(target) && !IsPermissionRequired(saveTarget)) return true;
            if (context != null && context.WasConfirmedByUser) return true;

            error = "[DRAWTABTOOL-002] The user did not allow the requested drawing-table operation.";
            return false;
        }

        /// <summary>
        /// Templates and UpdateTemplate have their own result shapes. For all other actions,
        /// truncated and limit appear only when the report was cut short, unlike the read-drawing
        /// result, which always includes them.
        /// </summary>
        private static Dictionary<string, object> BuildTableResult(
            DrawingTableEditReport report,
            DrawingTableRequest request)
        {
            if (request.Action == DrawingTableAction.Templates)
            {
                return BuildTemplatesResult(report);
            }

            if (request.Action == DrawingTableAction.UpdateTemplate)
            {
                return BuildTemplateUpdateResult(report, request);
            }

            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "action", report.Action },
                { "drawing_name", report.DrawingName },
                { "drawing_path", report.DrawingPath },
                { "active_sheet", report.ActiveSheetName },
                { "opened_temporarily", report.OpenedTemporarily },
                { "document_closed", report.DocumentClosed },
                { "matched_count", report.MatchedCount },
                { "table_count", report.Tables.Count },
                { "tables", BuildTableList(report.Tables, request.IncludeCells) }
            };
            AddChangeSummary(result, report, request);
            if (report.IsTruncated)
            {
                result.Add("truncated", true);
                result.Add("limit", request.Limit);
            }

            return result;
        }

        /// <summary>
        /// Each table type reports its default template with the reason it was chosen, plus the
        /// full list of available templates.
        /// </summary>
        private static Dictionary<string, object> BuildTemplatesResult(
            DrawingTableEditReport report)
        {
            List<object> types = new List<object>();
            foreach (DrawingTableTemplateInfo item in report.TemplateTypes)
            {
                types.Add(new Dictionary<string, object>
                {
                    { "table_type", item.TableType },
                    { "default_template", item.DefaultTemplate },
                    { "default_template_reason", item.DefaultTemplateReason },
                    { "template_count", item.Templates.Count },
                    { "templates", item.Templates.ToArray() }
                });
            }

            return new Dictionary<string, object>
            {
                { "action", report.Action },
                { "templates_folder", report.TemplatesFolder },
                { "type_count", types.Count },
                { "types", types }
            };
        }

        /// <summary>
        /// save_as_template returns early, so it never emits changed_count or warnings.
        /// template_saved is true only when exactly one change was counted. A "list" action adds no
        /// change counts; only "set_format" reports skipped_count.
        /// </summary>
        private static void AddChangeSummary(
            Dictionary<string, object> result,
            DrawingTableEditReport report,
            DrawingTableRequest request)
        {
            if (report.Action == "save_as_template")
            {
                result.Add("template_saved", report.ChangedCount == 1);
                result.Add("template_path", request.TemplatePath);
                result.Add("document_changed", false);
                result.Add("document_saved", false);
                return;
            }

            if (report.Action != "list")
            {
                result.Add("changed_count", report.ChangedCount);
                result.Add("document_saved", report.DocumentSaved);
            }

            if (report.Action == "set_format") result.Add("skipped_count", report.SkippedCount);
            if (report.Warnings.Count > 0) result.Add("warnings", report.Warnings.ToArray());
        }

        /// <summary>
        /// includeCells is forwarded unchanged to each item; the list keeps the report's table
        /// order.
        /// </summary>
        private static List<object> BuildTableList(
            IEnumerable<DrawingTableInfo> tables,
            bool includeCells)
        {
            List<object> items = new List<object>();
            foreach (DrawingTableInfo item in tables) items.Add(BuildTableItem(item, includeCells));
            return items;
        }
    }
}
