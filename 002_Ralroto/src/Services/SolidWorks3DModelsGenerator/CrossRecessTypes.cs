/*
 * Turns recess_type text into a CrossRecessType. Surrounding spaces are ignored and case does not
 * matter. Parse throws for empty or unknown input, while TryParse returns false.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class CrossRecessTypes
    {
        /// <summary>
        /// The comparer lets "h" and "Z" match as well as "H" and "Z".
        /// </summary>
        private static readonly Dictionary<string, CrossRecessType> Types =
            new Dictionary<string, CrossRecessType>(StringComparer.OrdinalIgnoreCase)
            {
                { "H", CrossRecessType.TypeH },
                { "Z", CrossRecessType.TypeZ }
            };

        /// <summary>
        /// Used only in error messages, so it must be kept in step with the dictionary keys by
        /// hand.
        /// </summary>
        public const string SupportedTypesText = "H, Z";

        public static CrossRecessType Parse(string value)
        {
            // Null is treated as empty and reported as XRECGEOM-001.
            string normalized = (value ?? "").Trim();
            if (normalized.Length == 0)
            {
                throw new ArgumentException(
                    "[XRECGEOM-001] recess_type is required; supported: " + SupportedTypesText + ".");
            }

            CrossRecessType recessType;
            if (TryParse(normalized, out recessType))
            {
                return recessType;
            }

            throw new ArgumentException(
                "[XRECGEOM-002] recess_type '" + normalized + "' is not supported; supported: "
                + SupportedTypesText + ".");
        }

        public static bool TryParse(string value, out CrossRecessType recessType)
        {
            // Null becomes an empty string here, so TryParse returns false for it rather than
            // throwing.
            return Types.TryGetValue((value ?? "").Trim(), out recessType);
        }
    }
}
