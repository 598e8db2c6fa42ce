/*
 * Builds the timer button for one task. CreateFor returns null when there is nothing to offer. It
 * returns a stop button, which stays visible, when the current user's timer runs on the task.
 * Otherwise, for an open task, it returns a start button that appears only while a given ancestor
 * type is under the mouse. Glyph shape, fill and button style come from the view's resources
 * through FindResource, which throws if a key is not in scope.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    // Per-task timer control: a glyph inside a styled button.
    internal static class TaskTimerButton
    {
        private const string StyleKey = "TaskTimerButtonStyle";
        private const double GlyphRatio = 0.4d;

        /// <summary>
        /// Null and done tasks get no start action; a running timer is checked separately in
        /// CreateFor.
        /// </summary>
        public static bool IsStartOffered(TaskPlannerTask task)
        {
            return task != null && !task.IsDone;
        }

        public static string GetText(bool isMine)
        {
            return isMine
                ? TaskPlannerText.Get("Board.MenuStopTimer", "Stop timer")
                : TaskPlannerText.Get("Board.MenuStartTimer", "Start timer");
        }

        public static Button CreateFor(FrameworkElement view, TaskPlannerContext context, TaskPlannerTask task, double size, Type hoverHostType)
        {
            if (view == null || context == null || task == null)
            {
                return null;
            }

            // The running state is read once. The click handler toggles against this captured
            // value, so the button reflects the state at build time and must be rebuilt to follow
            // later changes.
            bool isMine = context.IsMyTimerRunning(task.Id);
            if (!isMine && !IsStartOffered(task))
            {
                return null;
            }

            // The handler captures only the id, not the task object.
            int taskId = task.Id;
            Button button = Create(view, isMine, size);
            button.Click += async (sender, e) =>
            {
                // Marks the click handled so it does not bubble on to enclosing elements.
                e.Handled = true;
                await context.SetTimerRunningAsync(taskId, !isMine);
            };

            if (!isMine)
            {
                // A running timer stays visible; only the start action shows on hover.
                ShowOnHover(button, hoverHostType);
            }

            return button;
        }

        private static Button Create(FrameworkElement view, bool isMine, double size)
        {
            string text = GetText(isMine);

            Button button = new Button();
            button.Style = (Style)view.FindResource(StyleKey);
            button.Width = size;
            button.Height = size;
            button.VerticalAlignment = VerticalAlignment.Center;
            button.ToolTip = text;
            button.Content = CreateGlyph(view, isMine, size);
            AutomationProperties.SetName(button, text);
            return button;
        }

        private static Path CreateGlyph(FrameworkElement view, bool isMine, double size)
        {
            // For example, size 24 gives Math.Round(9.6), a 10-unit glyph.
            double glyphSize = Math.Round(size * GlyphRatio);

            return new Path
            {
                Data = (Geometry)view.FindResource(isMine ? "TimerStopGeometry" : "TimerStartGeometry"),
                Fill = (Brush)view.FindResource(isMine ? "PlannerDangerBrush" : "PlannerAccentBrush"),
                Width = glyphSize,
                Height = glyphSize,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(isMine ? 0 : 1, 0, 0, 0)
            };
        }

        private static void ShowOnHover(Button button, Type hostType)
        {
            // Binds to IsMouseOver of the nearest ancestor of hostType. The fallback keeps the
            // button collapsed while no such ancestor exists, for example before it joins the
            // visual tree.
            Binding binding = new Binding("IsMouseOver")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, hostType, 1),
                Converter = VisibleWhenTrue,
                FallbackValue = Visibility.Collapsed
            };
            button.SetBinding(UIElement.VisibilityProperty, binding);
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed.
        /// </summary>
        private static readonly IValueConverter VisibleWhenTrue = new System.Windows.Controls.BooleanToVisibilityConverter();
    }
}
