/*
 * Parses a loosely typed argument dictionary into a checked request for working on drawing
 * templates and sheet formats. TryCreate runs the steps in a fixed order: it reads the action
 * name, fills every field with defaults, checks the target and source file, checks the limit,
 * applies action-specific rules, and finally reads the workflow fields and any nested batch
 * actions. The first failing check stops the run and returns its message. A batch item is parsed
 * by calling TryCreate again on a copy that inherits the parent's target and sheet name, so each
 * nested action obeys the same rules. Instances only come from TryCreate, so a caller never sees a
 * request that failed a check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ralroto.Services.Chat;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingTemplateRequest
    {
        /// <summary>
        /// Used as the limit when "limit" is absent, and also as the upper bound on the number of
        /// batch actions.
        /// </summary>
        public const int DefaultLimit = 100;
        public const int MaximumLimit = 500;
        public const string SheetFormatTarget = "sheet_format";
        public const string SheetTarget = "sheet";
        public const string SheetFormatExtension = ".slddrt";
        public const string DocumentTemplateExtension = ".drwdot";
        public const string SegmentElementType = "segment";
        public const string NoteElementType = "note";

        private DrawingTemplateRequest()
        {
            Lines = new List<DrawingTemplateLineRequest>();
            Notes = new List<DrawingTemplateNoteRequest>();
            Names = new List<string>();
            Types = new List<string>();
        }

        public DrawingTemplateAction Action { get; private set; }
        public string FilePath { get; private set; }
        public string SheetName { get; private set; }
        public string Target { get; private set; }
        /// <summary>
        /// Target defaults to sheet_format in GetTargetName, so this is true unless "sheet" was
        /// given.
        /// </summary>
        public bool IsSheetFormatTarget { get { return string.Equals(Target, SheetFormatTarget, StringComparison.Ordinal); } }
        public bool IsReadAction { get { return Action == DrawingTemplateAction.List; } }
        public List<string> Types { get; private set; }
        public int Limit { get; private set; }
        /// <summary>
        /// An empty Types list matches every element type.
        /// </summary>
        public bool IsTypeMatched(string type) { return Types.Count == 0 || Types.Contains(type); }
        public List<DrawingTemplateLineRequest> Lines { get; private set; }
        public List<DrawingTemplateNoteRequest> Notes { get; private set; }
        public List<string> Names { get; private set; }
        public string TemplatePath { get; private set; }
        public bool Overwrite { get; private set; }
        /// <summary>
        /// An explicit template_path wins. Otherwise a save writes back to file_path.
        /// </summary>
        public string SaveDestinationPath { get { return TemplatePath.Length > 0 ? TemplatePath : FilePath; } }

        /// <summary>
        /// The order matters: IsValidTarget and IsValidAction read fields that Create filled, and
        /// SetWorkflowArguments runs last because it can recurse into nested actions that have
        /// already inherited the parent's values.
        /// </summary>
        public static bool TryCreate(Dictionary<string, object> data,
            out DrawingTemplateRequest request, out string error)
        {
            request = null;
            DrawingTemplateAction action;
            if (!TryGetAction(data, out action, out error)) { return false; }
            DrawingTemplateRequest result = Create(data, action);
            if (!result.IsValidTarget(out error)) { return false; }
            if (!result.IsValidLimit(data, out error)) { return false; }
            if (!result.IsValidAction(out error)) { return false; }
            if (!result.SetWorkflowArguments(data, out error)) { return false; }
            request = result;
            return true;
        }

        /// <summary>
        /// Returns null and sets error when validation fails, for example when file_path does not
        /// exist or a sheet dimension is outside the range from 0 to 10000 mm.
        /// </summary>
        public static DrawingTemplateRequest CreateSheetFormatListRequest(
            string filePath, double sheetWidthMm, double sheetHeightMm, out string error)
        {
            DrawingTemplateRequest request;
            if (!TryCreate(new Dictionary<string, object>
            {
                { "action", GetActionName(DrawingTemplateAction.List) },
                { "file_path", filePath ?? "" },
                { "sheet_width_mm", sheetWidthMm },
                { "sheet_height_mm", sheetHeightMm }
            }, out request, out error)) { return null; }
            return request;
        }

        /// <summary>
        /// Reads every argument whatever the action, with absent strings trimmed to empty. Validity
        /// is decided afterwards by the Is*Valid checks.
        /// </summary>
        private static DrawingTemplateRequest Create(Dictionary<string, object> data,
            DrawingTemplateAction action)
        {
            DrawingTemplateRequest request = new DrawingTemplateRequest
            {
                Action = action,
                FilePath = JsonObjectReader.GetString(data, "file_path").Trim(),
                SheetName = JsonObjectReader.GetString(data, "sheet_name").Trim(),
                Target = GetTargetName(data),
                TemplatePath = JsonObjectReader.GetString(data, "template_path").Trim(),
                Overwrite = JsonObjectReader.GetBool(data, "overwrite"),
                Limit = JsonObjectReader.GetNullableInt(data, "limit") ?? DefaultLimit
            };
            request.Types.AddRange(JsonObjectReader.GetStringList(data, "types"));
            request.SetActionArguments(data);
            return request;
        }

        private static string GetTargetName(Dictionary<string, object> data)
        {
            string target = JsonObjectReader.GetString(data, "target").Trim();
            // A missing or blank target becomes sheet_format.
            return target.Length != 0 ? target : SheetFormatTarget;
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive after trimming, so "List" is rejected while "
        /// list " is accepted. On failure, action is set to List only to fill the out parameter.
        /// </summary>
        private static bool TryGetAction(Dictionary<string, object> data,
            out DrawingTemplateAction action, out string error)
        {
            error = "";
            string value = JsonObjectReader.GetString(data, "action").Trim();
            foreach (KeyValuePair<string, DrawingTemplateAction> item in GetActionNames())
            {
                if (!string.Equals(item.Key, value, StringComparison.Ordinal)) { continue; }
                action = item.Value;
                return true;
            }
            action = DrawingTemplateAction.List;
            error = "Argument 'action' does not support value '" + value +
                "'. Supported values: " + string.Join(", ", GetActionNameList()) + ".";
            return false;
        }

        /// <summary>
        /// Reverse lookup through the same table. An action with no entry gives an empty string.
        /// </summary>
        public static string GetActionName(DrawingTemplateAction action)
        {
            foreach (KeyValuePair<string, DrawingTemplateAction> item in GetActionNames())
            {
                if (item.Value == action) { return item.Key; }
            }
            return "";
        }

        /// <summary>
        /// A new dictionary on every call keeps the name table read-only for callers.
        /// </summary>
        private static Dictionary<string, DrawingTemplateAction> GetActionNames()
        {
            return new Dictionary<string, DrawingTemplateAction>(StringComparer.Ordinal)
            {
                { "prepare", DrawingTemplateAction.Prepare },
                { "batch", DrawingTemplateAction.Batch },
                { "close", DrawingTemplateAction.Close },
                { "list", DrawingTemplateAction.List },
                { "add_lines", DrawingTemplateAction.AddLines },
                { "add_notes", DrawingTemplateAction.AddNotes },
                { "set_notes", DrawingTemplateAction.SetNotes },
                { "delete", DrawingTemplateAction.Delete },
                { "save", DrawingTemplateAction.Save }
            };
        }

        private static string[] GetActionNameList()
        {
            Dictionary<string, DrawingTemplateAction> names = GetActionNames();
            string[] result = new string[names.Count];
            names.Keys.CopyTo(result, 0);
            return result;
        }

        private bool IsValidTarget(out string error)
        {
            error = "";
            if (!IsSheetFormatTarget && !string.Equals(Target, SheetTarget, StringComparison.Ordinal))
            {
                error = "Argument 'target' does not support value '" + Target +
                    "'. Supported values: sheet_format, sheet.";
                return false;
            }
            // Runs only after the target name passes, so the source file is checked just for
            // requests with an accepted target.
            return IsValidSourcePath(out error);
        }

        private bool IsValidSourcePath(out string error)
        {
            error = "";
            // An empty file_path is allowed here. Prepare and Close demand it later in
            // IsWorkflowSourceValid.
            if (FilePath.Length == 0) { return true; }
            if (!IsTemplateFilePath(FilePath, out error)) { return false; }
            if (File.Exists(FilePath)) { return true; }
            error = "The file in argument 'file_path' does not exist.";
            return false;
        }

        /// <summary>
        /// Used both for source files and for save destinations, and does not require the file to
        /// exist. For example, a rooted path ending in ".SLDDRT" passes because the extension is
        /// lower-cased before comparison.
        /// </summary>
        public static bool IsTemplateFilePath(string path, out string error)
        {
            error = "";
            if (!Path.IsPathRooted(path))
            {
                error = "A template path must be absolute.";
                return false;
            }
            string extension = (Path.GetExtension(path) ?? "").ToLowerInvariant();
            if (string.Equals(extension, SheetFormatExtension, StringComparison.Ordinal) ||
                string.Equals(extension, DocumentTemplateExtension, StringComparison.Ordinal))
            {
                return true;
            }
            error = "A template path must end with .slddrt or .drwdot.";
            return false;
        }

        public static bool IsSheetFormatFile(string path)
        {
            return string.Equals((Path.GetExtension(path) ?? "").ToLowerInvariant(),
                SheetFormatExtension, StringComparison.Ordinal);
        }

        /// <summary>
        /// Only a limit that was explicitly supplied is checked, so the default of 100 is never
        /// rejected. For example, 0 and 501 fail while 1 and 500 pass.
        /// </summary>
        private bool IsValidLimit(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (!JsonObjectReader.GetNullableInt(data, "limit").HasValue) { return true; }
            if (Limit >= 1 && Limit <= MaximumLimit) { return true; }
            error = "Argument 'limit' must be between 1 and " +
                MaximumLimit.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        /// <summary>
        /// Names, lines and notes are read for every action. Only the matching action validates
        /// them later.
        /// </summary>
        private void SetActionArguments(Dictionary<string, object> data)
        {
            Names.AddRange(JsonObjectReader.GetStringList(data, "names"));
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "lines"))
            {
                Lines.Add(CreateLine(item));
            }
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "notes"))
            {
                Notes.Add(CreateNote(item));
            }
        }

        private static DrawingTemplateLineRequest CreateLine(Dictionary<string, object> item)
        {
            // Missing coordinates become 0. A line given without any points therefore has both
            // ends at (0,0) and is rejected as degenerate.
            return new DrawingTemplateLineRequest
            {
                Type = GetLineType(item),
                X1Mm = JsonObjectReader.GetNullableDouble(item, "x1_mm") ?? 0,
                Y1Mm = JsonObjectReader.GetNullableDouble(item, "y1_mm") ?? 0,
                X2Mm = JsonObjectReader.GetNullableDouble(item, "x2_mm") ?? 0,
                Y2Mm = JsonObjectReader.GetNullableDouble(item, "y2_mm") ?? 0,
                CenterXMm = JsonObjectReader.GetNullableDouble(item, "center_x_mm") ?? 0,
                CenterYMm = JsonObjectReader.GetNullableDouble(item, "center_y_mm") ?? 0,
                RadiusMm = JsonObjectReader.GetNullableDouble(item, "radius_mm") ?? 0,
                Direction = JsonObjectReader.GetString(item, "direction").Trim(),
                Construction = JsonObjectReader.GetBool(item, "construction"),
                Layer = JsonObjectReader.GetString(item, "layer").Trim()
            };
        }

        private static string GetLineType(Dictionary<string, object> item)
        {
            string value = JsonObjectReader.GetString(item, "type").Trim();
            // An empty type defaults to a plain line.
            return value.Length != 0 ? value : "line";
        }

        private static DrawingTemplateNoteRequest CreateNote(Dictionary<string, object> item)
        {
            // HasText tells an absent text apart from an empty one, since Text is always a string.
            // The nullable fields stay null when absent, so unset style values can be told apart
            // from explicit ones.
            return new DrawingTemplateNoteRequest
            {
                NoteId = JsonObjectReader.GetString(item, "note_id").Trim(),
                Name = JsonObjectReader.GetString(item, "name").Trim(),
                HasText = JsonObjectReader.HasValue(item, "text"),
                Text = JsonObjectReader.GetString(item, "text"),
                XMm = JsonObjectReader.GetNullableDouble(item, "x_mm"),
                YMm = JsonObjectReader.GetNullableDouble(item, "y_mm"),
                HeightMm = JsonObjectReader.GetNullableDouble(item, "height_mm"),
                WidthMm = JsonObjectReader.HasValue(item, "width_mm")
                    ? JsonObjectReader.GetNullableDouble(item, "width_mm") ?? double.NaN : (double?)null,
                WordWrap = JsonObjectReader.GetNullableBool(item, "word_wrap"),
                AngleDegrees = JsonObjectReader.GetNullableDouble(item, "angle_deg"),
                FontName = JsonObjectReader.GetString(item, "font").Trim(),
                Bold = JsonObjectReader.GetNullableBool(item, "bold"),
                Italic = JsonObjectReader.GetNullableBool(item, "italic"),
                Underline = JsonObjectReader.GetNullableBool(item, "underline"),
                HorizontalJustification = JsonObjectReader.GetString(item, "horizontal_justification").Trim(),
                VerticalJustification = JsonObjectReader.GetString(item, "vertical_justification").Trim(),
                LockPosition = JsonObjectReader.GetNullableBool(item, "lock_position"),
                Layer = JsonObjectReader.GetString(item, "layer").Trim()
            };
        }

        public static List<string> GetLineTypeNames()
        {
            return new List<string> { "line", "center_line", "rectangle", "circle", "arc" };
        }

        public static List<string> GetElementTypeNames()
        {
            return new List<string> { SegmentElementType, NoteElementType };
        }

        private static List<string> GetDirectionNames()
        {
            return new List<string> { "counterclockwise", "clockwise" };
        }

        /// <summary>
        /// Element types are checked for every action. Actions without a case below, such as list,
        /// prepare or close, need nothing more.
        /// </summary>
        private bool IsValidAction(out string error)
        {
            if (!AreTypesValid(out error)) { return false; }
            if (Action == DrawingTemplateAction.AddLines) { return AreLinesValid(out error); }
            if (Action == DrawingTemplateAction.AddNotes) { return AreNewNotesValid(out error); }
            if (Action == DrawingTemplateAction.SetNotes) { return AreChangedNotesValid(out error); }
            if (Action == DrawingTemplateAction.Delete) { return AreNamesValid(out error); }
            return Action != DrawingTemplateAction.Save || IsSaveDestinationValid(out error);
        }

        /// <summary>
        /// Comparison is case-sensitive, so only "segment" and "note" exactly are accepted.
        /// </summary>
        private bool AreTypesValid(out string error)
        {
            error = "";
            List<string> supported = GetElementTypeNames();
            foreach (string type in Types)
            {
                if (supported.Contains(type)) { continue; }
                error = "Argument 'types' does not support value '" + type +
                    "'. Supported values: " + string.Join(", ", supported.ToArray()) + ".";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first invalid line and returns that line's message.
        /// </summary>
        private bool AreLinesValid(out string error)
        {
            error = "";
            if (Lines.Count == 0)
            {
                error = "Argument 'lines' must contain at least one element.";
                return false;
            }
            foreach (DrawingTemplateLineRequest line in Lines)
            {
                if (IsLineValid(line, out error)) { continue; }
                return false;
            }
            return true;
        }

        private static bool IsLineValid(DrawingTemplateLineRequest line, out string error)
        {
            error = "";
            if (!GetLineTypeNames().Contains(line.Type))
            {
                error = "Element 'type' does not support value '" + line.Type +
                    "'. Supported values: " + string.Join(", ", GetLineTypeNames().ToArray()) + ".";
                return false;
            }
            // Direction is optional, and an empty value skips the check.
            if (line.Direction.Length > 0 && !GetDirectionNames().Contains(line.Direction))
            {
                error = "Element 'direction' does not support value '" + line.Direction +
                    "'. Supported values: " + string.Join(", ", GetDirectionNames().ToArray()) + ".";
                return false;
            }
            return IsLineGeometryValid(line, out error);
        }

        /// <summary>
        /// A circle needs only a positive radius, and its endpoints are ignored. Every other type,
        /// including rectangle and arc, needs two distinct endpoints.
        /// </summary>
        private static bool IsLineGeometryValid(DrawingTemplateLineRequest line, out string error)
        {
            error = "";
            if (string.Equals(line.Type, "circle", StringComparison.Ordinal))
            {
                if (line.RadiusMm > 0) { return true; }
                error = "A circle requires a positive 'radius_mm'.";
                return false;
            }
            if (!IsDegenerate(line)) { return true; }
            error = "Element '" + line.Type + "' requires two different points " +
                "in 'x1_mm', 'y1_mm', 'x2_mm', 'y2_mm'.";
            return false;
        }

        private static bool IsDegenerate(DrawingTemplateLineRequest line)
        {
            // Both axes must lie within 0.0001 of each other. For example, (10,10) to
            // (10,10.00005) counts as degenerate, while (10,10) to (10,10.001) does not.
            return Math.Abs(line.X1Mm - line.X2Mm) < 0.0001 && Math.Abs(line.Y1Mm - line.Y2Mm) < 0.0001;
        }

        /// <summary>
        /// A new note needs non-empty text and both coordinates. Its note_id is not checked here.
        /// </summary>
        private bool AreNewNotesValid(out string error)
        {
            error = "";
            if (Notes.Count == 0)
            {
                error = "Argument 'notes' must contain at least one text block.";
                return false;
            }
            foreach (DrawingTemplateNoteRequest note in Notes)
            {
                if (note.Text.Length == 0)
                {
                    error = "A new text block requires a non-empty 'text'.";
                    return false;
                }
                if (!note.XMm.HasValue || !note.YMm.HasValue)
                {
                    error = "A new text block requires 'x_mm' and 'y_mm'.";
                    return false;
                }
                if (!IsNoteStyleValid(note, out error)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Layout is checked first, then each justification against the names given by
        /// DrawingTemplateNoteEditor. An empty justification means it was not given and is
        /// accepted.
        /// </summary>
        private static bool IsNoteStyleValid(DrawingTemplateNoteRequest note, out string error)
        {
            if (!IsNoteLayoutValid(note, out error)) { return false; }
            if (!IsJustificationValid(note.HorizontalJustification,
                "horizontal_justification",
                Services.SolidWorks.Templates.DrawingTemplateNoteEditor.GetJustificationNames(),
                out error)) { return false; }
            return IsJustificationValid(note.VerticalJustification, "vertical_justification",
                Services.SolidWorks.Templates.DrawingTemplateNoteEditor.GetVerticalJustificationNames(),
                out error);
        }

        private static bool IsNoteLayoutValid(DrawingTemplateNoteRequest note, out string error)
        {
            error = "";
            if (note.WidthMm.HasValue && (double.IsNaN(note.WidthMm.Value) ||
                double.IsInfinity(note.WidthMm.Value) || note.WidthMm.Value < 0))
            {
                error = "Element 'width_mm' must be a finite non-negative number.";
                return false;
            }
            // The nullable comparisons only conflict when both values are given. For example,
            // word_wrap true with width 0 fails and word_wrap false with width 5 fails, but
            // word_wrap true with no width passes because null == 0 is false.
            if ((note.WordWrap == true && note.WidthMm == 0) ||
                (note.WordWrap == false && note.WidthMm > 0))
            {
                error = "Element 'word_wrap' conflicts with 'width_mm': " +
                    "wrapping requires a positive width.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty id is allowed because a changed note may be found by name instead. A given id
        /// must be at most 8192 characters and decode as Base64 to at least one byte.
        /// </summary>
        private static bool IsNoteIdValid(string noteId, out string error)
        {
            error = "";
            if (noteId.Length == 0) { return true; }
            try
            {
                if (noteId.Length <= 8192 && Convert.FromBase64String(noteId).Length != 0) { return true; }
            }
            catch (FormatException) { }
            error = "Element 'note_id' must be the identifier returned by 'list'.";
            return false;
        }

        private static bool IsJustificationValid(string value,
            string argumentName, List<string> supported, out string error)
        {
            error = "";
            if (value.Length == 0 || supported.Contains(value)) { return true; }
            error = "Element '" + argumentName + "' does not support value '" + value +
                "'. Supported values: " + string.Join(", ", supported.ToArray()) + ".";
            return false;
        }

        /// <summary>
        /// Each note must be findable by note_id or name. An id must also have a valid form, and
        /// any style fields are checked the same way as for new notes.
        /// </summary>
        private bool AreChangedNotesValid(out string error)
        {
            error = "";
            if (Notes.Count == 0)
            {
                error = "Argument 'notes' must contain at least one text block.";
                return false;
            }
            foreach (DrawingTemplateNoteRequest note in Notes)
            {
                if (note.NoteId.Length == 0 && note.Name.Length == 0)
                {
                    error = "Each changed text block requires 'note_id' or a unique 'name' from the 'list' action.";
                    return false;
                }
                if (!IsNoteIdValid(note.NoteId, out error)) { return false; }
                if (!IsNoteStyleValid(note, out error)) { return false; }
            }
            return true;
        }

        private bool AreNamesValid(out string error)
        {
            error = "";
            if (Names.Count > 0) { return true; }
            error = "Argument 'names' must contain at least one element name.";
            return false;
        }

        /// <summary>
        /// The destination does not have to exist. It only needs an absolute path with a template
        /// extension.
        /// </summary>
        private bool IsSaveDestinationValid(out string error)
        {
            if (SaveDestinationPath.Length == 0)
            {
                error = "Argument 'template_path' is required when 'file_path' is not used.";
                return false;
            }
            return IsTemplateFilePath(SaveDestinationPath, out error);
        }

        /// <summary>
        /// Filled only for a batch request. For other actions, SetWorkflowArguments leaves it as an
        /// empty list.
        /// </summary>
        public List<DrawingTemplateRequest> Actions { get; private set; }
        public string DraftingStandardPath { get; private set; }
        public double? SheetWidthMm { get; private set; }
        public double? SheetHeightMm { get; private set; }
        public bool DiscardChanges { get; private set; }

        /// <summary>
        /// Batch size is limited to DefaultLimit, from 1 to 100 items. Nested items may not start
        /// or end a session or name their own file, because they all act on the parent's document.
        /// A whitespace-only file_path also counts as present here, since it is not trimmed.
        /// </summary>
        private bool SetWorkflowArguments(Dictionary<string, object> data, out string error)
        {
            error = "";
            DraftingStandardPath = JsonObjectReader.GetString(data, "drafting_standard_path").Trim();
            SheetWidthMm = JsonObjectReader.GetNullableDouble(data, "sheet_width_mm");
            SheetHeightMm = JsonObjectReader.GetNullableDouble(data, "sheet_height_mm");
            DiscardChanges = JsonObjectReader.GetBool(data, "discard_changes");
            Actions = new List<DrawingTemplateRequest>();
            if (!IsWorkflowSourceValid(out error)) { return false; }
            if (Action != DrawingTemplateAction.Batch) { return true; }
            List<Dictionary<string, object>> items = JsonObjectReader.GetObjectList(data, "actions");
            if (items.Count < 1 || items.Count > DefaultLimit)
            {
                error = "[DRAWTPLREQ-001] A batch requires 1 to 100 actions.";
                return false;
            }
            foreach (Dictionary<string, object> item in items)
            {
                string nested = JsonObjectReader.GetString(item, "action");
                if (nested == "batch" || nested == "prepare" || nested == "close" ||
                    JsonObjectReader.GetString(item, "file_path").Length > 0)
                {
                    error = "[DRAWTPLREQ-002] Batch actions share one document; nested sessions are not allowed.";
                    return false;
                }
                DrawingTemplateRequest inherited;
                // The item is copied, so filling in inherited values leaves the caller's
                // dictionary unchanged.
                Dictionary<string, object> inheritedItem = new Dictionary<string, object>(item);
                if (!inheritedItem.ContainsKey("target")) { inheritedItem["target"] = Target; }
                if (!inheritedItem.ContainsKey("sheet_name")) { inheritedItem["sheet_name"] = SheetName; }
                // Each item goes through the full TryCreate. The first failing item stops the
                // batch and its own message is returned.
                if (!TryCreate(inheritedItem, out inherited, out error)) { return false; }
                Actions.Add(inherited);
            }
            return true;
        }

        /// <summary>
        /// Checks the workflow rules in order and returns the first violation. For example, a sheet
        /// of 420 by 297 mm passes, while a width with no height, a zero size, or 10001 mm fails.
        /// </summary>
        private bool IsWorkflowSourceValid(out string error)
        {
            error = "";
            if (DraftingStandardPath.Length > 0 &&
                Action != DrawingTemplateAction.Prepare &&
                Action != DrawingTemplateAction.Batch)
            { error = "[DRAWTPLREQ-007] drafting_standard_path is supported only by prepare and batch."; return false; }
            if (SheetWidthMm.HasValue != SheetHeightMm.HasValue ||
                (SheetWidthMm.HasValue && (SheetWidthMm.Value <= 0 || SheetHeightMm.Value <= 0 ||
                    SheetWidthMm.Value > 10000 || SheetHeightMm.Value > 10000)))
            { error = "[DRAWTPLREQ-003] Supply both positive sheet dimensions in millimeters (maximum 10000)."; return false; }
            if (DraftingStandardPath.Length > 0 && (!Path.IsPathRooted(DraftingStandardPath) ||
                !DraftingStandardPath.EndsWith(".sldstd", StringComparison.OrdinalIgnoreCase) ||
                !File.Exists(DraftingStandardPath)))
            { error = "[DRAWTPLREQ-004] drafting_standard_path must be an existing absolute .sldstd path."; return false; }
            if (Action == DrawingTemplateAction.List && TemplatePath.Length > 0)
            { error = "[DRAWTPLREQ-005] Use file_path for the source to list; template_path is a save destination."; return false; }
            if ((Action == DrawingTemplateAction.Prepare ||
                Action == DrawingTemplateAction.Close) && FilePath.Length == 0)
            { error = "[DRAWTPLREQ-006] This action requires file_path."; return false; }
            return true;
        }

        /// <summary>
        /// Yields the paths of this request and then those of each nested action, empty strings
        /// included for unset paths. Nested actions cannot carry file_path, so their FilePath
        /// entries are always empty.
        /// </summary>
        public IEnumerable<string> GetAccessPaths()
        {
            yield return FilePath;
            yield return DraftingStandardPath;
            yield return TemplatePath;
            foreach (DrawingTemplateRequest nested in Actions)
            {
                foreach (string path in nested.GetAccessPaths()) { yield return path; }
            }
        }
    }
}
