/*
 * Stores and describes the automatic fill rules of main table columns. The rules live in one JSON
 * object in application settings, keyed by property key. GetRules parses that object and reports
 * parse failures as FormatException. GetRule resolves a key in three steps: a v2
 * additional-property row first, then the stored rule after legacy migration, then a built-in
 * default. SetRule validates, migrates and stores a rule, and copies it onto any matching
 * additional-property row. The file name column also has separate calculation and overwrite flags.
 * The remaining methods build the fill options and property templates, with labels from localized
 * resources that fall back to the English text passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Services.Localization;
using ralroto.Services.Tables;

namespace ralroto.Services.Windows
{
    internal static class PropertyAutomaticFillSettingsService
    {
        /// <summary>
        /// Resource set used for every option label and template name here; a missing entry falls
        /// back to the text passed to GetText or GetPropertyName.
        /// </summary>
        private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider(
            "ralroto.Resources.Localization.DesktopSettings");
        /// <summary>
        /// Used for the first built-in date option, and also when the user's date format fails
        /// validation.
        /// </summary>
        private const string DefaultDateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Returns a new mutable dictionary on every call, which SetRule changes before serializing
        /// it again. Empty settings or a JSON null give an empty dictionary. Malformed JSON and
        /// wrongly shaped data, the two failures caught from the serializer, become a
        /// FormatException with a tagged message.
        /// </summary>
        internal static Dictionary<string, string> GetRules()
        {
            string data = Settings.Default.main_table_automatic_fill_rules;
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
                throw new FormatException("[FILLSET-001] Automatic fill settings could not be read.", exception);
            }
            catch (InvalidOperationException exception)
            {
                throw new FormatException("[FILLSET-002] Automatic fill settings have an invalid structure.", exception);
            }
        }

        /// <summary>
        /// A stored entry is returned even when its value is empty, and the default is then not
        /// consulted. For example, key "date" with nothing stored and date_format "yyyy-MM-dd"
        /// returns "{date:yyyy-MM-dd}".
        /// </summary>
        internal static string GetRule(string key, IDictionary<string, string> rules)
        {
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }

            // Rows are consulted only when the additional properties setting starts with "v2|". A
            // matching row wins even if its rule is empty.
            if ((Settings.Default.additional_properties_table ?? "")
                .StartsWith("v2|", StringComparison.Ordinal))
            {
                AdditionalPropertyDefinition property = AdditionalPropertySettingsService
                    .GetSavedAdditionalPropertyRows()
                    .FirstOrDefault(row => row.LegacyKey == key);
                if (property != null)
                {
                    return property.AutomaticFillRule ?? "";
                }
            }

            string existing;
            if (rules != null && rules.TryGetValue(key, out existing))
            {
                bool changed;
                // Stored rules pass through legacy migration on every read. The changed flag is
                // ignored, and a null result becomes an empty string.
                return MainTableAutomaticFillService.MigrateLegacyRule(existing, out changed) ?? "";
            }

            Settings defaults = Settings.Default;
            switch (key)
            {
                case "position":
                    return "{position}";
                case "author":
                    return defaults.default_autor ?? "";
                case "checked_by":
                    return defaults.default_checker ?? "";
                case "approved_by":
                    return defaults.default_approver ?? "";
                case "date":
                    // Uses the raw date_format setting, without the validation that
                    // GetUserDateFormat applies.
                    return "{date:" + defaults.date_format + "}";
                case "material":
                    return "{linked-material}";
                case "weight":
                    return "{linked-mass}";
                case "volume":
                    return "{linked-volume}";
                case "surface_area":
                    return "{linked-surface-area}";
                case "height":
                    return "{height}";
                case "width":
                    return "{width}";
                case "length":
                    return "{length}";
                // Keys without a default, including file_name, have no rule unless one is stored.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Validation runs before anything is read or written, so an invalid rule throws
        /// FormatException and nothing is stored. GetRules can also throw FormatException here, and
        /// then nothing is stored either. The migrated rule goes into the JSON dictionary and onto
        /// any saved row with the same LegacyKey, and all settings are saved once at the end.
        /// </summary>
        internal static void SetRule(string key, string rule)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key");
            }

            string error = MainTableAutomaticFillService.GetValidationError(rule);
            if (error.Length > 0)
            {
                throw new FormatException(error);
            }

            Dictionary<string, string> rules = GetRules();
            // The overwrite flag is re-read through GetFileNameOverwriteExisting before this
            // change is stored.
            if (key == "file_name")
            {
                Settings.Default.main_table_file_name_overwrite = GetFileNameOverwriteExisting(rules);
            }
            bool changed;
            rules[key] = MainTableAutomaticFillService.MigrateLegacyRule(rule, out changed) ?? "";
            Settings.Default.main_table_automatic_fill_rules =
                new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(rules);
            List<AdditionalPropertyDefinition> properties = AdditionalPropertySettingsService
                .GetSavedAdditionalPropertyRows();
            AdditionalPropertyDefinition property = properties.FirstOrDefault(
                row => row.LegacyKey == key);
            if (property != null)
            {
                property.AutomaticFillRule = rules[key];
                AdditionalPropertySettingsService.SaveAdditionalPropertyRows(properties);
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// Overwrite counts as on when the flag is set, whether the stored file-name rule is
        /// missing, current or one that migration changes.
        /// </summary>
        internal static bool GetFileNameOverwriteExisting(
            IDictionary<string, string> rules = null)
        {
            // With no dictionary passed in, the rules are read from settings, and a
            // FormatException from that read escapes to the caller.
            if (rules == null)
            {
                rules = GetRules();
            }

            string rule;
            rules.TryGetValue("file_name", out rule);
            bool changed;
            MainTableAutomaticFillService.MigrateLegacyRule(rule, out changed);
            return Settings.Default.main_table_file_name_overwrite;
        }

        internal static bool GetFileNameCalculationEnabled()
        {
            return Settings.Default.main_table_file_name_calculation_enabled;
        }

        /// <summary>
        /// Saves immediately, unlike the fields set in memory by other methods in this file.
        /// </summary>
        internal static void SetFileNameCalculationEnabled(bool enabled)
        {
            Settings.Default.main_table_file_name_calculation_enabled = enabled;
            Settings.Default.Save();
        }

        /// <summary>
        /// The rules are stored again with the file name rule migrated, then the new flag is set,
        /// and both are written by one Save.
        /// </summary>
        internal static void SetFileNameOverwriteExisting(bool overwriteExisting)
        {
            Dictionary<string, string> rules = GetRules();
            string rule;
            if (rules.TryGetValue("file_name", out rule))
            {
                bool changed;
                rules["file_name"] = MainTableAutomaticFillService.MigrateLegacyRule(rule, out changed);
            }
            Settings.Default.main_table_automatic_fill_rules =
                new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(rules);
            Settings.Default.main_table_file_name_overwrite = overwriteExisting;
            Settings.Default.Save();
        }

        /// <summary>
        /// Built-in options come first. After them comes each configured rule whose exact text is
        /// not already listed: the file name rule, then every additional-property rule, in that
        /// order. Empty rules and repeats are dropped by the ordinal set. For example, a custom
        /// rule "{folder-name}-A" used by two properties is appended once, described by
        /// GetRuleDescription and with no property name.
        /// </summary>
        internal static AutomaticFillOption[] GetOptions()
        {
            List<AutomaticFillOption> options = new List<AutomaticFillOption>(GetBuiltInOptions());
            HashSet<string> existing = new HashSet<string>(
                options.Select(option => option.Expression),
                StringComparer.Ordinal);
            foreach (string rule in GetConfiguredRules())
            {
                if (!string.IsNullOrEmpty(rule) && existing.Add(rule))
                {
                    options.Add(new AutomaticFillOption(rule, GetRuleDescription(rule), ""));
                }
            }
            return options.ToArray();
        }

        /// <summary>
        /// The file name rule goes first; rule values taken from rows may be null or empty and are
        /// filtered out by GetOptions.
        /// </summary>
        private static IEnumerable<string> GetConfiguredRules()
        {
            Dictionary<string, string> rules = GetRules();
            return new[] { GetRule("file_name", rules) }.Concat(
                AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows()
                    .Select(property => property.AutomaticFillRule));
        }

        /// <summary>
        /// Builds a fresh list on every call. The no-fill option comes first, then file name, then
        /// the file-system fields wrapped in braces, then the fixed property, link, calculated and
        /// date options. Date labels include the current date rendered in their format, so the
        /// labels change over time.
        /// </summary>
        private static AutomaticFillOption[] GetBuiltInOptions()
        {
            List<AutomaticFillOption> options = new List<AutomaticFillOption>
            {
                new AutomaticFillOption("", GetText("none", "No automatic fill"), ""),
                GetOption("file-name", "File name", "Name")
            };
            // File-system fields are kept without braces. GetFileSystemOption adds them and reuses
            // the label as the property name, so "file-extension" becomes "{file-extension}".
            options.AddRange(GetFileSystemFields().Select(GetFileSystemOption));
            options.AddRange(new[]
            {
                GetOption("document-type", "Document type", "Description"),
                GetOption("position", "Position number", "Position"),
                new AutomaticFillOption("{counter:0001:rows}", GetText("counter", "Counter"),
                    GetPropertyName("counter", "Counter")),
                GetOption("author", "Author"),
                GetOption("checked-by", "Checked by"),
                GetOption("approved-by", "Approved by"),
                GetLinkOption("material", "Material link", "Material"),
                GetLinkOption("volume", "Volume link", "Volume"),
                GetLinkOption("mass", "Mass link", "Weight"),
                GetLinkOption("density", "Density link", "Density"),
                GetLinkOption("surface-area", "Surface area link", "Surface area"),
                GetLinkOption("center-of-mass-x", "Center of mass X link", "Center of mass X"),
                GetLinkOption("center-of-mass-y", "Center of mass Y link", "Center of mass Y"),
                GetLinkOption("center-of-mass-z", "Center of mass Z link", "Center of mass Z"),
                GetLinkOption("sheet-thickness", "Sheet metal thickness link", "Sheet metal thickness"),
                GetOption("height", "Height"),
                GetOption("width", "Width"),
                GetOption("length", "Length"),
                new AutomaticFillOption("{assembly-quantity}",
                    GetText("assembly-quantity", "Quantity in assembly"),
                    GetPropertyName("assembly-quantity", "Quantity")),
                GetOption("calculated-material", "Calculated material"),
                GetOption("calculated-mass", "Calculated mass", "Calculated weight"),
                GetOption("calculated-density", "Calculated density"),
                GetOption("calculated-volume", "Calculated volume"),
                GetOption("calculated-surface-area", "Calculated surface area"),
                GetOption("calculated-center-of-mass-x", "Calculated center of mass X"),
                GetOption("calculated-center-of-mass-y", "Calculated center of mass Y"),
                GetOption("calculated-center-of-mass-z", "Calculated center of mass Z"),
                GetOption("calculated-sheet-thickness", "Calculated sheet metal thickness"),
                GetOption("calculated-color", "Calculated color"),
                GetOption("calculated-transparency", "Calculated transparency"),
                GetDateOption(DefaultDateFormat),
                GetDateOption("yyyy-MM-dd"),
                GetDateOption("MM/dd/yyyy"),
                GetDateOption("dd MMMM yyyy"),
                GetDateOption("yyyy-MM-dd HH:mm")
            });
            return options.ToArray();
        }

        /// <summary>
        /// Returns the bare field names, without braces, each with its localized label.
        /// </summary>
        internal static AutomaticFillOption[] GetFileSystemFields()
        {
            return new[]
            {
                GetFileSystemField("file-extension", "File extension"),
                GetFileSystemField("folder-path", "Folder path"),
                GetFileSystemField("folder-name", "Folder name"),
                GetFileSystemField("file-size-kb", "File size, KB"),
                GetFileSystemField("file-modified-date", "Date modified"),
                GetFileSystemField("file-created-date", "Date created")
            };
        }

        private static AutomaticFillOption GetFileSystemField(string field, string label)
        {
            return new AutomaticFillOption(field, GetText(field, label), "");
        }

        private static AutomaticFillOption GetFileSystemOption(AutomaticFillOption field)
        {
            return new AutomaticFillOption("{" + field.Expression + "}", field.Label, field.Label);
        }

        /// <summary>
        /// The checks run in order: empty, formula or expression, counter, date, exact built-in
        /// match, then literal text. A rule that fits several checks is described by the first one
        /// that fits. Anything matching no earlier check is shown after the localized "Text" label.
        /// </summary>
        internal static string GetRuleDescription(string rule)
        {
            if (string.IsNullOrEmpty(rule))
            {
                return GetText("none", "No automatic fill");
            }

            if (PropertyFormulaService.IsFormula(rule)
                || MainTableExpressionService.IsExpression(rule))
            {
                return GetText("formula", "Formula") + ": " + rule;
            }

            if (PropertyCounterService.IsCounterRule(rule))
            {
                return GetText("counter", "Counter") + " (" + rule + ")";
            }

            // Any rule wrapped as {date:...} counts as a date here, whether or not its format is
            // one of the built-in date options.
            if (rule.StartsWith("{date:", StringComparison.Ordinal) && rule.EndsWith("}", StringComparison.Ordinal))
            {
                return GetText("date", "Date") + " (" + rule + ")";
            }

            // Built-in options are rebuilt on each call, so the matched label follows the current
            // localization and date.
            foreach (AutomaticFillOption option in GetBuiltInOptions())
            {
                if (option.Expression == rule)
                {
                    return option.Label + " (" + rule + ")";
                }
            }

            return GetText("literal", "Text") + ": " + rule;
        }

        /// <summary>
        /// The expression is the key in braces, for example "{author}". The label and the property
        /// name use the same key under different resource prefixes, and without a property name the
        /// label's fallback text serves for both.
        /// </summary>
        private static AutomaticFillOption GetOption(string key, string label, string propertyName = null)
        {
            return new AutomaticFillOption(
                "{" + key + "}",
                GetText(key, label),
                GetPropertyName(key, propertyName ?? label));
        }

        /// <summary>
        /// Link expressions prefix the key with "linked-", so "mass" becomes "{linked-mass}", while
        /// the text lookups use the bare key.
        /// </summary>
        private static AutomaticFillOption GetLinkOption(string key, string label, string propertyName)
        {
            return new AutomaticFillOption(
                "{linked-" + key + "}",
                GetText(key, label),
                GetPropertyName(key, propertyName));
        }

        private static AutomaticFillOption GetDateOption(string format)
        {
            return new AutomaticFillOption("{date:" + format + "}",
                GetText("date", "Date") + ": " + DateTime.Now.ToString(format),
                GetPropertyName("date", "Date"));
        }

        private static string GetText(string key, string fallback)
        {
            return TextProvider.GetString("MainSettings.AutomaticFillOption." + key, fallback);
        }

        /// <summary>
        /// Starts with a blank template and one date template in the user's format. It then adds
        /// every built-in option except the empty one and any that IsDateRule recognizes, so the
        /// user-format template takes the place of the fixed date formats.
        /// </summary>
        internal static AutomaticFillOption[] GetPropertyTemplates()
        {
            List<AutomaticFillOption> options = new List<AutomaticFillOption>
            {
                new AutomaticFillOption("", GetText("blank-property", "Blank property"),
                    GetPropertyName("blank-property", "New property")),
                GetDefaultDateTemplate()
            };
            options.AddRange(GetBuiltInOptions().Where(option => option.Expression.Length > 0
                && !MainTableAutomaticFillService.IsDateRule(option.Expression)));
            return options.ToArray();
        }

        private static AutomaticFillOption GetDefaultDateTemplate()
        {
            return GetDateOption(GetUserDateFormat());
        }

        /// <summary>
        /// The format is checked by validating it as a full date rule; a format that fails
        /// validation falls back to dd.MM.yyyy.
        /// </summary>
        internal static string GetUserDateFormat()
        {
            string format = Settings.Default.date_format;
            return MainTableAutomaticFillService.GetValidationError("{date:" + format + "}").Length == 0
                ? format : DefaultDateFormat;
        }

        private static string GetPropertyName(string key, string fallback)
        {
            return TextProvider.GetString("MainSettings.PropertyTemplateName." + key, fallback);
        }

    }
}
