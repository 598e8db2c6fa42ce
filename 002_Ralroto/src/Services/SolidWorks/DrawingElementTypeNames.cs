/*
 * Translates SolidWorks integer type codes for annotations, tables, views and paper sizes into
 * lowercase names, and translates table names back to codes. Each category has its own private
 * dictionary. The public getters share one lookup that returns "unknown" for any code not listed.
 * The list getters return names in ordinal order, so output does not depend on dictionary order.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingElementTypeNames
    {
        /// <summary>
        /// Shared fallback for all four lookups. It is not a value in any table, so TryGetTableType
        /// rejects it.
        /// </summary>
        public const string UnknownType = "unknown";

        private static readonly Dictionary<int, string> AnnotationTypes = new()
        {
            { 1, "cosmetic_thread" },
            { 2, "datum_tag" },
            { 3, "datum_target" },
            { 4, "dimension" },
            { 5, "geometric_tolerance" },
            { 6, "note" },
            { 7, "surface_finish" },
            { 8, "weld_symbol" },
            { 9, "custom_symbol" },
            { 10, "dowel_symbol" },
            { 11, "leader" },
            { 12, "block" },
            { 13, "center_mark" },
            { 14, "table" },
            { 15, "center_line" },
            { 16, "datum_origin" },
            { 17, "weld_bead" },
            { 18, "revision_cloud" },
            { 19, "pmi" }
        };

        /// <summary>
        /// Zero is a real entry here ("general"), unlike the annotation and view tables, which
        /// start at 1.
        /// </summary>
        private static readonly Dictionary<int, string> TableTypes = new()
        {
            { 0, "general" },
            { 1, "hole_chart" },
            { 2, "bill_of_materials" },
            { 3, "revision_block" },
            { 4, "weldment_cut_list" },
            { 5, "title_block" },
            { 6, "weld_table" },
            { 7, "bend_table" },
            { 8, "punch_table" },
            { 9, "general_tolerance" },
            { 10, "family_table" }
        };

        private static readonly Dictionary<int, string> ViewTypes = new()
        {
            { 1, "sheet" },
            { 2, "section" },
            { 3, "detail" },
            { 4, "projected" },
            { 5, "auxiliary" },
            { 6, "standard" },
            { 7, "named" },
            { 8, "relative" },
            { 9, "detached" },
            { 10, "alternate_position" }
        };

        private static readonly Dictionary<int, string> PaperSizes = new()
        {
            { 0, "a_landscape" },
            { 1, "a_portrait" },
            { 2, "b" },
            { 3, "c" },
            { 4, "d" },
            { 5, "e" },
            { 6, "a4_landscape" },
            { 7, "a4_portrait" },
            { 8, "a3" },
            { 9, "a2" },
            { 10, "a1" },
            { 11, "a0" },
            { 12, "user_defined" }
        };

        public static string GetAnnotationTypeName(int annotationType)
        {
            return GetName(AnnotationTypes, annotationType);
        }

        public static string GetTableTypeName(int tableType)
        {
            return GetName(TableTypes, tableType);
        }

        public static string GetViewTypeName(int viewType)
        {
            return GetName(ViewTypes, viewType);
        }

        public static string GetPaperSizeName(int paperSize)
        {
            return GetName(PaperSizes, paperSize);
        }

        public static List<string> GetAnnotationTypeNames()
        {
            return GetNames(AnnotationTypes);
        }

        public static List<string> GetTableTypeNames()
        {
            return GetNames(TableTypes);
        }

        /// <summary>
        /// Reverse lookup by linear scan over TableTypes, exact and case-sensitive. For example,
        /// "bill_of_materials" gives 2, while "Bill_Of_Materials", an empty string or null gives
        /// false.
        /// </summary>
        public static bool TryGetTableType(string typeName, out int tableType)
        {
            // tableType is 0 on failure, which is also the code for "general". Callers must check
            // the return value rather than the output.
            tableType = 0;
            if (string.IsNullOrEmpty(typeName))
                return false;

            foreach (var item in TableTypes)
            {
                if (!string.Equals(item.Value, typeName, StringComparison.Ordinal))
                    continue;

                tableType = item.Key;
                return true;
            }

            return false;
        }

        private static string GetName(Dictionary<int, string> names, int key)
        {
            // Example: GetViewTypeName(3) returns "detail", and GetViewTypeName(0) returns
            // "unknown" because the view table has no 0 key.
            return names.TryGetValue(key, out string? value) ? value : UnknownType;
        }

        private static List<string> GetNames(Dictionary<int, string> names)
        {
            // A new list is built per call, so callers may change it without affecting the tables.
            // Ordinal sorting puts "block" before "center_line" regardless of culture.
            var result = new List<string>(names.Values);
            result.Sort(StringComparer.Ordinal);
            return result;
        }
    }
}
