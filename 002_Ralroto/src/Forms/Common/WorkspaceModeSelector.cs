/*
 * Builds one button per WorkspaceMode value, in the enum's order, and sends each click through
 * RequestMode. Each button keeps its mode in Tag, so ApplyLocalization can set every caption again
 * from GetModeText. Requests that are not taken by a plain click event leave as a bubbling routed
 * event, so an ancestor element can handle them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    /// <summary>
    /// Routed event data that adds the requested mode to the event and its source.
    /// </summary>
    public sealed class WorkspaceModeRequestedEventArgs : RoutedEventArgs
    {
        public WorkspaceModeRequestedEventArgs(RoutedEvent routedEvent, object source, WorkspaceMode mode)
            : base(routedEvent, source)
        {
            Mode = mode;
        }

        public WorkspaceMode Mode { get; }
    }

    /// <summary>
    /// One button per work area. A click raises BackClick (Models) or DrawingModeClick
    /// (Drawings) when the host listens to them, otherwise the bubbling ModeRequested event that
    /// the main window switches on.
    /// </summary>
    public class WorkspaceModeSelector : UserControl
    {
        public delegate void WorkspaceModeRequestedEventHandler(object sender, WorkspaceModeRequestedEventArgs e);

        /// <summary>
        /// Registered once for the type with bubble routing, so a handler on any ancestor element
        /// receives it from the selector.
        /// </summary>
        public static readonly RoutedEvent ModeRequestedEvent = EventManager.RegisterRoutedEvent(
            "ModeRequested", RoutingStrategy.Bubble, typeof(WorkspaceModeRequestedEventHandler), typeof(WorkspaceModeSelector));

        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public WorkspaceModeSelector()
        {
            foreach (WorkspaceMode mode in Enum.GetValues(typeof(WorkspaceMode)))
            {
                // Each click handler captures its own copy of the mode.
                WorkspaceMode requested = mode;
                Button button = new Button { Tag = mode, Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (sender, e) => RequestMode(requested);
                panel.Children.Add(button);
            }
            Content = panel;
            ApplyLocalization();
        }

        public event RoutedEventHandler BackClick;
        public event RoutedEventHandler DrawingModeClick;

        public event WorkspaceModeRequestedEventHandler ModeRequested
        {
            add { AddHandler(ModeRequestedEvent, value); }
            remove { RemoveHandler(ModeRequestedEvent, value); }
        }

        internal static string GetModeText(WorkspaceMode mode)
        {
            switch (mode)
            {
                case WorkspaceMode.Drawings: return LocalizationText.Common("DrawingsMode", "Drawings");
                case WorkspaceMode.Pdf: return LocalizationText.Common("PdfMode", "PDF");
                case WorkspaceMode.FileExplorer: return LocalizationText.Common("FileExplorerMode", "File explorer");
                case WorkspaceMode.TaskPlanner: return LocalizationText.Common("TaskPlannerMode", "Task planner");
                // Models, and any value not listed above, fall back to the Models text.
                default: return LocalizationText.Common("ModelsMode", "Models");
            }
        }

        public void ApplyLocalization()
        {
            // The foreach cast relies on every child of the panel being one of the constructor's
            // buttons.
            foreach (Button button in panel.Children)
                button.Content = GetModeText((WorkspaceMode)button.Tag);
        }

        private void RequestMode(WorkspaceMode mode)
        {
            // A subscriber to BackClick takes over the Models request completely, and the routed
            // ModeRequested event is not raised then. The same holds for DrawingModeClick with
            // Drawings.
            if (mode == WorkspaceMode.Models && BackClick != null)
            {
                BackClick(this, new RoutedEventArgs());
                return;
            }
            if (mode == WorkspaceMode.Drawings && DrawingModeClick != null)
            {
                DrawingModeClick(this, new RoutedEventArgs());
                return;
            }
            RaiseEvent(new WorkspaceModeRequestedEventArgs(ModeRequestedEvent, this, mode));
        }
    }
}
