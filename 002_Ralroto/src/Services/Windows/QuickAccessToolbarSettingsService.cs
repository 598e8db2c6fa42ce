/*
 * Stores one Quick Access Toolbar layout in application settings: an ordered list of command ids
 * joined by semicolons, a visibility flag and a button size. The two shared instances differ only
 * in the prefix of the three setting names they read and write. Every setter writes its value,
 * saves all settings and then raises Changed, so listeners see the state that was already saved.
 * Command ids pass through ParseCommandIds when read and FormatCommandIds when written, which drop
 * empty and retired ids and keep the stored string splittable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Properties;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Reads and persists the editable Quick Access Toolbar command layout.
    /// </summary>
    sealed class QuickAccessToolbarSettingsService
    {
        internal event EventHandler Changed;

        internal const string SeparatorId = "separator";
        internal const int DefaultButtonSize = 18;
        /// <summary>
        /// Allowed sizes in ascending order; GetNextButtonSize moves one position through this
        /// array, so the order matters.
        /// </summary>
        static readonly int[] ButtonSizes = { 10, 12, 14, 16, 18, 20, 24, 28, 32 };
        const char IdDelimiter = ';';
        /// <summary>
        /// These ids are dropped whenever a stored list is parsed, so they leave a layout the next
        /// time it is read and saved.
        /// </summary>
        static readonly HashSet<string> RemovedCommandIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "table.typeDefined",
            "table.typeValues",
            "table.typeFormulas"
        };
        readonly string commandsSettingName;
        readonly string visibleSettingName;
        readonly string buttonSizeSettingName;

        /// <summary>
        /// The prefixes yield setting names such as quick_access_toolbar_commands, which
        /// SettingsFileService lists for export by the same literal names.
        /// </summary>
        internal static readonly QuickAccessToolbarSettingsService Models = new QuickAccessToolbarSettingsService("quick_access_toolbar");
        internal static readonly QuickAccessToolbarSettingsService Drawings = new QuickAccessToolbarSettingsService("drawings_quick_access_toolbar");

        QuickAccessToolbarSettingsService(string settingPrefix)
        {
            commandsSettingName = settingPrefix + "_commands";
            visibleSettingName = settingPrefix + "_visible";
            buttonSizeSettingName = settingPrefix + "_button_size";
        }

        internal IReadOnlyList<string> GetCommandIds()
        {
            return ParseCommandIds(Convert.ToString(Settings.Default[commandsSettingName]));
        }

        internal void SetCommandIds(IEnumerable<string> commandIds)
        {
            Settings.Default[commandsSettingName] = FormatCommandIds(commandIds);
            SaveAndNotify();
        }

        internal IReadOnlyList<string> GetDefaultCommandIds()
        {
            // Parses the setting's declared default value rather than the stored one, so retired
            // ids are filtered from the default too.
            return ParseCommandIds(Convert.ToString(Settings.Default.Properties[commandsSettingName].DefaultValue));
        }

        internal static IReadOnlyList<string> ParseCommandIds(string value)
        {
            // Example: " a ; ;table.typeValues;b" yields ["a", "b"], and null yields an empty
            // list.
            return (value ?? "")
                .Split(IdDelimiter)
                .Select(id => id.Trim())
                .Where(id => id.Length > 0 && !RemovedCommandIds.Contains(id))
                .ToList();
        }

        internal static string FormatCommandIds(IEnumerable<string> commandIds)
        {
            // A semicolon inside an identifier would be read back as a delimiter.
            IEnumerable<string> ids = (commandIds ?? Enumerable.Empty<string>())
                .Where(id => !string.IsNullOrWhiteSpace(id) && id.IndexOf(IdDelimiter) < 0)
                .Select(id => id.Trim());
            return string.Join(IdDelimiter.ToString(), ids);
        }

        internal bool IsVisible()
        {
            return (bool)Settings.Default[visibleSettingName];
        }

        internal void SetVisible(bool visible)
        {
            Settings.Default[visibleSettingName] = visible;
            SaveAndNotify();
        }

        internal int GetButtonSize()
        {
            int value = (int)Settings.Default[buttonSizeSettingName];
            // A stored value outside ButtonSizes, such as 15, is read as 18.
            return ButtonSizes.Contains(value) ? value : DefaultButtonSize;
        }

        internal static int GetNextButtonSize(int size, int step)
        {
            // Example: size 18 with step 5 gives index 4 plus sign 1, so 20; at 32 a positive step
            // stays at 32, and an unknown size counts as 18. Only the sign of step is used, so
            // step 0 returns the size itself, or 18 if it is not in the list.
            int currentIndex = Array.IndexOf(ButtonSizes, size);
            if (currentIndex < 0)
                currentIndex = Array.IndexOf(ButtonSizes, DefaultButtonSize);
            int targetIndex = Math.Max(0, Math.Min(ButtonSizes.Length - 1, currentIndex + Math.Sign(step)));
            return ButtonSizes[targetIndex];
        }

        internal void SetButtonSize(int size)
        {
            if (!ButtonSizes.Contains(size))
                throw new ArgumentOutOfRangeException(nameof(size), "[QUICKBAR-001] Unsupported quick access button size.");

            Settings.Default[buttonSizeSettingName] = size;
            SaveAndNotify();
        }

        internal void SetDefaults()
        {
            // The default list is passed back through FormatCommandIds, so the saved string is
            // trimmed and free of retired ids.
            Settings.Default[commandsSettingName] = FormatCommandIds(GetDefaultCommandIds());
            Settings.Default[visibleSettingName] = true;
            Settings.Default[buttonSizeSettingName] = DefaultButtonSize;
            SaveAndNotify();
        }

        void SaveAndNotify()
        {
            Settings.Default.Save();
            // Raised only after Save returns; if Save throws, listeners are not notified.
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
