/*
 * Builds a horizontal find bar in code and turns what the user does into events for the table that
 * hosts it. Typing raises QueryChanged, the arrow buttons and Enter raise NavigationRequested with
 * a direction, and closing raises Closed. The bar does no searching itself: the owner searches on
 * Query and reports back through SetMatchPosition. It starts collapsed, and Open shows it and
 * focuses the query box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    /// <summary>
    /// Carries the direction of a navigation request: Forward is true for next and false for
    /// previous.
    /// </summary>
    internal sealed class TableSearchNavigationEventArgs : EventArgs
    {
        public TableSearchNavigationEventArgs(bool forward)
        {
            Forward = forward;
        }

        public bool Forward { get; }
    }

    /// <summary>
    /// The find bar above a table: the query, the match position, previous and next, and close.
    /// Enter goes to the next match, Shift+Enter to the previous one, Escape closes the bar.
    /// </summary>
    public class TableSearchBar : UserControl
    {
        private readonly TextBox queryBox = new TextBox { MinWidth = 200, Margin = new Thickness(2) };
        private readonly TextBlock positionText = new TextBlock { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly Button previousButton = new Button { Content = "▲", Margin = new Thickness(1), Padding = new Thickness(6, 0, 6, 0) };
        private readonly Button nextButton = new Button { Content = "▼", Margin = new Thickness(1), Padding = new Thickness(6, 0, 6, 0) };
        private readonly Button closeButton = new Button { Content = "✕", Margin = new Thickness(1), Padding = new Thickness(6, 0, 6, 0) };

        public TableSearchBar()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(queryBox);
            panel.Children.Add(positionText);
            panel.Children.Add(previousButton);
            panel.Children.Add(nextButton);
            panel.Children.Add(closeButton);
            Content = panel;
            // IsOpen reads this visibility, so Close raises nothing until Open has been called.
            Visibility = Visibility.Collapsed;
            queryBox.TextChanged += (sender, e) => QueryChanged?.Invoke(this, EventArgs.Empty);
            queryBox.KeyDown += OnQueryKeyDown;
            previousButton.Click += (sender, e) => Navigate(false);
            nextButton.Click += (sender, e) => Navigate(true);
            closeButton.Click += (sender, e) => Close();
            ApplyLocalization();
        }

        public event EventHandler QueryChanged;
        internal event EventHandler<TableSearchNavigationEventArgs> NavigationRequested;
        public event EventHandler Closed;

        public bool IsOpen => Visibility == Visibility.Visible;

        public string Query => queryBox.Text ?? "";

        public void Open()
        {
            Visibility = Visibility.Visible;
            queryBox.Focus();
            // Selecting the whole query lets the user type straight over the previous search on
            // reopening.
            queryBox.SelectAll();
        }

        public void Close()
        {
            // Closing a bar that is already hidden raises no second Closed event.
            if (!IsOpen) return;
            Visibility = Visibility.Collapsed;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows "3 / 12" for a zero-based index, "0 / 12" with no current match.</summary>
        public void SetMatchPosition(int index, int count)
        {
            // An empty query blanks the text whatever the index and count; for example, index 2 of
            // 12 with a query shows "3 / 12".
            positionText.Text = Query.Length == 0 ? "" : (index < 0 ? 0 : index + 1) + " / " + count;
            // Both arrows are disabled when there are no matches. Enter still raises
            // NavigationRequested, since OnQueryKeyDown does not check the count.
            previousButton.IsEnabled = nextButton.IsEnabled = count > 0;
        }

        public void ApplyLocalization()
        {
            queryBox.ToolTip = LocalizationText.Common("TableSearchQuery", "Find in the table (Enter: next, Shift+Enter: previous)");
            previousButton.ToolTip = LocalizationText.Common("TableSearchPrevious", "Previous match");
            nextButton.ToolTip = LocalizationText.Common("TableSearchNext", "Next match");
            closeButton.ToolTip = LocalizationText.Common("TableSearchClose", "Close");
        }

        private void OnQueryKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Shift held means previous; without Shift the search goes forward. Handled keeps
                // Enter and Escape from going further.
                Navigate((Keyboard.Modifiers & ModifierKeys.Shift) == 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void Navigate(bool forward)
        {
            NavigationRequested?.Invoke(this, new TableSearchNavigationEventArgs(forward));
        }
    }
}
