/*
 * Translates text option names from requests into the integer codes that SolidWorks table calls
 * take, and turns some of those codes back into names for output. Each option argument has its own
 * case-sensitive catalog, chosen by GetCatalog from the argument name. TryGetValue and GetValue
 * look up a name, the Get…Name methods scan a catalog for a value, and GetAllowedValues lists a
 * catalog's names for use in messages. Option names are unique only within one catalog: "none"
 * maps to 0 for indented_numbering and header_position but to -1 for line weights, so the argument
 * name must always come with the option name.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks.Tables
{
    /// <summary>
    /// Converts JSON option names into the numbers documented by SolidWorks.
    /// </summary>
    internal static class DrawingTableOptionNames
    {
        /// <summary>
        /// Ordinal comparison makes every lookup exact and case-sensitive, so "Top_Left" or
        /// "top-left" is not found and callers fall back or skip. Values within each catalog are
        /// distinct, which keeps the reverse lookup in GetName unambiguous.
        /// </summary>
        private static readonly Dictionary<string, int> AnchorTypes =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "top_left", 1 },
                { "top_right", 2 },
                { "bottom_left", 3 },
                { "bottom_right", 4 }
            };

        /// <summary>
        /// Structure edits use this catalog with different fallbacks: 4 ("last") when inserting and
        /// 2 ("before") when moving.
        /// </summary>
        private static readonly Dictionary<string, int> InsertPositions =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "first", 1 },
                { "before", 2 },
                { "after", 3 },
                { "last", 4 }
            };

        private static readonly Dictionary<string, int> BomTypes =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "parts_only", 1 },
                { "top_level", 2 },
                { "indented", 3 },
                { "flattened", 4 }
            };

        private static readonly Dictionary<string, int> IndentedNumberings =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "none", 0 },
                { "detailed", 1 },
                { "flat", 2 }
            };

        private static readonly Dictionary<string, int> HorizontalJustifications =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "left", 1 },
                { "center", 2 },
                { "right", 3 }
            };

        private static readonly Dictionary<string, int> VerticalJustifications =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "top", 0 },
                { "middle", 1 },
                { "bottom", 2 }
            };

        private static readonly Dictionary<string, int> HeaderPositions =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "none", 0 },
                { "top", 1 },
                { "bottom", 2 }
            };

        private static readonly Dictionary<string, int> SizeBehaviors =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "table_can_change", 0 },
                { "absorbed_by_next", 1 },
                { "absorbed_by_previous", 2 }
            };

        private static readonly Dictionary<string, int> ColumnWidthStyles =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "default", 0 },
                { "single_line_tight", 1 },
                { "multiline_tight", 2 }
            };

        private static readonly Dictionary<string, int> RevisionSymbolShapes =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "circle", 1 },
                { "square", 2 },
                { "triangle", 3 },
                { "hexagon", 4 }
            };

        private static readonly Dictionary<string, int> HoleTagStyles =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "alphanumeric", 1 },
                { "numeric", 2 },
                { "manual", 3 }
            };

        private static readonly Dictionary<string, int> HoleTagOrders =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "xy", 1 },
                { "reduce_tool_path", 2 },
                { "radial", 3 }
            };

        private static readonly Dictionary<string, int> Visibilities =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "visible", 1 },
                { "half_hidden", 2 },
                { "hidden", 3 }
            };

        /// <summary>
        /// Shared by both border_line_weight and grid_line_weight, so the two arguments accept
        /// exactly the same names.
        /// </summary>
        private static readonly Dictionary<string, int> LineWeights =
            new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "none", -1 },
                { "thin", 0 },
                { "normal", 1 },
                { "thick", 2 },
                { "thick2", 3 },
                { "thick3", 4 },
                { "thick4", 5 },
                { "thick5", 6 },
                { "thick6", 7 },
                { "layer", 9 }
            };

        /// <summary>
        /// Reads a SolidWorks value from a supported text option.
        /// </summary>
        public static bool TryGetValue(string argumentName, string name, out int value)
        {
            // Pre-set so the out value is 0 on every failure path, including an unknown argument
            // where no dictionary lookup runs. Because 0 is also a real code in several catalogs
            // (for example "none" or "top"), callers must test the returned bool, not the value.
            value = 0;
            Dictionary<string, int> catalog = GetCatalog(argumentName);
            // Fails when the argument has no catalog, when name is null (Dictionary.TryGetValue
            // would throw on a null key), or when the name is not listed.
            return catalog != null && name != null && catalog.TryGetValue(name, out value);
        }

        /// <summary>
        /// Reads a SolidWorks value from a supported text option, with a fallback.
        /// </summary>
        public static int GetValue(string argumentName, string name, int fallback)
        {
            int value;
            // Example: GetValue("position", "middle", 4) finds no "middle" in the insert-position
            // catalog and returns 4. An empty or null name also returns the fallback.
            return TryGetValue(argumentName, name, out value) ? value : fallback;
        }

        /// <summary>
        /// Converts a SolidWorks table anchor value into its option name.
        /// </summary>
        public static string GetAnchorTypeName(int value)
        {
            // An unlisted code such as 0 gives an empty string, not null.
            return GetName(AnchorTypes, value);
        }

        /// <summary>
        /// Converts a SolidWorks annotation visibility value into its option name.
        /// </summary>
        public static string GetVisibilityName(int value)
        {
            return GetName(Visibilities, value);
        }

        /// <summary>
        /// Converts a SolidWorks vertical justification value into its option name.
        /// </summary>
        public static string GetVerticalJustificationName(int value)
        {
            return GetName(VerticalJustifications, value);
        }

        /// <summary>
        /// Converts a SolidWorks horizontal justification value into its option name.
        /// </summary>
        public static string GetHorizontalJustificationName(int value)
        {
            return GetName(HorizontalJustifications, value);
        }

        /// <summary>
        /// Formats the supported text values for one update argument.
        /// </summary>
        public static string GetAllowedValues(string argumentName)
        {
            Dictionary<string, int> catalog = GetCatalog(argumentName);
            // An unknown argument gives an empty string. For hole_tag_order the result is the
            // three catalog names joined by ", ", in the dictionary's enumeration order.
            return catalog == null ? "" : string.Join(", ", GetKeys(catalog));
        }

        /// <summary>
        /// Matching uses plain string equality, so a null or differently cased argument name
        /// returns null, which the lookups above treat as "not supported".
        /// </summary>
        private static Dictionary<string, int> GetCatalog(string argumentName)
        {
            if (argumentName == "anchor_type") return AnchorTypes;
            if (argumentName == "position") return InsertPositions;
            if (argumentName == "bom_type") return BomTypes;
            if (argumentName == "indented_numbering") return IndentedNumberings;
            if (argumentName == "horizontal_justification") return HorizontalJustifications;
            if (argumentName == "vertical_justification") return VerticalJustifications;
            if (argumentName == "header_position") return HeaderPositions;
            if (argumentName == "size_behavior") return SizeBehaviors;
            if (argumentName == "column_width_style") return ColumnWidthStyles;
            if (argumentName == "revision_symbol_shape") return RevisionSymbolShapes;
            if (argumentName == "hole_tag_style") return HoleTagStyles;
            if (argumentName == "hole_tag_order") return HoleTagOrders;
            if (argumentName == "visibility") return Visibilities;
            if (argumentName == "border_line_weight" || argumentName == "grid_line_weight")
                return LineWeights;
            return null;
        }

        /// <summary>
        /// Copies the keys into an array so string.Join receives a fixed list of names.
        /// </summary>
        private static string[] GetKeys(Dictionary<string, int> names)
        {
            string[] keys = new string[names.Count];
            names.Keys.CopyTo(keys, 0);
            return keys;
        }

        /// <summary>
        /// Linear scan over a small catalog, returning the key whose value matches. Because values
        /// are unique per catalog, at most one key can match, and an empty string means the code
        /// has no name here.
        /// </summary>
        private static string GetName(Dictionary<string, int> names, int value)
        {
            foreach (KeyValuePair<string, int> item in names)
            {
                if (item.Value == value)
                {
                    return item.Key;
                }
            }

            return "";
        }
    }
}
