/*
 * Reads and writes the additional property rows kept in one settings string. It reads three stored
 * forms: empty (rows built from the legacy field names), colon-separated Base64 names, and "v2|"
 * followed by JSON. Writing always produces the JSON form. Every setter reloads the whole list,
 * changes one row found by its trimmed, case-insensitive name, and saves the whole list back.
 * CreateProperty picks a name that is unique among the rows it is given.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Services.Localization;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Stores the main table's additional property rows in settings as "v2|" plus JSON. Before
    /// any row was saved, the built-in fields of older versions give the rows, under the names
    /// the user gave them there.
    /// </summary>
    internal static class AdditionalPropertySettingsService
    {
        /// <summary>
        /// Marks the JSON form and separates it from the older colon-separated form.
        /// </summary>
        private const string Prefix = "v2|";
        private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider(
            "ralroto.Resources.Localization.DesktopSettings");

        /// <summary>Built-in fields: key, older settings name, English name.</summary>
        private static readonly string[][] LegacyFields =
        {
            new[] { "description", "name_for_field_description", "Description" },
            new[] { "name", "name_for_field_nomination", "Name" },
            new[] { "position", "name_for_field_position", "Position" },
            new[] { "project", "name_for_field_project", "Project" },
            new[] { "author", "name_for_field_autor", "Author" },
            new[] { "checked_by", "name_for_field_checked", "Checked by" },
            new[] { "approved_by", "name_for_field_approved", "Approved by" },
            new[] { "date", "name_for_field_date", "Date" },
            new[] { "material", "name_for_field_material", "Material" },
            new[] { "weight", "name_for_field_weight", "Weight" },
            new[] { "height", "name_for_field_height", "Height" },
            new[] { "width", "name_for_field_width", "Width" },
            new[] { "length", "name_for_field_length", "Length" }
        };

        internal static List<AdditionalPropertyDefinition> GetSavedAdditionalPropertyRows()
        {
            // A null setting is treated like an empty one.
            string data = Settings.Default.additional_properties_table ?? "";
            // Nothing is saved here, so the legacy rows are rebuilt on every read until a save
            // stores the JSON form.
            if (data.Length == 0) return GetLegacyRows();
            // Ordinal comparison, so only the exact prefix selects the JSON form.
            if (!data.StartsWith(Prefix, StringComparison.Ordinal))
            {
                // The older form: Base64 names separated by colons, every column visible.
                return data.Split(':').Where(item => item.Length > 0).Select(DecodeName)
                    .Where(name => name.Length > 0).Select(name => new AdditionalPropertyDefinition(name, true)).ToList();
            }
            try
            {
                // A JSON null gives an empty list rather than null.
                return new System.Web.Script.Serialization.JavaScriptSerializer()
                    .Deserialize<List<AdditionalPropertyDefinition>>(data.Substring(Prefix.Length))
                    ?? new List<AdditionalPropertyDefinition>();
            }
            catch (ArgumentException)
            {
                // Unreadable JSON gives an empty list. The stored string stays as it is until the
                // next save replaces it.
                return new List<AdditionalPropertyDefinition>();
            }
            catch (InvalidOperationException)
            {
                return new List<AdditionalPropertyDefinition>();
            }
        }

        internal static void SaveAdditionalPropertyRows(IEnumerable<AdditionalPropertyDefinition> rows)
        {
            // A null sequence is saved as an empty list, and null rows are dropped.
            Settings.Default.additional_properties_table = Prefix
                + new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(
                    (rows ?? Enumerable.Empty<AdditionalPropertyDefinition>()).Where(row => row != null).ToList());
            // Persists at once, so each setter call writes the settings file.
            Settings.Default.Save();
        }

        /// <summary>
        /// A new row named after the template's property (or "Property N"), made unique among
        /// the rows, with the template's rule.
        /// </summary>
        internal static AdditionalPropertyDefinition CreateProperty(IEnumerable<AdditionalPropertyDefinition> rows, AutomaticFillOption template)
        {
            // Names are trimmed and compared without case, the same way Find matches them.
            HashSet<string> names = new HashSet<string>((rows ?? Enumerable.Empty<AdditionalPropertyDefinition>())
                .Select(row => (row.Name ?? "").Trim()), StringComparer.OrdinalIgnoreCase);
            // A template with an empty property name falls back to the localized "Property".
            string baseName = template != null && template.PropertyName.Length > 0
                ? template.PropertyName
                : TextProvider.GetString("MainSettings.NewPropertyName", "Property");
            string name = baseName;
            // Numbering starts at 2. For example, if "Material" and "Material 2" exist, the result
            // is "Material 3".
            for (int number = 2; names.Contains(name); number++) name = baseName + " " + number;
            // The rule is copied from the template's expression, or left empty when there is no
            // template.
            return new AdditionalPropertyDefinition(name, true)
            {
                AutomaticFillRule = template?.Expression ?? ""
            };
        }

        /// <summary>The name a built-in field had in older settings, or "".</summary>
        internal static string GetLegacyPropertyName(string key)
        {
            string[] field = FindField(key);
            if (field == null) return "";
            try
            {
                // The settings indexer throws for a name the settings do not define; a value that
                // is not a string reads as "".
                return (Settings.Default[field[1]] as string ?? "").Trim();
            }
            catch (SettingsPropertyNotFoundException)
            {
                return "";
            }
        }

        /// <summary>The name a built-in field has by default, in the program's language.</summary>
        internal static string GetOriginalPropertyName(string key)
        {
            string[] field = FindField(key);
            // Looks up the localized name by field key, with the English name as the fallback.
            return field == null ? "" : TextProvider.GetString("MainSettings.PropertyTemplateName." + field[0], field[2]);
        }

        internal static bool IsWrittenToSolidWorks(string name)
        {
            // A name without a row counts as written.
            return Find(GetSavedAdditionalPropertyRows(), name)?.IsWrittenToSolidWorks ?? true;
        }

        internal static bool SetWrittenToSolidWorks(string name, bool value)
        {
            return Update(name, row => row.IsWrittenToSolidWorks = value);
        }

        internal static bool SetCalculationEnabled(string name, bool value)
        {
            return Update(name, row => row.IsCalculationEnabled = value);
        }

        internal static bool SetPropertyOverwriteExisting(string name, bool value)
        {
            return Update(name, row => row.OverwriteExisting = value);
        }

        internal static bool SetAutomaticFillRule(string name, string rule)
        {
            return Update(name, row => row.AutomaticFillRule = rule ?? "");
        }

        internal static bool SetShowEvaluatedValue(string name, bool value)
        {
            return Update(name, row => row.ShowEvaluatedValue = value);
        }

        /// <summary>False when no row has the name; nothing is saved then.</summary>
        private static bool Update(string name, Action<AdditionalPropertyDefinition> change)
        {
            // When the setting is empty, this list is the legacy rows, so the first successful
            // change also stores them in the JSON form.
            List<AdditionalPropertyDefinition> rows = GetSavedAdditionalPropertyRows();
            AdditionalPropertyDefinition row = Find(rows, name);
            if (row == null) return false;
            change(row);
            SaveAdditionalPropertyRows(rows);
            return true;
        }

        private static AdditionalPropertyDefinition Find(IEnumerable<AdditionalPropertyDefinition> rows, string name)
        {
            // Compares trimmed names without case; with duplicate names, the first row wins.
            return rows.FirstOrDefault(row => string.Equals((row.Name ?? "").Trim(), (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static List<AdditionalPropertyDefinition> GetLegacyRows()
        {
            return LegacyFields.Select(field =>
            {
                // A name the user set in older settings takes precedence over the default name.
                string legacyName = GetLegacyPropertyName(field[0]);
                return new AdditionalPropertyDefinition(legacyName.Length > 0 ? legacyName : GetOriginalPropertyName(field[0]), true)
                {
                    LegacyKey = field[0]
                };
            }).ToList();
        }

        private static string[] FindField(string key)
        {
            // Matches the key ordinally; an unknown key gives null.
            return LegacyFields.FirstOrDefault(field => field[0] == key);
        }

        private static string DecodeName(string encoded)
        {
            try
            {
                // Invalid Base64 gives "", and the caller drops that item.
                return Encoding.UTF8.GetString(Convert.FromBase64String(encoded)).Trim();
            }
            catch (FormatException)
            {
                return "";
            }
        }
    }
}
