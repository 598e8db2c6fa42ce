/*
 * Drives the application's settings window: it reads persisted values into tagged controls, writes
 * each edit back through settings services as soon as it happens, and pushes the visible effect
 * onto the main table. Most handlers return early while isInitializing is set, so loading values
 * into controls does not echo back as saves. Several sections keep their own working state: the
 * additional property rows, the drawing resource catalog with a serialized snapshot for change
 * detection, the column order list, and the add-in rows fed by service events. Closing first runs
 * SavePendingChanges and cancels the close when drawing codes, drawing resources or dictionaries
 * fail to save; it then offers a restart when a setting that needs one was changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Drawings;
using ralroto.Models.AddIns;
using ralroto.Models.Windows;
using ralroto.Models.Tables;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.AddIns;
using ralroto.Services.Drawings;
using ralroto.Services.Tables;
using ralroto.Services.SolidWorks;
using Ralroto.Localization;
using ralroto.Services.Localization;
using ralroto.Services.Windows;

namespace ralroto.Forms.Settings
{
    /// <summary>
    /// Логика взаимодействия для MainSettings.xaml
    /// </summary>
    public partial class MainSettings : DesktopWindow
    {
        /// <summary>
        /// Starts as true so that control events raised by InitializeComponent and the first load
        /// are ignored by the save handlers. InitializeSettings and ApplyLocalization set it around
        /// their bulk updates and clear or restore it afterwards.
        /// </summary>
        private bool isInitializing = true;
        /// <summary>
        /// Set when a setting whose key starts with name_for_ is saved. OnClosing reads it to ask
        /// once for a restart, and loading a settings file clears it because that path asks at
        /// once.
        /// </summary>
        private bool restartRequired;
        /// <summary>
        /// Working copy of the user-defined property rows, bound to AdditionalPropertiesGrid. Adds,
        /// deletes, moves and committed edits rewrite the whole list through
        /// SaveAdditionalPropertyRows, so the order of this collection is the order that gets
        /// stored.
        /// </summary>
        private ObservableCollection<AdditionalPropertyDefinition> additionalProperties;
        /// <summary>
        /// Marks a committed cell edit whose save was posted to the dispatcher.
        /// SavePendingPropertyRows clears it before saving, so the deferred call and the close-time
        /// flush write the rows at most once per edit.
        /// </summary>
        private bool hasPendingPropertyRows;
        /// <summary>
        /// The same instance stays bound to ColumnOrderList for the window's lifetime.
        /// SetColumnOrderItems edits it in place with insert, move, replace and remove, so the
        /// bound list is updated item by item instead of being replaced.
        /// </summary>
        private readonly ObservableCollection<MainTableColumnState> columnOrderItems =
            new ObservableCollection<MainTableColumnState>();
        private readonly DrawingTemplateCatalogService _catalogService =
            new DrawingTemplateCatalogService();
        private readonly FolderSelectionService _folderSelectionService = new FolderSelectionService();
        /// <summary>
        /// One token source serves the whole window. Every scan takes its token, and the Closed
        /// handler cancels and then disposes it, so a scan still running when the window closes is
        /// asked to stop.
        /// </summary>
        private readonly CancellationTokenSource _scanCancellation = new CancellationTokenSource();
        /// <summary>
        /// Null until LoadDrawingResources runs. The null check there decides whether saved column
        /// widths are applied, which happens only on the first load.
        /// </summary>
        private DrawingTemplateCatalog _catalog;
        /// <summary>
        /// Result of the most recent folder scan, reset whenever the catalog is reloaded.
        /// GetScanStatus adds the truncation note and the first warning only while it is set.
        /// </summary>
        private DrawingResourceFolderScan _lastScan;
        /// <summary>
        /// JSON snapshot of the catalog as last loaded or saved. SaveDrawingResources compares a
        /// fresh snapshot with it and skips writing when they match.
        /// </summary>
        private string _loadedDrawingResourceState;
        /// <summary>
        /// Semicolon-separated pattern list used twice in the file dialog filter: once inside the
        /// visible label and once as the filter itself.
        /// </summary>
        private const string StartProgramExtensions = "*.exe;*.lnk;*.url";
        /// <summary>
        /// Mutes SaveAutomaticFillRule while LoadAutomaticFillInput sets a combo box's items and
        /// text, because that assignment raises TextChanged.
        /// </summary>
        private bool isLoadingAutomaticFill;
        /// <summary>
        /// Status strings compared with AddInOperationResult.Status. Installed and updated results
        /// lead to activation, and each of the five maps to a localized message in
        /// GetAddInOperationMessage.
        /// </summary>
        private const string AddInInstalledStatus = "installed";
        private const string AddInUpdatedStatus = "updated";
        private const string AddInRestartRequiredStatus = "restart_required";
        private const string AddInRemovedStatus = "removed";
        private const string AddInRemovalScheduledStatus = "removal_scheduled";
        /// <summary>
        /// Time limit passed to the isolated add-in validation that CheckAddIn starts.
        /// </summary>
        private static readonly TimeSpan AddInCheckTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Stops SubscribeToAddInChanges from attaching the service handlers and the Closed cleanup
        /// a second time when LoadAddIns runs again, as it does after ResetSettings.
        /// </summary>
        private bool isAddInListSubscribed;
        /// <summary>
        /// Merges a burst of add-in change events into a single refresh of the grid posted to the
        /// dispatcher.
        /// </summary>
        private bool isAddInRefreshPending;

        public MainSettings()
        {
            InitializeComponent();
            // Runs before any values are loaded, while isInitializing still holds its initial
            // true, so control changes made during localization are not saved.
            ApplyLocalization();
            // The date format box gets its TextChanged handler here, so each keystroke goes
            // through SaveSetting, which uses the box's Tag as the settings key.
            DateFormatBox.AddHandler(TextBox.TextChangedEvent,
                new TextChangedEventHandler(SaveSetting));
            // Binds the column order list and subscribes to layout changes before
            // InitializeSettings fills it, so LoadTableLayoutSettings updates a collection that is
            // already bound.
            InitializeTableLayoutSettings();
            InitializeSettings();
            // On close, cancels and disposes the scan token and stores the widths of the resource
            // grid columns.
            Closed += OnDrawingResourceSettingsClosed;
        }

        /// <summary>
        /// Show...OnOpen methods let callers pick a tab before the window is shown.
        /// SavePendingChanges also uses some of them to bring a failing section to the front.
        /// </summary>
        internal void ShowPropertySettingsOnOpen()
        {
            SettingsTabs.SelectedItem = groupBox_properties_names;
        }

        internal void ShowDrawingCodeSettingsOnOpen()
        {
            SettingsTabs.SelectedItem = DrawingCodesTab;
        }

        /// <summary>
        /// Loads every section from stored settings with the save handlers muted. ResetSettings
        /// reuses it, so each loader must overwrite its controls rather than append to them. The
        /// finally block re-enables saving even when a loader throws.
        /// </summary>
        private void InitializeSettings()
        {
            isInitializing = true;
            try
            {
                LoadSettingInputs();
                LoadColumnVisibility();
                LoadAdditionalProperties();
                RefreshAutomaticFillInputs();
                LoadCellFormulas();
                LoadPropertyComments();
                LoadLanguages();
                LoadUnitPreferences();
                LoadDrawingResources();
                DictionarySettings.LoadDictionaries();
                VersionsList.ItemsSource =
                    DialogSettingsService.GetInstalledVersions();
                RefreshFontPreviews();
                RefreshAlternateRowColorPreview();
                LoadTableLayoutSettings();
                LoadAddIns();
                DrawingCodesSettings.LoadDefinitions();
                LoadQuickAccessToolbarSettings();
            }
            finally
            {
                isInitializing = false;
            }
        }

        /// <summary>
        /// Walks the logical tree depth first, yielding each FrameworkElement before its
        /// descendants. Children that are not elements, such as plain strings used as content, are
        /// skipped together with anything beneath them. Because it follows the logical tree rather
        /// than the visual one, it also reaches controls on tabs that have not been displayed yet.
        /// </summary>
        private IEnumerable<FrameworkElement> GetElements(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element == null)
                    continue;
                yield return element;
                foreach (FrameworkElement grandchild in GetElements(element))
                    yield return grandchild;
            }
        }

        /// <summary>
        /// Every element whose Tag names an existing settings property receives that value. Text
        /// boxes get its string form, check boxes get the bool, and combo boxes get either a
        /// selected index for int settings or their text otherwise. Tags that match no setting are
        /// ignored, which lets other handlers use Tag for their own keys.
        /// </summary>
        private void LoadSettingInputs()
        {
            foreach (FrameworkElement element in GetElements(this))
            {
                string key = element.Tag as string;
                // This key is not kept in the application settings, so it is read from its own
                // service before the settings lookup below would skip it.
                if (key == "configuration_prompt")
                {
                    ((CheckBox)element).IsChecked = ConfigurationLoadPromptService.IsPromptEnabled();
                    continue;
                }
                // Properties[key] yields null for an unknown name, whereas the indexer on the next
                // line throws for one. This check therefore filters out tags that serve other
                // purposes.
                if (String.IsNullOrEmpty(key) || Properties.Settings.Default.Properties[key] == null)
                    continue;
                object value = Properties.Settings.Default[key];
                if (element is TextBox)
                    ((TextBox)element).Text = Convert.ToString(value);
                else if (element is CheckBox)
                    ((CheckBox)element).IsChecked = (bool)value;
                else if (element is ComboBox)
                {
                    ComboBox comboBox = (ComboBox)element;
                    // An int setting is used as an index into the items, so a value of 2 selects
                    // the third item. Any other type is shown as the combo box text.
                    if (value is int)
                        comboBox.SelectedIndex = (int)value;
                    else
                        comboBox.Text = Convert.ToString(value);
                }
            }
        }

        /// <summary>
        /// Shared handler for tagged inputs. It reads the control's value with GetInputValue,
        /// validates and stores it through MainWindowSettingsService, and shows the error text when
        /// the value is rejected. The configuration_prompt key is routed to its own service, as in
        /// LoadSettingInputs.
        /// </summary>
        private void SaveSetting(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            FrameworkElement element = sender as FrameworkElement;
            string key = element?.Tag as string;
            if (String.IsNullOrEmpty(key))
                return;
            object value = GetInputValue(element);
            if (key == "configuration_prompt")
            {
                ConfigurationLoadPromptService.SetPromptEnabled((bool)value);
                return;
            }
            string error;
            if (!MainWindowSettingsService.SetValue(key, value, out error))
            {
                ValidationMessage.Text = error;
                return;
            }
            ValidationMessage.Text = "";
            // Keys starting with name_for_ take effect only after a restart. The flag defers the
            // restart prompt to OnClosing instead of asking on every keystroke.
            if (key.StartsWith("name_for_", StringComparison.Ordinal))
                restartRequired = true;
            // Reached only after a successful save, so a rejected value never reaches the live UI.
            ApplyVisibleSetting(key);
        }

        /// <summary>
        /// Returns a bool for check boxes, with unchecked and indeterminate both becoming false,
        /// and a string for text boxes. For combo boxes it returns the typed text when the box is
        /// editable and the selected index otherwise, matching how LoadSettingInputs writes values
        /// back. Any other control type fails the cast.
        /// </summary>
        private static object GetInputValue(FrameworkElement element)
        {
            if (element is CheckBox)
                return ((CheckBox)element).IsChecked.GetValueOrDefault();
            if (element is TextBox)
                return ((TextBox)element).Text;
            ComboBox comboBox = (ComboBox)element;
            return comboBox.IsEditable ? comboBox.Text : (object)comboBox.SelectedIndex;
        }

        /// <summary>
        /// Pushes the value just saved to the live UI, so the change shows without reopening
        /// anything. Keys with no special case still refresh the main table's column headers, which
        /// happens after every successful save.
        /// </summary>
        private void ApplyVisibleSetting(string key)
        {
            Properties.Settings settings = Properties.Settings.Default;
            if (key == "show_ribbon_button_text")
                AppServices.main_form?.ApplyRibbonButtonText(settings.show_ribbon_button_text);
            if (key == "show_changed_cells")
                AppServices.history.my_datagridview_history_show = settings.show_changed_cells;
            if (key == "shade_alternate_rows")
                MainGridAppearanceService.SetAlternatingRowsEnabled(
                    AppServices.my_dataGridView_main, settings.shade_alternate_rows);
            if (key == "date_format")
                DatePreview.Text = DateTime.Now.ToString(settings.date_format);
            MainTableWindowAdapter.RefreshColumnHeaders();
        }

        private void CloseSettings(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Pending changes are saved here rather than in Closed so that a failed save can still
        /// cancel the close and leave the user on the tab that failed.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!SavePendingChanges())
            {
                // The base handler still runs with Cancel set, so the rest of the closing chain
                // sees the cancellation.
                e.Cancel = true;
                base.OnClosing(e);
                return;
            }

            if (restartRequired)
            {
                // Cleared before prompting, so the same change cannot trigger the prompt twice.
                restartRequired = false;
                ConfirmRestart();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Order matters. Property grid edits are committed and flushed first, then drawing codes,
        /// drawing resources and dictionaries are saved. The first failure switches to its tab and
        /// returns false, so later sections stay unsaved until the next attempt. Settings export
        /// calls this too, so the exported file includes pending edits.
        /// </summary>
        private bool SavePendingChanges()
        {
            CommitAdditionalPropertyEdits();
            if (!DrawingCodesSettings.TrySave())
            {
                ShowDrawingCodeSettingsOnOpen();
                return false;
            }
            if (!SaveDrawingResources())
            {
                ShowDrawingTemplateSettingsOnOpen();
                return false;
            }
            if (!DictionarySettings.SaveChanges())
            {
                SettingsTabs.SelectedItem = groupBox_table_settings;
                return false;
            }
            return true;
        }

        private void ChooseFont(object sender, RoutedEventArgs e)
        {
            // The button's Tag names a settings property holding a System.Drawing.Font, which the
            // dialog starts from.
            string key = (string)((Button)sender).Tag;
            using (System.Windows.Forms.FontDialog dialog = new System.Windows.Forms.FontDialog())
            {
                dialog.Font = (System.Drawing.Font)Properties.Settings.Default[key];
                // Any result other than OK leaves the setting and the preview untouched.
                if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                    return;
                DialogSettingsService.SetValue(key, dialog.Font);
            }
            RefreshFontPreviews();
        }

        private void RefreshFontPreviews()
        {
            SetFontPreview(label_font, Properties.Settings.Default.table_font);
            SetFontPreview(label_font_assy, Properties.Settings.Default.table_font_assembly);
        }

        /// <summary>
        /// Shows name, size and bold flag as text and renders the label in that font. Fonts from
        /// the Windows Forms dialog are sized in points, while WPF FontSize is in
        /// device-independent units at 96 per inch, so points are scaled by 96/72; a 9 pt font
        /// becomes 12 units.
        /// </summary>
        private static void SetFontPreview(TextBlock label, System.Drawing.Font font)
        {
            label.Text = font.Name + " | " + font.Size + " | " + font.Bold;
            label.FontFamily = new System.Windows.Media.FontFamily(font.Name);
            label.FontSize = font.SizeInPoints * 96f / 72f;
            label.FontWeight = font.Bold ? FontWeights.Bold : FontWeights.Normal;
        }

        private void ChooseAlternateRowColor(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.Color = Properties.Settings.Default.alternate_row_color;
                dialog.AnyColor = true;
                dialog.FullOpen = true;
                if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                    return;
                // The appearance service applies the color to the main grid; the preview below is
                // rebuilt from the alternate_row_color setting rather than from the dialog's
                // color.
                MainGridAppearanceService.SetAlternatingRowColor(
                    AppServices.my_dataGridView_main, dialog.Color);
            }
            RefreshAlternateRowColorPreview();
        }

        /// <summary>
        /// Copies the System.Drawing color channel by channel, alpha included, into a WPF brush.
        /// </summary>
        private void RefreshAlternateRowColorPreview()
        {
            System.Drawing.Color color = Properties.Settings.Default.alternate_row_color;
            AlternateRowColorPreview.Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// Set when a row is added, when a name cell is committed, or when a model import affects
        /// rows. Nothing in the window resets it, so it reports whether any such change happened
        /// while the window was open.
        /// </summary>
        internal bool AdditionalPropertiesChanged { get; private set; }

        /// <summary>
        /// Each check box named propertyNameVisible_ carries a property key in Tag. The key maps to
        /// a main table column index, and the box is checked only when a column with that index
        /// exists and is visible, so a missing column shows as unchecked.
        /// </summary>
        private void LoadColumnVisibility()
        {
            List<WindowTableColumn> columns = MainTableWindowAdapter.GetColumns();
            foreach (CheckBox checkBox in GetElements(this).OfType<CheckBox>()
                .Where(control => control.Name.StartsWith("propertyNameVisible_", StringComparison.Ordinal)))
            {
                int index = MainTableColumnsService.GetPropertyColumnIndex((string)checkBox.Tag);
                WindowTableColumn column = columns.FirstOrDefault(item => item.Index == index);
                checkBox.IsChecked = column != null && column.IsVisible;
            }
        }

        private void SavePropertyVisibility(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            CheckBox checkBox = (CheckBox)sender;
            // Changing one column's visibility changes the table layout. Both the visibility boxes
            // and the column order list are therefore reloaded afterwards.
            MainTableWindowAdapter.SetColumnVisibility(
                MainTableColumnsService.GetPropertyColumnIndex((string)checkBox.Tag),
                checkBox.IsChecked.GetValueOrDefault());
            LoadColumnVisibility();
            LoadTableLayoutSettings();
        }

        /// <summary>
        /// Replaces the collection instead of clearing it, so each reload, including a reset, hands
        /// the grid a fresh ItemsSource.
        /// </summary>
        private void LoadAdditionalProperties()
        {
            additionalProperties = new ObservableCollection<AdditionalPropertyDefinition>(
                AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows());
            AdditionalPropertiesGrid.ItemsSource = additionalProperties;
            RefreshPropertyTemplates();
        }

        /// <summary>
        /// Commits any open cell edit first, and nothing is added if the grid refuses. The new row
        /// is built from the chosen template, saved at once, then selected and opened for editing
        /// on its name cell so the user can type the name straight away.
        /// </summary>
        private void AddAdditionalProperty(object sender, RoutedEventArgs e)
        {
            if (!IsGridEditCommitted())
                return;
            AdditionalPropertyDefinition property =
                AdditionalPropertySettingsService.CreateProperty(
                    additionalProperties,
                    PropertyTemplatePicker.SelectedItem as AutomaticFillOption);
            additionalProperties.Add(property);
            AdditionalPropertiesChanged = true;
            SaveAdditionalPropertyRows();
            AdditionalPropertiesGrid.SelectedItem = property;
            AdditionalPropertiesGrid.ScrollIntoView(property);
            AdditionalPropertiesGrid.CurrentCell =
                new DataGridCellInfo(property, AdditionalPropertyNameColumn);
            AdditionalPropertiesGrid.Focus();
            AdditionalPropertiesGrid.BeginEdit();
        }

        private void OpenPropertyTemplates(object sender, EventArgs e)
        {
            RefreshPropertyTemplates();
        }

        /// <summary>
        /// Rebuilds the template list while keeping the current choice by value. Date rules are
        /// matched by kind rather than by exact text: any selected date rule is replaced by the
        /// first date template's expression, so a date template is still selected after the list
        /// changes. When no item matches, the first template is selected.
        /// </summary>
        private void RefreshPropertyTemplates()
        {
            string selectedRule = PropertyTemplatePicker.SelectedValue as string ?? "";
            AutomaticFillOption[] templates =
                PropertyAutomaticFillSettingsService.GetPropertyTemplates();
            if (MainTableAutomaticFillService.IsDateRule(selectedRule))
            {
                selectedRule = templates.First(template =>
                    MainTableAutomaticFillService.IsDateRule(template.Expression)).Expression;
            }
            PropertyTemplatePicker.ItemsSource = templates;
            PropertyTemplatePicker.SelectedValue = selectedRule;
            if (PropertyTemplatePicker.SelectedIndex < 0)
                PropertyTemplatePicker.SelectedIndex = 0;
        }

        /// <summary>
        /// The selection is copied to a list before deleting, because removing rows changes
        /// SelectedItems.
        /// </summary>
        private void DeleteAdditionalProperty(object sender, RoutedEventArgs e)
        {
            if (!IsGridEditCommitted())
                return;
            DeleteProperties(AdditionalPropertiesGrid.SelectedItems
                .OfType<AdditionalPropertyDefinition>().ToList());
        }

        /// <summary>
        /// Handler for the button inside a row. It deletes that row whatever the current selection
        /// is, and only after pending edits commit.
        /// </summary>
        private void DeletePropertyRow(object sender, RoutedEventArgs e)
        {
            AdditionalPropertyDefinition property =
                ((FrameworkElement)sender).DataContext
                    as AdditionalPropertyDefinition;
            if (property == null)
                return;
            if (!IsGridEditCommitted())
                return;
            DeleteProperties(new List<AdditionalPropertyDefinition> { property });
        }

        /// <summary>
        /// An empty list does nothing. Otherwise the user is asked once for all rows, and the rows
        /// are removed only after Yes, followed by a single save.
        /// </summary>
        private void DeleteProperties(IList<AdditionalPropertyDefinition> rows)
        {
            if (rows.Count == 0)
                return;
            if (!IsPropertyDeletionConfirmed(
                this, rows.Select(row => row.Name).ToList()))
                return;

            foreach (AdditionalPropertyDefinition row in rows)
                additionalProperties.Remove(row);
            SaveAdditionalPropertyRows();
        }

        /// <summary>
        /// Picks the singular or plural question and lists each name on its own bulleted line;
        /// three rows give "Delete 3 properties?" followed by three bullets. The owner parameter
        /// lets the model property dialog show the same prompt over itself.
        /// </summary>
        private bool IsPropertyDeletionConfirmed(Window owner, IList<string> names)
        {
            string question = names.Count == 1
                ? GetText("DeletePropertyQuestion.Text", "Delete the property?")
                : String.Format(GetText("DeletePropertiesQuestion.Text", "Delete {0} properties?"),
                    names.Count);
            string details = String.Join(Environment.NewLine,
                names.Select(name => "• " + name));
            return MessageBox.Show(owner, question + Environment.NewLine + Environment.NewLine + details,
                Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// A mouse press on a row that is not selected makes it the only selection, so row actions
        /// apply to it. Pressing a row that is already selected keeps the existing multi-selection.
        /// </summary>
        private void SelectPropertyRow(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            if (row == null || row.IsSelected)
                return;
            AdditionalPropertiesGrid.SelectedItems.Clear();
            row.IsSelected = true;
        }

        /// <summary>
        /// Commits the current cell, then the row. The &amp;&amp; stops at the first failure, and a
        /// false result makes every caller abandon its action rather than work on a half-finished
        /// edit.
        /// </summary>
        private bool IsGridEditCommitted()
        {
            return AdditionalPropertiesGrid.CommitEdit(DataGridEditingUnit.Cell, true)
                && AdditionalPropertiesGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Moves the grid's selected row by the step held in the sender's Tag.
        /// </summary>
        private void MoveAdditionalProperty(object sender, RoutedEventArgs e)
        {
            if (!IsGridEditCommitted())
                return;
            MoveProperty(AdditionalPropertiesGrid.SelectedItem
                as AdditionalPropertyDefinition,
                GetMoveOffset(sender));
        }

        /// <summary>
        /// Moves the row that owns the clicked button, using the step in that button's Tag.
        /// </summary>
        private void MovePropertyRow(object sender, RoutedEventArgs e)
        {
            if (!IsGridEditCommitted())
                return;
            MoveProperty(((FrameworkElement)sender).DataContext
                as AdditionalPropertyDefinition,
                GetMoveOffset(sender));
        }

        /// <summary>
        /// The Tag holds a signed step as text, such as -1 or 1. Int32.Parse throws if a control
        /// without a numeric Tag is wired to a move handler.
        /// </summary>
        private static int GetMoveOffset(object sender)
        {
            return Int32.Parse((string)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// Ignores a null row and any move past either end. With 5 rows, moving index 4 by +1 gives
        /// destination 5, which is out of range, so nothing happens.
        /// </summary>
        private void MoveProperty(AdditionalPropertyDefinition property, int offset)
        {
            int index = property == null ? -1 : additionalProperties.IndexOf(property);
            int destination = index + offset;
            if (index < 0 || destination < 0 || destination >= additionalProperties.Count)
                return;

            additionalProperties.Move(index, destination);
            SaveAdditionalPropertyRows();
        }

        /// <summary>
        /// CellEditEnding fires before the new value reaches the bound row, so the save is posted
        /// to the dispatcher to run after the binding has written it. Renaming marks
        /// AdditionalPropertiesChanged, and cancelled edits are ignored.
        /// </summary>
        private void SaveAdditionalProperties(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (isInitializing || e.EditAction != DataGridEditAction.Commit)
                return;
            if (e.Column == AdditionalPropertyNameColumn)
                AdditionalPropertiesChanged = true;

            hasPendingPropertyRows = true;
            Dispatcher.BeginInvoke(new Action(SavePendingPropertyRows));
        }

        /// <summary>
        /// Used by the close path. It commits the row being edited and then runs any deferred save
        /// at once, instead of relying on the posted callback.
        /// </summary>
        private void CommitAdditionalPropertyEdits()
        {
            AdditionalPropertiesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            SavePendingPropertyRows();
        }

        private void SavePendingPropertyRows()
        {
            if (!hasPendingPropertyRows)
                return;
            hasPendingPropertyRows = false;
            SaveAdditionalPropertyRows();
        }

        /// <summary>
        /// Copies the check state onto the row bound to the box and saves every row.
        /// </summary>
        private void SavePropertySolidWorksWrite(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            CheckBox checkBox = (CheckBox)sender;
            AdditionalPropertyDefinition property = checkBox.DataContext
                as AdditionalPropertyDefinition;
            if (property == null)
                return;
            property.IsWrittenToSolidWorks = checkBox.IsChecked.GetValueOrDefault();
            SaveAdditionalPropertyRows();
        }

        /// <summary>
        /// Central save for property rows. It stores the list in its current order, brings the main
        /// table's columns in line with the rows, stores the resulting table layout and refreshes
        /// the visibility boxes; the layout is saved only after the columns have been synchronized.
        /// </summary>
        private void SaveAdditionalPropertyRows()
        {
            AdditionalPropertySettingsService.SaveAdditionalPropertyRows(
                additionalProperties.ToList());
            MainTableWindowAdapter.SynchronizeAdditionalProperties();
            MainTableLayoutService.SaveLayout(AppServices.my_dataGridView_main);
            LoadColumnVisibility();
        }

        /// <summary>
        /// SavePendingChanges also calls this when the drawing resources fail to save.
        /// </summary>
        internal void ShowDrawingTemplateSettingsOnOpen()
        {
            SettingsTabs.SelectedItem = groupBox_Standard_and_drawing_templates;
        }

        /// <summary>
        /// Saved column widths are applied only on the first load; later reloads, after a settings
        /// import or a reset, keep the current widths. The snapshot is taken right after loading,
        /// so an unchanged catalog is not written back on close.
        /// </summary>
        private void LoadDrawingResources()
        {
            SetColumnOptions();
            if (_catalog == null)
                ApplyResourceColumnWidths();
            _catalog = _catalogService.Load();
            _lastScan = null;
            _loadedDrawingResourceState = GetDrawingResourceState();
            RenderCatalog();
        }

        /// <summary>
        /// Cancels any running scan, disposes the token source and stores the resource grid column
        /// widths.
        /// </summary>
        private void OnDrawingResourceSettingsClosed(object sender, EventArgs e)
        {
            _scanCancellation.Cancel();
            _scanCancellation.Dispose();
            SaveResourceColumnWidths();
        }

        /// <summary>
        /// Fills the combo box columns. Formats become plain strings, while document kinds and
        /// sheet roles become key and display-text pairs, so the grid can store the key while
        /// showing the localized text.
        /// </summary>
        private void SetColumnOptions()
        {
            FormatDataGridColumn.ItemsSource = DrawingResourceSettings.GetFormats()
                .Select(format => format.ToString())
                .ToArray();
            DocumentKindDataGridColumn.ItemsSource = DrawingTemplateDocumentKinds.GetAll()
                .Select(kind => new KeyValuePair<string, string>(
                    kind, DrawingTemplateDocumentKinds.GetText(kind)))
                .ToArray();
            SheetRoleDataGridColumn.ItemsSource = DrawingTemplateSheetRoles.GetAll()
                .Select(role => new KeyValuePair<string, string>(
                    role, DrawingTemplateSheetRoles.GetText(role)))
                .ToArray();
        }

        private void RenderCatalog()
        {
            ResourcesFolderTextBox.Text = _catalog.ResourceFolder;
            RefreshResourceGrids();
            UpdateResourceStatus();
        }

        /// <summary>
        /// Rebinds all three resource grids and recomputes the scan status line.
        /// </summary>
        private void RefreshResourceGrids()
        {
            SetGridItems(DocumentTemplatesDataGrid, _catalog.DocumentTemplates);
            SetGridItems(DraftingStandardsDataGrid, _catalog.DraftingStandards);
            SetGridItems(TemplatesDataGrid, _catalog.SheetTemplates);
            ScanStatusTextBlock.Text = GetScanStatus();
        }

        /// <summary>
        /// Setting ItemsSource to null first forces the grid to rebind even when the same list
        /// instance is passed again, so changes made to the catalog in code appear.
        /// </summary>
        private static void SetGridItems(DataGrid grid, System.Collections.IEnumerable items)
        {
            grid.ItemsSource = null;
            grid.ItemsSource = items;
        }

        /// <summary>
        /// Copies the typed folder into the catalog and re-evaluates the unavailable-folder
        /// warning. Nothing happens when no catalog has been loaded yet.
        /// </summary>
        private void ResourcePath_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_catalog == null)
                return;
            CollectHeaderValues();
            UpdateResourceStatus();
        }

        /// <summary>
        /// Shows a warning naming the resource folder only when the catalog service reports it
        /// unavailable; the text says the paths are kept. Otherwise the status is empty.
        /// </summary>
        private void UpdateResourceStatus()
        {
            ResourceStatusTextBlock.Text = _catalogService
                .IsResourceFolderUnavailable(_catalog)
                    ? GetText("UnavailableResourcesText",
                        "Unavailable resources (paths will be kept):") + Environment.NewLine +
                        String.Format(System.Globalization.CultureInfo.CurrentCulture,
                            GetText("UnavailableResourceFormat", "{0}: {1}"),
                            ResourcesFolderText.Text, _catalog.ResourceFolder)
                  : "";
        }

        /// <summary>
        /// Counts the sheet template variants and how many are unavailable; 12 variants with 2
        /// missing gives "12 variants; 2 unavailable.". Only after a scan does it add the
        /// truncation note and the first scan warning. Later warnings are not shown.
        /// </summary>
        private string GetScanStatus()
        {
            int unavailableCount = _catalog.SheetTemplates.Count(template => !template.IsAvailable);
            string status = String.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("ScanStatusFormat", "{0} variants; {1} unavailable."),
                _catalog.SheetTemplates.Count, unavailableCount);
            if (_lastScan == null)
                return status;
            if (_lastScan.IsTruncated)
                status += " " + GetText(
                    "ScanLimitReachedText",
                    "Scan limit reached; choose a more specific folder.");
            if (_lastScan.Warnings.Count > 0)
                status += Environment.NewLine + _lastScan.Warnings[0];
            return status;
        }

        /// <summary>
        /// async void because it is an event handler. An empty path from the folder service ends it
        /// without scanning.
        /// </summary>
        private async void BrowseFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string folder = _folderSelectionService.SelectFolder(
                GetText(
                    "SelectResourcesFolderDescription",
                    "Select a folder with SolidWorks drawing resources."),
                ResourcesFolderTextBox.Text,
                this);
            if (folder.Length == 0)
                return;
            ResourcesFolderTextBox.Text = folder;
            await ScanFolderAsync(folder);
        }

        private async void ScanFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Scans whatever folder is typed, trimmed of surrounding spaces.
            await ScanFolderAsync(ResourcesFolderTextBox.Text.Trim());
        }

        /// <summary>
        /// Scans into a clone of the catalog on a worker thread, so the bound grids are not touched
        /// off the UI thread, and a failed or cancelled scan leaves the current catalog unchanged.
        /// Only on success is the clone swapped in and rendered. The catalog editor and the buttons
        /// that replace settings are disabled while the scan runs.
        /// </summary>
        private async Task ScanFolderAsync(string folder)
        {
            // Pending grid edits must reach the catalog before it is cloned; otherwise they would
            // be lost when the clone replaces it.
            if (!CommitGridChanges())
                return;
            CollectHeaderValues();
            DrawingTemplateCatalog pending = _catalog.Clone();
            SetResourceScanState(true);
            ScanStatusTextBlock.Text = GetText("ScanningStatus", "Scanning...");
            CancellationToken cancellation = _scanCancellation.Token;
            try
            {
                DrawingResourceFolderScan scan = await Task.Run(
                    () => _catalogService.MergeFolderTemplates(
                        pending, folder, cancellation),
                    cancellation);
                // The window may have closed during the await, in which case the result is
                // dropped.
                if (IsClosed)
                    return;
                _catalog = pending;
                _lastScan = scan;
                RenderCatalog();
            }
            catch (OperationCanceledException)
                when (cancellation.IsCancellationRequested)
            {
                return;
            }
            catch (Exception exception)
            {
                if (!IsClosed)
                    ShowError("[DRAWCATUI-001] Could not scan resources: " + exception.Message);
            }
            finally
            {
                // Controls are re-enabled only while the window is still open.
                if (!IsClosed)
                    SetResourceScanState(false);
            }
        }

        private void SetResourceScanState(bool isScanning)
        {
            CatalogContent.IsEnabled = !isScanning;
            button_default.IsEnabled = !isScanning;
            button_load_settings.IsEnabled = !isScanning;
            button_save_settings.IsEnabled = !isScanning;
        }

        /// <summary>
        /// The button's Tag names a DrawingResourceKind, and a missing or unparseable Tag ends the
        /// handler. Files are merged only after the grid edits commit, and the grids are then
        /// rebound.
        /// </summary>
        private void AddResourceFiles_Click(object sender, RoutedEventArgs e)
        {
            DrawingResourceKind kind;
            if (!Enum.TryParse((sender as FrameworkElement)?.Tag as string, out kind))
                return;
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = GetFileFilter(kind),
                Multiselect = true,
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true)
                return;
            if (!CommitGridChanges())
                return;
            _catalogService.MergeResourceFiles(_catalog, kind, dialog.FileNames);
            RefreshResourceGrids();
        }

        /// <summary>
        /// Edits the variant in place. The grids are not rebound; only the status line is
        /// recomputed.
        /// </summary>
        private void ChangeResourceFile_Click(object sender, RoutedEventArgs e)
        {
            DrawingResourceVariant variant = GetVariant(sender);
            if (variant == null)
                return;
            if (!CommitGridChanges())
                return;
            string filePath = SelectFile(GetFileFilter(variant.Kind), variant.FilePath);
            if (filePath.Length > 0)
                variant.FilePath = filePath;
            ScanStatusTextBlock.Text = GetScanStatus();
        }

        /// <summary>
        /// Sheet formats are the fallback, so any kind other than document template and drafting
        /// standard gets the sheet format filter.
        /// </summary>
        private string GetFileFilter(DrawingResourceKind kind)
        {
            switch (kind)
            {
                case DrawingResourceKind.DocumentTemplate:
                    return GetText(
                        "DocumentTemplateFileFilter",
                        "SolidWorks drawing document template (*.drwdot)|*.drwdot");
                case DrawingResourceKind.DraftingStandard:
                    return GetText(
                        "DraftingStandardFileFilter",
                        "SolidWorks drafting standard (*.sldstd)|*.sldstd");
                default:
                    return SheetFormatFileFilter;
            }
        }

        /// <summary>
        /// Preselects the current path only when that file exists. Returns an empty string on
        /// cancel, which callers treat as no change.
        /// </summary>
        private string SelectFile(string filter, string currentPath)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = filter,
                CheckFileExists = true,
                FileName = System.IO.File.Exists(currentPath) ? currentPath : ""
            };
            return dialog.ShowDialog(this) == true ? dialog.FileName : "";
        }

        /// <summary>
        /// The catalog decides how the default changes; the grids are not rebound here.
        /// </summary>
        private void SetDefaultResource_Click(object sender, RoutedEventArgs e)
        {
            DrawingResourceVariant variant = GetVariant(sender);
            if (variant == null)
                return;
            if (!CommitGridChanges())
                return;
            _catalog.SetDefault(variant);
        }

        /// <summary>
        /// Lets the catalog bring its defaults back in line after a Use box is toggled. When no
        /// catalog is loaded the click does nothing.
        /// </summary>
        private void ResourceUse_Click(object sender, RoutedEventArgs e)
        {
            _catalog?.NormalizeDefaults();
        }

        /// <summary>
        /// As with the property grid, CellEditEnding runs before the edited value is written to the
        /// variant, so normalization is posted to run afterwards.
        /// </summary>
        private void ResourceGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
                return;
            Dispatcher.BeginInvoke(new Action(() => _catalog?.NormalizeDefaults()));
        }

        /// <summary>
        /// Removal can take away the current default, so the defaults are normalized before the
        /// grids are rebound.
        /// </summary>
        private void RemoveResource_Click(object sender, RoutedEventArgs e)
        {
            DrawingResourceVariant variant = GetVariant(sender);
            if (variant == null)
                return;
            if (!CommitGridChanges())
                return;
            _catalog.Remove(variant);
            _catalog.NormalizeDefaults();
            RefreshResourceGrids();
        }

        private static DrawingResourceVariant GetVariant(object sender)
        {
            return (sender as FrameworkElement)?.DataContext as DrawingResourceVariant;
        }

        /// <summary>
        /// Returns true when there is nothing to write: no catalog loaded, or the serialized
        /// catalog equals the snapshot. A refused grid commit or a service error returns false,
        /// which makes OnClosing cancel. On success the snapshot is renewed, so the next close
        /// finds nothing to save.
        /// </summary>
        private bool SaveDrawingResources()
        {
            if (_catalog == null)
                return true;
            if (!CommitGridChanges())
                return false;
            CollectHeaderValues();
            if (GetDrawingResourceState() == _loadedDrawingResourceState)
                return true;
            string error;
            if (!_catalogService.TrySave(_catalog, out error))
            {
                ShowError(error);
                return false;
            }
            _loadedDrawingResourceState = GetDrawingResourceState();
            RefreshResourceGrids();
            UpdateResourceStatus();
            return true;
        }

        /// <summary>
        /// Change detection serializes the whole catalog with JavaScriptSerializer; any change to a
        /// serialized property, including the order of list items, makes the strings differ.
        /// </summary>
        private string GetDrawingResourceState()
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(_catalog);
        }

        private void CollectHeaderValues()
        {
            _catalog.ResourceFolder = ResourcesFolderTextBox.Text.Trim();
        }

        /// <summary>
        /// Commits cell then row on each resource grid in turn. The first grid that refuses stops
        /// the whole operation, and later grids are not committed.
        /// </summary>
        private bool CommitGridChanges()
        {
            foreach (DataGrid grid in GetResourceGrids())
            {
                if (!grid.CommitEdit(DataGridEditingUnit.Cell, true))
                    return false;
                if (!grid.CommitEdit(DataGridEditingUnit.Row, true))
                    return false;
            }
            return true;
        }

        private DataGrid[] GetResourceGrids()
        {
            return new[]
            {
                DocumentTemplatesDataGrid,
                DraftingStandardsDataGrid,
                TemplatesDataGrid
            };
        }

        private void ShowError(string diagnostic)
        {
            using (ErrorDetailsDialog dialog = ErrorDetailsDialog
                .CreateFromDiagnostic(diagnostic))
                WpfWindowService.ShowDialog(dialog, this);
        }

        /// <summary>
        /// Saved widths are keyed by grid name and column position, such as TemplatesDataGrid.3.
        /// Each value is clamped into the column's MinWidth to MaxWidth range, so a stored 5 on a
        /// column with MinWidth 40 becomes 40.
        /// </summary>
        private void ApplyResourceColumnWidths()
        {
            IDictionary<string, double> widths =
                DrawingResourceLayoutService.GetColumnWidths();
            foreach (KeyValuePair<string, DataGridColumn> column
                in GetResizableResourceColumns())
            {
                double width;
                if (widths.TryGetValue(column.Key, out width))
                {
                    column.Value.Width = new DataGridLength(Math.Max(
                        column.Value.MinWidth,
                        Math.Min(width, column.Value.MaxWidth)));
                }
            }
        }

        /// <summary>
        /// Starts from the stored dictionary, so entries this pass does not overwrite are kept. A
        /// column with ActualWidth 0, for example one that was never laid out, leaves its saved
        /// value alone.
        /// </summary>
        private void SaveResourceColumnWidths()
        {
            Dictionary<string, double> widths =
                DrawingResourceLayoutService.GetColumnWidths();
            foreach (KeyValuePair<string, DataGridColumn> column
                in GetResizableResourceColumns())
            {
                if (column.Value.ActualWidth > 0)
                    widths[column.Key] = column.Value.ActualWidth;
            }
            DrawingResourceLayoutService.SetColumnWidths(widths);
        }

        /// <summary>
        /// Keys depend on column position, so reordering resource grid columns in the markup would
        /// attach old widths to different columns. Only columns with CanUserResize set are
        /// included.
        /// </summary>
        private IEnumerable<KeyValuePair<string, DataGridColumn>> GetResizableResourceColumns()
        {
            foreach (DataGrid grid in GetResourceGrids())
            {
                for (int index = 0; index < grid.Columns.Count; index++)
                {
                    DataGridColumn column = grid.Columns[index];
                    if (column.CanUserResize)
                    {
                        yield return new KeyValuePair<string, DataGridColumn>(
                            grid.Name + "." + index.ToString(
                                System.Globalization.CultureInfo.InvariantCulture),
                            column);
                    }
                }
            }
        }

        private void LoadLanguages()
        {
            LanguagesList.ItemsSource = SupportedLanguagesProvider.GetAll()
                .Select(CreateLanguageOption)
                .ToList();
            SelectCurrentLanguage();
        }

        /// <summary>
        /// The flag bitmap is disposed when the using block ends, right after the WPF image source
        /// has been created from it.
        /// </summary>
        private static LanguageOption CreateLanguageOption(SupportedLanguage language)
        {
            using (System.Drawing.Image flag = LanguageFlagImageService.GetFlagImage(language))
                return new LanguageOption
                {
                    Language = language,
                    Flag = WpfImageSourceService.Create(flag)
                };
        }

        /// <summary>
        /// Extends the base pass with headers, tooltips, menus and generated content that it does
        /// not reach. Saving is muted during the pass and the previous flag restored afterwards, so
        /// the call behaves correctly both from the constructor, while still initializing, and
        /// after a language change.
        /// </summary>
        public override void ApplyLocalization()
        {
            bool previousInitializing = isInitializing;
            isInitializing = true;
            try
            {
                base.ApplyLocalization();
                // Template display names depend on the language, so the picker is rebuilt while
                // keeping its selected rule.
                RefreshPropertyTemplates();
                RefreshFormulaWizardButtons();
                PropertyTemplatePicker.ToolTip = GetText(
                    "PropertyTemplatePicker.ToolTip",
                    Convert.ToString(PropertyTemplatePicker.ToolTip));
                AdditionalPropertyNameColumn.Header = GetText(
                    "AdditionalPropertyNameColumn.Text", "Name");
                AutomaticFillAdditionalColumn.Header = GetText(
                    "AutomaticFillRuleLabel.Text", "Automatic fill");
                AdditionalPropertyCommentColumn.Header = GetText(
                    "CommentLabel.Text", "Comment");
                AdditionalPropertyCalculationColumn.Header = GetText(
                    "CalculationEnabledLabel.Text", "Calculate");
                AdditionalPropertyOverwriteColumn.Header = GetText(
                    "OverwriteExistingLabel.Text", "Overwrite");
                AdditionalPropertySolidWorksWriteColumn.Header = GetText(
                    "AdditionalPropertySolidWorksWriteColumn.Text", "Write to SolidWorks");
                AdditionalPropertyVisibleColumn.Header = GetText("label33.Text", "Visible");
                LocalizeCellFormulaColumns();
                LocalizeAddIns();
                LocalizePropertyHeaderToolTips();
                LocalizePropertyContextMenu();
                LocalizeAddPropertiesSourceMenu();
                LocalizeColumnVisibility();
                LocalizeTableLayoutSettings();
                // The flag is still set here, so reselecting the language does not reach
                // SelectLanguage and does not trigger another language change.
                SelectCurrentLanguage();
                RefreshFontPreviews();
                // Reads the text from another window's resource set, so both places share one
                // translation.
                ExcludeDrawingBackupsCheckBox.Content =
                    new ralroto.Services.Localization.ResourceTextProvider(
                        "ralroto.Forms.Drawings.DrawingProcessingWindow")
                        .GetString("ExcludeBackupsMenuItem.Text", "Exclude backup copies");
            }
            finally
            {
                isInitializing = previousInitializing;
            }
        }

        private void LocalizePropertyHeaderToolTips()
        {
            LocalizePropertyHeaderToolTip("PropertyNameToolTip",
                "AutomaticFillPropertyNameLabel.ToolTip");
            LocalizePropertyHeaderToolTip("PropertyAutomaticFillToolTip",
                "AutomaticFillRuleLabel.ToolTip");
            LocalizePropertyHeaderToolTip("PropertyCommentToolTip", "CommentLabel.ToolTip");
            LocalizePropertyHeaderToolTip("PropertyCalculationToolTip",
                "CalculationEnabledLabel.ToolTip");
            LocalizePropertyHeaderToolTip("PropertyVisibilityToolTip", "label33.ToolTip");
            LocalizePropertyHeaderToolTip("PropertyOverwriteToolTip",
                "OverwriteExistingLabel.ToolTip");
            LocalizePropertyHeaderToolTip("PropertySolidWorksWriteToolTip",
                "AdditionalPropertySolidWorksWriteColumn.ToolTip");
        }

        /// <summary>
        /// These tooltips are window resources whose content is a TextBlock. The current text is
        /// the fallback when no translation exists.
        /// </summary>
        private void LocalizePropertyHeaderToolTip(string resourceKey, string textKey)
        {
            TextBlock text = (TextBlock)((ToolTip)Resources[resourceKey]).Content;
            text.Text = GetText(textKey, text.Text);
        }

        private void LocalizePropertyContextMenu()
        {
            AddPropertyMenuItem.Header = GetText("AddPropertyMenuItem.Text", "Add");
            MovePropertyUpMenuItem.Header = GetText("MovePropertyUpMenuItem.Text", "Move up");
            MovePropertyDownMenuItem.Header = GetText("MovePropertyDownMenuItem.Text", "Move down");
            DeletePropertyMenuItem.Header = GetText("DeletePropertyMenuItem.Text", "Delete");
        }

        private void LocalizeAddPropertiesSourceMenu()
        {
            AddPropertiesFromModelMenuItem.Header = GetText(
                "AddPropertiesFromModelMenuItem.Text", "Model properties");
            AddPropertiesFromActiveDrawingMenuItem.Header = GetText(
                "AddPropertiesFromActiveDrawingMenuItem.Text",
                "Active drawing title block");
            AddPropertiesFromSheetFormatMenuItem.Header = GetText(
                "AddPropertiesFromSheetFormatMenuItem.Text",
                "Sheet format template");
            ChooseSheetFormatFileMenuItem.Header = GetText(
                "ChooseSheetFormatFileMenuItem.Text", "Choose file...");
        }

        /// <summary>
        /// Only boxes with string content are retitled, so boxes with richer content keep it. The
        /// title comes from the matching main table column, so the list matches the table headers.
        /// </summary>
        private void LocalizeColumnVisibility()
        {
            List<WindowTableColumn> columns = MainTableWindowAdapter.GetColumns();
            foreach (CheckBox checkBox in GetElements(groupBox_properties_names).OfType<CheckBox>())
            {
                if (!(checkBox.Content is string))
                    continue;
                int index = MainTableColumnsService.GetPropertyColumnIndex((string)checkBox.Tag);
                WindowTableColumn column = columns.FirstOrDefault(item => item.Index == index);
                if (column != null)
                    checkBox.Content = column.Title;
            }
        }

        /// <summary>
        /// Leaves nothing selected while the list is empty, as it is during the constructor's first
        /// localization pass.
        /// </summary>
        private void SelectCurrentLanguage()
        {
            LanguagesList.SelectedItem = LanguagesList.Items.OfType<LanguageOption>()
                .FirstOrDefault(item => LocalizationService.Current.IsCurrentLanguage(item.Language.CultureName));
        }

        /// <summary>
        /// Switches the language immediately; nothing happens while settings are being loaded or
        /// relocalized.
        /// </summary>
        private void SelectLanguage(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
                return;
            LanguageOption option = LanguagesList.SelectedItem as LanguageOption;
            if (option != null)
                LocalizationService.Current.ChangeLanguage(option.Language.CultureName);
        }

        /// <summary>
        /// Selects the tab by position, so index 2 must remain the language tab. Focusing and
        /// scrolling wait for Loaded because the list has no layout until the window is shown.
        /// </summary>
        public void ShowLanguageSettingsOnOpen()
        {
            SettingsTabs.SelectedIndex = 2;
            Loaded += (a, b) =>
            {
                LanguagesList.Focus();
                if (LanguagesList.SelectedItem != null)
                    LanguagesList.ScrollIntoView(LanguagesList.SelectedItem);
            };
        }

        /// <summary>
        /// Pending edits are saved first so that the exported file reflects them; if any section
        /// fails, the export does not start.
        /// </summary>
        private void SaveSettingsFile(object sender, RoutedEventArgs e)
        {
            if (!SavePendingChanges())
                return;
            SaveFileDialog dialog = new SaveFileDialog { Filter = "RALROTO settings (*.tsfps)|*.tsfps", DefaultExt = ".tsfps" };
            if (dialog.ShowDialog(this) == true)
                RunSettingsFileAction(() => { SettingsFileService.Save(dialog.FileName); });
        }

        /// <summary>
        /// After a successful import, the sections kept outside the generic settings are reloaded,
        /// the restart is offered at once and the window closes. restartRequired is cleared first
        /// so that closing does not ask a second time.
        /// </summary>
        private void LoadSettingsFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "RALROTO settings (*.tsfps)|*.tsfps", Multiselect = false };
            if (dialog.ShowDialog(this) != true)
                return;
            if (!RunSettingsFileAction(() => { SettingsFileService.Load(dialog.FileName); }))
                return;
            DrawingCodesSettings.LoadDefinitions();
            LoadDrawingResources();
            restartRequired = false;
            ConfirmRestart();
            Close();
        }

        /// <summary>
        /// Restores default values, reloads every section into the controls and then offers a
        /// restart.
        /// </summary>
        private void ResetSettings(object sender, RoutedEventArgs e)
        {
            SettingsFileService.SetDefaults();
            InitializeSettings();
            ConfirmRestart();
        }

        /// <summary>
        /// Only I/O, access, format and overflow errors are reported and turned into false. Any
        /// other exception reaches the caller.
        /// </summary>
        private bool RunSettingsFileAction(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (System.IO.IOException exception)
            {
                ShowSettingsFileError(exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                ShowSettingsFileError(exception);
            }
            catch (FormatException exception)
            {
                ShowSettingsFileError(exception);
            }
            catch (OverflowException exception)
            {
                ShowSettingsFileError(exception);
            }
            return false;
        }

        private void ShowSettingsFileError(Exception exception)
        {
            MessageBox.Show(this, "[SETFILE-001] " + exception.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Restarts only on OK; any other answer returns without further action.
        /// </summary>
        private void ConfirmRestart()
        {
            if (MessageBox.Show(this, GetText("RestartQuestion", "Restart RALROTO?"), Globalization.ContinueQuestion, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            AppServices.RestartApplication();
        }

        /// <summary>
        /// Every combo box inside the units group counts as a unit selector, with its Tag as the
        /// quantity key and a text box named Decimals plus that tag holding the precision.
        /// </summary>
        private IEnumerable<ComboBox> GetUnitInputs()
        {
            return GetElements(groupBox_Units).OfType<ComboBox>();
        }

        /// <summary>
        /// Each stored preference is a two-element array: the unit symbol, then the decimals text.
        /// For a tag X holding {"mm", "2"}, the item whose Tag or content is mm is selected and 2
        /// is written into DecimalsX. Tags with no stored preference keep their current state.
        /// </summary>
        private void LoadUnitPreferences()
        {
            Dictionary<string, string[]> preferences = MainWindowSettingsService.GetUnitPreferences();
            foreach (ComboBox comboBox in GetUnitInputs())
            {
                string[] preference;
                if (!preferences.TryGetValue((string)comboBox.Tag, out preference))
                    continue;
                comboBox.SelectedItem = comboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(item => GetUnitValue(item) == preference[0]);
                ((TextBox)FindName("Decimals" + comboBox.Tag)).Text = preference[1];
            }
        }

        /// <summary>
        /// Rebuilds the complete map from all unit inputs on every change instead of updating one
        /// entry. An ArgumentException from the service is shown as validation text and nothing is
        /// stored.
        /// </summary>
        private void SaveUnitPreferences(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            Dictionary<string, string[]> preferences = new Dictionary<string, string[]>();
            foreach (ComboBox comboBox in GetUnitInputs())
            {
                string tag = (string)comboBox.Tag;
                string symbol = GetUnitValue(comboBox.SelectedItem as ComboBoxItem);
                preferences[tag] = new[] { symbol, ((TextBox)FindName("Decimals" + tag)).Text };
            }
            try
            {
                MainWindowSettingsService.SetUnitPreferences(preferences);
                ValidationMessage.Text = "";
            }
            catch (ArgumentException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
        }

        /// <summary>
        /// Prefers the item's Tag and falls back to its content, so an item can show a label that
        /// differs from the stored symbol. A missing selection yields an empty string.
        /// </summary>
        private static string GetUnitValue(ComboBoxItem item)
        {
            return item == null ? "" : Convert.ToString(item.Tag ?? item.Content);
        }

        internal void ShowSolidWorksVersionSettingsOnOpen()
        {
            SettingsTabs.SelectedItem = groupBox_SolidWorks_version;
        }

        /// <summary>
        /// Stores the executable path of the chosen installation and shows its description.
        /// </summary>
        private void SelectSolidWorksVersion(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
                return;

            InstalledVersion version = VersionsList.SelectedItem as InstalledVersion;
            if (version == null)
                return;

            DialogSettingsService.SetValue("solidworks_version", version.FilePath);
            label_selected_sw_version.Text =
                Globalization.Chosen + ": " + version.Description;
        }

        private void BrowseSolidWorksStartProgram(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = GetStartProgramFileFilter(),
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true)
                return;

            // The service stores the chosen program and returns the path that the refreshed list
            // should select.
            string selected = DialogSettingsService.SetSolidWorksStartProgram(dialog.FileName);
            RefreshSolidWorksVersions(selected);
        }

        /// <summary>
        /// With the fallback texts this yields "Programs and shortcuts
        /// (*.exe;*.lnk;*.url)|*.exe;*.lnk;*.url|All files (*.*)|*.*".
        /// </summary>
        private string GetStartProgramFileFilter()
        {
            return GetText("StartProgramFileFilter.Text", "Programs and shortcuts")
                + " (" + StartProgramExtensions + ")|" + StartProgramExtensions
                + "|" + GetText("AllFilesFilter.Text", "All files") + " (*.*)|*.*";
        }

        /// <summary>
        /// Selecting the item raises SelectionChanged, and since isInitializing is false here,
        /// SelectSolidWorksVersion also stores that version's path and updates the label. Paths are
        /// compared without regard to case.
        /// </summary>
        private void RefreshSolidWorksVersions(string selectedPath)
        {
            List<InstalledVersion> versions = DialogSettingsService.GetInstalledVersions();
            VersionsList.ItemsSource = versions;
            VersionsList.SelectedItem = versions.FirstOrDefault(version =>
                String.Equals(version.FilePath, selectedPath,
                    StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Uses the active model of a running application when there is one; otherwise the user
        /// picks a recent or browsed file. Only invalid operation, COM and cast errors are caught
        /// and reported; anything else propagates.
        /// </summary>
        private void AddPropertiesFromModel(object sender, RoutedEventArgs e)
        {
            if (!IsGridEditCommitted())
                return;
            try
            {
                global::SolidWorks.Interop.sldworks.SldWorks application =
                    ModelPropertyNameService.GetRunningApplication();
                ModelPropertySource source =
                    ModelPropertyNameService.GetActiveModelSource(application)
                    ?? ChooseModelPropertySource(application);
                if (source != null)
                    ShowModelPropertySelection(source);
            }
            catch (Exception exception) when (
                exception is InvalidOperationException
                || exception is System.Runtime.InteropServices.COMException
                || exception is InvalidCastException)
            {
                ShowModelPropertyReadError(this, exception);
            }
        }

        /// <summary>
        /// The file dialog opens even when no application is running. A connection is made only
        /// after the user picks a file, and a failed connection returns null without a message. The
        /// owner parameter lets the selection dialog host this picker.
        /// </summary>
        private ModelPropertySource ChooseModelPropertySource(
            global::SolidWorks.Interop.sldworks.SldWorks application,
            Window owner = null)
        {
            using (RecentSolidWorksFilesDialog dialog = new RecentSolidWorksFilesDialog(
                ModelPropertyNameService.GetRecentModelFiles(application),
                allowFileBrowse: true))
            {
                if (WpfWindowService.ShowDialog(dialog, owner ?? this) != true)
                    return null;
                if (application == null)
                    application = AppServices.solid_connect();
                return application == null
                    ? null
                    : ModelPropertyNameService.GetFileModelSource(
                        application, dialog.SelectedFile.FilePath);
            }
        }

        /// <summary>
        /// Candidates are computed against the current rows. The dialog can request a different
        /// source, handled by ChangeModelPropertySource, and uses the same delete confirmation
        /// shown over itself. Changes are applied only after OK.
        /// </summary>
        private void ShowModelPropertySelection(ModelPropertySource source)
        {
            List<ModelPropertyCandidate> candidates = ModelPropertyImportService
                .GetSourceCandidates(source, additionalProperties);
            using (ModelPropertySelectionWindow dialog =
                new ModelPropertySelectionWindow(candidates, source))
            {
                dialog.ModelSelectionRequested += ChangeModelPropertySource;
                dialog.RemovalConfirmation = names =>
                    IsPropertyDeletionConfirmed(dialog, names);
                if (WpfWindowService.ShowDialog(dialog, this) != true)
                    return;
                ApplyModelPropertyChanges(dialog.ChangedProperties.ToList());
            }
        }

        /// <summary>
        /// Applies every change with one save, refreshes the row display and selects the affected
        /// rows, scrolling to the first. AdditionalPropertiesChanged is set only when at least one
        /// row was affected.
        /// </summary>
        private void ApplyModelPropertyChanges(
            IList<ModelPropertyCandidate> changes)
        {
            if (changes.Count == 0)
                return;
            List<AdditionalPropertyDefinition> affected = ModelPropertyImportService
                .ApplyCandidates(
                    additionalProperties,
                    changes);
            if (affected.Count > 0)
                AdditionalPropertiesChanged = true;
            SaveAdditionalPropertyRows();
            AdditionalPropertiesGrid.Items.Refresh();
            AdditionalPropertiesGrid.SelectedItems.Clear();
            foreach (AdditionalPropertyDefinition property in affected)
                AdditionalPropertiesGrid.SelectedItems.Add(property);
            if (affected.Count > 0)
                AdditionalPropertiesGrid.ScrollIntoView(affected[0]);
        }

        /// <summary>
        /// Errors are shown over the selection dialog, which stays open. A cancelled pick leaves
        /// its list unchanged.
        /// </summary>
        private void ChangeModelPropertySource(object sender, EventArgs e)
        {
            ModelPropertySelectionWindow dialog = sender as ModelPropertySelectionWindow;
            if (dialog == null)
                return;
            try
            {
                global::SolidWorks.Interop.sldworks.SldWorks application =
                    ModelPropertyNameService.GetRunningApplication();
                ModelPropertySource source = ChooseModelPropertySource(
                    application, dialog);
                if (source != null)
                    dialog.SetProperties(
                        ModelPropertyImportService.GetSourceCandidates(
                            source, additionalProperties), source);
            }
            catch (Exception exception) when (
                exception is InvalidOperationException
                || exception is System.Runtime.InteropServices.COMException
                || exception is InvalidCastException)
            {
                ShowModelPropertyReadError(dialog, exception);
            }
        }

        /// <summary>
        /// The exception text goes to the trace log under its code, while the user sees a fixed
        /// localized message.
        /// </summary>
        private void ShowModelPropertyReadError(Window owner, Exception exception)
        {
            Trace.TraceWarning("[MODELIMPORT-001] Could not read model properties: "
                + exception.Message);
            MessageBox.Show(
                owner,
                GetText("ModelPropertyReadError.Text",
                    "Could not read model properties. Check that the model is available and SolidWorks can open it, then try again."),
                Title,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        private string SheetFormatFileFilter
        {
            get
            {
                return GetText("SheetFormatFileFilter", "SolidWorks sheet formats (*.slddrt)|*.slddrt");
            }
        }

        /// <summary>
        /// The sheet format submenu is rebuilt each time the menu opens, so it lists the templates
        /// available at that moment.
        /// </summary>
        private void OpenAddPropertiesSourceMenu(
            object sender, RoutedEventArgs e)
        {
            FillSheetFormatMenu();
            AddPropertiesSourceMenu.PlacementTarget =
                AddPropertiesFromSolidWorksButton;
            AddPropertiesSourceMenu.Placement =
                System.Windows.Controls.Primitives.PlacementMode.Bottom;
            AddPropertiesSourceMenu.IsOpen = true;
        }

        /// <summary>
        /// Clear must run before ChooseSheetFormatFileMenuItem is added back, because a WPF menu
        /// item can have only one parent. With no templates, a disabled placeholder explains how to
        /// add some.
        /// </summary>
        private void FillSheetFormatMenu()
        {
            ItemCollection items = AddPropertiesFromSheetFormatMenuItem.Items;
            items.Clear();
            foreach (DrawingSheetTemplateDefinition template
                in _catalogService.GetAvailableSheetTemplates())
                items.Add(CreateSheetFormatMenuItem(template));
            if (items.Count == 0)
                items.Add(CreateNoSheetFormatsMenuItem());
            items.Add(new Separator());
            items.Add(ChooseSheetFormatFileMenuItem);
        }

        /// <summary>
        /// Underscores are doubled because a single underscore in a menu header marks an access
        /// key. A header A3: A3_frame.slddrt becomes A3: A3__frame.slddrt and shows literally. The
        /// Tag keeps the full path for the click handler.
        /// </summary>
        private MenuItem CreateSheetFormatMenuItem(
            DrawingSheetTemplateDefinition template)
        {
            string fileName = System.IO.Path.GetFileName(template.FilePath)
                ?? "";
            MenuItem item = new MenuItem
            {
                Header = (template.FormatName + ": " + fileName)
                    .Replace("_", "__"),
                ToolTip = template.FilePath,
                Tag = template.FilePath
            };
            item.Click += AddPropertiesFromSheetFormat;
            return item;
        }

        private MenuItem CreateNoSheetFormatsMenuItem()
        {
            MenuItem item = new MenuItem
            {
                Header = GetText(
                    "NoSheetFormatTemplatesMenuItem.Text",
                    "No sheet formats in settings")
            };
            MenuItemAvailability.Set(
                item,
                false,
                GetText(
                    "NoSheetFormatTemplatesMenuItem.DisabledToolTip",
                    "Add sheet formats on the Standards and templates tab and turn on Use, or choose a file below."));
            return item;
        }

        /// <summary>
        /// Reads the title block of the drawing that is currently active.
        /// </summary>
        private void AddPropertiesFromActiveDrawing(
            object sender, RoutedEventArgs e)
        {
            ShowTitleBlockPropertySelection(
                TitleBlockPropertySourceService.GetActiveDrawingSource);
        }

        /// <summary>
        /// The clicked item's Tag holds the sheet format path, and an empty path ends the handler.
        /// </summary>
        private void AddPropertiesFromSheetFormat(
            object sender, RoutedEventArgs e)
        {
            string filePath = (sender as MenuItem)?.Tag as string ?? "";
            if (filePath.Length == 0)
                return;
            ShowTitleBlockPropertySelection(
                application => TitleBlockPropertySourceService
                    .GetSheetFormatSource(application, filePath));
        }

        /// <summary>
        /// Lets the user browse for a sheet format file that is not in the catalog.
        /// </summary>
        private void AddPropertiesFromSheetFormatFile(
            object sender, RoutedEventArgs e)
        {
            string filePath = SelectFile(SheetFormatFileFilter, "");
            if (filePath.Length == 0)
                return;
            ShowTitleBlockPropertySelection(
                application => TitleBlockPropertySourceService
                    .GetSheetFormatSource(application, filePath));
        }

        /// <summary>
        /// The reader delegate decides what is read: the active drawing or a sheet format file. A
        /// null connection ends silently, and the listed COM and cast errors are reported with
        /// their own title block message.
        /// </summary>
        private void ShowTitleBlockPropertySelection(
            Func<global::SolidWorks.Interop.sldworks.SldWorks, ModelPropertySource> readSource)
        {
            if (!IsGridEditCommitted())
                return;
            try
            {
                global::SolidWorks.Interop.sldworks.SldWorks application =
                    AppServices.solid_connect();
                if (application == null)
                    return;
                ShowModelPropertySelection(readSource(application));
            }
            catch (Exception exception) when (
                exception is InvalidOperationException
                || exception is System.Runtime.InteropServices.COMException
                || exception is InvalidCastException)
            {
                ShowTitleBlockReadError(exception);
            }
        }

        private void ShowTitleBlockReadError(Exception exception)
        {
            Trace.TraceWarning("[MODELIMPORT-002] Could not read the title block: "
                + exception.Message);
            MessageBox.Show(
                this,
                GetText("TitleBlockReadError.Text",
                    "Could not read the title block. Check that SolidWorks can open the drawing or the sheet format, then try again."),
                Title,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        /// <summary>
        /// Serves the combo boxes in the property grid, whose DataContext is a row, and fixed combo
        /// boxes for built-in properties, whose Tag names the property. SetCurrentValue keeps any
        /// binding on Text in place, which a plain assignment would replace.
        /// </summary>
        private void LoadAutomaticFillInput(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            isLoadingAutomaticFill = true;
            try
            {
                comboBox.ItemsSource =
                    PropertyAutomaticFillSettingsService.GetOptions();
                AdditionalPropertyDefinition property =
                    comboBox.DataContext as AdditionalPropertyDefinition;
                string rule = property == null
                    ? PropertyAutomaticFillSettingsService.GetRule(
                        (string)comboBox.Tag,
                        PropertyAutomaticFillSettingsService.GetRules())
                    : property.AutomaticFillRule;
                comboBox.SetCurrentValue(ComboBox.TextProperty, rule);
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
            finally
            {
                isLoadingAutomaticFill = false;
            }
        }

        /// <summary>
        /// Validates on every text change. Invalid text shows its message and is not stored. Valid
        /// text, for which the service returns an empty string, clears the message and is saved to
        /// the row or to the built-in rule.
        /// </summary>
        private void SaveAutomaticFillRule(object sender, TextChangedEventArgs e)
        {
            if (isInitializing || isLoadingAutomaticFill)
                return;
            ComboBox comboBox = (ComboBox)sender;
            string error = MainTableAutomaticFillService.GetValidationError(comboBox.Text);
            ValidationMessage.Text = error;
            if (error.Length > 0)
                return;
            try
            {
                AdditionalPropertyDefinition property =
                    comboBox.DataContext as AdditionalPropertyDefinition;
                if (property != null)
                {
                    property.AutomaticFillRule = comboBox.Text;
                    SaveAdditionalPropertyRows();
                }
                else
                    PropertyAutomaticFillSettingsService.SetRule(
                        (string)comboBox.Tag, comboBox.Text);
                MainTableWindowAdapter.RefreshColumnHeaders();
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
        }

        /// <summary>
        /// Also used after the formula wizard, so the fixed combo boxes show rules changed outside
        /// them. The load handler is reused with an empty event argument.
        /// </summary>
        private void RefreshAutomaticFillInputs()
        {
            LoadFileNameOverwrite();
            propertyCalculate_file_name.IsChecked =
                PropertyAutomaticFillSettingsService.GetFileNameCalculationEnabled();
            foreach (ComboBox comboBox in GetElements(groupBox_properties_names)
                .OfType<ComboBox>()
                .Where(control => control.Name.StartsWith("AutomaticFill_", StringComparison.Ordinal)))
                LoadAutomaticFillInput(comboBox, new RoutedEventArgs());
        }

        /// <summary>
        /// A FormatException while reading the stored rules disables the check box, so a value that
        /// cannot be read is not overwritten from the UI.
        /// </summary>
        private void LoadFileNameOverwrite()
        {
            try
            {
                propertyOverwrite_file_name.IsChecked =
                    PropertyAutomaticFillSettingsService.GetFileNameOverwriteExisting();
                propertyOverwrite_file_name.IsEnabled = true;
            }
            catch (FormatException exception)
            {
                propertyOverwrite_file_name.IsEnabled = false;
                ValidationMessage.Text = exception.Message;
            }
        }

        /// <summary>
        /// A box bound to a row stores the flag on that row; a box with no row DataContext is the
        /// file name property's box.
        /// </summary>
        private void SavePropertyOverwrite(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            CheckBox checkBox = (CheckBox)sender;
            AdditionalPropertyDefinition property =
                checkBox.DataContext as AdditionalPropertyDefinition;
            try
            {
                if (property != null)
                {
                    property.OverwriteExisting =
                        checkBox.IsChecked.GetValueOrDefault();
                    SaveAdditionalPropertyRows();
                }
                else
                    PropertyAutomaticFillSettingsService.SetFileNameOverwriteExisting(
                        checkBox.IsChecked.GetValueOrDefault());
                ValidationMessage.Text = "";
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
        }

        /// <summary>
        /// Same split as SavePropertyOverwrite. Headers are refreshed in both cases.
        /// </summary>
        private void SavePropertyCalculation(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            CheckBox checkBox = (CheckBox)sender;
            AdditionalPropertyDefinition property =
                checkBox.DataContext as AdditionalPropertyDefinition;
            if (property != null)
            {
                property.IsCalculationEnabled =
                    checkBox.IsChecked.GetValueOrDefault();
                SaveAdditionalPropertyRows();
            }
            else
                PropertyAutomaticFillSettingsService.SetFileNameCalculationEnabled(
                    checkBox.IsChecked.GetValueOrDefault());
            MainTableWindowAdapter.RefreshColumnHeaders();
            ValidationMessage.Text = "";
        }

        /// <summary>
        /// Opens the formula wizard for a row or for the file name property, seeded with the
        /// current rule, the names of all rows and a preview from the selected main table row, or
        /// the first row when none is selected. Only an OK result writes the rule back; the inputs
        /// and headers are then refreshed.
        /// </summary>
        private void EditAutomaticFillFormula(object sender, RoutedEventArgs e)
        {
            if (!IsGridEditCommitted())
                return;
            Button button = (Button)sender;
            AdditionalPropertyDefinition property =
                button.DataContext as AdditionalPropertyDefinition;
            try
            {
                string rule = property?.AutomaticFillRule
                    ?? PropertyAutomaticFillSettingsService.GetRule(
                        (string)button.Tag,
                        PropertyAutomaticFillSettingsService.GetRules());
                List<WindowTableRow> rows = MainTableWindowAdapter.GetRows();
                WindowTableRow selectedRow = rows.FirstOrDefault(row => row.IsSelected)
                    ?? rows.FirstOrDefault();
                // The preview is the current value: the file name for the built-in property, or
                // the row's named parameter for a user property. It is null when the main table
                // has no rows.
                string preview = property == null
                    ? selectedRow?.Model?.file_name
                    : selectedRow?.Model?.GetParameterValue(property.Name);
                bool overwriteExisting = property == null
                    ? PropertyAutomaticFillSettingsService
                        .GetFileNameOverwriteExisting()
                    : property.OverwriteExisting;
                using (PropertyFormulaWizard wizard = new PropertyFormulaWizard(
                    additionalProperties.Select(item => item.Name),
                    rule,
                    selectedRow?.Model,
                    preview,
                    overwriteExisting))
                {
                    if (WpfWindowService.ShowDialog(wizard, this) != true)
                        return;
                    if (property != null)
                    {
                        property.AutomaticFillRule = wizard.Rule;
                        SaveAdditionalPropertyRows();
                        AdditionalPropertiesGrid.Items.Refresh();
                    }
                    else
                        PropertyAutomaticFillSettingsService.SetRule(
                            (string)button.Tag, wizard.Rule);
                }
                RefreshAutomaticFillInputs();
                MainTableWindowAdapter.RefreshColumnHeaders();
                ValidationMessage.Text = "";
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
        }

        private void LoadFormulaWizardButton(object sender, RoutedEventArgs e)
        {
            ((Button)sender).ToolTip = GetText(
                "FormulaWizardButton.ToolTip", "Build a formula...");
        }

        /// <summary>
        /// Reapplies the tooltip to every button whose name ends with FormulaWizardButton, so a
        /// language change reaches buttons that were already loaded.
        /// </summary>
        private void RefreshFormulaWizardButtons()
        {
            foreach (Button button in GetElements(this).OfType<Button>()
                .Where(item => item.Name.EndsWith("FormulaWizardButton", StringComparison.Ordinal)))
                LoadFormulaWizardButton(button, new RoutedEventArgs());
        }

        /// <summary>
        /// Sorted by file, then by column, ignoring case under the current culture. A non-null
        /// settings error is shown; otherwise the validation message is left as it was.
        /// </summary>
        private void LoadCellFormulas()
        {
            CellFormulasGrid.ItemsSource = MainTableCellFormulaService.GetAll()
                .OrderBy(item => item.File, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(item => item.Column, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            string error = MainTableCellFormulaService.GetSettingsError();
            if (error != null)
                ValidationMessage.Text = error;
            UpdateCellFormulaActions(this, null);
        }

        private void LocalizeCellFormulaColumns()
        {
            CellFormulaFileColumn.Header = GetText("CellFormulaFileColumn.Text", "File");
            CellFormulaColumnColumn.Header = GetText("CellFormulaColumnColumn.Text", "Column");
            CellFormulaFormulaColumn.Header = GetText("CellFormulaFormulaColumn.Text", "Formula");
        }

        private void UpdateCellFormulaActions(object sender,
            SelectionChangedEventArgs e)
        {
            DeleteCellFormulasButton.IsEnabled =
                CellFormulasGrid.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The selection is copied first because deleting changes it. The list is reloaded and the
        /// main table redrawn even when a FormatException stops the loop partway, so the grid shows
        /// what was actually deleted.
        /// </summary>
        private void DeleteSelectedCellFormulas(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (CellFormula item in CellFormulasGrid.SelectedItems
                    .OfType<CellFormula>().ToList())
                    MainTableCellFormulaService.Delete(item.File, item.Column);
                ValidationMessage.Text = "";
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
            LoadCellFormulas();
            MainTableWindowAdapter.InvalidateTable();
        }

        internal void ShowModelQuickAccessSettingsOnOpen()
        {
            SettingsTabs.SelectedItem = groupBox_menu;
        }

        /// <summary>
        /// Scrolling waits for ContentRendered, when the label has a position; the handler removes
        /// itself so it runs only once.
        /// </summary>
        internal void ShowDrawingQuickAccessSettingsOnOpen()
        {
            SettingsTabs.SelectedItem = groupBox_menu;
            ContentRendered += ScrollToDrawingQuickAccessSettings;
        }

        private void ScrollToDrawingQuickAccessSettings(object sender, EventArgs e)
        {
            ContentRendered -= ScrollToDrawingQuickAccessSettings;
            // TranslatePoint gives the label's offset from the top of the scroll viewer. Adding it
            // to the current offset brings the label to the top; with offset 0 and the label 600
            // units down, the view scrolls to 600.
            Point relativePosition = DrawingQuickAccessToolbarLabel.TranslatePoint(
                new Point(), MenuSettingsScrollViewer);
            MenuSettingsScrollViewer.ScrollToVerticalOffset(
                MenuSettingsScrollViewer.VerticalOffset + relativePosition.Y);
        }

        /// <summary>
        /// Command options come from the main window and are passed as null when there is none.
        /// </summary>
        private void LoadQuickAccessToolbarSettings()
        {
            MainForm mainForm = AppServices.main_form;
            ModelQuickAccessToolbarSettings.Load(QuickAccessToolbarSettingsService.Models,
                mainForm?.GetQuickAccessCommandOptions());
            DrawingQuickAccessToolbarSettings.Load(QuickAccessToolbarSettingsService.Drawings,
                mainForm?.GetDrawingQuickAccessCommandOptions());
        }

        private void LoadAddIns()
        {
            SubscribeToAddInChanges();
            RefreshAddInRows(false);
        }

        internal void ShowAddInSettingsOnOpen()
        {
            SettingsTabs.SelectedItem = AddInsTab;
        }

        private void LocalizeAddIns()
        {
            AddInEnabledColumn.Header = GetText("AddInEnabledColumn.Text", "Enabled");
            AddInNameColumn.Header = GetText("NameColumn.Text", "Name");
            AddInVersionColumn.Header = GetText("AddInVersionColumn.Text", "Version");
            AddInIdColumn.Header = GetText("AddInIdColumn.Text", "ID");
            AddInStatusColumn.Header = GetText("StatusColumn.Text", "Status");
            AddInLastCheckColumn.Header = GetText("AddInLastCheckColumn.Text", "Last check");
            if (AddInsGrid.ItemsSource != null)
                RefreshAddInRows(false);
        }

        /// <summary>
        /// Rebuilds the rows and restores the selection by add-in Id, since the new rows are new
        /// objects. Passing true rereads the catalog first, as the Refresh button does; change
        /// events pass false.
        /// </summary>
        private void RefreshAddInRows(bool reloadCatalog)
        {
            AddInSettingsRow selected = GetSelectedAddInRow();
            List<AddInSettingsRow> rows = CreateAddInRows(reloadCatalog);
            AddInsGrid.ItemsSource = rows;
            AddInsGrid.SelectedItem = selected == null ? null
                : rows.FirstOrDefault(row => row.Id == selected.Id);
            UpdateAddInActions(this, null);
            AddInStore.RefreshCatalogRows();
        }

        /// <summary>
        /// Any exception while reading the catalog is traced and shown with code ADDINUI-010, and
        /// an empty list is returned so the window stays usable.
        /// </summary>
        private List<AddInSettingsRow> CreateAddInRows(bool reloadCatalog)
        {
            try
            {
                if (reloadCatalog)
                    AddInCatalogService.Current.Refresh();
                AddInHostService host = AddInHostService.Current;
                Func<string, string, string> getText = GetText;
                return AddInCatalogService.Current.GetAll()
                    .Select(record => new AddInSettingsRow(
                        record, host.FindLoaded(record.Id), host.IsSafeMode, getText))
                    .ToList();
            }
            catch (Exception exception)
            {
                Trace.TraceWarning("[ADDINUI-010] The add-in list could not be loaded. " + exception.Message);
                ValidationMessage.Text = "[ADDINUI-010] "
                    + GetText("AddInsLoadFailedMessage", "The add-in list could not be loaded.")
                    + " " + exception.Message;
                return new List<AddInSettingsRow>();
            }
        }

        private AddInSettingsRow GetSelectedAddInRow()
        {
            return AddInsGrid.SelectedItem as AddInSettingsRow;
        }

        private void UpdateAddInActions(object sender, SelectionChangedEventArgs e)
        {
            AddInSettingsRow selected = GetSelectedAddInRow();
            CheckAddInButton.IsEnabled = selected != null;
            OpenAddInFolderButton.IsEnabled = selected != null;
            RemoveAddInButton.IsEnabled = selected != null && selected.CanRemove;
        }

        /// <summary>
        /// Clears the status line and rereads the catalog.
        /// </summary>
        private void RefreshAddIns(object sender, RoutedEventArgs e)
        {
            SetAddInStatus("");
            RefreshAddInRows(true);
        }

        /// <summary>
        /// Subscribes to events of long-lived services and the store. OnAddInSettingsClosed
        /// detaches them again, so the closed window is neither kept alive by them nor refreshed.
        /// </summary>
        private void SubscribeToAddInChanges()
        {
            if (isAddInListSubscribed)
                return;
            isAddInListSubscribed = true;
            AddInCatalogService.Current.CatalogChanged += OnAddInsChanged;
            AddInHostService.Current.LoadedAddInsChanged += OnAddInsChanged;
            AddInStore.InstallCompleted += ShowCatalogInstallResult;
            Closed += OnAddInSettingsClosed;
        }

        private void OnAddInSettingsClosed(object sender, EventArgs e)
        {
            AddInCatalogService.Current.CatalogChanged -= OnAddInsChanged;
            AddInHostService.Current.LoadedAddInsChanged -= OnAddInsChanged;
            AddInStore.InstallCompleted -= ShowCatalogInstallResult;
            AddInStore.CancelOperations();
        }

        /// <summary>
        /// Receives results of installs started from the store: it shows the result, activates the
        /// add-in when needed and schedules a refresh.
        /// </summary>
        private void ShowCatalogInstallResult(AddInOperationResult result)
        {
            if (IsClosed)
                return;
            SetAddInStatus("");
            ShowInstalledAddInResult(result);
            ScheduleAddInRowsRefresh();
        }

        private void OnAddInsChanged(object sender, EventArgs e)
        {
            ScheduleAddInRowsRefresh();
        }

        /// <summary>
        /// Posts at most one refresh at a time; further events before it runs are absorbed.
        /// BeginInvoke also moves refreshes raised on other threads onto the UI thread.
        /// </summary>
        private void ScheduleAddInRowsRefresh()
        {
            if (isAddInRefreshPending || IsClosed || Dispatcher.HasShutdownStarted)
                return;
            isAddInRefreshPending = true;
            Dispatcher.BeginInvoke(new Action(RefreshAddInRowsAfterChange));
        }

        private void RefreshAddInRowsAfterChange()
        {
            // Cleared before refreshing, so events that arrive during the refresh schedule another
            // one.
            isAddInRefreshPending = false;
            if (!IsClosed)
                RefreshAddInRows(false);
        }

        /// <summary>
        /// The check box binding has already changed IsEnabled, so the requested state is read from
        /// the row. On failure the row is flipped back so the box shows the real state, and the
        /// error is shown.
        /// </summary>
        private void ToggleAddInEnabled(object sender, RoutedEventArgs e)
        {
            AddInSettingsRow selected = (sender as FrameworkElement)?.DataContext as AddInSettingsRow;
            if (selected == null)
                return;
            SetAddInStatus("");
            bool enable = selected.IsEnabled;
            string error;
            if (TrySetAddInEnabled(selected.Id, enable, out error))
            {
                ScheduleAddInRowsRefresh();
                return;
            }
            selected.IsEnabled = !enable;
            ShowAddInError("ADDINUI-011", GetAddInStateError(enable, error));
        }

        /// <summary>
        /// Enabling outside safe mode activates the add-in at once, and disabling a loaded one
        /// deactivates it. In the remaining cases, enabling in safe mode or disabling one that is
        /// not loaded, only the stored enabled flag changes.
        /// </summary>
        private static bool TrySetAddInEnabled(string id, bool enable, out string error)
        {
            error = "";
            AddInHostService host = AddInHostService.Current;
            if (enable && !host.IsSafeMode)
                return host.TryActivate(id, out error);
            if (!enable && host.FindLoaded(id) != null)
                return host.Deactivate(id);
            AddInCatalogService.Current.SetEnabled(id, enable);
            return true;
        }

        private string GetAddInStateError(bool enable, string error)
        {
            if (!String.IsNullOrWhiteSpace(error))
                return error;
            return enable
                ? GetText("AddInEnableFailedMessage", "The add-in could not be enabled.")
                : GetText("AddInDisableFailedMessage", "The add-in could not be disabled.");
        }

        /// <summary>
        /// The chosen folder is remembered even if it holds no add-in. The search runs on the UI
        /// thread under a wait cursor. Installation proceeds for the root folder when the search
        /// asks for it, for the single candidate, or for the candidates the user picks.
        /// </summary>
        private void AddAddIn(object sender, RoutedEventArgs e)
        {
            string folder = SelectAddInSourceFolder();
            if (String.IsNullOrEmpty(folder))
                return;
            SetAddInStatus("");
            SaveAddInSourceFolder(folder);
            AddInSourceSearchResult search = RunWithWaitCursor(
                () => new AddInSourceSearchService().Search(folder));
            if (search.Candidates.Count == 0 && !search.ShouldInstallRoot)
            {
                ShowAddInError("ADDINUI-016", GetText("AddInNotFoundMessage", "No add-in was found in the selected folder or its subfolders. An add-in folder contains ralroto-add-in.json next to the built add-in assembly."));
                return;
            }
            InstallAddIns(SelectAddInFoldersToInstall(search));
        }

        private string SelectAddInSourceFolder()
        {
            return _folderSelectionService.SelectFolderFrom(
                GetText(
                    "AddInFolderDescription",
                    "Select the add-in folder or any folder that contains it."),
                Properties.Settings.Default.AddInLastSourceFolder,
                this);
        }

        /// <summary>
        /// A failure to store the folder is only traced, so the installation continues.
        /// </summary>
        private static void SaveAddInSourceFolder(string folder)
        {
            try
            {
                DialogSettingsService.SetValue("AddInLastSourceFolder", folder);
            }
            catch (Exception exception) when (
                exception is System.Configuration.ConfigurationException
                || exception is System.IO.IOException
                || exception is UnauthorizedAccessException)
            {
                Trace.TraceWarning("[ADDINUI-017] The last add-in folder could not be saved. " + exception.Message);
            }
        }

        /// <summary>
        /// No candidates means ShouldInstallRoot is true, because AddAddIn returns earlier
        /// otherwise, so the root folder is installed. One candidate is installed without asking.
        /// Several open a picker, and cancelling it returns an empty list, which installs nothing.
        /// </summary>
        private IReadOnlyList<string> SelectAddInFoldersToInstall(AddInSourceSearchResult search)
        {
            if (search.Candidates.Count == 0)
                return new[] { search.RootFolder };
            if (search.Candidates.Count == 1)
                return new[] { search.Candidates[0].Folder };
            using (AddInSourceSelectionWindow dialog = new AddInSourceSelectionWindow(search))
            {
                if (WpfWindowService.ShowDialog(dialog, this) != true)
                    return new string[0];
                return dialog.SelectedCandidates.Select(candidate => candidate.Folder).ToList();
            }
        }

        /// <summary>
        /// Each folder is installed and reported separately, so several messages can appear; one
        /// refresh follows.
        /// </summary>
        private void InstallAddIns(IReadOnlyList<string> folders)
        {
            foreach (string folder in folders)
                InstallAddIn(folder);
            ScheduleAddInRowsRefresh();
        }

        private void InstallAddIn(string folder)
        {
            ShowInstalledAddInResult(RunWithWaitCursor(
                () => AddInCatalogService.Current.Install(folder)));
        }

        private void ShowInstalledAddInResult(AddInOperationResult result)
        {
            ShowAddInOperationResult(result);
            if (IsAddInActivationNeeded(result))
                ActivateInstalledAddIn(result.Record.Id);
        }

        /// <summary>
        /// Only successful installed and updated results that carry a record lead to activation.
        /// restart_required and the removal statuses do not.
        /// </summary>
        private static bool IsAddInActivationNeeded(AddInOperationResult result)
        {
            if (result == null || !result.IsSuccessful || result.Record == null)
                return false;
            return result.Status == AddInInstalledStatus
                || result.Status == AddInUpdatedStatus;
        }

        /// <summary>
        /// Skipped in safe mode; an activation failure is shown under ADDINUI-012.
        /// </summary>
        private void ActivateInstalledAddIn(string id)
        {
            AddInHostService host = AddInHostService.Current;
            if (host.IsSafeMode)
                return;
            string error;
            if (!host.TryActivate(id, out error))
                ShowAddInError("ADDINUI-012", GetAddInStateError(true, error));
        }

        /// <summary>
        /// Removes the selected add-in after confirmation, reporting the result and refreshing the
        /// list.
        /// </summary>
        private void RemoveAddIn(object sender, RoutedEventArgs e)
        {
            AddInSettingsRow selected = GetSelectedAddInRow();
            if (selected == null || !selected.CanRemove)
                return;
            if (!IsAddInRemovalConfirmed(selected))
                return;

            SetAddInStatus("");
            ShowAddInOperationResult(RunWithWaitCursor(
                () => DeleteAddIn(selected.Id)));
            ScheduleAddInRowsRefresh();
        }

        private bool IsAddInRemovalConfirmed(AddInSettingsRow selected)
        {
            string text = String.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("AddInRemoveQuestion", "Remove the add-in \"{0}\"?"),
                selected.Name);
            MessageBoxResult result = MessageBox.Show(
                this, text, Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Deactivates a loaded add-in before removing it. The result of Deactivate is ignored; the
        /// removal result decides what is shown, which can be removal_scheduled when files are
        /// still in use.
        /// </summary>
        private static AddInOperationResult DeleteAddIn(string id)
        {
            AddInHostService host = AddInHostService.Current;
            if (host.FindLoaded(id) != null)
                host.Deactivate(id);
            return AddInCatalogService.Current.Remove(id);
        }

        /// <summary>
        /// Null results are ignored. Failures open the error dialog with the result's own code, and
        /// successes set the status line, which stays blank for an unrecognized status.
        /// </summary>
        private void ShowAddInOperationResult(AddInOperationResult result)
        {
            if (result == null)
                return;
            if (!result.IsSuccessful)
            {
                ShowAddInError(result.ErrorCode, result.Message);
                return;
            }
            SetAddInStatus(GetAddInOperationMessage(result.Status));
        }

        private string GetAddInOperationMessage(string status)
        {
            switch (status)
            {
                case AddInInstalledStatus:
                    return GetText("AddInInstalledMessage", "The add-in is installed.");
                case AddInUpdatedStatus:
                    return GetText("AddInUpdatedMessage", "The add-in is updated.");
                case AddInRestartRequiredStatus:
                    return GetText("AddInRestartRequiredMessage", "The new version is saved. Restart RALROTO to load it.");
                case AddInRemovedStatus:
                    return GetText("AddInRemovedMessage", "The add-in is removed.");
                case AddInRemovalScheduledStatus:
                    return GetText("AddInRemovalScheduledMessage", "The add-in files are in use. They will be removed the next time RALROTO starts.");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Validates the add-in in isolation with the 30-second limit, stores the report in the
        /// catalog and schedules a refresh so the grid shows it. A null report ends the handler
        /// quietly.
        /// </summary>
        private void CheckAddIn(object sender, RoutedEventArgs e)
        {
            AddInSettingsRow selected = GetSelectedAddInRow();
            if (selected == null)
                return;
            SetAddInStatus("");
            AddInValidationReport report = RunWithWaitCursor(
                () => new AddInValidationService().ValidateIsolated(
                    selected.Folder, AddInCheckTimeout));
            if (report == null)
                return;
            AddInCatalogService.Current.SetValidation(selected.Id, report);
            ScheduleAddInRowsRefresh();
            if (report.IsValid)
            {
                SetAddInStatus(GetText("AddInValidMessage", "The add-in passed the check."));
                return;
            }
            ShowAddInValidationIssues(report);
        }

        /// <summary>
        /// A failed report with no issues is treated as an unreadable manifest. Otherwise all
        /// messages are shown together under the first issue's code.
        /// </summary>
        private void ShowAddInValidationIssues(AddInValidationReport report)
        {
            AddInValidationIssue issue = report.Issues.FirstOrDefault();
            if (issue == null)
            {
                ShowAddInError("ADDINUI-013", GetText("AddInManifestUnreadableMessage", "The add-in manifest could not be read."));
                return;
            }
            ShowAddInError(issue.Code, String.Join(Environment.NewLine,
                report.Issues.Select(item => item.Message)));
        }

        private void OpenAddInFolder(object sender, RoutedEventArgs e)
        {
            AddInSettingsRow selected = GetSelectedAddInRow();
            if (selected == null)
                return;
            if (!System.IO.Directory.Exists(selected.Folder))
            {
                ShowAddInError("ADDINUI-014", GetText("AddInFolderMissingMessage", "The add-in folder was not found.") + Environment.NewLine + selected.Folder);
                return;
            }
            try
            {
                // The folder path is quoted so that a path with spaces stays one argument for
                // Explorer.
                ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe", "\"" + selected.Folder + "\"");
                startInfo.UseShellExecute = true;
                // The Process object is disposed at once because nothing waits on it.
                using (Process.Start(startInfo))
                {
                }
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                ShowAddInError("ADDINUI-015", exception.Message);
            }
        }

        private void SetAddInStatus(string text)
        {
            AddInsStatusText.Text = text ?? "";
        }

        /// <summary>
        /// A message that already starts with a bracketed code is handed over as a complete
        /// diagnostic; otherwise the given code is paired with the text. "[ADDINUI-010] text" keeps
        /// its own code, while plain text with code ADDINUI-016 is shown under ADDINUI-016.
        /// </summary>
        private void ShowAddInError(string code, string message)
        {
            string diagnostic = (message ?? "").Trim();
            using (ErrorDetailsDialog dialog = diagnostic.StartsWith("[", StringComparison.Ordinal)
                ? ErrorDetailsDialog.CreateFromDiagnostic(diagnostic)
                : new ErrorDetailsDialog(code, diagnostic))
                WpfWindowService.ShowDialog(dialog, this);
        }

        /// <summary>
        /// Restores the previous override rather than null, so nesting and existing overrides
        /// survive. The action runs on the calling thread, which stays blocked until it finishes.
        /// </summary>
        private static T RunWithWaitCursor<T>(Func<T> action)
        {
            System.Windows.Input.Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                return action();
            }
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        /// <summary>
        /// Text boxes named PropertyComment_ carry their property key in Tag. A FormatException
        /// from the stored comments is shown as validation text.
        /// </summary>
        private void LoadPropertyComments()
        {
            try
            {
                Dictionary<string, string> comments = PropertyCommentSettingsService.GetComments();
                foreach (TextBox textBox in GetElements(this).OfType<TextBox>()
                    .Where(control => control.Name.StartsWith("PropertyComment_", StringComparison.Ordinal)))
                    textBox.Text = PropertyCommentSettingsService.GetComment(textBox.Tag as string, comments);
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
        }

        /// <summary>
        /// Saves on each keystroke and refreshes the main table headers after every successful
        /// save.
        /// </summary>
        private void SavePropertyComment(object sender, TextChangedEventArgs e)
        {
            if (isInitializing)
                return;
            TextBox textBox = (TextBox)sender;
            try
            {
                PropertyCommentSettingsService.SetComment(textBox.Tag as string, textBox.Text);
                MainTableWindowAdapter.RefreshColumnHeaders();
                ValidationMessage.Text = "";
            }
            catch (FormatException exception)
            {
                ValidationMessage.Text = exception.Message;
            }
        }

        /// <summary>
        /// LayoutChanged is a static event of a service that outlives the window, so the handler is
        /// removed on Closed.
        /// </summary>
        private void InitializeTableLayoutSettings()
        {
            ColumnOrderList.ItemsSource = columnOrderItems;
            MainTableLayoutService.LayoutChanged += OnMainTableLayoutChanged;
            Closed += OnTableLayoutSettingsClosed;
        }

        /// <summary>
        /// Keeps the selected column by name across the rebuild, shows the stored row height and
        /// reorders the property rows to match the table.
        /// </summary>
        private void LoadTableLayoutSettings()
        {
            string selectedColumn = ColumnOrderList.SelectedValue as string;
            SetColumnOrderItems(MainTableColumnsService.GetColumns());
            ColumnOrderList.SelectedValue = selectedColumn;
            MainRowHeightInput.Text = MainTableLayoutService.GetRowHeight()
                .ToString(System.Globalization.CultureInfo.CurrentCulture);
            SynchronizePropertyListOrder();
        }

        /// <summary>
        /// Makes columnOrderItems equal to the target list with few changes. For each position it
        /// looks for the same name at or after that position, moves it into place or inserts the
        /// new state, and replaces it when a displayed field differs; leftovers are then trimmed
        /// from the end. With [A,B,C] and target [B,A], position 0 finds B at 1 and moves it to
        /// give [B,A,C], position 1 finds A, and C is removed.
        /// </summary>
        private void SetColumnOrderItems(IList<MainTableColumnState> columns)
        {
            for (int targetIndex = 0; targetIndex < columns.Count; targetIndex++)
            {
                int sourceIndex = FindColumnOrderItem(
                    columns[targetIndex].Name, targetIndex);
                if (sourceIndex < 0)
                    columnOrderItems.Insert(targetIndex, columns[targetIndex]);
                else
                {
                    if (sourceIndex != targetIndex)
                        columnOrderItems.Move(sourceIndex, targetIndex);
                    if (!IsSameColumnState(
                        columnOrderItems[targetIndex], columns[targetIndex]))
                        columnOrderItems[targetIndex] = columns[targetIndex];
                }
            }

            while (columnOrderItems.Count > columns.Count)
                columnOrderItems.RemoveAt(columnOrderItems.Count - 1);
        }

        /// <summary>
        /// Searches only from startIndex, because positions before it are already final.
        /// </summary>
        private int FindColumnOrderItem(string name, int startIndex)
        {
            for (int index = startIndex; index < columnOrderItems.Count; index++)
            {
                if (columnOrderItems[index].Name == name)
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Compares the fields the list displays; when all of them match, the existing object is
        /// kept.
        /// </summary>
        private static bool IsSameColumnState(
            MainTableColumnState first,
            MainTableColumnState second)
        {
            return first.Index == second.Index
                && first.Title == second.Title
                && first.IsVisible == second.IsVisible
                && first.IsAdditionalProperty == second.IsAdditionalProperty;
        }

        /// <summary>
        /// Sorts the rows by their column's position in the main table. Rows with no column go
        /// last, keeping their relative order because OrderBy is stable. The order is applied to
        /// the bound collection but not saved here.
        /// </summary>
        private void SynchronizePropertyListOrder()
        {
            if (additionalProperties == null)
                return;
            Dictionary<string, int> order = MainTableColumnsService.GetColumns()
                .Select((column, index) => new { column.Name, Index = index })
                .ToDictionary(column => column.Name, column => column.Index);
            List<AdditionalPropertyDefinition> sorted = additionalProperties
                .OrderBy(property =>
                {
                    int index;
                    return order.TryGetValue(
                        AdditionalPropertiesService.GetColumnName(property), out index)
                        ? index : int.MaxValue;
                })
                .ToList();
            // Each step moves the next sorted row to targetIndex. Rows before targetIndex are
            // already in place, so IndexOf finds it at or after targetIndex.
            for (int targetIndex = 0; targetIndex < sorted.Count; targetIndex++)
            {
                int sourceIndex = additionalProperties.IndexOf(sorted[targetIndex]);
                if (sourceIndex != targetIndex)
                    additionalProperties.Move(sourceIndex, targetIndex);
            }
        }

        /// <summary>
        /// Handles a routed click from any arrow button inside the list: the button's DataContext
        /// is the column state and its Tag the step. Marking the event handled keeps it from
        /// reaching outer handlers. Afterwards the selection is set again by name and scrolled into
        /// view.
        /// </summary>
        private void MoveTableColumnByArrow(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            MainTableColumnState state = button == null
                ? null
                : button.DataContext as MainTableColumnState;
            if (state == null)
                return;
            e.Handled = true;
            MainTableLayoutService.MoveColumn(
                AppServices.my_dataGridView_main,
                state.Name,
                GetMoveOffset(button));
            ColumnOrderList.SelectedValue = state.Name;
            if (ColumnOrderList.SelectedItem != null)
                ColumnOrderList.ScrollIntoView(ColumnOrderList.SelectedItem);
        }

        /// <summary>
        /// The event may arrive on another thread, so the reload runs directly only on the UI
        /// thread and is posted otherwise. Nothing happens once the window is closed or the
        /// dispatcher is shutting down.
        /// </summary>
        private void OnMainTableLayoutChanged(object sender, EventArgs e)
        {
            if (IsClosed || Dispatcher.HasShutdownStarted)
                return;
            if (Dispatcher.CheckAccess())
                LoadTableLayoutSettings();
            else
                Dispatcher.BeginInvoke(new Action(LoadTableLayoutSettings));
        }

        private void OnTableLayoutSettingsClosed(object sender, EventArgs e)
        {
            MainTableLayoutService.LayoutChanged -=
                OnMainTableLayoutChanged;
        }

        private void LocalizeTableLayoutSettings()
        {
            MainRowHeightInput.ToolTip = GetText(
                "MainRowHeightInput.ToolTipText",
                "Enter a value from 24 to 240 pixels.");
            DecreaseMainRowHeightButton.ToolTip = GetText(
                "DecreaseMainRowHeightButton.ToolTipText",
                "Decrease row height");
            IncreaseMainRowHeightButton.ToolTip = GetText(
                "IncreaseMainRowHeightButton.ToolTipText",
                "Increase row height");
        }

        /// <summary>
        /// Commits the typed height; text that cannot be parsed falls back to the stored height.
        /// </summary>
        private void CommitMainRowHeight(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
                return;
            SetMainRowHeight(GetMainRowHeightInput());
        }

        /// <summary>
        /// The button's Tag holds a signed step parsed with the invariant culture; Tag -2 on a
        /// height of 30 requests 28.
        /// </summary>
        private void ChangeMainRowHeight(object sender, RoutedEventArgs e)
        {
            int delta = Int32.Parse(
                (string)((Button)sender).Tag,
                System.Globalization.CultureInfo.InvariantCulture);
            SetMainRowHeight(GetMainRowHeightInput() + delta);
        }

        /// <summary>
        /// Enter commits the typed value unchanged, while Up and Down step it by one; other keys
        /// pass through.
        /// </summary>
        private void OnMainRowHeightKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Up && e.Key != Key.Down)
                return;

            int delta = e.Key == Key.Up ? 1 : e.Key == Key.Down ? -1 : 0;
            SetMainRowHeight(GetMainRowHeightInput() + delta);
            e.Handled = true;
        }

        /// <summary>
        /// Empty or unparseable text yields the stored height, so a step from such text starts at
        /// the stored value.
        /// </summary>
        private int GetMainRowHeightInput()
        {
            int value;
            return Int32.TryParse(
                MainRowHeightInput.Text,
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.CurrentCulture,
                out value)
                    ? value
                    : MainTableLayoutService.GetRowHeight();
        }

        /// <summary>
        /// The service returns the height it actually stored, and writing that back keeps the box
        /// equal to it. The text is then selected so the next typing replaces it.
        /// </summary>
        private void SetMainRowHeight(int height)
        {
            int savedHeight = MainTableLayoutService.SetRowHeight(
                AppServices.my_dataGridView_main,
                height);
            MainRowHeightInput.Text = savedHeight.ToString(
                System.Globalization.CultureInfo.CurrentCulture);
            MainRowHeightInput.SelectAll();
        }

        private void OnMainRowHeightTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed input that is not all digits is swallowed, so signs and separators never enter
            // the box.
            e.Handled = !IsRowHeightDigits(e.Text);
        }

        private void OnMainRowHeightPasting(
            object sender,
            DataObjectPastingEventArgs e)
        {
            // Pasted text is accepted only when it is entirely digits; otherwise the paste is
            // cancelled.
            if (!IsRowHeightDigits(
                e.DataObject.GetData(DataFormats.UnicodeText) as string))
                e.CancelCommand();
        }

        /// <summary>
        /// Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9; text that then fails
        /// Int32.TryParse falls back to the stored height in GetMainRowHeightInput.
        /// </summary>
        private static bool IsRowHeightDigits(string value)
        {
            return !String.IsNullOrEmpty(value) && value.All(Char.IsDigit);
        }

        /// <summary>
        /// Item for the language list, pairing a language with its flag image.
        /// </summary>
        private sealed class LanguageOption
        {
            public SupportedLanguage Language { get; set; }

            public System.Windows.Media.ImageSource Flag { get; set; }
        }

    }
}
