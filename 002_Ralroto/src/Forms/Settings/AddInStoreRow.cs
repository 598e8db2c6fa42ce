/*
 * Shows one store item as a bindable row. The install State and the installed version are fixed at
 * construction, while IsInstalling and IsLocked can change. The button text, the button's enabled
 * state and the add icon are derived from State plus those two flags. Changing either flag raises
 * change notifications for those three derived properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using ralroto.Models.AddIns;

namespace ralroto.Forms.Settings
{
    internal sealed class AddInStoreRow : INotifyPropertyChanged
    {
        private const string DetailsSeparator = " · ";
        private readonly Func<string, string, string> getText;
        private readonly string installedVersion;
        private bool isInstalling;
        private bool isLocked;

        public AddInStoreRow(
            AddInStoreItem item,
            AddInStoreItemState state,
            string installedVersion,
            Func<string, string, string> getText)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item));
            State = state;
            // Null becomes an empty string so that Details can test Length without a null check.
            this.installedVersion = installedVersion ?? "";
            this.getText = getText ?? ((key, fallback) => fallback);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AddInStoreItem Item { get; }

        public AddInStoreItemState State { get; }

        public string Id
        {
            get { return Item.Id; }
        }

        public string Name
        {
            get { return Item.Name; }
        }

        public string Description
        {
            get { return Item.Description; }
        }

        public Visibility DescriptionVisibility
        {
            get
            {
                return string.IsNullOrWhiteSpace(Item.Description)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        /// <summary>
        /// The installed version is shown only for rows with an update available and a known
        /// installed version, and the author only when it is non-empty. For example, version "2.0",
        /// installed "1.4" and no author give "Version 2.0 · Installed version: 1.4".
        /// </summary>
        public string Details
        {
            get
            {
                string result = Format("AddInStoreVersionFormat", "Version {0}", Item.Version);
                if (State == AddInStoreItemState.UpdateAvailable && installedVersion.Length > 0)
                {
                    result += DetailsSeparator + Format(
                        "AddInStoreInstalledVersionFormat", "Installed version: {0}", installedVersion);
                }
                return Item.Author.Length == 0
                    ? result
                    : result + DetailsSeparator + Format("AddInStoreAuthorFormat", "Author: {0}", Item.Author);
            }
        }

        public bool IsInstalling
        {
            get { return isInstalling; }
            set { SetFlag(ref isInstalling, value); }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set { SetFlag(ref isLocked, value); }
        }

        public bool IsActionEnabled
        {
            // Installed rows are never actionable. Other rows are disabled while installing or
            // locked.
            get { return State != AddInStoreItemState.Installed && !isInstalling && !isLocked; }
        }

        public Visibility AddIconVisibility
        {
            get
            {
                // The add icon appears only on rows that are not installed, and it is hidden while
                // an install runs.
                return State == AddInStoreItemState.NotInstalled && !isInstalling
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        public string ActionText
        {
            get
            {
                // The installing state overrides the item state. Any state other than NotInstalled
                // or UpdateAvailable falls through to "Installed".
                if (isInstalling)
                {
                    return getText("AddInStoreInstallingButton", "Installing...");
                }
                switch (State)
                {
                    case AddInStoreItemState.NotInstalled:
                        return getText("AddInStoreInstallButton", "Install");
                    case AddInStoreItemState.UpdateAvailable:
                        return getText("AddInStoreUpdateButton", "Install update");
                    default:
                        return getText("AddInStoreInstalledButton", "Installed");
                }
            }
        }

        /// <summary>
        /// The localized template must carry a {0} placeholder, which is filled using the current
        /// culture.
        /// </summary>
        private string Format(string key, string fallback, string value)
        {
            return string.Format(CultureInfo.CurrentCulture, getText(key, fallback), value);
        }

        /// <summary>
        /// Taking the backing field by ref lets one helper serve both flags. An unchanged value
        /// raises nothing.
        /// </summary>
        private void SetFlag(ref bool field, bool value)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            RaisePropertyChanged("IsActionEnabled");
            RaisePropertyChanged("ActionText");
            RaisePropertyChanged("AddIconVisibility");
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
