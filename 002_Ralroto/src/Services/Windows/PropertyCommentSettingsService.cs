/*
 * Stores the tooltip comments of main table columns, following the same pattern as the automatic
 * fill rules. The comments live in one JSON object in application settings keyed by property key,
 * and saved additional-property rows take part. GetComments parses the stored object and reports
 * parse failures as FormatException. GetComment prefers the comment on a v2 additional-property
 * row with a matching LegacyKey and otherwise reads the dictionary. SetComment writes the JSON
 * entry and any matching row, then saves settings once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Windows;
using ralroto.Properties;

namespace ralroto.Services.Windows
{
    internal static class PropertyCommentSettingsService
    {
        /// <summary>
        /// Empty settings or a JSON null give an empty dictionary. Each call returns a new one,
        /// which SetComment changes before serializing it again.
        /// </summary>
        internal static Dictionary<string, string> GetComments()
        {
            string data = Settings.Default.main_table_column_comments;
            if (string.IsNullOrEmpty(data))
            {
                return new Dictionary<string, string>();
            }

            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer =
                    new System.Web.Script.Serialization.JavaScriptSerializer();
                return serializer.Deserialize<Dictionary<string, string>>(data)
                    ?? new Dictionary<string, string>();
            }
            catch (ArgumentException exception)
            {
                throw new FormatException("[COLCOMMENT-001] Column comments could not be read.", exception);
            }
            catch (InvalidOperationException exception)
            {
                throw new FormatException("[COLCOMMENT-002] Column comments have an invalid structure.", exception);
            }
        }

        /// <summary>
        /// A missing key, a null stored value and a null dictionary all give an empty string, never
        /// null.
        /// </summary>
        internal static string GetComment(string key, IDictionary<string, string> comments)
        {
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }

            // Rows are consulted only when the additional properties setting starts with "v2|". A
            // matching row wins even if its comment is empty.
            if ((Settings.Default.additional_properties_table ?? "")
                .StartsWith("v2|", StringComparison.Ordinal))
            {
                AdditionalPropertyDefinition property = AdditionalPropertySettingsService
                    .GetSavedAdditionalPropertyRows()
                    .FirstOrDefault(row => row.LegacyKey == key);
                if (property != null)
                {
                    return property.Comment ?? "";
                }
            }

            string comment;
            return comments != null && comments.TryGetValue(key, out comment)
                ? comment ?? ""
                : "";
        }

        /// <summary>
        /// A null comment is stored as empty text. Unlike GetComment, this updates a matching row
        /// whatever the format of the additional properties setting. A FormatException from
        /// GetComments stops the method before anything is written.
        /// </summary>
        internal static void SetComment(string key, string comment)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key");
            }

            Dictionary<string, string> comments = GetComments();
            comments[key] = comment ?? "";
            Settings.Default.main_table_column_comments =
                new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(comments);
            System.Collections.Generic.List<AdditionalPropertyDefinition> properties =
                AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            AdditionalPropertyDefinition property = properties.FirstOrDefault(
                row => row.LegacyKey == key);
            if (property != null)
            {
                property.Comment = comment ?? "";
                AdditionalPropertySettingsService.SaveAdditionalPropertyRows(properties);
            }
            Settings.Default.Save();
        }
    }
}
