/*
 * Inserts a new table annotation into a drawing. It first builds a creation context with the
 * active sheet, placement, template and, for view-based types, a drawing view. It then calls the
 * SolidWorks insert method for the table type. Because those calls return results of different
 * kinds, the new table is found by comparing table names before and after insertion. If explicit
 * coordinates were requested, the table is then moved there. Every failing step returns null with
 * a coded error message. DrawingTableMatch is the record used to identify found tables.
 */
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Tables
{
    /// <summary>
    /// Filled step by step by CreateContext and read by the Insert methods. View is set only for
    /// view-based table types, and Template may be empty when no template was found.
    /// </summary>
    internal sealed class DrawingTableCreationContext
    {
        public SldWorks Application { get; set; }

        public ModelDoc2 Document { get; set; }

        public DrawingDoc Drawing { get; set; }

        public Sheet Sheet { get; set; }

        public View View { get; set; }

        public bool UseAnchorPoint { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public int AnchorType { get; set; }

        public string Template { get; set; }

        public DrawingTableCreateOptions Options { get; set; }
    }

    internal sealed class DrawingTableFactory
    {
        /// <summary>
        /// Supplies the default template for a table type when the request gives no template path.
        /// </summary>
        private readonly DrawingTableTemplateService templateService = new DrawingTableTemplateService();

        /// <summary>
        /// Table names are captured before insertion because the new table is identified only by a
        /// name missing from that set.
        /// </summary>
        public DrawingTableMatch Create(SldWorks application, ModelDoc2 document, DrawingDoc drawing, DrawingTableRequest request, List<string> warnings, out string error)
        {
            var context = CreateContext(application, document, drawing, request, warnings, out error);
            if (context == null)
            {
                return null;
            }

            var before = GetTableNames(drawing);
            if (!InsertTable(context, request.CreateOptions.TableType, out error))
            {
                return null;
            }

            var match = GetCreatedTable(drawing, before, out error);
            if (match != null)
            {
                SetRequestedPosition(match, context);
            }
            return match;
        }

        /// <summary>
        /// With UseAnchorPoint true no coordinates were given, so the table stays where SolidWorks
        /// placed it. If its annotation cannot be read, it is also left in place without a warning.
        /// X and Y are already in meters, and Z is 0.
        /// </summary>
        private static void SetRequestedPosition(DrawingTableMatch match, DrawingTableCreationContext context)
        {
            if (context.UseAnchorPoint)
            {
                return;
            }

            var annotation = DrawingTableComAccess.Read<Annotation>(match.Table.GetAnnotation, null);
            if (annotation == null)
            {
                return;
            }
            DrawingTableComAccess.Change(() => annotation.SetPosition(context.X, context.Y, 0.0));
        }

        /// <summary>
        /// The sheet is activated first, so the Sheet read here and the view search in SetView both
        /// use the requested sheet. AnchorType defaults to 0 when the request names none.
        /// </summary>
        private DrawingTableCreationContext CreateContext(SldWorks application, ModelDoc2 document, DrawingDoc drawing, DrawingTableRequest request, List<string> warnings, out string error)
        {
            if (!SetActiveSheet(drawing, request.SheetName, out error))
            {
                return null;
            }

            var context = new DrawingTableCreationContext
            {
                Application = application,
                Document = document,
                Drawing = drawing,
                Sheet = DrawingTableComAccess.Read(() => drawing.GetCurrentSheet() as Sheet, null),
                Options = request.CreateOptions,
                AnchorType = DrawingTableOptionNames.GetValue("anchor_type", request.Properties.AnchorType, 0)
            };
            SetPlacement(context, request);

            if (!SetTemplate(context, request, warnings, out error))
            {
                return null;
            }

            if (!SetView(context, request, out error))
            {
                return null;
            }

            return context;
        }

        /// <summary>
        /// The anchor point is used only when both coordinates are missing. For example,
        /// PositionXMm 120 and PositionYMm missing give UseAnchorPoint false, X from GetMeters(120)
        /// and Y from GetMeters(0).
        /// </summary>
        private static void SetPlacement(DrawingTableCreationContext context, DrawingTableRequest request)
        {
            var positionX = request.Properties.PositionXMm;
            var positionY = request.Properties.PositionYMm;
            context.UseAnchorPoint = !positionX.HasValue && !positionY.HasValue;
            context.X = DrawingTableUnits.GetMeters(positionX.GetValueOrDefault());
            context.Y = DrawingTableUnits.GetMeters(positionY.GetValueOrDefault());
        }

        /// <summary>
        /// An explicit template path wins but must exist as a file. Otherwise the template
        /// service's default for the table type is used, subject to TrySelectCreateTemplate.
        /// </summary>
        private bool SetTemplate(DrawingTableCreationContext context, DrawingTableRequest request, List<string> warnings, out string error)
        {
            error = "";
            var templatePath = request.CreateOptions.TemplatePath;
            if (templatePath.Length > 0 && !File.Exists(templatePath))
            {
                error = "[DRAWTABNEW-001] The table template file does not exist: " + templatePath + ".";
                return false;
            }

            if (templatePath.Length > 0)
            {
                context.Template = templatePath;
                return true;
            }

            var info = templateService.GetTemplateInfo(context.Application, request.CreateOptions.TableType);
            var selectedTemplate = "";
            if (!TrySelectCreateTemplate(info, warnings, out selectedTemplate, out error))
            {
                return false;
            }

            context.Template = selectedTemplate;
            return true;
        }

        /// <summary>
        /// A non-empty default template is used. No templates at all gives an empty template and
        /// success, so SolidWorks uses its own style. If templates exist but none is the default, a
        /// general table still proceeds with an empty template and warning 012. Any other type
        /// fails with 011 and the service's reason.
        /// </summary>
        internal static bool TrySelectCreateTemplate(DrawingTableTemplateInfo info, List<string> warnings, out string template, out string error)
        {
            template = info.DefaultTemplate;
            error = "";
            if (template.Length > 0 || info.Templates.Count == 0)
            {
                return true;
            }

            if (info.TableType == "general")
            {
                warnings.Add("[DRAWTABNEW-012] " + info.DefaultTemplateReason + " The table was created with the default SolidWorks layout.");
                return true;
            }

            error = "[DRAWTABNEW-011] " + info.DefaultTemplateReason;
            return false;
        }

        /// <summary>
        /// An empty name keeps the current sheet. A false result or a COM failure from
        /// ActivateSheet gives error 003.
        /// </summary>
        private static bool SetActiveSheet(DrawingDoc drawing, string sheetName, out string error)
        {
            error = "";
            if (sheetName.Length == 0)
            {
                return true;
            }

            if (DrawingTableComAccess.Read(() => drawing.ActivateSheet(sheetName), false))
            {
                return true;
            }

            error = "[DRAWTABNEW-003] Drawing sheet '" + sheetName + "' was not found.";
            return false;
        }

        /// <summary>
        /// Only view-based types need a view. A given view name is matched without regard to case.
        /// Without a name, the first view that references a model is used.
        /// </summary>
        private static bool SetView(DrawingTableCreationContext context, DrawingTableRequest request, out string error)
        {
            error = "";
            if (!IsViewTable(request.CreateOptions.TableType))
            {
                return true;
            }

            var views = GetSheetViews(context.Drawing);
            // The error message depends on whether a view name was given: 004 for a named view not
            // found, 005 for a sheet with no model view.
            context.View = request.ViewName.Length > 0 ? GetViewByName(views, request.ViewName) : GetModelView(views);
            if (context.View != null)
            {
                return true;
            }

            error = request.ViewName.Length > 0
                ? "[DRAWTABNEW-004] Drawing view '" + request.ViewName + "' was not found on the active sheet."
                : "[DRAWTABNEW-005] The active sheet has no drawing view with a model. A table of type '" + request.CreateOptions.TableType + "' belongs to a view.";
            return false;
        }

        private static bool IsViewTable(string tableType)
        {
            return tableType == "bill_of_materials"
                || tableType == "hole_chart"
                || tableType == "weldment_cut_list"
                || tableType == "weld_table"
                || tableType == "punch_table"
                || tableType == "bend_table";
        }

        /// <summary>
        /// Finds the current sheet's views by matching sheet names without regard to case. An
        /// unmatched sheet gives an empty list, which leads to a view-not-found error.
        /// </summary>
        private static List<View> GetSheetViews(DrawingDoc drawing)
        {
            var sheetName = DrawingTableComAccess.ReadText(() => drawing.GetCurrentSheet() is Sheet sheet ? sheet.GetName() : "");
            foreach (var sheet in DrawingSheetViewReader.GetSheets(drawing))
            {
                if (string.Equals(sheet.Name, sheetName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return sheet.Views;
                }
            }
            return new List<View>();
        }

        private static View GetViewByName(List<View> views, string viewName)
        {
            foreach (var view in views)
            {
                if (string.Equals(DrawingSheetViewReader.GetViewName(view), viewName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return view;
                }
            }
            return null;
        }

        private static View GetModelView(List<View> views)
        {
            foreach (var view in views)
            {
                if (DrawingTableComAccess.ReadText(view.GetReferencedModelName).Length > 0)
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// The ordinal name set is the only link between before and after, so the new table must
        /// get a name not already in use.
        /// </summary>
        private static HashSet<string> GetTableNames(DrawingDoc drawing)
        {
            var names = new HashSet<string>(System.StringComparer.Ordinal);
            foreach (var match in DrawingTableFinder.FindAll(drawing))
            {
                names.Add(match.Name);
            }
            return names;
        }

        /// <summary>
        /// Returns the first table whose name was not present before insertion. Error 006 covers an
        /// insert call that reported success but left no new table.
        /// </summary>
        private static DrawingTableMatch GetCreatedTable(DrawingDoc drawing, HashSet<string> before, out string error)
        {
            error = "";
            foreach (var match in DrawingTableFinder.FindAll(drawing))
            {
                if (!before.Contains(match.Name))
                {
                    return match;
                }
            }

            error = "[DRAWTABNEW-006] SolidWorks did not create the table.";
            return null;
        }

        /// <summary>
        /// Family tables are rejected before any COM call. The result is captured through the
        /// closure, and success needs both no COM error and an accepted result.
        /// </summary>
        private static bool InsertTable(DrawingTableCreationContext context, string tableType, out string error)
        {
            error = "";
            if (tableType == "family_table")
            {
                error = "[DRAWTABNEW-008] A family table belongs to a model, not to a drawing, and cannot be inserted by this tool.";
                return false;
            }

            object result = null;
            var comError = DrawingTableComAccess.Change(() => result = Insert(context, tableType));
            if (comError.Length == 0 && IsInserted(result))
            {
                return true;
            }

            error = GetInsertError(context, tableType, comError);
            return false;
        }

        /// <summary>
        /// Dispatches on the table type string. Any string not matched above, not only the general
        /// tolerance type, falls through to a general tolerance table insert.
        /// </summary>
        private static object Insert(DrawingTableCreationContext context, string tableType)
        {
            if (tableType == "general")
            {
                return InsertGeneralTable(context);
            }

            if (tableType == "bill_of_materials")
            {
                return InsertBomTable(context);
            }

            if (tableType == "revision_block")
            {
                return InsertRevisionTable(context);
            }

            if (tableType == "hole_chart")
            {
                return InsertHoleTable(context);
            }

            if (tableType == "weldment_cut_list")
            {
                return InsertWeldmentTable(context);
            }

            if (tableType == "weld_table")
            {
                return InsertWeldTable(context);
            }

            if (tableType == "punch_table")
            {
                return InsertPunchTable(context);
            }

            if (tableType == "bend_table")
            {
                return InsertBendTable(context);
            }

            if (tableType == "title_block")
            {
                return InsertTitleBlockTable(context);
            }

            return InsertGeneralToleranceTable(context);
        }

        /// <summary>
        /// A null result is a failure, a bool result must be true, and any other non-null object
        /// counts as an inserted table.
        /// </summary>
        private static bool IsInserted(object result)
        {
            return result != null && (!(result is bool) || (bool)result);
        }

        /// <summary>
        /// Hole charts get their own message about preselecting the datum and hole faces. Both
        /// messages add the template hint when no template was used, and the COM error text when
        /// there was one.
        /// </summary>
        private static string GetInsertError(DrawingTableCreationContext context, string tableType, string comError)
        {
            if (tableType == "hole_chart")
            {
                return "[DRAWTABNEW-009] SolidWorks did not insert the hole table. Select the datum origin and the faces with holes in the drawing view before inserting it." + GetTemplateHint(context) + GetComReason(comError);
            }

            return "[DRAWTABNEW-010] SolidWorks did not insert the '" + tableType + "' table. Check that the drawing view and the template suit this table type." + GetTemplateHint(context) + GetComReason(comError);
        }

        private static string GetTemplateHint(DrawingTableCreationContext context)
        {
            return context.Template.Length > 0 ? "" : " No table template was found, so the default SolidWorks table style was used. Pass 'template_path' or add a template to Tools > Options > File Locations.";
        }

        private static string GetComReason(string comError)
        {
            return comError.Length > 0 ? " SolidWorks error: " + comError : "";
        }

        private static object InsertGeneralTable(DrawingTableCreationContext context)
        {
            return context.Drawing.InsertTableAnnotation2(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, context.Template, context.Options.RowCount, context.Options.ColumnCount);
        }

        /// <summary>
        /// Needs the active sheet. A null Sheet returns null, which IsInserted treats as a failed
        /// insert. Symbol shape defaults to 1.
        /// </summary>
        private static object InsertRevisionTable(DrawingTableCreationContext context)
        {
            if (context.Sheet == null)
            {
                return null;
            }

            var symbolShape = DrawingTableOptionNames.GetValue("revision_symbol_shape", context.Options.RevisionSymbolShape, 1);
            return context.Sheet.InsertRevisionTable2(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, context.Template, symbolShape, context.Options.AutoUpdateZoomCells);
        }

        /// <summary>
        /// Title blocks and general tolerance tables ignore the requested placement and pass 0, 0.
        /// SetRequestedPosition still moves them afterwards when coordinates were given.
        /// </summary>
        private static object InsertTitleBlockTable(DrawingTableCreationContext context)
        {
            return context.Document.Extension.InsertTitleBlockTable(context.Template, 0, 0);
        }

        private static object InsertGeneralToleranceTable(DrawingTableCreationContext context)
        {
            return context.Document.Extension.InsertGeneralToleranceTableAnnotation(context.Template, 0, 0);
        }

        /// <summary>
        /// View is non-null here because SetView requires it for bill_of_materials. BOM type
        /// defaults to 3, and indented numbering defaults to 0.
        /// </summary>
        private static object InsertBomTable(DrawingTableCreationContext context)
        {
            var bomType = DrawingTableOptionNames.GetValue("bom_type", context.Options.BomType, 3);
            return context.View.InsertBomTable4(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, bomType, GetBomConfiguration(context, bomType), context.Template, false, DrawingTableOptionNames.GetValue("indented_numbering", context.Options.IndentedNumbering, 0), context.Options.DetailedCutList);
        }

        /// <summary>
        /// An explicit configuration wins. Otherwise BOM type 2 passes an empty configuration, and
        /// any other type uses the view's referenced configuration.
        /// </summary>
        private static string GetBomConfiguration(DrawingTableCreationContext context, int bomType)
        {
            if (context.Options.Configuration.Length > 0)
            {
                return context.Options.Configuration;
            }

            return bomType == 2 ? "" : DrawingTableComAccess.ReadText(() => context.View.ReferencedConfiguration);
        }

        /// <summary>
        /// Tag order and tag style each default to 1. The last argument is passed as null.
        /// </summary>
        private static object InsertHoleTable(DrawingTableCreationContext context)
        {
            return context.View.InsertHoleTable3(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, context.Options.StartValue, context.Template, DrawingTableOptionNames.GetValue("hole_tag_order", context.Options.HoleTagOrder, 1), DrawingTableOptionNames.GetValue("hole_tag_style", context.Options.HoleTagStyle, 1), null);
        }

        private static object InsertWeldmentTable(DrawingTableCreationContext context)
        {
            return context.View.InsertWeldmentTable(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, context.Options.Configuration, context.Template);
        }

        private static object InsertWeldTable(DrawingTableCreationContext context)
        {
            return context.View.InsertWeldTable(context.UseAnchorPoint, context.Options.IncludeAnnotations, context.Options.CombineSameType, context.X, context.Y, context.AnchorType, context.Options.Configuration, context.Template);
        }

        private static object InsertPunchTable(DrawingTableCreationContext context)
        {
            return context.View.InsertPunchTable(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, context.Options.StartValue, context.Template);
        }

        private static object InsertBendTable(DrawingTableCreationContext context)
        {
            return context.View.InsertBendTable(context.UseAnchorPoint, context.X, context.Y, context.AnchorType, context.Options.StartValue, context.Template);
        }
    }

    /// <summary>
    /// Describes one table found in a drawing. Name is the key the factory uses to tell a newly
    /// created table from the existing ones.
    /// </summary>
    internal sealed class DrawingTableMatch
    {
        public TableAnnotation Table { get; set; }

        public View View { get; set; }

        public string SheetName { get; set; }

        public string ViewName { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }
    }
}
