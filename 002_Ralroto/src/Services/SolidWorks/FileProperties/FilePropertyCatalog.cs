/*
 * Maps between the text names used for custom-property types and summary-information fields and
 * the integer codes the SolidWorks API uses. Type lookups work both ways with fallbacks: an
 * unknown name becomes the text code, and an unknown code becomes "unknown". Summary fields are
 * split into an editable list and a read-only list, and GetSummaryFieldValue turns a name into its
 * field code. Each method builds fresh collections, so callers may change what they receive, and
 * every comparison is case-sensitive.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.FileProperties
{
    internal static class FilePropertyCatalog
    {
        public const string TextType = "text";
        public const string UnknownType = "unknown";

        /// <summary>
        /// Holds every entry of the type table except "equation", which GetTypeName can report but
        /// which is not offered for writing; keep this list in step with GetTypeValues.
        /// </summary>
        public static List<string> GetWritableTypeNames()
        {
            return new List<string> { TextType, "number", "double", "yes_no", "date" };
        }

        /// <summary>
        /// The match is exact and case-sensitive; an unrecognised or null name falls back to the
        /// text code, so "Number" is written as text.
        /// </summary>
        public static int GetTypeValue(string name)
        {
            foreach (KeyValuePair<string, int> type in GetTypeValues())
            {
                if (string.Equals(type.Key, name, StringComparison.Ordinal))
                {
                    return type.Value;
                }
            }

            return (int)swCustomInfoType_e.swCustomInfoText;
        }

        /// <summary>
        /// The first entry with an equal code wins; codes outside the table give UnknownType.
        /// </summary>
        public static string GetTypeName(int value)
        {
            foreach (KeyValuePair<string, int> type in GetTypeValues())
            {
                if (type.Value == value)
                {
                    return type.Key;
                }
            }

            return UnknownType;
        }

        /// <summary>
        /// Shared by both type lookups, so a type added here becomes readable and writable by name
        /// at once.
        /// </summary>
        private static Dictionary<string, int> GetTypeValues()
        {
            return new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { TextType, (int)swCustomInfoType_e.swCustomInfoText },
                { "number", (int)swCustomInfoType_e.swCustomInfoNumber },
                { "double", (int)swCustomInfoType_e.swCustomInfoDouble },
                { "yes_no", (int)swCustomInfoType_e.swCustomInfoYesOrNo },
                { "date", (int)swCustomInfoType_e.swCustomInfoDate },
                { "equation", 105 }
            };
        }

        public static List<string> GetEditableSummaryFieldNames()
        {
            return new List<string>
            {
                "title", "subject", "author", "keywords", "comment"
            };
        }

        /// <summary>
        /// Editable names come first, then read-only ones. AddRange does not alter shared state
        /// because GetEditableSummaryFieldNames returns a new list each call.
        /// </summary>
        public static List<string> GetSummaryFieldNames()
        {
            List<string> names = GetEditableSummaryFieldNames();
            names.AddRange(GetReadOnlySummaryFieldNames());
            return names;
        }

        public static List<string> GetReadOnlySummaryFieldNames()
        {
            return new List<string> { "saved_by", "create_date", "save_date" };
        }

        /// <summary>
        /// List.Contains compares case-sensitively, so "Title" is not editable.
        /// </summary>
        public static bool IsEditableSummaryField(string name)
        {
            return GetEditableSummaryFieldNames().Contains(name);
        }

        public static bool IsSummaryField(string name)
        {
            return GetSummaryFieldNames().Contains(name);
        }

        /// <summary>
        /// Returns -1 for any name outside the table.
        /// </summary>
        public static int GetSummaryFieldValue(string name)
        {
            int value;
            if (!GetSummaryFieldValues().TryGetValue(name, out value))
            {
                return -1;
            }

            return value;
        }

        private static Dictionary<string, int> GetSummaryFieldValues()
        {
            return new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "title", (int)swSummInfoField_e.swSumInfoTitle },
                { "subject", (int)swSummInfoField_e.swSumInfoSubject },
                { "author", (int)swSummInfoField_e.swSumInfoAuthor },
                { "keywords", (int)swSummInfoField_e.swSumInfoKeywords },
                { "comment", (int)swSummInfoField_e.swSumInfoComment },
                { "saved_by", (int)swSummInfoField_e.swSumInfoSavedBy },
                { "create_date", (int)swSummInfoField_e.swSumInfoCreateDate },
                { "save_date", (int)swSummInfoField_e.swSumInfoSaveDate }
            };
        }
    }
}
