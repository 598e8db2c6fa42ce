/*
 * Wraps one add-in record as a bindable row for the settings list. The constructor copies the
 * record's enabled flag, checks whether the add-in folder lies outside the add-in root, and builds
 * the status string once from the record, the runtime object and the safe-mode flag. Status words
 * come from the injected getText lookup, with an English fallback, and the first matching case in
 * a fixed order wins. Status and IsExternal are fixed after construction, and only IsEnabled
 * raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using ralroto.Models.AddIns;
using ralroto.Services.AddIns;

namespace ralroto.Forms.Settings
{
    internal sealed class AddInSettingsRow : INotifyPropertyChanged
    {
        private const string StatusSeparator = " · ";
        /// <summary>
        /// Takes a resource key and an English fallback. When the caller passes null, the
        /// constructor puts in a lambda that returns the fallback, so no call needs a null check.
        /// </summary>
        private readonly Func<string, string, string> getText;
        private bool isEnabled;

        public AddInSettingsRow(
            AddInRecord record,
            AddInRuntime runtime,
            bool isSafeMode,
            Func<string, string, string> getText)
        {
            Record = record ?? throw new ArgumentNullException(nameof(record));
            this.getText = getText ?? ((key, fallback) => fallback);
            // Edits made through IsEnabled change only this field and not Record.IsEnabled, so the
            // status text still reflects the record's own value.
            isEnabled = record.IsEnabled;
            // IsExternal must be set before CreateStatus runs, because CreateStatus reads it to
            // decide on the external suffix.
            IsExternal = IsExternalFolder(record.Folder);
            Status = CreateStatus(runtime, isSafeMode);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AddInRecord Record { get; }

        public string Id
        {
            get { return Record.Id; }
        }

        public string Name
        {
            get { return Record.DisplayName; }
        }

        public string Version
        {
            get { return Record.Manifest == null ? "" : Record.Manifest.Version; }
        }

        public string Folder
        {
            get { return Record.Folder; }
        }

        public bool IsExternal { get; }

        /// <summary>
        /// A row that is external or already scheduled for removal cannot be removed.
        /// </summary>
        public bool CanRemove
        {
            get { return !IsExternal && !Record.IsPendingRemoval; }
        }

        public string Status { get; }

        public string LastCheck
        {
            get { return FormatDate(Record.LastValidatedAt); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
            }
        }

        /// <summary>
        /// The external note is appended to whatever state text was chosen, for example "Disabled ·
        /// External (developer folder)".
        /// </summary>
        private string CreateStatus(AddInRuntime runtime, bool isSafeMode)
        {
            string status = GetStateText(runtime, isSafeMode);
            return IsExternal
                ? status + StatusSeparator + getText("AddInStatusExternal", "External (developer folder)")
                : status;
        }

        /// <summary>
        /// The checks run in priority order, and the first match returns. A pending removal hides a
        /// pending update. A missing manifest shows "Invalid" with the record's LastError. A false
        /// IsValid shows plain "Invalid". Disabled is checked before safe mode, so a disabled
        /// add-in reads "Disabled" even in safe mode. Only an enabled, valid add-in outside safe
        /// mode reaches the runtime state.
        /// </summary>
        private string GetStateText(AddInRuntime runtime, bool isSafeMode)
        {
            if (Record.IsPendingRemoval)
            {
                return getText("AddInStatusRemovalScheduled", "Removal scheduled");
            }
            if (Record.IsPendingUpdate)
            {
                return getText("AddInStatusRestartRequired", "Restart required");
            }
            if (Record.Manifest == null)
            {
                return AppendError(GetInvalidText(), Record.LastError);
            }
            if (Record.IsValid == false)
            {
                return GetInvalidText();
            }
            if (!Record.IsEnabled)
            {
                return getText("AddInStatusDisabled", "Disabled");
            }
            if (isSafeMode)
            {
                return getText("AddInStatusSafeMode", "Not loaded (safe mode)");
            }
            return GetRuntimeStateText(runtime);
        }

        /// <summary>
        /// With no runtime object, the record's stored LastError decides the text: "Failed:
        /// message" if there is one, otherwise "Not connected". With a runtime, any state other
        /// than Connected or Failed also reads "Not connected".
        /// </summary>
        private string GetRuntimeStateText(AddInRuntime runtime)
        {
            if (runtime == null)
            {
                return string.IsNullOrWhiteSpace(Record.LastError)
                    ? GetNotConnectedText()
                    : AppendError(GetFailedText(), Record.LastError);
            }
            if (runtime.State == AddInRuntimeState.Connected)
            {
                return getText("AddInStatusConnected", "Connected");
            }
            return runtime.State == AddInRuntimeState.Failed
                ? AppendError(GetFailedText(), runtime.LastError)
                : GetNotConnectedText();
        }

        private string GetInvalidText()
        {
            return getText("AddInStatusInvalid", "Invalid");
        }

        private string GetFailedText()
        {
            return getText("AddInStatusFailed", "Failed");
        }

        private string GetNotConnectedText()
        {
            return getText("AddInStatusNotConnected", "Not connected");
        }

        /// <summary>
        /// A null or whitespace error leaves the status as it is. Otherwise the trimmed error
        /// follows a colon, so ("Failed", " timeout ") gives "Failed: timeout".
        /// </summary>
        private static string AppendError(string status, string error)
        {
            return string.IsNullOrWhiteSpace(error) ? status : status + ": " + error.Trim();
        }

        /// <summary>
        /// The root is trimmed and then given exactly one trailing separator, so "C:\AddIns" and
        /// "C:\AddIns\" both become "C:\AddIns\". The test ignores case. "C:\AddIns\Foo" is
        /// internal, while "C:\AddInsOld\Foo" and the bare root itself count as external. An empty
        /// folder is never external.
        /// </summary>
        private static bool IsExternalFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                return false;
            }
            string root = AddInFolders.GetRootFolder().TrimEnd(Path.DirectorySeparatorChar);
            string rootWithSeparator = root + Path.DirectorySeparatorChar;
            return !folder.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null gives an empty string. UTC values are converted to local time, while Local and
        /// Unspecified values are shown as they are. "g" is the short date plus short time of the
        /// current culture.
        /// </summary>
        private static string FormatDate(DateTime? value)
        {
            if (!value.HasValue)
            {
                return "";
            }
            DateTime localValue = value.Value.Kind == DateTimeKind.Utc
                ? value.Value.ToLocalTime()
                : value.Value;
            return localValue.ToString("g", CultureInfo.CurrentCulture);
        }
    }
}
