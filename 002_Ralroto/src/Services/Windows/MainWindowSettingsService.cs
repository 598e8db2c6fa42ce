using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Stores the values of the main settings window: each control's value under the setting named
    /// by its Tag, and the unit rows as the "Name:unit:decimals;..." text SolidWorksUnitPreferenceService applies.
    /// </summary>
    internal static class MainWindowSettingsService
    {
        private const int MaxDecimals = 8;

        /// <summary>
        /// Converts the value to the setting's type and saves it; false with a message when the
        /// setting is unknown or the value does not convert.
        /// </summary>
        public static bool SetValue(string key, object value, out string error)
        {
            error = "";
            SettingsProperty property = string.IsNullOrEmpty(key) ? null : Properties.Settings.Default.Properties[key];
            if (property == null)
            {
                error = "[MAINSETTINGS-001] Unknown setting: " + key;
                return false;
            }

            object converted;
            try
            {
                converted = value == null || property.PropertyType.IsInstanceOfType(value)
                    ? value
                    : Convert.ChangeType(Convert.ToString(value, CultureInfo.CurrentCulture).Trim(), property.PropertyType, CultureInfo.CurrentCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                error = "[MAINSETTINGS-002] '" + value + "' is not a valid value for " + key + ".";
                return false;
            }

            DialogSettingsService.SetValue(key, converted);
            return true;
        }

        /// <summary>
        /// Unit name and decimal places by preference name (for example "BasicLength").
        /// </summary>
        public static Dictionary<string, string[]> GetUnitPreferences()
        {
            Dictionary<string, string[]> preferences = new Dictionary<string, string[]>(StringComparer.Ordinal);
            foreach (string entry in (Properties.Settings.Default.UnitsDecimals ?? "").Split(';'))
            {
                string[] parts = entry.Split(':');
                if (parts.Length == 3 && parts[0].Length > 0)
                    preferences[parts[0]] = new[] { parts[1], parts[2] };
            }

            return preferences;
        }

        /// <summary>
        /// Rows without a unit are left out. Decimal places must be a whole number from 0 to 8;
        /// otherwise ArgumentException, and nothing is stored.
        /// </summary>
        public static void SetUnitPreferences(Dictionary<string, string[]> preferences)
        {
            List<string> entries = new List<string>();
            foreach (KeyValuePair<string, string[]> preference in preferences.OrderBy(item => item.Key, StringComparer.Ordinal))
            {
                string unit = (preference.Value[0] ?? "").Trim();
                if (unit.Length == 0)
                    continue;

                int decimals;
                if (!int.TryParse((preference.Value[1] ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals)
                    || decimals < 0 || decimals > MaxDecimals)
                    throw new ArgumentException("[MAINSETTINGS-003] Decimal places must be a whole number from 0 to " + MaxDecimals + ".");

                entries.Add(preference.Key + ":" + unit + ":" + decimals.ToString(CultureInfo.InvariantCulture));
            }

            DialogSettingsService.SetValue("UnitsDecimals", string.Join(";", entries));
        }
    }
}
