/*
 * Works as a drop-down for choosing a parent. A button shows the current choice, and opening it
 * shows a popup with a search box and a filtered list. SetOptions replaces the candidates and
 * picks a selection, ShowMatches rebuilds the rows from the search text, and Choose commits a row.
 * The keyboard and mouse handlers each end in OpenList, MoveHighlight, Choose or CloseList. The
 * popup's Opened and Closed handlers move focus between the button and the search box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Selects one project or task to receive a new or moved task branch.
    /// </summary>
    public partial class TaskParentPicker : UserControl, ILocalizableWindow
    {
        private List<TaskParentOption> options = new List<TaskParentOption>();
        /// <summary>
        /// Holds the committed choice; the list's highlighted row is separate and becomes this only
        /// through Choose.
        /// </summary>
        private TaskParentOption selected;

        public TaskParentPicker()
        {
            InitializeComponent();
            ApplyLocalization();
        }

        public event EventHandler SelectionChanged;

        internal int? SelectedId => selected?.Id;

        internal void SetOptions(IEnumerable<TaskParentOption> values, int? selectedId, string depthHint)
        {
            options = (values ?? Enumerable.Empty<TaskParentOption>()).ToList();
            // Because null equals null for int?, a null selectedId picks an option without an Id
            // if there is one. An unknown Id falls back to the first option, and an empty list
            // leaves nothing selected.
            selected = options.FirstOrDefault(option => option.Id == selectedId) ?? options.FirstOrDefault();

            DepthHintText.Text = depthHint ?? "";
            DepthHintText.Visibility = string.IsNullOrEmpty(depthHint) ? Visibility.Collapsed : Visibility.Visible;
            ShowSelected();
            // An open list is rebuilt so it does not keep showing rows from the old options.
            if (OptionsPopup.IsOpen)
            {
                ShowMatches();
            }
        }

        private void ShowSelected()
        {
            SelectedPresenter.Content = selected == null ? null : new TaskParentItem(selected, false, false);
            PickerButton.ToolTip = selected == null || selected.ContextText.Length == 0
                ? null
                : selected.ContextText + " › " + selected.Title;
            AutomationProperties.SetItemStatus(PickerButton, selected?.Title ?? "");
        }

        private void ShowMatches()
        {
            string query = SearchBox.Text;
            // Whitespace-only text does not count as a search, yet it still hides the placeholder,
            // since that check uses the raw length.
            bool isSearching = query.Trim().Length > 0;
            // While searching, rows returned by SearchParentOptions that do not match the query
            // themselves are marked context-only: shown greyed and skipped for the initial
            // highlight.
            var items = TaskBranchRules.SearchParentOptions(options, query)
                .Select(option => new TaskParentItem(
                    option,
                    option.Id == selected?.Id,
                    isSearching && !TaskBranchRules.IsMatch(option, query)))
                .ToList();
            OptionsList.ItemsSource = items;
            // When searching, the first real match is highlighted, or nothing if every row is
            // context-only; otherwise the current choice is highlighted, or else the first row.
            OptionsList.SelectedItem = isSearching
                ? items.FirstOrDefault(item => !item.IsContextOnly)
                : items.FirstOrDefault(item => item.IsCurrent) ?? items.FirstOrDefault();
            NothingFoundText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            SearchPlaceholderText.Visibility = query.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (OptionsList.SelectedItem != null)
            {
                OptionsList.ScrollIntoView(OptionsList.SelectedItem);
            }
        }

        private void PickerButton_Click(object sender, RoutedEventArgs e)
        {
            OpenList("");
        }

        private void PickerButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System with the real key in SystemKey, so Alt+Down
            // and Alt+Up open the list just as the plain arrows and F4 do.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key != Key.Down && key != Key.Up && key != Key.F4)
            {
                return;
            }

            OpenList("");
            e.Handled = true;
        }

        private void PickerButton_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A printable character typed on the closed button opens the list seeded with that
            // character, so typing starts a search directly; FocusSearchBox later places the caret
            // after it.
            if (string.IsNullOrWhiteSpace(e.Text) || char.IsControl(e.Text[0]))
            {
                return;
            }

            OpenList(e.Text);
            e.Handled = true;
        }

        private void OpenList(string query)
        {
            // Ignored while the list is open, so repeated input does not reset the search text.
            if (!IsEnabled || OptionsPopup.IsOpen)
            {
                return;
            }
            // SearchBox_TextChanged refreshes only when the popup is open, so ShowMatches is
            // called explicitly before opening.
            SearchBox.Text = query;
            ShowMatches();
            OptionsPopup.IsOpen = true;
        }

        private void OptionsPopup_Opened(object sender, EventArgs e)
        {
            // With hit testing off, a click on the button cannot reach PickerButton_Click while
            // the list is showing.
            PickerButton.IsHitTestVisible = false;
            // Focus is queued on the dispatcher rather than set now, so it runs after this handler
            // returns.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)FocusSearchBox);
        }

        private void OptionsPopup_Closed(object sender, EventArgs e)
        {
            PickerButton.IsHitTestVisible = true;
            // Focus returns to the button only when the search box had it, so closing the list by
            // clicking elsewhere leaves focus where the click put it.
            if (SearchBox.IsKeyboardFocused)
            {
                PickerButton.Focus();
            }
        }

        private void FocusSearchBox()
        {
            SearchBox.Focus();
            SearchBox.CaretIndex = SearchBox.Text.Length;
        }

        private void CloseList()
        {
            OptionsPopup.IsOpen = false;
            PickerButton.Focus();
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (OptionsPopup.IsOpen)
            {
                ShowMatches();
            }
        }

        private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    MoveHighlight(1);
                    break;
                case Key.Up:
                    MoveHighlight(-1);
                    break;
                case Key.Return:
                    Choose(OptionsList.SelectedItem as TaskParentItem);
                    break;
                case Key.Escape:
                // Tab is handled too, so it closes the list and returns focus to the button
                // instead of moving on to the next control.
                case Key.Tab:
                    CloseList();
                    break;
                default:
                    // Other keys are left unhandled so they reach the text box as typing.
                    return;
            }
            e.Handled = true;
        }

        private void MoveHighlight(int step)
        {
            int count = OptionsList.Items.Count;
            if (count == 0)
            {
                return;
            }
            // With no highlight, SelectedIndex is -1, so Down gives 0 and Up gives -2, which is
            // clamped to 0; moves stop at the ends instead of wrapping.
            int target = Math.Max(0, Math.Min(count - 1, OptionsList.SelectedIndex + step));
            OptionsList.SelectedIndex = target;
            OptionsList.ScrollIntoView(OptionsList.SelectedItem);
        }

        private void OptionsList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement climbs from the clicked element to its row; clicks outside any
            // row give null and are ignored.
            var item = ItemsControl.ContainerFromElement(OptionsList, e.OriginalSource as DependencyObject)
                as ListBoxItem;
            if (item == null)
            {
                return;
            }
            Choose(item.DataContext as TaskParentItem);
            e.Handled = true;
        }

        private void Choose(TaskParentItem item)
        {
            if (item == null)
            {
                return;
            }
            // Ids are compared, so picking the current row again closes the list without raising
            // SelectionChanged, and two options without an Id count as the same.
            bool changed = item.Option.Id != selected?.Id;
            selected = item.Option;
            ShowSelected();
            CloseList();
            if (changed)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ApplyLocalization()
        {
            string searchHint = TaskPlannerText.Get("Editor.ParentSearchPlaceholder", "Search projects and tasks");
            SearchPlaceholderText.Text = searchHint;
            AutomationProperties.SetName(SearchBox, searchHint);
            NothingFoundText.Text = TaskPlannerText.Get("Editor.ParentNothingFound", "Nothing found");
            AutomationProperties.SetName(
                PickerButton,
                TaskPlannerText.Get("TaskEditorDialog.ParentLabel.Text", "Parent"));
        }
    }
}
