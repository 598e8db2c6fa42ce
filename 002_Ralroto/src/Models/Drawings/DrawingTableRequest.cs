/*
 * Turns a loosely typed argument dictionary into one drawing-table action request and checks it
 * before any caller sees it. TryCreate first resolves the action name, then has Create read every
 * shared, action, template and document argument into a candidate whose properties have private
 * setters. It then runs the target, limit, format-option, document-option and action-specific
 * checks in that order, stopping at the first failure with a readable message. Callers select
 * tables through IsSheetMatched, IsViewMatched and IsTableMatched, and ask GetAccessPaths which
 * files the request opens. The action classification properties drive both validation and later
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ralroto.Services.Chat;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Models.Drawings
{
    /// <summary>
    /// One validated Drawing Tables action request. It unifies the reading actions
    /// with the table creation and modification requests.
    /// </summary>
    internal sealed class DrawingTableRequest
    {
        /// <summary>
        /// Used when 'limit' is absent. Limit then holds 50 and IsValidLimit skips the range check,
        /// because the raw key is missing.
        /// </summary>
        public const int DefaultLimit = 50;

        /// <summary>
        /// Inclusive upper bound for an explicit 'limit'. For example, 200 is accepted and 201 is
        /// rejected.
        /// </summary>
        public const int MaximumLimit = 200;

        /// <summary>
        /// Inclusive lower bound for 'font_height_pt', checked by IsFontHeightPtInRange for
        /// set_format and update_template.
        /// </summary>
        public const int MinimumFontHeightPt = 1;

        /// <summary>
        /// Inclusive upper bound for 'font_height_pt'. For example, 200 passes and 201 fails.
        /// </summary>
        public const int MaximumFontHeightPt = 200;

        /// <summary>
        /// The extension of a table template that <c>update_template</c> accepts.
        /// </summary>
        public const string UpdatableTemplateExtension = ".sldtbt";

        /// <summary>
        /// Only Create calls this constructor, through TryCreate. The lists start empty so every
        /// action has non-null collections and the argument readers can AddRange into them.
        /// </summary>
        private DrawingTableRequest()
        {
            Cells = new List<DrawingTableCellUpdate>();
            Rows = new List<DrawingTableLineUpdate>();
            Columns = new List<DrawingTableLineUpdate>();
            Indexes = new List<int>();
            ColumnTitles = new List<string>();
        }

        /// <summary>
        /// Assigned only from a name that TryGetAction matched, so a request returned by TryCreate
        /// never holds an unresolved action.
        /// </summary>
        public DrawingTableAction Action { get; private set; }

        public string TableName { get; private set; }

        /// <summary>
        /// Null when the key is absent. A negative value is rejected in IsValidTarget.
        /// </summary>
        public int? TableIndex { get; private set; }

        public string SheetName { get; private set; }

        public string ViewName { get; private set; }

        /// <summary>
        /// Trimmed filter value. IsTableMatched compares it case-sensitively, while names are
        /// compared ignoring case. IsValidTarget checks it for every action except create, which
        /// checks CreateOptions.TableType, read from the same key.
        /// </summary>
        public string TableType { get; private set; }

        public bool IncludeCells { get; private set; }

        public bool IncludeRawText { get; private set; }

        /// <summary>
        /// Either the caller's value or DefaultLimit. After TryCreate succeeds it lies between 1
        /// and MaximumLimit.
        /// </summary>
        public int Limit { get; private set; }

        /// <summary>
        /// Filled for every action. Only create validates its table type and dimensions, but
        /// AreCreateOptionNamesValid checks its option names for all actions.
        /// </summary>
        public DrawingTableCreateOptions CreateOptions { get; private set; }

        /// <summary>
        /// The template to create or save a table from. It is in the options because the
        /// values came from <c>template_path</c>.
        /// </summary>
        public string TemplatePath { get { return CreateOptions.TemplatePath; } }

        /// <summary>
        /// Must be true for update_template, otherwise IsValidTemplateUpdateChange fails.
        /// </summary>
        public bool Overwrite { get; private set; }

        public DrawingTableProperties Properties { get; private set; }

        public List<DrawingTableCellUpdate> Cells { get; private set; }

        public List<DrawingTableLineUpdate> Rows { get; private set; }

        public List<DrawingTableLineUpdate> Columns { get; private set; }

        /// <summary>
        /// A coordinate of -1 means "not given". A negative value passed explicitly cannot be told
        /// apart from an absent one.
        /// </summary>
        public DrawingTableCellRange Range { get; private set; }

        public List<int> Indexes { get; private set; }

        public List<string> ColumnTitles { get; private set; }

        public string Position { get; private set; }

        public string ColumnWidthStyle { get; private set; }

        public string SizeBehavior { get; private set; }

        /// <summary>
        /// Required and non-negative only for insert actions whose position is 'before' or 'after'.
        /// </summary>
        public int? Index { get; private set; }

        /// <summary>
        /// Defaults to 1 when absent, so an insert with no count adds a single row or column. Zero
        /// or less fails IsValidInsert.
        /// </summary>
        public int Count { get; private set; }

        public int? SourceIndex { get; private set; }

        public int? DestinationIndex { get; private set; }

        /// <summary>
        /// On the first failing check this returns false, leaves request null and sets error. Only
        /// a fully checked candidate is handed out. The action must be resolved before Create,
        /// because SetTemplateArguments reads Action.
        /// </summary>
        public static bool TryCreate(Dictionary<string, object> data,
            out DrawingTableRequest request, out string error)
        {
            request = null;
            DrawingTableAction action;
            if (!TryGetAction(data, out action, out error))
            {
                return false;
            }

            // The validators below read the parsed properties, so the candidate is built in full
            // before any of them runs.
            DrawingTableRequest candidate = Create(data, action);
            if (!candidate.IsValidTarget(out error))
            {
                return false;
            }

            // Gets the raw data because Limit already holds the default. Only the raw key shows
            // whether the caller actually sent a limit.
            if (!candidate.IsValidLimit(data, out error))
            {
                return false;
            }

            if (!candidate.IsValidFormatOptions(out error))
            {
                return false;
            }

            if (!candidate.IsValidDocumentOptions(out error))
            {
                return false;
            }

            // Runs last. It relies on CreateOptions, Properties, Cells, Range and Format, which
            // were all filled by Create.
            if (!candidate.IsValidAction(out error))
            {
                return false;
            }

            request = candidate;
            return true;
        }

        /// <summary>
        /// Reads every known key whatever the action. Arguments that an action does not use keep
        /// their defaults and are ignored, unless a validator rejects them.
        /// </summary>
        private static DrawingTableRequest Create(Dictionary<string, object> data,
            DrawingTableAction action)
        {
            DrawingTableRequest request = new DrawingTableRequest
            {
                Action = action,
                TableName = JsonObjectReader.GetString(data, "table_name").Trim(),
                TableIndex = JsonObjectReader.GetNullableInt(data, "table_index"),
                SheetName = JsonObjectReader.GetString(data, "sheet_name").Trim(),
                ViewName = JsonObjectReader.GetString(data, "view_name").Trim(),
                TableType = JsonObjectReader.GetString(data, "table_type").Trim(),
                IncludeCells = JsonObjectReader.GetBool(data, "include_cells"),
                IncludeRawText = JsonObjectReader.GetBool(data, "include_raw_text"),
                IncludeFormat = JsonObjectReader.GetBool(data, "include_format"),
                Limit = JsonObjectReader.GetNullableInt(data, "limit") ?? DefaultLimit
            };

            // The order matters. SetActionArguments creates Format, and SetTemplateArguments then
            // writes Format.ApplyToTableFormat. With the calls swapped, Format would still be null
            // at that point.
            request.SetActionArguments(data);
            request.SetTemplateArguments(data);
            request.SetDocumentArguments(data);
            return request;
        }

        /// <summary>
        /// Matching is ordinal after trimming. For example, " list " resolves, but "List" does not
        /// and produces the error listing every supported name.
        /// </summary>
        private static bool TryGetAction(Dictionary<string, object> data,
            out DrawingTableAction action, out string error)
        {
            error = "";
            string actionName = JsonObjectReader.GetString(data, "action").Trim();
            foreach (KeyValuePair<string, DrawingTableAction> item in GetActionNames())
            {
                if (string.Equals(item.Key, actionName, StringComparison.Ordinal))
                {
                    action = item.Value;
                    return true;
                }
            }

            // An out value must be assigned on every path. List is only a placeholder here,
            // because the false result tells the caller to ignore it.
            action = DrawingTableAction.List;
            error = "Argument 'action' does not support value '" + actionName +
                "'. Supported values: " + string.Join(", ", GetActionNameList()) + ".";
            return false;
        }

        /// <summary>
        /// The wire name of one action, for the read result and for error messages.
        /// </summary>
        public static string GetActionName(DrawingTableAction action)
        {
            foreach (KeyValuePair<string, DrawingTableAction> item in GetActionNames())
            {
                if (item.Value == action)
                {
                    return item.Key;
                }
            }

            return "";
        }

        /// <summary>
        /// Builds a fresh dictionary on every call, so no caller can alter the mapping. Keys are
        /// unique and compared ordinally, which makes the lookup case-sensitive.
        /// </summary>
        private static Dictionary<string, DrawingTableAction> GetActionNames()
        {
            return new Dictionary<string, DrawingTableAction>(StringComparer.Ordinal)
            {
                { "list", DrawingTableAction.List },
                { "templates", DrawingTableAction.Templates },
                { "create", DrawingTableAction.Create },
                { "save_as_template", DrawingTableAction.SaveAsTemplate },
                { "update_template", DrawingTableAction.UpdateTemplate },
                { "delete", DrawingTableAction.Delete },
                { "set_table", DrawingTableAction.SetTable },
                { "set_cells", DrawingTableAction.SetCells },
                { "set_format", DrawingTableAction.SetFormat },
                { "merge_cells", DrawingTableAction.MergeCells },
                { "unmerge_cells", DrawingTableAction.UnmergeCells },
                { "insert_rows", DrawingTableAction.InsertRows },
                { "delete_rows", DrawingTableAction.DeleteRows },
                { "move_rows", DrawingTableAction.MoveRows },
                { "set_rows", DrawingTableAction.SetRows },
                { "insert_columns", DrawingTableAction.InsertColumns },
                { "delete_columns", DrawingTableAction.DeleteColumns },
                { "move_columns", DrawingTableAction.MoveColumns },
                { "set_columns", DrawingTableAction.SetColumns }
            };
        }

        /// <summary>
        /// Copies the keys into an array so string.Join can list them in the unsupported-action
        /// message.
        /// </summary>
        private static string[] GetActionNameList()
        {
            Dictionary<string, DrawingTableAction> names = GetActionNames();
            string[] result = new string[names.Count];
            names.Keys.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// False for list, templates, update_template and create; true for every other action,
        /// save_as_template included. So any action that acts on an existing table in a drawing
        /// expects one to be selected.
        /// </summary>
        public bool IsTableTargetRequired
        {
            get
            {
                return !IsReadAction && !IsTemplateFileAction && Action != DrawingTableAction.Create;
            }
        }

        /// <summary>
        /// True for the actions that only report information and never change the
        /// document.
        /// </summary>
        public bool IsReadAction
        {
            get
            {
                return Action == DrawingTableAction.List || Action == DrawingTableAction.Templates;
            }
        }

        /// <summary>
        /// An empty table_type means "any type" and passes. Create is skipped here because
        /// IsValidCreate checks the type it will build.
        /// </summary>
        private bool IsValidTarget(out string error)
        {
            error = "";
            int unused;
            if (TableType.Length > 0 && Action != DrawingTableAction.Create &&
                !DrawingElementTypeNames.TryGetTableType(TableType, out unused))
            {
                error = GetUnsupportedTableTypeError();
                return false;
            }

            if (TableIndex.HasValue && TableIndex.Value < 0)
            {
                error = "Argument 'table_index' must not be negative.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: 'limit' 0 or 500 is rejected, and a missing 'limit' passes with the default 50.
        /// </summary>
        private bool IsValidLimit(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (!JsonObjectReader.GetNullableInt(data, "limit").HasValue)
            {
                return true;
            }

            if (Limit >= 1 && Limit <= MaximumLimit)
            {
                return true;
            }

            error = "Argument 'limit' must be between 1 and " +
                MaximumLimit.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        /// <summary>
        /// Lists the supported names taken from DrawingElementTypeNames, so the message follows
        /// that source.
        /// </summary>
        private static string GetUnsupportedTableTypeError()
        {
            string[] supported = DrawingElementTypeNames.GetTableTypeNames().ToArray();
            return "Argument 'table_type' does not support this value. Supported values: " + string.Join(", ", supported) + ".";
        }

        /// <summary>
        /// An empty filter matches every sheet. Otherwise the comparison ignores case, so "Sheet1"
        /// matches "SHEET1".
        /// </summary>
        public bool IsSheetMatched(string sheetName)
        {
            return SheetName.Length == 0 || string.Equals(SheetName, sheetName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsViewMatched(string viewName)
        {
            return ViewName.Length == 0 || string.Equals(ViewName, viewName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both filters must pass. The name is compared ignoring case, but the type must match
        /// exactly, so "bom" does not match "BOM".
        /// </summary>
        public bool IsTableMatched(string tableName, string tableType)
        {
            if (TableName.Length > 0 && !string.Equals(TableName, tableName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return TableType.Length == 0 || string.Equals(TableType, tableType, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads every action-specific key for every action. Option names read here are validated
        /// for all actions in AreOptionNamesValid, while counts and indexes are checked only by the
        /// action that uses them.
        /// </summary>
        private void SetActionArguments(Dictionary<string, object> data)
        {
            Position = JsonObjectReader.GetString(data, "position").Trim();
            ColumnWidthStyle = JsonObjectReader.GetString(data, "column_width_style").Trim();
            SizeBehavior = JsonObjectReader.GetString(data, "size_behavior").Trim();
            Index = JsonObjectReader.GetNullableInt(data, "index");
            Count = JsonObjectReader.GetNullableInt(data, "count") ?? 1;
            SourceIndex = JsonObjectReader.GetNullableInt(data, "source_index");
            DestinationIndex = JsonObjectReader.GetNullableInt(data, "destination_index");
            Overwrite = JsonObjectReader.GetBool(data, "overwrite");
            // Appends to the list the constructor created, so Indexes stays the same instance.
            Indexes.AddRange(JsonObjectReader.GetIntList(data, "indexes"));
            ColumnTitles.AddRange(JsonObjectReader.GetStringList(data, "column_titles"));
            // CreateOptions must be set here, before SetTemplateArguments runs, because
            // TemplatePath reads straight through it.
            CreateOptions = GetCreateOptions(data);
            Properties = CreateProperties(data);
            Range = CreateRange(data);
            Format = CreateFormatUpdate(data);
            SetCellUpdates(data);
            SetLineUpdates(data);
        }

        /// <summary>
        /// A missing row_count or column_count becomes 0. IsValidCreate rejects 0 only for a
        /// general table.
        /// </summary>
        private static DrawingTableCreateOptions GetCreateOptions(Dictionary<string, object> data)
        {
            return new DrawingTableCreateOptions
            {
                TableType = JsonObjectReader.GetString(data, "table_type").Trim(),
                TemplatePath = JsonObjectReader.GetString(data, "template_path").Trim(),
                RowCount = JsonObjectReader.GetNullableInt(data, "row_count") ?? 0,
                ColumnCount = JsonObjectReader.GetNullableInt(data, "column_count") ?? 0,
                BomType = JsonObjectReader.GetString(data, "bom_type").Trim(),
                Configuration = JsonObjectReader.GetString(data, "configuration").Trim(),
                IndentedNumbering = JsonObjectReader.GetString(data, "indented_numbering").Trim(),
                DetailedCutList = JsonObjectReader.GetBool(data, "detailed_cut_list"),
                RevisionSymbolShape = JsonObjectReader.GetString(data, "revision_symbol_shape").Trim(),
                AutoUpdateZoomCells = JsonObjectReader.GetBool(data, "auto_update_zoom_cells"),
                HoleTagStyle = JsonObjectReader.GetString(data, "hole_tag_style").Trim(),
                HoleTagOrder = JsonObjectReader.GetString(data, "hole_tag_order").Trim(),
                StartValue = JsonObjectReader.GetString(data, "start_value").Trim(),
                IncludeAnnotations = JsonObjectReader.GetBool(data, "include_annotations"),
                CombineSameType = JsonObjectReader.GetBool(data, "combine_same_type")
            };
        }

        /// <summary>
        /// Title stays null unless the key is present, so null means "leave unchanged", and a
        /// supplied title is kept untrimmed. The nullable flags and numbers follow the same idea:
        /// no value means no change.
        /// </summary>
        private static DrawingTableProperties CreateProperties(Dictionary<string, object> data)
        {
            return new DrawingTableProperties
            {
                Title = JsonObjectReader.HasValue(data, "title") ? JsonObjectReader.GetString(data, "title") : null,
                TitleVisible = JsonObjectReader.GetNullableBool(data, "title_visible"),
                PositionXMm = JsonObjectReader.GetNullableDouble(data, "position_x_mm"),
                PositionYMm = JsonObjectReader.GetNullableDouble(data, "position_y_mm"),
                AnchorType = JsonObjectReader.GetString(data, "anchor_type").Trim(),
                Anchored = JsonObjectReader.GetNullableBool(data, "anchored"),
                Visibility = JsonObjectReader.GetString(data, "visibility").Trim(),
                HeaderPosition = JsonObjectReader.GetString(data, "header_position").Trim(),
                HeaderCount = JsonObjectReader.GetNullableInt(data, "header_count"),
                HorizontalJustification = JsonObjectReader.GetString(data, "horizontal_justification").Trim(),
                VerticalJustification = JsonObjectReader.GetString(data, "vertical_justification").Trim(),
                UpperCase = JsonObjectReader.GetNullableBool(data, "upper_case"),
                BorderLineWeight = JsonObjectReader.GetString(data, "border_line_weight").Trim(),
                GridLineWeight = JsonObjectReader.GetString(data, "grid_line_weight").Trim(),
                StopAutoSplitting = JsonObjectReader.GetNullableBool(data, "stop_auto_splitting")
            };
        }

        /// <summary>
        /// Missing coordinates become -1. HasCellRange, IsValidCellStart and IsRangeEndReversed all
        /// treat a negative value as absent.
        /// </summary>
        private static DrawingTableCellRange CreateRange(Dictionary<string, object> data)
        {
            return new DrawingTableCellRange
            {
                Row = JsonObjectReader.GetNullableInt(data, "row") ?? -1,
                Column = JsonObjectReader.GetNullableInt(data, "column") ?? -1,
                RowEnd = JsonObjectReader.GetNullableInt(data, "row_end") ?? -1,
                ColumnEnd = JsonObjectReader.GetNullableInt(data, "column_end") ?? -1
            };
        }

        /// <summary>
        /// Adds one update per object in 'cells'. A missing row or column becomes -1, which
        /// IsValidCells and IsValidFormatScope reject. HasText records whether 'text' was present,
        /// so an empty text can be told apart from no text.
        /// </summary>
        private void SetCellUpdates(Dictionary<string, object> data)
        {
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "cells"))
            {
                Cells.Add(new DrawingTableCellUpdate
                {
                    Row = JsonObjectReader.GetNullableInt(item, "row") ?? -1,
                    Column = JsonObjectReader.GetNullableInt(item, "column") ?? -1,
                    HasText = JsonObjectReader.HasValue(item, "text"),
                    Text = JsonObjectReader.GetString(item, "text"),
                    Equation = JsonObjectReader.GetString(item, "equation").Trim(),
                    HorizontalJustification = JsonObjectReader.GetString(item, "horizontal_justification").Trim(),
                    VerticalJustification = JsonObjectReader.GetString(item, "vertical_justification").Trim()
                });
            }
        }

        /// <summary>
        /// Rows take their size from 'height_mm' and columns from 'width_mm'. Both end up in
        /// SizeMm, so later code reads one field whatever the line kind.
        /// </summary>
        private void SetLineUpdates(Dictionary<string, object> data)
        {
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "rows"))
            {
                Rows.Add(CreateLineUpdate(item, "height_mm"));
            }

            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "columns"))
            {
                Columns.Add(CreateLineUpdate(item, "width_mm"));
            }
        }

        /// <summary>
        /// Index -1 marks a missing index, which IsValidLineUpdates rejects. Title and Property are
        /// null when absent, in the same way as the table title.
        /// </summary>
        private static DrawingTableLineUpdate CreateLineUpdate(Dictionary<string, object> item, string sizeKey)
        {
            return new DrawingTableLineUpdate
            {
                Index = JsonObjectReader.GetNullableInt(item, "index") ?? -1,
                Hidden = JsonObjectReader.GetNullableBool(item, "hidden"),
                SizeMm = JsonObjectReader.GetNullableDouble(item, sizeKey),
                Locked = JsonObjectReader.GetNullableBool(item, "locked"),
                Title = JsonObjectReader.HasValue(item, "title") ? JsonObjectReader.GetString(item, "title") : null,
                Property = JsonObjectReader.HasValue(item, "property") ? JsonObjectReader.GetString(item, "property") : null
            };
        }

        /// <summary>
        /// Option names are checked for every action first, so a bad 'position' fails even for
        /// list. List, templates, delete and set_table have no dedicated check and pass once the
        /// names are valid.
        /// </summary>
        private bool IsValidAction(out string error)
        {
            if (!AreOptionNamesValid(out error))
            {
                return false;
            }

            if (Action == DrawingTableAction.Create)
            {
                return IsValidCreate(out error);
            }

            if (Action == DrawingTableAction.SaveAsTemplate)
            {
                return IsValidTemplateSave(out error);
            }

            if (Action == DrawingTableAction.UpdateTemplate)
            {
                return IsValidTemplateUpdate(out error);
            }

            if (Action == DrawingTableAction.SetCells)
            {
                return IsValidCells(out error);
            }

            if (Action == DrawingTableAction.SetFormat)
            {
                return IsValidFormat(out error);
            }

            if (Action == DrawingTableAction.MergeCells)
            {
                return IsValidMerge(out error);
            }

            if (Action == DrawingTableAction.UnmergeCells)
            {
                return IsValidCellStart(out error);
            }

            if (IsInsertAction())
            {
                return IsValidInsert(out error);
            }

            if (IsDeleteLinesAction())
            {
                return IsValidIndexes(out error);
            }

            if (IsMoveAction())
            {
                return IsValidMove(out error);
            }

            // Only set_rows and set_columns still need a check here. Any other remaining action is
            // accepted.
            return !IsLineUpdateAction() || IsValidLineUpdates(out error);
        }

        /// <summary>
        /// The table type is required for create even though IsValidTarget skipped it.
        /// </summary>
        private bool IsValidCreate(out string error)
        {
            int unused;
            if (!DrawingElementTypeNames.TryGetTableType(CreateOptions.TableType, out unused))
            {
                error = GetUnsupportedTableTypeError();
                return false;
            }

            // Only a general table needs its dimensions; the other table types can
            // keep the values 0.
            error = "";
            if (CreateOptions.TableType != "general")
            {
                return true;
            }

            // Example: row_count 3 with column_count 0 fails for a general table. Both values must
            // be at least 1.
            if (CreateOptions.RowCount >= 1 && CreateOptions.ColumnCount >= 1)
            {
                return true;
            }

            error = "Arguments 'row_count' and 'column_count' must be at least 1 for table type 'general'.";
            return false;
        }

        /// <summary>
        /// Requires a rooted path with a file name. The file may not exist yet, unlike with
        /// update_template. For example, a directory path ending in a separator has an empty file
        /// name and is rejected.
        /// </summary>
        private bool IsValidTemplateSave(out string error)
        {
            error = "";
            if (TemplatePath.Length == 0)
            {
                error = "Argument 'template_path' is required for '" + GetActionName(DrawingTableAction.SaveAsTemplate) + "'.";
                return false;
            }

            // The Path calls can throw on malformed input. Each caught exception falls through to
            // the same invalid-path message instead of escaping TryCreate.
            try
            {
                if (Path.IsPathRooted(TemplatePath) && Path.GetFileName(TemplatePath).Length > 0)
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (PathTooLongException)
            {
            }

            error = "Argument 'template_path' must be a valid absolute file path.";
            return false;
        }

        /// <summary>
        /// Needs at least one cell, and each cell needs both coordinates, because a missing
        /// coordinate was stored as -1.
        /// </summary>
        private bool IsValidCells(out string error)
        {
            error = "";
            if (Cells.Count == 0)
            {
                error = "Argument 'cells' must contain items with 'row' and 'column'.";
                return false;
            }

            foreach (DrawingTableCellUpdate cell in Cells)
            {
                if (cell.Row < 0 || cell.Column < 0)
                {
                    error = "Every item of 'cells' must have non-negative 'row' and 'column'.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A single-cell range passes because ends may equal starts. A missing end stays -1 and so
        /// is always smaller than a valid start. Example: row 2, column 1, row_end 4, column_end 1
        /// is accepted.
        /// </summary>
        private bool IsValidMerge(out string error)
        {
            if (!IsValidCellStart(out error))
            {
                return false;
            }

            if (Range.RowEnd >= Range.Row && Range.ColumnEnd >= Range.Column)
            {
                return true;
            }

            error = "Arguments 'row_end' and 'column_end' must not be smaller than 'row' and 'column'.";
            return false;
        }

        /// <summary>
        /// Also used alone for unmerge_cells, which needs only the start cell.
        /// </summary>
        private bool IsValidCellStart(out string error)
        {
            error = "";
            if (Range.Row >= 0 && Range.Column >= 0)
            {
                return true;
            }

            error = "Arguments 'row' and 'column' are required and must not be negative.";
            return false;
        }

        /// <summary>
        /// The count is always required. An index is needed only for 'before' and 'after'; an empty
        /// position or another accepted position needs none. Example: position 'before' without
        /// index fails.
        /// </summary>
        private bool IsValidInsert(out string error)
        {
            error = "";
            if (Count < 1)
            {
                error = "Argument 'count' must be at least 1.";
                return false;
            }

            if (Position != "before" && Position != "after")
            {
                return true;
            }

            if (Index.HasValue && Index.Value >= 0)
            {
                return true;
            }

            error = "Argument 'index' is required for position 'before' and 'after'.";
            return false;
        }

        /// <summary>
        /// Used for delete_rows and delete_columns. Duplicate indexes are not checked here.
        /// </summary>
        private bool IsValidIndexes(out string error)
        {
            error = "";
            if (Indexes.Count == 0)
            {
                error = "Argument 'indexes' must contain at least one index.";
                return false;
            }

            foreach (int index in Indexes)
            {
                if (index < 0)
                {
                    error = "Argument 'indexes' must not contain negative values.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both indexes must be present and non-negative. Equal source and destination indexes are
        /// not rejected.
        /// </summary>
        private bool IsValidMove(out string error)
        {
            error = "";
            if (SourceIndex.HasValue && SourceIndex.Value >= 0 && DestinationIndex.HasValue && DestinationIndex.Value >= 0)
            {
                return true;
            }

            error = "Arguments 'source_index' and 'destination_index' are required and must not be negative.";
            return false;
        }

        /// <summary>
        /// Only reached for set_rows or set_columns, so the action alone decides between Rows and
        /// Columns and names the argument in the message.
        /// </summary>
        private bool IsValidLineUpdates(out string error)
        {
            bool isRows = Action == DrawingTableAction.SetRows;
            List<DrawingTableLineUpdate> lines = isRows ? Rows : Columns;
            string name = isRows ? "rows" : "columns";

            error = "";
            if (lines.Count == 0)
            {
                error = "Argument '" + name + "' must contain items with 'index'.";
                return false;
            }

            foreach (DrawingTableLineUpdate line in lines)
            {
                if (line.Index < 0)
                {
                    error = "Every item of '" + name + "' must have a non-negative 'index'.";
                    return false;
                }
            }

            return true;
        }

        private bool IsInsertAction()
        {
            return Action == DrawingTableAction.InsertRows ||
                Action == DrawingTableAction.InsertColumns;
        }

        private bool IsDeleteLinesAction()
        {
            return Action == DrawingTableAction.DeleteRows ||
                Action == DrawingTableAction.DeleteColumns;
        }

        private bool IsMoveAction()
        {
            return Action == DrawingTableAction.MoveRows ||
                Action == DrawingTableAction.MoveColumns;
        }

        private bool IsLineUpdateAction()
        {
            return Action == DrawingTableAction.SetRows ||
                Action == DrawingTableAction.SetColumns;
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first failing check. The error left behind is the
        /// message from that check, or an empty string when all pass.
        /// </summary>
        private bool AreOptionNamesValid(out string error)
        {
            return IsKnownOption("position", Position, out error) &&
                IsKnownOption("column_width_style", ColumnWidthStyle, out error) &&
                IsKnownOption("size_behavior", SizeBehavior, out error) &&
                AreCreateOptionNamesValid(out error) &&
                ArePropertyOptionNamesValid(out error) &&
                AreCellOptionNamesValid(out error);
        }

        /// <summary>
        /// Only values actually given are checked, because IsKnownOption accepts an empty value.
        /// </summary>
        private bool AreCreateOptionNamesValid(out string error)
        {
            return IsKnownOption("bom_type", CreateOptions.BomType, out error) &&
                IsKnownOption("indented_numbering", CreateOptions.IndentedNumbering, out error) &&
                IsKnownOption("revision_symbol_shape", CreateOptions.RevisionSymbolShape, out error) &&
                IsKnownOption("hole_tag_style", CreateOptions.HoleTagStyle, out error) &&
                IsKnownOption("hole_tag_order", CreateOptions.HoleTagOrder, out error);
        }

        private bool ArePropertyOptionNamesValid(out string error)
        {
            return IsKnownOption("anchor_type", Properties.AnchorType, out error) &&
                IsKnownOption("visibility", Properties.Visibility, out error) &&
                IsKnownOption("header_position", Properties.HeaderPosition, out error) &&
                IsKnownOption("border_line_weight", Properties.BorderLineWeight, out error) &&
                IsKnownOption("grid_line_weight", Properties.GridLineWeight, out error) &&
                IsKnownOption("horizontal_justification", Properties.HorizontalJustification, out error) &&
                IsKnownOption("vertical_justification", Properties.VerticalJustification, out error);
        }

        /// <summary>
        /// Checks the justification names of each cell. An unknown value in any one cell fails the
        /// whole request.
        /// </summary>
        private bool AreCellOptionNamesValid(out string error)
        {
            foreach (DrawingTableCellUpdate cell in Cells)
            {
                if (!IsKnownOption("horizontal_justification", cell.HorizontalJustification, out error) ||
                    !IsKnownOption("vertical_justification", cell.VerticalJustification, out error))
                {
                    return false;
                }
            }

            // Reached after every cell passed, or when Cells is empty. This assignment guarantees
            // error is definitely set on that path.
            error = "";
            return true;
        }

        /// <summary>
        /// An empty value means "not given" and always passes. Otherwise the value is looked up
        /// under its argument name in DrawingTableOptionNames, and the error lists the allowed
        /// values for that argument.
        /// </summary>
        private static bool IsKnownOption(string argument, string value, out string error)
        {
            error = "";
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            int unused;
            if (DrawingTableOptionNames.TryGetValue(argument, value, out unused))
            {
                return true;
            }

            error = "Argument '" + argument + "' does not support value '" + value +
                "'. Supported values: " + DrawingTableOptionNames.GetAllowedValues(argument) + ".";
            return false;
        }

        /// <summary>
        /// Valid only together with include_cells; IsValidFormatOptions enforces this for every
        /// action.
        /// </summary>
        public bool IncludeFormat { get; private set; }

        /// <summary>
        /// Built for every action but validated only for set_format and update_template. For
        /// update_template, SetTemplateArguments forces ApplyToTableFormat on.
        /// </summary>
        public DrawingTableFormatUpdate Format { get; private set; }

        /// <summary>
        /// Text values are trimmed and the optional settings stay null when absent, so only the
        /// fields a caller sent are applied. ApplyToTableFormat is a plain bool that defaults
        /// through GetBool.
        /// </summary>
        private static DrawingTableFormatUpdate CreateFormatUpdate(Dictionary<string, object> data)
        {
            return new DrawingTableFormatUpdate
            {
                FontName = JsonObjectReader.GetString(data, "font_name").Trim(),
                FontHeightPt = JsonObjectReader.GetNullableInt(data, "font_height_pt"),
                FontHeightMm = JsonObjectReader.GetNullableDouble(data, "font_height_mm"),
                Bold = JsonObjectReader.GetNullableBool(data, "bold"),
                Italic = JsonObjectReader.GetNullableBool(data, "italic"),
                Underline = JsonObjectReader.GetNullableBool(data, "underline"),
                UseDocumentFont = JsonObjectReader.GetNullableBool(data, "use_document_font"),
                VerticalJustification = JsonObjectReader.GetString(data, "vertical_justification").Trim(),
                HorizontalJustification = JsonObjectReader.GetString(data, "horizontal_justification").Trim(),
                ApplyToTableFormat = JsonObjectReader.GetBool(data, "apply_to_table_format")
            };
        }

        /// <summary>
        /// Example: include_format true with include_cells false fails. Any other combination
        /// passes.
        /// </summary>
        private bool IsValidFormatOptions(out string error)
        {
            error = "";
            if (!IncludeFormat || IncludeCells)
            {
                return true;
            }

            error = "Argument 'include_format' requires 'include_cells': true.";
            return false;
        }

        /// <summary>
        /// Format.HasAnyField decides whether a change was requested. Only then are the font height
        /// and the cell scope checked.
        /// </summary>
        private bool IsValidFormat(out string error)
        {
            error = "";
            if (Format.HasAnyField)
            {
                return IsValidFontHeight(out error) && IsValidFormatScope(out error);
            }

            error = "Action '" + GetActionName(DrawingTableAction.SetFormat) + "' needs at least one of 'font_name', 'font_height_pt', 'font_height_mm', 'bold', 'italic', 'underline', 'use_document_font', 'vertical_justification' or 'horizontal_justification'.";
            return false;
        }

        /// <summary>
        /// Point and millimetre heights exclude each other. Example: font_height_pt 0 or 201 fails
        /// and 12 passes. For millimetres only the lower bound is checked, so 0.0 fails and 2.5
        /// passes.
        /// </summary>
        private bool IsValidFontHeight(out string error)
        {
            error = "";
            if (Format.FontHeightPt.HasValue && Format.FontHeightMm.HasValue)
            {
                error = "Arguments 'font_height_pt' and 'font_height_mm' are mutually exclusive: pass only one of them.";
                return false;
            }

            if (Format.FontHeightPt.HasValue && !IsFontHeightPtInRange(Format.FontHeightPt.Value))
            {
                error = "Argument 'font_height_pt' must be between " +
                    MinimumFontHeightPt.ToString(CultureInfo.InvariantCulture) +
                    " and " + MaximumFontHeightPt.ToString(CultureInfo.InvariantCulture) + ".";
                return false;
            }

            if (Format.FontHeightMm.HasValue && Format.FontHeightMm.Value <= 0.0)
            {
                error = "Argument 'font_height_mm' must be greater than 0.";
                return false;
            }

            return true;
        }

        private static bool IsFontHeightPtInRange(int value)
        {
            return value >= MinimumFontHeightPt && value <= MaximumFontHeightPt;
        }

        /// <summary>
        /// Unlike set_cells, an empty 'cells' list and a missing range both pass here. Only a given
        /// cell or range end is checked.
        /// </summary>
        private bool IsValidFormatScope(out string error)
        {
            error = "";
            foreach (DrawingTableCellUpdate cell in Cells)
            {
                if (cell.Row < 0 || cell.Column < 0)
                {
                    error = "Every item of 'cells' must have non-negative 'row' and 'column'.";
                    return false;
                }
            }

            if (IsRangeEndReversed(Range.Row, Range.RowEnd))
            {
                error = "Argument 'row_end' must not be smaller than 'row'.";
                return false;
            }

            if (IsRangeEndReversed(Range.Column, Range.ColumnEnd))
            {
                error = "Argument 'column_end' must not be smaller than 'column'.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing end (-1) is never reversed, and a missing start counts as 0. Example: row 5
        /// with row_end 2 is reversed. Row absent with row_end 3 passes because 3 is not below 0.
        /// </summary>
        private static bool IsRangeEndReversed(int start, int end)
        {
            return end >= 0 && end < Math.Max(start, 0);
        }

        /// <summary>
        /// Trimmed. An empty value means no drawing was named.
        /// </summary>
        public string DrawingPath { get; private set; }

        /// <summary>
        /// Allowed only for actions counted by IsDocumentChange.
        /// </summary>
        public bool SaveDocument { get; private set; }

        /// <summary>
        /// Defaults to true when 'close_after' is absent, so only an explicit false keeps the
        /// drawing open.
        /// </summary>
        public bool CloseAfter { get; private set; }

        public bool HasDrawingPath
        {
            get { return DrawingPath.Length > 0; }
        }

        /// <summary>
        /// True for the actions that add, remove, move, merge or restyle table
        /// elements and therefore have something to save.
        /// </summary>
        public bool IsDocumentChange
        {
            // True for create, delete, set_table and all cell, row, column and format edits. Only
            // list, templates, save_as_template and update_template are excluded.
            get { return !IsReadAction && !IsTemplateWriteAction; }
        }

        /// <summary>
        /// True for the actions that address template files instead of a drawing's
        /// table. These need no drawing.
        /// </summary>
        public bool IsTemplateFileAction
        {
            get
            {
                return Action == DrawingTableAction.Templates ||
                    Action == DrawingTableAction.UpdateTemplate;
            }
        }

        /// <summary>
        /// True for the actions that write a table template file.
        /// </summary>
        public bool IsTemplateWriteAction
        {
            get
            {
                return Action == DrawingTableAction.SaveAsTemplate ||
                    Action == DrawingTableAction.UpdateTemplate;
            }
        }

        /// <summary>
        /// Reads the document keys for every action. IsValidDocumentOptions then decides which
        /// combinations the action allows.
        /// </summary>
        private void SetDocumentArguments(Dictionary<string, object> data)
        {
            DrawingPath = JsonObjectReader.GetString(data, "drawing_path").Trim();
            SaveDocument = JsonObjectReader.GetBool(data, "save_document");
            CloseAfter = JsonObjectReader.GetNullableBool(data, "close_after") ?? true;
        }

        /// <summary>
        /// Every absolute path this request intends to open: the drawing it targets,
        /// and the template file an action writes.
        /// </summary>
        public List<string> GetAccessPaths()
        {
            // The drawing comes first, then the template. A read action without a drawing path
            // gets an empty list, and 'templates' never adds its template path.
            List<string> paths = new List<string>();
            if (HasDrawingPath)
            {
                paths.Add(DrawingPath);
            }

            if (IsTemplateWriteAction)
            {
                // Only save_as_template and update_template reach this, and both validators reject
                // an empty or relative template path before the request is handed out.
                paths.Add(TemplatePath);
            }

            return paths;
        }

        /// <summary>
        /// Template-file actions must not name a drawing, and a named drawing must be an absolute
        /// drawing path as DrawingCreationSettingsService judges it. 'save_document' is refused for
        /// actions that change nothing.
        /// </summary>
        private bool IsValidDocumentOptions(out string error)
        {
            error = "";
            if (HasDrawingPath && IsTemplateFileAction)
            {
                error = "Argument 'drawing_path' is not supported by '" + GetActionName(Action) + "': table templates do not depend on a drawing.";
                return false;
            }

            if (HasDrawingPath && !IsDrawingFilePath(DrawingPath))
            {
                error = "Argument 'drawing_path' must be an absolute SolidWorks drawing path.";
                return false;
            }

            if (SaveDocument && !IsDocumentChange)
            {
                // The four names listed are exactly the actions for which IsDocumentChange is
                // false.
                error = "Argument 'save_document' is allowed only for actions that change the drawing: '" +
                    GetActionName(DrawingTableAction.List) + "', '" +
                    GetActionName(DrawingTableAction.Templates) + "', '" +
                    GetActionName(DrawingTableAction.SaveAsTemplate) + "' and '" +
                    GetActionName(DrawingTableAction.UpdateTemplate) +
                    "' do not change it.";
                return false;
            }

            return true;
        }

        private static bool IsDrawingFilePath(string path)
        {
            return DrawingCreationSettingsService.IsAbsolutePath(path) &&
                DrawingCreationSettingsService.IsDrawingPath(path);
        }

        /// <summary>
        /// The row height of an updated template, in millimetres.
        /// </summary>
        public double? RowHeightMm { get; private set; }

        /// <summary>
        /// Defaults to true when 'backup' is absent.
        /// </summary>
        public bool Backup { get; private set; }

        /// <summary>
        /// Runs after SetActionArguments because it writes into the Format that method created.
        /// </summary>
        private void SetTemplateArguments(Dictionary<string, object> data)
        {
            RowHeightMm = JsonObjectReader.GetNullableDouble(data, "row_height_mm");
            Backup = JsonObjectReader.GetNullableBool(data, "backup") ?? true;

            // update_template rewrites the stored table format, so the format change
            // always applies to it.
            if (Action == DrawingTableAction.UpdateTemplate)
            {
                // A caller's 'apply_to_table_format': false is overwritten here, because
                // CreateFormatUpdate has already read it.
                Format.ApplyToTableFormat = true;
            }
        }

        /// <summary>
        /// The three checks run in order, and the first failure sets the error. So a path problem
        /// is reported before an unwanted table filter.
        /// </summary>
        private bool IsValidTemplateUpdate(out string error)
        {
            return IsValidTemplateUpdatePath(out error) && IsValidTemplateUpdateScope(out error) && IsValidTemplateUpdateChange(out error);
        }

        /// <summary>
        /// The order fixes which message wins. For example, a relative path with the wrong
        /// extension reports the absolute-path error. File.Exists returns false rather than
        /// throwing for a missing or unreadable path, so both end in the not-exist message.
        /// </summary>
        private bool IsValidTemplateUpdatePath(out string error)
        {
            error = "";
            if (TemplatePath.Length == 0)
            {
                error = "Argument 'template_path' is required for '" + GetActionName(DrawingTableAction.UpdateTemplate) + "'.";
                return false;
            }

            if (!DrawingCreationSettingsService.IsAbsolutePath(TemplatePath))
            {
                error = "Argument 'template_path' must be an absolute path to an existing table template file.";
                return false;
            }

            if (!HasUpdatableTemplateExtension(TemplatePath))
            {
                error = "Argument 'template_path' must point to a '" + UpdatableTemplateExtension +
                    "' template (general table or title block); other table types " +
                    "keep their own template extensions and are not supported by '" +
                    GetActionName(DrawingTableAction.UpdateTemplate) + "'.";
                return false;
            }

            if (File.Exists(TemplatePath))
            {
                return true;
            }

            error = "Argument 'template_path' points to a file that does not exist; '" +
                GetActionName(DrawingTableAction.UpdateTemplate) + "' changes only an existing template.";
            return false;
        }

        /// <summary>
        /// The comparison ignores case, so ".SLDTBT" also qualifies. An ArgumentException from
        /// Path.GetExtension on malformed input counts as a wrong extension.
        /// </summary>
        private static bool HasUpdatableTemplateExtension(string path)
        {
            try
            {
                string extension = Path.GetExtension(path);
                return string.Equals(extension, UpdatableTemplateExtension, StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// update_template always works on the whole template file. Any table filter or cell
        /// selection is refused instead of being silently ignored.
        /// </summary>
        private bool IsValidTemplateUpdateScope(out string error)
        {
            error = "";
            if (HasTableTarget)
            {
                error = "Action '" + GetActionName(DrawingTableAction.UpdateTemplate) +
                    "' works on the template file itself: 'table_name', 'table_index'," +
                    " 'sheet_name', 'view_name' and 'table_type' are not supported.";
                return false;
            }

            if (Cells.Count > 0 || HasCellRange)
            {
                error = "Action '" + GetActionName(DrawingTableAction.UpdateTemplate) + "' formats every cell of the template: 'cells', 'row', 'row_end', 'column' and 'column_end' are not supported.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// True as soon as any one filter is given; table_index 0 counts, because only its presence
        /// is tested.
        /// </summary>
        private bool HasTableTarget
        {
            get
            {
                return TableName.Length > 0 || TableIndex.HasValue ||
                    SheetName.Length > 0 || ViewName.Length > 0 || TableType.Length > 0;
            }
        }

        /// <summary>
        /// True when any coordinate is zero or more. An explicitly negative coordinate looks the
        /// same as an absent one, so it does not count.
        /// </summary>
        private bool HasCellRange
        {
            get { return Range.Row >= 0 || Range.RowEnd >= 0 || Range.Column >= 0 || Range.ColumnEnd >= 0; }
        }

        /// <summary>
        /// Overwrite is checked first, then the row height. After that, format fields need only the
        /// font height check, because the scope was already checked. A row height alone also
        /// suffices; for example, row_height_mm 5 with no format passes, and neither given fails.
        /// </summary>
        private bool IsValidTemplateUpdateChange(out string error)
        {
            error = "";
            if (!Overwrite)
            {
                error = "Action '" + GetActionName(DrawingTableAction.UpdateTemplate) +
                    "' replaces the existing template file. Pass 'overwrite': true to allow the replacement.";
                return false;
            }

            if (RowHeightMm.HasValue && RowHeightMm.Value <= 0.0)
            {
                error = "Argument 'row_height_mm' must be greater than 0.";
                return false;
            }

            if (Format.HasAnyField)
            {
                return IsValidFontHeight(out error);
            }

            if (RowHeightMm.HasValue)
            {
                return true;
            }

            error = "Action '" + GetActionName(DrawingTableAction.UpdateTemplate) + "' needs " +
                "at least one of 'font_name', 'font_height_pt', 'font_height_mm', 'bold', " +
                "'italic', 'underline', 'use_document_font', 'vertical_justification', " +
                "'horizontal_justification' or 'row_height_mm'.";
            return false;
        }
    }
}
