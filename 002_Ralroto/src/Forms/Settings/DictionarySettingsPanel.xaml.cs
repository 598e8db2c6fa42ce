/*
 * Edits table dictionaries: a list of dictionary names and a grid of text/value entries for the
 * selected one. Two copies of the entries are kept: savedEntries holds what was last loaded or
 * saved, and entries is a separate copy bound to the grid; comparing their non-blank rows shows
 * whether there are unsaved edits. Switching, creating or an outside SaveChanges call saves
 * pending edits first, and the action stops if that save fails. File work goes through
 * TryRunFileAction, which turns IO and access errors into a red status message. Loading or saving
 * a dictionary stores its name in the settings and passes its saved entries to the main table
 * window as menu items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Services.Localization;
using ralroto.Services.Windows;

namespace ralroto.Forms.Settings
{
    using Settings = ralroto.Properties.Settings;
    public partial class DictionarySettingsPanel : UserControl
    {
        private const string TextKeyPrefix = "MainSettings.";
        /// <summary>
        /// Joins Text and Value into one comparison key, so ("a","bc") and ("ab","c") give
        /// different keys as long as neither contains the separator.
        /// </summary>
        private const string EntryKeySeparator = "\0";

        private static readonly ResourceTextProvider SettingsTexts =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopSettings");

        private readonly TableDictionaryService dictionaries = TableDictionaryService.CreateDefault();
        private readonly System.Collections.ObjectModel.ObservableCollection<TableDictionaryEntry> entries =
            new System.Collections.ObjectModel.ObservableCollection<TableDictionaryEntry>();
        /// <summary>
        /// Last loaded or saved entries; never bound to the grid, so grid edits leave it unchanged
        /// until SetEntries runs.
        /// </summary>
        private List<TableDictionaryEntry> savedEntries = new List<TableDictionaryEntry>();
        /// <summary>
        /// Null means no dictionary is open, which disables editing and makes SaveChanges return
        /// true without saving.
        /// </summary>
        private string currentName;
        /// <summary>
        /// True while code changes the names list or its selection, so OnDictionarySelected ignores
        /// the resulting events.
        /// </summary>
        private bool isUpdatingSelection;

        public DictionarySettingsPanel()
        {
            InitializeComponent();
            DictionaryEntriesGrid.ItemsSource = entries;
            UpdateActions();
        }

        /// <summary>
        /// Selects the name stored in the settings; if it is not listed, nothing is selected and
        /// the panel opens no dictionary.
        /// </summary>
        public void LoadDictionaries()
        {
            ShowDictionaryNames(Settings.Default.dictionary_file_name);
            ShowDictionary(GetSelectedName());
        }

        private void ShowDictionaryNames(string selectedName)
        {
            // Stays empty if reading the names fails, so the list then shows no dictionaries.
            IReadOnlyList<string> names = new string[0];
            TryRunFileAction(delegate { names = dictionaries.GetNames(); },
                             "[DICTPANEL-004]",
                             "DictionaryListReadError.Text",
                             "The list of dictionaries could not be read.");

            // Replacing ItemsSource can change the selection and raise SelectionChanged, which
            // must not trigger a save or a switch.
            isUpdatingSelection = true;
            try
            {
                DictionaryNamesBox.ItemsSource = names;
            }
            finally
            {
                isUpdatingSelection = false;
            }

            SelectListedName(selectedName);
        }

        private void ShowDictionary(string name)
        {
            IReadOnlyList<TableDictionaryEntry> loaded = new TableDictionaryEntry[0];
            if (name != null)
            {
                bool opened = TryRunFileAction(delegate { loaded = dictionaries.GetEntries(name); },
                                               "[DICTPANEL-005]",
                                               "DictionaryReadError.Text",
                                               "The dictionary could not be read.");
                if (opened)
                {
                    // Replaces any earlier status with the source hint or clears it.
                    ShowSourceHint(name);
                }
                else
                {
                    // On a read error the panel treats the dictionary as not open, and the error
                    // status set by TryRunFileAction stays visible.
                    name = null;
                }
            }

            currentName = name;
            SetEntries(loaded);
            UpdateActions();
            ShowFolderHint();
        }

        private void SetEntries(IEnumerable<TableDictionaryEntry> values)
        {
            // Drops a half-edited row so it is not committed into the newly loaded entries.
            DictionaryEntriesGrid.CancelEdit(DataGridEditingUnit.Row);
            // The grid gets a second copy of each entry, so editing a row never changes
            // savedEntries; HasUnsavedChanges depends on this.
            savedEntries = values.Select(CopyEntry).ToList();
            entries.Clear();
            foreach (TableDictionaryEntry entry in savedEntries)
            {
                entries.Add(CopyEntry(entry));
            }
        }

        private static TableDictionaryEntry CopyEntry(TableDictionaryEntry entry)
        {
            return new TableDictionaryEntry(entry.Text, entry.Value);
        }

        private void ShowFolderHint()
        {
            DictionaryFolderText.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("DictionaryFolderFormat.Text", "Your dictionaries are stored in {0}"),
                dictionaries.UserFolder);
        }

        private void ShowSourceHint(string name)
        {
            if (dictionaries.IsUserDictionary(name))
            {
                SetStatus("", false);
            }
            else
            {
                SetStatus(GetText("DictionaryApplicationSourceHint.Text", "This dictionary comes from the application folder. Saving creates your own copy of it."), false);
            }
        }

        private void OnDictionarySelected(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdatingSelection)
            {
                return;
            }

            // At this point the list already shows the new name while currentName is still the old
            // dictionary, so the save is for the old one.
            if (!SaveChanges())
            {
                SelectListedName(currentName); // keep the edit and stay on the old dictionary
                return;
            }

            ActivateDictionary(GetSelectedName());
        }

        private void ActivateDictionary(string name)
        {
            // An empty string is stored when no dictionary is selected.
            DialogSettingsService.SetValue("dictionary_file_name", name ?? "");
            ShowDictionary(name);
            // Uses savedEntries just filled by ShowDictionary, so the menu matches the dictionary
            // now shown.
            MainTableWindowAdapter.SetDictionaryEntries(
                TableDictionaryService.GetMenuItems(savedEntries));
        }

        private string GetSelectedName()
        {
            return DictionaryNamesBox.SelectedItem as string;
        }

        private void SelectListedName(string name)
        {
            isUpdatingSelection = true;
            try
            {
                DictionaryNamesBox.SelectedItem = DictionaryNamesBox.Items.OfType<string>()
                    .FirstOrDefault(item => string.Equals(item, name, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                isUpdatingSelection = false;
            }
        }

        private void OnCreateDictionaryClick(object sender, RoutedEventArgs e)
        {
            // A null Text becomes an empty name, which then fails validation.
            string name = (NewDictionaryNameInput.Text ?? "").Trim();
            if (!ValidateNewName(name))
            {
                return;
            }

            // Pending edits of the current dictionary are saved first; if that fails, nothing is
            // created.
            if (!SaveChanges())
            {
                return;
            }

            bool created = TryRunFileAction(delegate { dictionaries.CreateDictionary(name); },
                                            "[DICTPANEL-007]",
                                            "DictionaryCreateError.Text",
                                            "The dictionary could not be created.");
            if (!created)
            {
                return;
            }

            NewDictionaryNameInput.Clear();
            // The new name is selected under the suppression flag, so it has to be activated
            // directly on the next line.
            ShowDictionaryNames(name);
            ActivateDictionary(name);
            SetStatus(GetText("DictionaryCreatedMessage.Text", "Dictionary created. Add rows with values. Changes are saved when you click OK or close the Settings window."), false);
        }

        private bool ValidateNewName(string name)
        {
            if (!TableDictionaryService.IsValidName(name))
            {
                SetStatus("[DICTPANEL-001] " + GetText("DictionaryInvalidNameMessage.Text", "Enter a dictionary name without the characters \\ / : * ? \" < > | and without a dot at the end."), true);
                return false;
            }

            if (dictionaries.IsExisting(name))
            {
                SetStatus("[DICTPANEL-002] " + GetText("DictionaryExistsMessage.Text", "A dictionary with this name already exists."), true);
                return false;
            }

            return true;
        }

        private void OnDeleteDictionaryClick(object sender, RoutedEventArgs e)
        {
            string name = currentName;
            // Only user dictionaries can be deleted, matching the rule used for the Delete button
            // in UpdateActions.
            if (name == null || !dictionaries.IsUserDictionary(name))
            {
                return;
            }

            string question = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("DictionaryDeleteQuestion.Text", "Delete the dictionary \"{0}\"? This cannot be undone."),
                name);
            if (ShowQuestion(question, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            bool deleted = TryRunFileAction(delegate { dictionaries.DeleteDictionary(name); },
                                            "[DICTPANEL-008]",
                                            "DictionaryDeleteError.Text",
                                            "The dictionary could not be deleted.");
            if (!deleted)
            {
                return;
            }

            // A built-in dictionary from the application folder comes back into the list.
            string after = dictionaries.IsExisting(name) ? name : null;

            // The deleted dictionary's unsaved edits are discarded, because ShowDictionary
            // replaces the entries; when after is null, nothing is selected and editing is
            // disabled.
            ShowDictionaryNames(after);
            ActivateDictionary(after);
            SetStatus(GetText("DictionaryDeletedMessage.Text", "Dictionary deleted."), false);
        }

        private void OnAddEntryClick(object sender, RoutedEventArgs e)
        {
            // Commits the row being edited so its values are kept before the new row is added.
            CommitGridEdit();
            var entry = new TableDictionaryEntry();
            entries.Add(entry);
            DictionaryEntriesGrid.SelectedItem = entry;
            DictionaryEntriesGrid.ScrollIntoView(entry);
            DictionaryEntriesGrid.CurrentCell = new DataGridCellInfo(entry, DictionaryEntriesGrid.Columns[0]);
            DictionaryEntriesGrid.Focus();
            // Editing starts from the dispatcher queue at Background priority, so it runs after
            // the selection, scroll and focus changes above have been processed.
            Dispatcher.BeginInvoke(new Action(delegate { DictionaryEntriesGrid.BeginEdit(); }),
                                   System.Windows.Threading.DispatcherPriority.Background);
        }

        private void OnRemoveEntriesClick(object sender, RoutedEventArgs e)
        {
            CommitGridEdit();
            // The selection is copied first because removing items changes SelectedItems while it
            // is being read.
            foreach (TableDictionaryEntry entry in DictionaryEntriesGrid.SelectedItems.OfType<TableDictionaryEntry>().ToList())
            {
                entries.Remove(entry);
            }
        }

        private bool SaveCurrentDictionary()
        {
            if (currentName == null)
            {
                return false;
            }

            CommitGridEdit();
            List<TableDictionaryEntry> values = entries.ToList();
            // A negative result means every entry is valid; otherwise it is a zero-based index,
            // shown to the user as index + 1.
            int invalid = TableDictionaryService.GetInvalidEntryIndex(values);
            if (invalid >= 0)
            {
                ShowInvalidEntry(invalid);
                return false;
            }

            string name = currentName;
            bool saved = TryRunFileAction(delegate { dictionaries.SaveEntries(name, values); },
                                          "[DICTPANEL-006]",
                                          "DictionarySaveError.Text",
                                          "The dictionary could not be saved.");
            if (!saved)
            {
                return false;
            }

            // The grid and savedEntries are rebuilt without blank rows, so a blank row added
            // before saving disappears afterwards.
            SetEntries(values.Where(entry => !TableDictionaryService.IsBlankEntry(entry)));
            MainTableWindowAdapter.SetDictionaryEntries(
                TableDictionaryService.GetMenuItems(savedEntries));
            UpdateActions();
            return true;
        }

        private void ShowInvalidEntry(int index)
        {
            DictionaryEntriesGrid.SelectedItem = entries[index];
            DictionaryEntriesGrid.ScrollIntoView(entries[index]);
            string message = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("DictionaryInvalidEntryMessage.Text", "Row {0}: enter the text for the menu. It cannot contain the = character or line breaks."),
                index + 1);
            SetStatus("[DICTPANEL-003] " + message, true);
        }

        private void CommitGridEdit()
        {
            DictionaryEntriesGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Returns false only when a row is invalid or the file could not be written, and in both
        /// cases a status message has been set; callers must then keep the current dictionary.
        /// </summary>
        public bool SaveChanges()
        {
            if (!HasUnsavedChanges())
            {
                return true;
            }

            return SaveCurrentDictionary();
        }

        private bool HasUnsavedChanges()
        {
            if (currentName == null)
            {
                return false;
            }

            CommitGridEdit();
            // Blank rows are filtered out, so adding only an empty row is not a change, but
            // reordering rows is, because SequenceEqual compares in order.
            return !GetComparableEntries(entries).SequenceEqual(GetComparableEntries(savedEntries));
        }

        private static IEnumerable<string> GetComparableEntries(IEnumerable<TableDictionaryEntry> values)
        {
            return values
                .Where(entry => !TableDictionaryService.IsBlankEntry(entry))
                .Select(entry => entry.Text + EntryKeySeparator + entry.Value);
        }

        private void UpdateActions()
        {
            bool hasDictionary = currentName != null;
            DictionaryEntriesGrid.IsEnabled = hasDictionary;
            AddDictionaryEntryButton.IsEnabled = hasDictionary;
            RemoveDictionaryEntriesButton.IsEnabled = hasDictionary;
            // The && makes sure IsUserDictionary is called only when a dictionary is open.
            DeleteDictionaryButton.IsEnabled = hasDictionary && dictionaries.IsUserDictionary(currentName);
        }

        private bool TryRunFileAction(Action action, string code, string messageKey, string fallback)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception exception) when (exception is System.IO.IOException || exception is UnauthorizedAccessException)
            {
                // The trace records only the exception type, while the status line shows its
                // message.
                System.Diagnostics.Trace.TraceWarning(code + " Dictionary file operation failed: " + exception.GetType().Name);
                SetStatus(code + " " + GetText(messageKey, fallback) + " " + exception.Message, true);
                return false;
            }
        }

        private void SetStatus(string text, bool isError)
        {
            DictionaryStatusText.Text = text ?? "";
            if (isError)
            {
                DictionaryStatusText.Foreground = Brushes.Firebrick;
            }
            else
            {
                DictionaryStatusText.ClearValue(TextBlock.ForegroundProperty);
            }
        }

        private MessageBoxResult ShowQuestion(string question, MessageBoxButton buttons)
        {
            // Without an owning window, the question box is shown unowned and with an empty title.
            Window owner = Window.GetWindow(this);
            return owner == null
                ? MessageBox.Show(question, "", buttons, MessageBoxImage.Question)
                : MessageBox.Show(owner, question, owner.Title, buttons, MessageBoxImage.Question);
        }

        private static string GetText(string key, string fallback)
        {
            return SettingsTexts.GetString(TextKeyPrefix + key, fallback);
        }
    }
}
