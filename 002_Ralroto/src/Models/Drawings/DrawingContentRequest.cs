/*
 * Turns a loose key-value argument map into a checked drawing-content query, and defines the
 * report and saved-element types that go with it. DrawingContentRequest.TryCreate resolves the
 * action, copies the other arguments, then checks the path, limit, types and font name in that
 * order, stopping at the first failure and returning its message. The Is...Matched methods then
 * act as filters while content is gathered. The remaining classes are data holders: a report of
 * sheets, views, tables, annotations and font usage, and regular-element records with placement,
 * note, surface finish and table data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;
using ralroto.Services.SolidWorks;

namespace ralroto.Models.Drawings
{
    /// <summary>
    /// Outside code gets instances only through TryCreate, because the constructor is private and
    /// every property setter is private, so any request it receives has passed all four checks.
    /// </summary>
    internal sealed class DrawingContentRequest
    {
        /// <summary>
        /// Used when 'limit' is absent; it lies inside 1 to MaximumLimit, so IsValidLimit has no
        /// need to check it.
        /// </summary>
        public const int DefaultLimit = 500;
        /// <summary>
        /// Upper bound for an explicit 'limit' in IsValidLimit: 2000 passes, 2001 fails.
        /// </summary>
        public const int MaximumLimit = 2000;

        private DrawingContentRequest()
        {
            // Types must exist before Create runs, because Create fills it with AddRange instead
            // of assigning a list.
            Types = new List<string>();
        }

        public DrawingContentAction Action { get; private set; }
        public string DrawingPath { get; private set; }
        public string SheetName { get; private set; }
        public string ViewName { get; private set; }
        public List<string> Types { get; private set; }
        public string FontName { get; private set; }
        public bool IncludeRawText { get; private set; }
        public int Limit { get; private set; }

        /// <summary>
        /// On failure, request is null and error holds the message of the first failing step. On
        /// success, error is empty, because each check that passes leaves it as "".
        /// </summary>
        public static bool TryCreate(
            Dictionary<string, object> data,
            out DrawingContentRequest request,
            out string error)
        {
            request = null;
            DrawingContentAction action;
            // The action is resolved first because the types and font-name checks depend on it.
            if (!TryGetAction(data, out action, out error))
            {
                return false;
            }

            // Checks run on the fully built candidate. The || chain short-circuits, so only the
            // first failing message reaches the caller; for example, a bad path hides a bad limit.
            DrawingContentRequest candidate = Create(data, action);
            if (!candidate.IsValidPath(out error) ||
                !candidate.IsValidLimit(data, out error) ||
                !candidate.IsValidTypes(out error) ||
                !candidate.IsValidFontName(out error))
            {
                return false;
            }

            request = candidate;
            return true;
        }

        /// <summary>
        /// Copies the arguments without checking them. The four strings are trimmed and
        /// include_raw_text is read through GetBool. A missing limit falls back to DefaultLimit,
        /// while an explicit one is kept as given for IsValidLimit to judge.
        /// </summary>
        private static DrawingContentRequest Create(
            Dictionary<string, object> data,
            DrawingContentAction action)
        {
            DrawingContentRequest request = new DrawingContentRequest
            {
                Action = action,
                DrawingPath = JsonObjectReader.GetString(data, "drawing_path").Trim(),
                SheetName = JsonObjectReader.GetString(data, "sheet_name").Trim(),
                ViewName = JsonObjectReader.GetString(data, "view_name").Trim(),
                FontName = JsonObjectReader.GetString(data, "font_name").Trim(),
                IncludeRawText = JsonObjectReader.GetBool(data, "include_raw_text"),
                Limit = JsonObjectReader.GetNullableInt(data, "limit") ?? DefaultLimit
            };
            // Type names are added as read, without trimming, so an entry with surrounding spaces
            // fails AreKnownTypes.
            request.Types.AddRange(JsonObjectReader.GetStringList(data, "types"));
            return request;
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive after trimming, so " tables " resolves but
        /// "Tables" does not.
        /// </summary>
        private static bool TryGetAction(
            Dictionary<string, object> data,
            out DrawingContentAction action,
            out string error)
        {
            error = "";
            Dictionary<string, DrawingContentAction> actions = GetActionNames();
            string key = JsonObjectReader.GetString(data, "action").Trim();
            if (actions.TryGetValue(key, out action))
            {
                return true;
            }

            // An out parameter must be assigned on every path; the false return tells the caller
            // to ignore this value.
            action = DrawingContentAction.Structure;
            List<string> names = new List<string>(actions.Keys);
            // The message lists the accepted names from the same map used for the lookup, so
            // adding an action to GetActionNames also updates this text.
            error = "Argument 'action' must be one of: " + string.Join(", ", names.ToArray()) + ".";
            return false;
        }

        /// <summary>
        /// Reverse lookup by scanning the map from GetActionNames. An enum value with no entry
        /// yields an empty string, which then appears as '' in the types error message.
        /// </summary>
        public static string GetActionName(DrawingContentAction action)
        {
            foreach (KeyValuePair<string, DrawingContentAction> pair in GetActionNames())
            {
                if (pair.Value == action)
                {
                    return pair.Key;
                }
            }

            return "";
        }

        /// <summary>
        /// Only source of action names for both parsing and reverse lookup. A new dictionary is
        /// built on each call, so callers share nothing.
        /// </summary>
        private static Dictionary<string, DrawingContentAction> GetActionNames()
        {
            return new Dictionary<string, DrawingContentAction>(StringComparer.Ordinal)
            {
                { "structure", DrawingContentAction.Structure },
                { "tables", DrawingContentAction.Tables },
                { "annotations", DrawingContentAction.Annotations },
                { "fonts", DrawingContentAction.Fonts }
            };
        }

        /// <summary>
        /// An empty path passes without further checks. A non-empty path must pass both
        /// IsAbsolutePath and IsDrawingPath.
        /// </summary>
        private bool IsValidPath(out string error)
        {
            error = "";
            if (DrawingPath.Length == 0)
            {
                return true;
            }

            if (!DrawingCreationSettingsService.IsAbsolutePath(DrawingPath) ||
                !DrawingCreationSettingsService.IsDrawingPath(DrawingPath))
            {
                error = "Argument 'drawing_path' must be an absolute SolidWorks drawing path.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads 'limit' again from the raw data, because Limit alone cannot tell an explicit value
        /// from the default. Only an explicit value is checked: 0 and -5 fail, 1 and 2000 pass,
        /// 2001 fails.
        /// </summary>
        private bool IsValidLimit(Dictionary<string, object> data, out string error)
        {
            error = "";
            int? hasLimit = JsonObjectReader.GetNullableInt(data, "limit");
            if (!hasLimit.HasValue || (Limit >= 1 && Limit <= MaximumLimit))
            {
                return true;
            }

            error = "Argument 'limit' must be between 1 and " +
                    MaximumLimit.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        /// <summary>
        /// An empty Types list always passes. Types are refused for structure and fonts; for the
        /// other two actions, each entry must be a known name for that action.
        /// </summary>
        private bool IsValidTypes(out string error)
        {
            error = "";
            if (Types.Count == 0)
            {
                return true;
            }

            if (Action == DrawingContentAction.Structure || Action == DrawingContentAction.Fonts)
            {
                error = "Argument 'types' is not allowed for action '" +
                        GetActionName(Action) + "'.";
                return false;
            }

            return AreKnownTypes(out error);
        }

        /// <summary>
        /// font_name is accepted only with the fonts action. For any other action an empty name
        /// passes and a non-empty one fails.
        /// </summary>
        private bool IsValidFontName(out string error)
        {
            error = "";
            if (FontName.Length == 0 || Action == DrawingContentAction.Fonts)
            {
                return true;
            }

            error = "Argument 'font_name' is allowed only for action 'fonts'.";
            return false;
        }

        /// <summary>
        /// Reached only for tables or annotations, because IsValidTypes has already rejected the
        /// other actions, so the else branch means annotations. List.Contains uses default string
        /// equality, so names are case-sensitive. The first unknown entry stops the loop and is
        /// named in the error together with the full supported list.
        /// </summary>
        private bool AreKnownTypes(out string error)
        {
            List<string> supported = Action == DrawingContentAction.Tables
                ? DrawingElementTypeNames.GetTableTypeNames()
                : DrawingElementTypeNames.GetAnnotationTypeNames();

            foreach (string type in Types)
            {
                if (!supported.Contains(type))
                {
                    error = "Argument 'types' contains an unsupported value '" + type +
                            "'. Supported values: " + string.Join(", ", supported.ToArray()) + ".";
                    return false;
                }
            }

            // Assigned here because the out parameter has not been set on the success path before
            // this point.
            error = "";
            return true;
        }

        /// <summary>
        /// The sheet, view and font filters treat an empty value as matching everything and
        /// otherwise ignore case. For example, a SheetName of "sheet1" matches a sheet named
        /// "Sheet1".
        /// </summary>
        public bool IsSheetMatched(string sheetName)
        {
            return SheetName.Length == 0 ||
                   string.Equals(SheetName, sheetName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsViewMatched(string viewName)
        {
            return ViewName.Length == 0 ||
                   string.Equals(ViewName, viewName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unlike the other filters, types match case-sensitively through List.Contains. An empty
        /// Types list matches every type.
        /// </summary>
        public bool IsTypeMatched(string typeName)
        {
            return Types.Count == 0 || Types.Contains(typeName);
        }

        public bool IsFontMatched(string fontName)
        {
            return FontName.Length == 0 ||
                   string.Equals(FontName, fontName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Result of a content query. The collections are created in the constructor and have private
    /// setters, so callers add to them but never replace them or find them null.
    /// </summary>
    internal sealed class DrawingContentReport
    {
        public DrawingContentReport()
        {
            Sheets = new List<DrawingSheetContent>();
            Tables = new List<DrawingTableContent>();
            Annotations = new List<DrawingAnnotationContent>();
            Fonts = new List<DrawingFontUsage>();
            DocumentFonts = new List<DrawingDocumentFont>();
            FontItems = new List<DrawingFontItem>();
            Warnings = new List<string>();
        }

        public string DrawingPath { get; set; }
        public string DrawingName { get; set; }
        public string ActiveSheetName { get; set; }
        public bool WasOpenedByTool { get; set; }
        public List<DrawingSheetContent> Sheets { get; private set; }
        public List<DrawingTableContent> Tables { get; private set; }
        public List<DrawingAnnotationContent> Annotations { get; private set; }
        public List<DrawingFontUsage> Fonts { get; private set; }
        public List<DrawingDocumentFont> DocumentFonts { get; private set; }
        public List<DrawingFontItem> FontItems { get; private set; }
        public int MatchedCount { get; set; }
        public bool IsTruncated { get; set; }
        public List<string> Warnings { get; private set; }
    }

    /// <summary>
    /// Per-sheet summary. ElementCounts uses ordinal keys, so names that differ only in case are
    /// counted separately.
    /// </summary>
    internal sealed class DrawingSheetContent
    {
        public DrawingSheetContent()
        {
            Views = new List<DrawingViewContent>();
            Tables = new List<DrawingTableContent>();
            ElementCounts = new Dictionary<string, int>(StringComparer.Ordinal);
        }

        public string Name { get; set; }
        public string PaperSize { get; set; }
        public double WidthMm { get; set; }
        public double HeightMm { get; set; }
        public string Scale { get; set; }
        public string ProjectionAngle { get; set; }
        public string SheetFormatName { get; set; }
        public string TemplateName { get; set; }
        public int AnnotationCount { get; set; }
        public List<DrawingViewContent> Views { get; private set; }
        public List<DrawingTableContent> Tables { get; private set; }
        public Dictionary<string, int> ElementCounts { get; private set; }
    }

    internal sealed class DrawingViewContent
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsSheet { get; set; }
        public string ModelPath { get; set; }
        public string Configuration { get; set; }
        public string Scale { get; set; }
        public double PositionXMm { get; set; }
        public double PositionYMm { get; set; }
        public int AnnotationCount { get; set; }
        public int TableCount { get; set; }
    }

    /// <summary>
    /// Rows and RawRows hold one string array per row; both start empty, as does ColumnTitles.
    /// </summary>
    internal sealed class DrawingTableContent
    {
        public DrawingTableContent()
        {
            ColumnTitles = new List<string>();
            Rows = new List<string[]>();
            RawRows = new List<string[]>();
        }

        public string SheetName { get; set; }
        public string ViewName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public int HeaderCount { get; set; }
        public List<string> ColumnTitles { get; private set; }
        public List<string[]> Rows { get; private set; }
        public List<string[]> RawRows { get; private set; }
    }

    internal sealed class DrawingAnnotationContent
    {
        public string SheetName { get; set; }
        public string ViewName { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string LinkedText { get; set; }
        public string DimensionName { get; set; }
        /// <summary>
        /// Nullable, so an annotation without a numeric value can be told apart from one whose
        /// value is zero.
        /// </summary>
        public double? Value { get; set; }
        public double PositionXMm { get; set; }
        public double PositionYMm { get; set; }
    }

    /// <summary>
    /// Item is not created by this type and stays null unless set.
    /// </summary>
    internal sealed class DrawingFontUsageEntry
    {
        public string Type { get; set; }
        public string FontName { get; set; }
        public bool UseDocumentFont { get; set; }
        public DrawingFontItem Item { get; set; }
    }

    /// <summary>
    /// TableName starts as an empty string. Row and Column are nullable, so an item outside a table
    /// can leave them unset.
    /// </summary>
    internal sealed class DrawingFontItem
    {
        public DrawingFontItem()
        {
            TableName = "";
        }

        public string SheetName { get; set; }
        public string ViewName { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string TableName { get; set; }
        public int? Row { get; set; }
        public int? Column { get; set; }
    }

    internal sealed class DrawingFontSource
    {
        public string Type { get; set; }
        public int Count { get; set; }
        public int UseDocumentFontCount { get; set; }
    }

    /// <summary>
    /// Sources starts as an empty list with a private setter, ready for per-type entries.
    /// </summary>
    internal sealed class DrawingFontUsage
    {
        public DrawingFontUsage()
        {
            Sources = new List<DrawingFontSource>();
        }

        public string FontName { get; set; }
        public bool Installed { get; set; }
        public int UsageCount { get; set; }
        public int UseDocumentFontCount { get; set; }
        public List<DrawingFontSource> Sources { get; private set; }
    }

    internal sealed class DrawingDocumentFont
    {
        public string Setting { get; set; }
        public DrawingTableTextFormat Format { get; set; }
    }

    /// <summary>
    /// The constructor gives each instance a fresh Id of 32 hexadecimal digits without hyphens
    /// (Guid format "N"), empty strings for the text fields and a new placement. Note,
    /// SurfaceFinish and Table stay null until set.
    /// </summary>
    internal sealed class RegularElement
    {
        public RegularElement()
        {
            Id = Guid.NewGuid().ToString("N");
            Name = "";
            SourceDrawingPath = "";
            SourceSheetName = "";
            Layer = "";
            Placement = new RegularElementPlacement();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public RegularElementKind Kind { get; set; }
        public string SourceDrawingPath { get; set; }
        public string SourceSheetName { get; set; }
        public double SourceSheetWidthMm { get; set; }
        public double SourceSheetHeightMm { get; set; }
        public string Layer { get; set; }
        public DateTime SavedAtUtc { get; set; }
        public RegularElementPlacement Placement { get; set; }
        public RegularNoteData Note { get; set; }
        public RegularSurfaceFinishData SurfaceFinish { get; set; }
        public RegularTableData Table { get; set; }
    }

    internal sealed class RegularElementPlacement
    {
        public RegularElementSheetScope SheetScope { get; set; }
        public RegularElementCorner Corner { get; set; }
        public double OffsetXMm { get; set; }
        public double OffsetYMm { get; set; }
        public bool AttachToTableAnchor { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy of the five properties. The offsets and the flag
        /// are value types, so changing them on the copy leaves the original unchanged.
        /// </summary>
        public RegularElementPlacement Clone()
        {
            return (RegularElementPlacement)MemberwiseClone();
        }
    }

    /// <summary>
    /// Text and DisplayText start empty; TextFormat stays null until assigned.
    /// </summary>
    internal sealed class RegularNoteData
    {
        public RegularNoteData()
        {
            Text = "";
            DisplayText = "";
        }

        public string Text { get; set; }
        public string DisplayText { get; set; }
        public double AngleRadians { get; set; }
        public int Justification { get; set; }
        public int BalloonStyle { get; set; }
        public int BalloonSize { get; set; }
        public RegularTextFormat TextFormat { get; set; }
    }

    internal sealed class RegularTextFormat
    {
        public string TypeFaceName { get; set; }
        public double CharHeightMm { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikeout { get; set; }
        public double WidthFactor { get; set; }
        public double CharSpacingFactor { get; set; }
        public double LineSpacingMm { get; set; }
        public double ObliqueAngle { get; set; }
    }

    /// <summary>
    /// Texts starts as an empty list but has a public setter, so a caller can replace it, including
    /// with null.
    /// </summary>
    internal sealed class RegularSurfaceFinishData
    {
        public RegularSurfaceFinishData()
        {
            Texts = new List<string>();
        }

        public int SymbolType { get; set; }
        public int SurfaceTexture { get; set; }
        public bool AllAround { get; set; }
        public int LayDirection { get; set; }
        public double AngleRadians { get; set; }
        public List<string> Texts { get; set; }
    }

    /// <summary>
    /// Cells and DisplayedCells are lists of rows, each row a list of cell strings; both start with
    /// no rows.
    /// </summary>
    internal sealed class RegularTableData
    {
        public RegularTableData()
        {
            TemplateFileName = "";
            Cells = new List<List<string>>();
            DisplayedCells = new List<List<string>>();
        }

        public string TemplateFileName { get; set; }
        public int AnchorType { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public List<List<string>> Cells { get; set; }
        public List<List<string>> DisplayedCells { get; set; }
    }
}
