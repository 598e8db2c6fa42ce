/*
 * Wraps one TaskParentOption with the display values a list row binds to: indentation, title
 * colour and weight, a coloured mark and tooltip text. All of them are computed on each read from
 * the option and the two flags given at construction.
 */
using System.Windows;
using System.Windows.Media;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>View adapter for one candidate row.</summary>
    internal sealed class TaskParentItem
    {
        private static readonly Brush MainTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#172033");
        private static readonly Brush SecondaryTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#667085");
        private static readonly Brush NoProjectMarkBrush = TaskPlannerBrushes.CreateFrozenBrush("#94A3B8");
        private const double IndentPerLevel = 18;

        public TaskParentItem(TaskParentOption option, bool isCurrent, bool isContextOnly)
        {
            Option = option;
            IsCurrent = isCurrent;
            IsContextOnly = isContextOnly;
        }

        public TaskParentOption Option { get; }
        public bool IsCurrent { get; }
        public bool IsContextOnly { get; }
        public string Title => Option.Title;
        /// <summary>
        /// ContextText must not be null here or in ToolTip, because both read its Length.
        /// </summary>
        public string ContextSuffix => Option.ContextText.Length == 0 ? "" : "  ·  " + Option.ContextText;
        /// <summary>
        /// Example: Level 2 gives a left margin of 36.
        /// </summary>
        public Thickness Indent => new Thickness(Option.Level * IndentPerLevel, 0, 0, 0);

        /// <summary>
        /// Exactly one of the three mark flags is true: no Id, an Id on a project, or an Id on a
        /// task.
        /// </summary>
        public bool IsNoneMark => !Option.Id.HasValue;

        public bool IsProjectMark => Option.Id.HasValue && Option.IsProject;

        public bool IsTaskMark => Option.Id.HasValue && !Option.IsProject;

        public Brush MarkBrush => Option.ProjectColor == null
            ? NoProjectMarkBrush
            : TaskCardItem.GetBrush(Option.ProjectColor, 1);

        public Brush TitleBrush
        {
            // Done options and rows shown only as search context use the secondary colour.
            get { return Option.IsDone || IsContextOnly ? SecondaryTextBrush : MainTextBrush; }
        }

        public FontWeight TitleWeight => Option.IsProject ? FontWeights.SemiBold : FontWeights.Normal;
        public string ToolTip => Option.ContextText.Length == 0
            ? Option.Title
            : Option.ContextText + " › " + Option.Title;
    }
}
