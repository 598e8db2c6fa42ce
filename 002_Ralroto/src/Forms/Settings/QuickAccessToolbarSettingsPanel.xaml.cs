/*
 * Code-behind for the panel that edits the quick access toolbar. Load must run first: it builds a
 * catalog with the separator at the top followed by the given commands, fills the toolbar list
 * from the saved ids, and installs a filter on the list of available commands. Every add, remove
 * or move, whether by button, double-click, arrow or drag, changes toolbarCommands and then calls
 * SaveCommands. SaveCommands writes the full id list back and refreshes the filter, so the
 * available list stays the complement of the toolbar. The visibility and button-size controls
 * write straight to the settings service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Services.Localization;
using ralroto.Services.Windows;

namespace ralroto.Forms.Settings
{
    public partial class QuickAccessToolbarSettingsPanel
    {
        private const string TextKeyPrefix = "MainSettings.";
        private static readonly ResourceTextProvider SettingsTexts = new ResourceTextProvider("ralroto.Resources.Localization.DesktopSettings");
        private readonly ObservableCollection<QuickAccessCommandOption> toolbarCommands =
            new ObservableCollection<QuickAccessCommandOption>();
        private QuickAccessToolbarSettingsService settings;
        private List<QuickAccessCommandOption> catalog = new List<QuickAccessCommandOption>();

        public QuickAccessToolbarSettingsPanel()
        {
            InitializeComponent();
            QuickAccessToolbarList.ItemsSource = toolbarCommands;
            // Drag reordering calls MoveCommand, so dragged items are selected and saved the same
            // way as arrow moves.
            new ListBoxDragReorder(QuickAccessToolbarList, Orientation.Vertical, MoveCommand);
        }

        internal void Load(
            QuickAccessToolbarSettingsService toolbarSettings,
            IEnumerable<QuickAccessCommandOption> commands)
        {
            settings = toolbarSettings ?? throw new ArgumentNullException(nameof(toolbarSettings));
            // The separator goes first so that it always heads the available list.
            catalog = new List<QuickAccessCommandOption> { CreateSeparator() };
            catalog.AddRange(commands ?? Enumerable.Empty<QuickAccessCommandOption>());
            toolbarCommands.Clear();
            foreach (string commandId in settings.GetCommandIds())
            {
                // GetOption keeps saved ids that are missing from the catalog as placeholder
                // options showing the id as text, so the next save does not drop them.
                toolbarCommands.Add(GetOption(commandId));
            }
            AvailableQuickAccessCommandsList.ItemsSource = catalog;
            AvailableQuickAccessCommandsList.Items.Filter = IsCommandOffered;
            ShowQuickAccessToolbarCheckBox.IsChecked = settings.IsVisible();
            ShowButtonSize(settings.GetButtonSize());
        }

        private static QuickAccessCommandOption CreateSeparator()
        {
            string text = "— " + GetText("QuickAccessSeparator", "Group separator") + " —";
            return new QuickAccessCommandOption(
                "separator", text, "", null);
        }

        private QuickAccessCommandOption GetOption(string id)
        {
            // Each separator gets a new object, so the toolbar list can hold several separators as
            // separate items.
            if (id == "separator")
            {
                return CreateSeparator();
            }
            return catalog.FirstOrDefault(option => option.Id == id)
                ?? new QuickAccessCommandOption(id, id, "", null);
        }

        private void SaveCommands()
        {
            // Before Load, settings is null and edits change only the on-screen list.
            settings?.SetCommandIds(toolbarCommands.Select(option => option.Id));
            RefreshAvailableCommands();
        }

        private void RefreshAvailableCommands()
        {
            // Refreshing re-runs IsCommandOffered. Commands just added disappear from the
            // available list, and removed ones come back.
            CollectionViewSource.GetDefaultView(AvailableQuickAccessCommandsList.ItemsSource)?.Refresh();
        }

        private static string GetText(string key, string fallback)
        {
            return SettingsTexts.GetString(TextKeyPrefix + key, fallback);
        }

        /// <summary>
        /// The separator is offered whatever the search text says. Commands already on the toolbar
        /// are hidden. Anything else must match the trimmed query, ignoring case, in its text or
        /// its category, and a blank query shows all of them.
        /// </summary>
        private bool IsCommandOffered(object item)
        {
            QuickAccessCommandOption option = (QuickAccessCommandOption)item;
            if (option.IsSeparator)
            {
                return true; // Separators can be added many times.
            }
            if (toolbarCommands.Any(command => command.Id == option.Id))
            {
                return false;
            }
            string query = QuickAccessSearchBox.Text.Trim();
            return query.Length == 0
                || ContainsText(option.Text, query)
                || ContainsText(option.Category, query);
        }

        private static bool ContainsText(string text, string query)
        {
            return text.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void FilterCommands(object sender, TextChangedEventArgs e)
        {
            // The placeholder shows only for truly empty text, while the filter treats
            // whitespace-only text as an empty query.
            QuickAccessSearchPlaceholder.Visibility = QuickAccessSearchBox.Text.Length == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            RefreshAvailableCommands();
        }

        private void AddCommand(object sender, RoutedEventArgs e)
        {
            QuickAccessCommandOption option = AvailableQuickAccessCommandsList.SelectedItem as QuickAccessCommandOption;
            if (option == null)
            {
                return;
            }
            if (option.IsSeparator)
            {
                option = CreateSeparator(); // A fresh object is unique in the list.
            }
            int selectedIndex = QuickAccessToolbarList.SelectedIndex;
            // The new command goes right after the selection, or at the end when nothing is
            // selected. For example, with item 2 selected, it is inserted at 3. Selecting it then
            // lets repeated adds follow in order.
            int index = selectedIndex < 0 ? toolbarCommands.Count : selectedIndex + 1;
            toolbarCommands.Insert(index, option);
            QuickAccessToolbarList.SelectedIndex = index;
            SaveCommands();
        }

        private void RemoveCommand(object sender, RoutedEventArgs e)
        {
            int index = QuickAccessToolbarList.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            toolbarCommands.RemoveAt(index);
            // The selection stays at the same index, or moves to the new last item. When the list
            // becomes empty, Count − 1 is −1, which clears the selection.
            QuickAccessToolbarList.SelectedIndex = Math.Min(index, toolbarCommands.Count - 1);
            SaveCommands();
        }

        private void AddCommandOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsListItemClick(AvailableQuickAccessCommandsList, e))
            {
                AddCommand(sender, e);
            }
        }

        private void RemoveCommandOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsListItemClick(QuickAccessToolbarList, e))
            {
                RemoveCommand(sender, e);
            }
        }

        private static bool IsListItemClick(ListBox list, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            // A double-click counts only when it lands inside an item container and not on a
            // button within it, so the row's arrow buttons do not also trigger an add or remove.
            return ItemsControl.ContainerFromElement(list, source) is ListBoxItem
                && VisualTreeSearch.FindAncestor<ButtonBase>(source) == null;
        }

        private void MoveCommandByArrow(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if (!(button?.DataContext is QuickAccessCommandOption option))
            {
                return;
            }
            // The event is marked handled before the bounds check, so even a move that is out of
            // range does not bubble further. For example, step −1 on the first item gives toIndex
            // −1 and is ignored.
            e.Handled = true;
            int fromIndex = toolbarCommands.IndexOf(option);
            int toIndex = fromIndex + GetStep(button);
            if (fromIndex < 0 || toIndex < 0 || toIndex >= toolbarCommands.Count)
            {
                return;
            }
            MoveCommand(fromIndex, toIndex);
        }

        private void MoveCommand(int fromIndex, int toIndex)
        {
            toolbarCommands.Move(fromIndex, toIndex);
            QuickAccessToolbarList.SelectedIndex = toIndex;
            SaveCommands();
        }

        private static int GetStep(FrameworkElement element)
        {
            // The button's Tag holds the step as a string such as "-1" or "1", parsed with the
            // invariant culture. Both the arrow buttons and the size buttons use it.
            return int.Parse((string)element.Tag, CultureInfo.InvariantCulture);
        }

        private void SetToolbarVisible(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state is saved as hidden.
            settings?.SetVisible(ShowQuickAccessToolbarCheckBox.IsChecked.GetValueOrDefault());
        }

        private void ChangeButtonSize(object sender, RoutedEventArgs e)
        {
            if (settings == null)
            {
                return;
            }
            // The new size comes from the stored size and the button's step. It is saved first and
            // then displayed.
            int size = QuickAccessToolbarSettingsService.GetNextButtonSize(
                settings.GetButtonSize(), GetStep((Button)sender));
            settings.SetButtonSize(size);
            ShowButtonSize(size);
        }

        private void ShowButtonSize(int size)
        {
            QuickAccessButtonSizeText.Text = size.ToString(CultureInfo.CurrentCulture);
            // Each button is disabled when GetNextButtonSize returns the size unchanged for that
            // direction.
            DecreaseQuickAccessButtonSizeButton.IsEnabled =
                QuickAccessToolbarSettingsService.GetNextButtonSize(size, -1) != size;
            IncreaseQuickAccessButtonSizeButton.IsEnabled =
                QuickAccessToolbarSettingsService.GetNextButtonSize(size, 1) != size;
        }
    }
}
