/*
 * Builds a simple ribbon out of WPF controls: tabs hold groups and groups hold command buttons,
 * and tabs and groups each rebuild a horizontal StackPanel from their collection whenever it
 * changes. On a click, a command runs its Action, or opens its sub-commands as a drop-down menu
 * when it has any. A command also serves as an ICommand for the classic menu. The quick access
 * toolbar is built from saved command ids, matched against options taken from the ribbon tabs.
 * Separators split its buttons into groups, and the customize button comes last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ralroto.Services.Windows;

namespace ralroto.Forms.Main
{
    /// <summary>A ribbon tab: its groups are laid out side by side as the tab's content.</summary>
    public class MainMenuTab : TabItem
    {
        public MainMenuTab()
        {
            // Any add, remove or move rebuilds the whole layout, so the panel always follows the
            // order of Groups.
            Groups.CollectionChanged += (sender, e) => LayOutGroups();
        }

        public ObservableCollection<MainMenuGroup> Groups { get; } = new ObservableCollection<MainMenuGroup>();

        public string Text
        {
            get { return Convert.ToString(Header); }
            set { Header = value; }
        }

        private void LayOutGroups()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (MainMenuGroup group in Groups)
            {
                (LogicalTreeHelper.GetParent(group) as Panel)?.Children.Remove(group);
                panel.Children.Add(group);
            }
            Content = panel;
        }
    }

    /// <summary>A titled group of ribbon commands.</summary>
    public class MainMenuGroup : HeaderedContentControl
    {
        public MainMenuGroup()
        {
            Margin = new Thickness(2, 0, 2, 0);
            // Items is laid out the same way as a tab's groups: each change builds a new panel in
            // collection order, detaching each command from the old one.
            Items.CollectionChanged += (sender, e) => LayOutItems();
        }

        public ObservableCollection<MainMenuCommand> Items { get; } = new ObservableCollection<MainMenuCommand>();

        public string TextLine1
        {
            get { return Convert.ToString(Header); }
            set { Header = value; }
        }

        private void LayOutItems()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (MainMenuCommand command in Items)
            {
                (LogicalTreeHelper.GetParent(command) as Panel)?.Children.Remove(command);
                panel.Children.Add(command);
            }
            Content = panel;
        }
    }

    /// <summary>
    /// A ribbon command: icon and text, a hint, an optional check state, and sub-commands that
    /// open as a drop-down list. A click runs Action and raises Click.
    /// </summary>
    public class MainMenuCommand : Button, System.Windows.Input.ICommand
    {
        /// <summary>
        /// A fixed 32-unit icon above a label that wraps at 90 units; UpdateLook decides which of
        /// the two shows.
        /// </summary>
        private readonly Image image = new Image { Width = 32, Height = 32, Stretch = Stretch.Uniform };
        private readonly TextBlock label = new TextBlock { TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 90 };
        private bool isChecked;
        private bool showText = true;

        public MainMenuCommand()
        {
            Padding = new Thickness(4, 2, 4, 2);
            Margin = new Thickness(1);
            StackPanel content = new StackPanel();
            content.Children.Add(image);
            content.Children.Add(label);
            Content = content;
            Children.CollectionChanged += (sender, e) => UpdateLook();
            UpdateLook();
        }

        public string Id { get; set; } = "";
        public EventHandler Action { get; set; }
        /// <summary>
        /// Only copied onto the drop-down menu item when this command is shown as a sub-command;
        /// the button itself shows no check box.
        /// </summary>
        public bool IsCheckable { get; set; }
        public ObservableCollection<MainMenuCommand> Children { get; } = new ObservableCollection<MainMenuCommand>();

        public string Text
        {
            get { return label.Text; }
            set { label.Text = value ?? ""; UpdateLook(); }
        }

        public ImageSource Icon
        {
            get { return image.Source; }
            set { image.Source = value; UpdateLook(); }
        }

        public string Hint
        {
            get { return ToolTip as string ?? ""; }
            // An empty hint clears the tooltip so that no empty tooltip pops up; the getter gives
            // "" whenever ToolTip holds no string.
            set { ToolTip = string.IsNullOrEmpty(value) ? null : value; }
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; UpdateLook(); }
        }

        public bool ShowText
        {
            get { return showText; }
            set { showText = value; UpdateLook(); }
        }

        event EventHandler System.Windows.Input.ICommand.CanExecuteChanged
        {
            // Each subscriber is wrapped into a new IsEnabledChanged handler, so CanExecute
            // listeners hear every change of IsEnabled.
            add { IsEnabledChanged += (sender, e) => value(this, EventArgs.Empty); }
            remove { }
        }

        /// <summary>The classic menu runs the command through ICommand.</summary>
        bool System.Windows.Input.ICommand.CanExecute(object parameter) => IsEnabled;

        void System.Windows.Input.ICommand.Execute(object parameter) => Execute();

        /// <summary>Runs the command as a click would.</summary>
        internal void Execute()
        {
            // Callers outside the button's own click handling go through here: the classic menu,
            // drop-down items and quick access buttons. So a disabled command does nothing.
            if (IsEnabled) OnClick();
        }

        protected override void OnClick()
        {
            // A command with sub-commands only opens its list: Click is not raised and Action does
            // not run for the parent.
            if (Children.Count > 0)
            {
                ShowChildren();
                return;
            }
            base.OnClick();
            Action?.Invoke(this, EventArgs.Empty);
        }

        private void ShowChildren()
        {
            // A new menu is built on each open, so it shows the sub-commands' current text,
            // enabled and check state; it opens below this button.
            ContextMenu menu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
            foreach (MainMenuCommand child in Children)
            {
                MainMenuCommand command = child;
                MenuItem item = new MenuItem { Header = command.Text, IsEnabled = command.Enabled, IsCheckable = command.IsCheckable, IsChecked = command.Checked, ToolTip = command.ToolTip };
                // Runs the sub-command through Execute, which checks its IsEnabled and opens its
                // own sub-commands if it has any.
                item.Click += (sender, e) => command.Execute();
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        private void UpdateLook()
        {
            // With no icon the image takes no space. The label is hidden only when ShowText is off
            // and an icon exists, so turning ShowText off never hides the text of a command
            // without an icon.
            image.Visibility = image.Source == null ? Visibility.Collapsed : Visibility.Visible;
            label.Visibility = showText || image.Source == null ? Visibility.Visible : Visibility.Collapsed;
            FontWeight = isChecked ? FontWeights.SemiBold : FontWeights.Normal;
            BorderBrush = isChecked ? SystemColors.HighlightBrush : Brushes.Transparent;
            Background = isChecked ? SystemColors.GradientInactiveCaptionBrush : Brushes.Transparent;
        }
    }

    /// <summary>A command the quick access toolbar can show, with the tab it comes from.</summary>
    public sealed class QuickAccessCommandOption
    {
        public QuickAccessCommandOption(string id, string text, string category, MainMenuCommand command)
        {
            Id = id ?? "";
            Text = text ?? "";
            Category = category ?? "";
            Command = command;
        }

        public string Id { get; }
        public string Text { get; }
        public string Category { get; }
        public MainMenuCommand Command { get; }
        public bool IsSeparator => Id == QuickAccessToolbarSettingsService.SeparatorId;
        /// <summary>
        /// For example, category "Home" and text "Save" give "Home: Save"; without a category the
        /// text stands alone.
        /// </summary>
        public string DisplayText => Category.Length == 0 ? Text : Category + ": " + Text;
        /// <summary>Separators, and saved commands that no longer exist, are shown in italics.</summary>
        public FontStyle TextFontStyle => IsSeparator || Command == null ? FontStyles.Italic : FontStyles.Normal;
        public FontWeight TextFontWeight => FontWeights.Normal;
    }

    /// <summary>Fills the quick access toolbar with the saved commands of the ribbon.</summary>
    internal static class QuickAccessToolbarBuilder
    {
        internal static IEnumerable<QuickAccessCommandOption> GetTabCommandOptions(MainMenuTab tab)
        {
            // Only direct group items with a non-empty Id become options, so sub-commands are left
            // out; the query is lazy and reads the tab when enumerated.
            return tab.Groups.SelectMany(group => group.Items)
                .Where(command => !string.IsNullOrEmpty(command.Id))
                .Select(command => CreateOption(command, tab));
        }

        internal static QuickAccessCommandOption CreateOption(MainMenuCommand command, MainMenuTab tab)
        {
            return new QuickAccessCommandOption(command.Id, command.Text, tab?.Text ?? "", command);
        }

        /// <summary>
        /// Builds one small button per saved command, in groups split at the separators, then
        /// the customize button. Saved commands the ribbon no longer has are left out.
        /// </summary>
        internal static void Show(Border bar, ItemsControl groups, QuickAccessToolbarSettingsService settings,
            IReadOnlyList<QuickAccessCommandOption> options, MainMenuCommand customizeButton)
        {
            // Visibility is applied even when the id list is empty, in which case only the
            // customize button is built.
            bar.Visibility = settings.IsVisible() ? Visibility.Visible : Visibility.Collapsed;
            int size = settings.GetButtonSize();
            groups.Items.Clear();
            StackPanel group = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (string id in settings.GetCommandIds())
            {
                if (id == QuickAccessToolbarSettingsService.SeparatorId)
                {
                    // A separator closes the current group only if it has buttons, so leading or
                    // repeated separators make no empty group: ids A, separator, separator, B give
                    // the groups [A] and [B].
                    if (group.Children.Count > 0) groups.Items.Add(group);
                    // Each group started by a separator gets a 6-unit left margin that sets it
                    // apart from the one before.
                    group = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6, 0, 0, 0) };
                    continue;
                }
                // Ids are matched exactly. A null list acts as empty, and a saved id with no
                // match, or whose option has no command, adds nothing.
                QuickAccessCommandOption option = (options ?? new QuickAccessCommandOption[0]).FirstOrDefault(item => item.Id == id);
                if (option?.Command != null) group.Children.Add(CreateButton(option.Command, size));
            }
            if (customizeButton != null) group.Children.Add(CreateButton(customizeButton, size));
            if (group.Children.Count > 0) groups.Items.Add(group);
        }

        private static Button CreateButton(MainMenuCommand command, int size)
        {
            Button button = new Button
            {
                Content = command.Icon == null
                    ? (object)command.Text
                    : new Image { Source = command.Icon, Width = size, Height = size },
                ToolTip = string.IsNullOrEmpty(command.Hint) ? command.Text : command.Text + Environment.NewLine + command.Hint,
                IsEnabled = command.Enabled,
                Margin = new Thickness(1),
                Padding = new Thickness(2)
            };
            // Goes through Execute, so the command's IsEnabled at click time decides, and a
            // command with sub-commands opens its drop-down list.
            button.Click += (sender, e) => command.Execute();
            return button;
        }
    }
}
