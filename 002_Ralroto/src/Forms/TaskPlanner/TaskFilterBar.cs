/*
 * Keeps assignee and project combo boxes and a search box in step with the TaskPlannerFilter of an
 * attached TaskPlannerContext. Attach subscribes to the filter's and workspace's Changed events
 * and fills the choice lists. User edits in the controls are written into the filter, and filter
 * changes are written back into the controls. SetControls raises isUpdatingControls while code
 * changes the controls, so the selection and text handlers ignore those changes instead of writing
 * them back into the filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    public partial class TaskFilterBar : UserControl
    {
        private TaskPlannerContext context;
        /// <summary>
        /// True only while a SetControls callback runs; the change handlers check it to tell code
        /// updates from user edits.
        /// </summary>
        private bool isUpdatingControls;

        public TaskFilterBar()
        {
            InitializeComponent();
            // No context is attached yet, so the RebuildChoices call inside ApplyLocalization
            // returns at once and only the texts are set.
            ApplyLocalization();
        }

        internal void Attach(TaskPlannerContext newContext)
        {
            // Unsubscribing from the previous context first keeps handlers from piling up when
            // Attach is called again, even with the same context. Passing null simply leaves the
            // bar detached.
            Detach();

            context = newContext;
            if (context == null) {
                return;
            }

            context.Filter.Changed += Filter_Changed;
            context.Workspace.Changed += Workspace_Changed;
            RebuildChoices();
        }

        internal void Detach()
        {
            if (context == null) {
                return;
            }

            context.Filter.Changed -= Filter_Changed;
            context.Workspace.Changed -= Workspace_Changed;
            context = null;

            // The controls are reset inside SetControls so the handlers treat the emptied lists
            // and text as code changes.
            SetControls(() => {
                AssigneeList.ItemsSource = null;
                ProjectList.ItemsSource = null;
                SearchBox.Text = "";
            });
        }

        internal void FocusSearch()
        {
            SearchBox.Focus();
            SearchBox.SelectAll();
        }

        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            // Only these entity kinds can change the member or project lists; other changes keep
            // the current choices.
            if (e.Entity == "workspace" || e.Entity == "member" || e.Entity == "task") {
                RebuildChoices();
            }
        }

        private void Filter_Changed(object sender, System.EventArgs e)
        {
            ShowFilterValues();
        }

        private void RebuildChoices()
        {
            if (context == null) {
                return;
            }

            SetControls(() => {
                AssigneeList.ItemsSource = CreateAssigneeChoices();
                ProjectList.ItemsSource = CreateProjectChoices();
            });

            // Order matters: the lists must be replaced before filter values missing from them are
            // reset, and both must happen before the selection is shown.
            ResetMissingChoices();
            ShowFilterValues();
        }

        private List<FilterChoice> CreateAssigneeChoices()
        {
            // Value null means no assignee filter, -1 means unassigned, and the current user's id
            // means "Me". Active members other than the current user follow, sorted by name, so
            // "Me" is not listed twice.
            var choices = new List<FilterChoice> {
                new FilterChoice(TaskPlannerText.Get("Filter.All", "All"), null),
                new FilterChoice(TaskPlannerText.Get("Filter.Me", "Me"), context.CurrentUserId),
                new FilterChoice(TaskPlannerText.Get("Filter.Unassigned", "Unassigned"), -1)
            };

            choices.AddRange(context.Workspace.Members
                .Where(member => member.IsActive && member.UserId != context.CurrentUserId)
                .OrderBy(member => member.DisplayName, System.StringComparer.CurrentCultureIgnoreCase)
                .Select(member => new FilterChoice(member.DisplayName, member.UserId)));

            return choices;
        }

        private List<FilterChoice> CreateProjectChoices()
        {
            var choices = new List<FilterChoice> {
                new FilterChoice(TaskPlannerText.Get("Filter.All", "All"), null),
                new FilterChoice(TaskPlannerText.Get("Filter.NoProject", "No project"), -1)
            };

            // Projects are the tasks flagged IsProject, keyed by task Id, while -1 stands for
            // tasks with no project.
            choices.AddRange(context.Workspace.Tasks
                .Where(task => task.IsProject)
                .OrderBy(task => task.Title, System.StringComparer.CurrentCultureIgnoreCase)
                .Select(task => new FilterChoice(task.Title, task.Id)));

            return choices;
        }

        private void ResetMissingChoices()
        {
            TaskPlannerFilter filter = context.Filter;

            // A null value always matches the "All" entry. Example: ProjectId 7 whose project was
            // removed finds no choice, so ProjectId becomes null.
            if (FindChoice(AssigneeList, filter.AssigneeUserId) == null) {
                filter.AssigneeUserId = null;
            }

            if (FindChoice(ProjectList, filter.ProjectId) == null) {
                filter.ProjectId = null;
            }
        }

        private void ShowFilterValues()
        {
            if (context == null) {
                return;
            }

            TaskPlannerFilter filter = context.Filter;
            SetControls(() => {
                AssigneeList.SelectedItem = FindChoice(AssigneeList, filter.AssigneeUserId);
                ProjectList.SelectedItem = FindChoice(ProjectList, filter.ProjectId);

                // The box is rewritten only when its trimmed text differs from the filter's. A box
                // holding "abc " is left alone when the filter holds "abc", so typing is not
                // interrupted.
                if (SearchBox.Text.Trim() != filter.SearchText) {
                    SearchBox.Text = filter.SearchText;
                }
            });

            UpdateSearchPlaceholder();
            // The clear button is usable only while the filter reports that something is set.
            ClearFiltersButton.IsEnabled = !filter.IsEmpty;
        }

        private static FilterChoice FindChoice(ComboBox list, int? value)
        {
            if (list.ItemsSource is IEnumerable<FilterChoice> choices) {
                // Nullable comparison lets null match the "All" entry. The first match wins, and
                // null is returned when the list has no items, as after Detach.
                return choices.FirstOrDefault(choice => choice.Value == value);
            }

            return null;
        }

        private void AssigneeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdatingControls || context == null) {
                return;
            }

            // SelectedItem is null when the list is emptied; the filter is then left unchanged.
            if (AssigneeList.SelectedItem is FilterChoice choice) {
                context.Filter.AssigneeUserId = choice.Value;
            }
        }

        private void ProjectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdatingControls || context == null) {
                return;
            }

            if (ProjectList.SelectedItem is FilterChoice choice) {
                context.Filter.ProjectId = choice.Value;
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This runs before the guard so the placeholder also follows text set by code.
            UpdateSearchPlaceholder();

            if (isUpdatingControls || context == null) {
                return;
            }

            // The raw text is stored untrimmed; ShowFilterValues compares it trimmed.
            context.Filter.SearchText = SearchBox.Text;
        }

        private void ClearFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            context?.Filter.Clear();
        }

        private void UpdateSearchPlaceholder()
        {
            SearchPlaceholderText.Visibility = SearchBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetControls(System.Action update)
        {
            // The finally block clears the flag even if the update throws, so later user edits
            // still reach the filter.
            isUpdatingControls = true;
            try {
                update();
            } finally {
                isUpdatingControls = false;
            }
        }

        internal void ApplyLocalization()
        {
            AssigneeLabel.Text = TaskPlannerText.Get("Filter.AssigneeLabel", "Assignee");
            ProjectLabel.Text = TaskPlannerText.Get("Filter.ProjectLabel", "Project");
            SearchPlaceholderText.Text = TaskPlannerText.Get("Filter.SearchPlaceholder", "Search tasks");
            SearchBox.ToolTip = TaskPlannerText.Get("Filter.SearchToolTip", "Search by task title (Ctrl+F)");
            // The automation names reuse the localized visible texts, so assistive tools announce
            // the same words.
            System.Windows.Automation.AutomationProperties.SetName(SearchBox, SearchPlaceholderText.Text);
            System.Windows.Automation.AutomationProperties.SetName(AssigneeList, AssigneeLabel.Text);
            System.Windows.Automation.AutomationProperties.SetName(ProjectList, ProjectLabel.Text);
            ClearFiltersButton.Content = TaskPlannerText.Get("Filter.Clear", "Clear filters");
            // This rebuilds the lists so that the "All", "Me" and similar entries pick up the
            // current texts.
            RebuildChoices();
        }

        internal sealed class FilterChoice
        {
            public FilterChoice(string text, int? value)
            {
                // A null text becomes an empty string, so the list never shows a null label.
                Text = text ?? "";
                Value = value;
            }

            public string Text { get; }

            public int? Value { get; }
        }
    }
}
