/*
 * Works out the rules for a task tree limited to three levels: how tall a task's subtree is, which
 * tasks may become its parent, and the entries of a parent picker. Tasks are linked only through
 * ParentId, and each walk groups tasks by ParentId and stops after a fixed number of levels.
 * UpdateDescendants copies a parent's title, color, project and depth down to its children and
 * grandchildren. CreateParentOptions takes the height from GetBranchHeight, limits candidates
 * through GetMaxParentDepth and builds the picker list; AddMissingParent can add an entry to it,
 * and SearchParentOptions filters it by title.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    internal static class TaskBranchRules
    {
        /// <summary>
        /// Joins ancestor titles into the context text of a picker entry, such as "Home › Repairs".
        /// </summary>
        public const string PathSeparator = " › ";

        /// <summary>
        /// Gives the stored project color, or a fixed default color when the task has a project but
        /// no color; a null task or a task outside a project gives null.
        /// </summary>
        public static string GetProjectColor(TaskPlannerTask task)
        {
            return task != null && task.ProjectId.HasValue
                ? task.ProjectColor ?? "#2563EB"
                : null;
        }

        /// <summary>
        /// Collects the ids of children and grandchildren only, because the loop runs for levels 1
        /// and 2: with 1→2→3→4 the result for 1 is [2, 3] and 4 is left out. The root id and ids
        /// already collected are dropped, so a cycle cannot add an id twice.
        /// </summary>
        public static List<int> GetDescendantIds(
            int taskId,
            IEnumerable<TaskPlannerTask> tasks)
        {
            var children = GetChildren(tasks);
            var result = new List<int>();
            var current = new List<int> { taskId };

            for (var level = 1; level < 3 && current.Count > 0; level++)
            {
                // A lookup returns an empty sequence for an id with no children, so leaf ids end
                // the walk without a check.
                current = current
                    .SelectMany(id => children[id])
                    .Select(child => child.Id)
                    .Where(id => id != taskId && !result.Contains(id))
                    .Distinct()
                    .ToList();
                result.AddRange(current);
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of descendants whose branch info actually changed; a null task or list
        /// gives an empty list.
        /// </summary>
        public static List<int> UpdateDescendants(
            TaskPlannerTask task,
            IEnumerable<TaskPlannerTask> tasks)
        {
            var changedIds = new List<int>();
            if (task == null || tasks == null)
                return changedIds;

            UpdateChildren(task, tasks, 1, changedIds);
            return changedIds;
        }

        private static void UpdateChildren(
            TaskPlannerTask parent,
            IEnumerable<TaskPlannerTask> tasks,
            int level,
            List<int> changedIds)
        {
            // Level starts at 1 for direct children, so only levels 1 and 2 are updated; this
            // bound also ends the recursion if ParentId links form a cycle.
            if (level >= 3)
                return;

            // The matches are copied with ToList first; SetBranchInfo writes no ParentId, so the
            // set of children stays the same while the loop runs.
            foreach (var child in tasks
                .Where(item => item != null
                    && item.ParentId == parent.Id
                    && item.Id != parent.Id)
                .ToList())
            {
                if (SetBranchInfo(child, parent))
                    changedIds.Add(child.Id);

                UpdateChildren(child, tasks, level + 1, changedIds);
            }
        }

        /// <summary>
        /// Returns false without writing when all six fields already agree, so unchanged children
        /// are not reported; otherwise copies them and puts the child one level below its parent,
        /// for example parent Depth 1 gives child Depth 2.
        /// </summary>
        private static bool SetBranchInfo(TaskPlannerTask child, TaskPlannerTask parent)
        {
            if (child.ParentTitle == parent.Title
                && child.ParentColor == parent.Color
                && child.ProjectId == parent.ProjectId
                && child.ProjectTitle == parent.ProjectTitle
                && child.ProjectColor == parent.ProjectColor
                && child.Depth == parent.Depth + 1)
                return false;

            child.ParentTitle = parent.Title;
            child.ParentColor = parent.Color;
            child.ProjectId = parent.ProjectId;
            child.ProjectTitle = parent.ProjectTitle;
            child.ProjectColor = parent.ProjectColor;
            child.Depth = parent.Depth + 1;
            return true;
        }

        /// <summary>
        /// Top-level tasks fall under the null key, and a null sequence gives an empty lookup.
        /// </summary>
        private static ILookup<int?, TaskPlannerTask> GetChildren(
            IEnumerable<TaskPlannerTask> tasks)
        {
            return (tasks ?? Enumerable.Empty<TaskPlannerTask>())
                .Where(task => task != null)
                .ToLookup(task => task.ParentId);
        }

        /// <summary>
        /// Tasks and directSubtasks are merged by Id, and a directSubtasks entry replaces a tasks
        /// entry with the same Id because it is written later.
        /// </summary>
        public static int GetBranchHeight(
            TaskPlannerTask task,
            IEnumerable<TaskPlannerTask> tasks,
            IEnumerable<TaskPlannerTask> directSubtasks)
        {
            if (task == null)
                return 0;

            var snapshot = new Dictionary<int, TaskPlannerTask>();
            foreach (var item in (tasks ?? Enumerable.Empty<TaskPlannerTask>())
                .Concat(directSubtasks ?? Enumerable.Empty<TaskPlannerTask>()))
            {
                if (item != null)
                    snapshot[item.Id] = item;
            }

            return GetHeight(task, GetChildren(snapshot.Values), 0);
        }

        /// <summary>
        /// A task with no known children counts 1 if SubtaskCount reports subtasks that are not in
        /// the lookup, else 0; otherwise it is 1 plus its tallest child, so task → child →
        /// grandchild with SubtaskCount 0 gives 2. At level 3 a task with children counts 1 without
        /// going deeper, which caps the result at 4.
        /// </summary>
        private static int GetHeight(
            TaskPlannerTask task,
            ILookup<int?, TaskPlannerTask> children,
            int level)
        {
            var childTasks = children[task.Id]
                .Where(item => item.Id != task.Id)
                .ToList();
            if (childTasks.Count == 0)
                return task.SubtaskCount > 0 ? 1 : 0;
            if (level >= 3)
                return 1;

            return 1 + childTasks.Max(child => GetHeight(child, children, level + 1));
        }

        /// <summary>
        /// Negative heights count as 0, so height 0 gives 1, height 1 gives 0, and height 2 or more
        /// gives a negative limit that leaves only tasks with a negative Depth as candidates.
        /// </summary>
        public static int GetMaxParentDepth(int branchHeight)
        {
            return 1 - Math.Max(0, branchHeight);
        }

        /// <summary>
        /// A task without subtasks gets no hint; a negative limit gives the top-level-only text,
        /// and height 1 gives the general text, each with 3 as the format argument.
        /// </summary>
        public static string GetDepthHint(int branchHeight)
        {
            if (branchHeight <= 0)
                return null;
            return GetMaxParentDepth(branchHeight) < 0
                ? TaskPlannerText.Format(
                    "Editor.ParentTopLevelOnlyHint",
                    "Its subtasks already take up all {0} levels, so this task can stay only at the top level.",
                    3)
                : TaskPlannerText.Format(
                    "Editor.ParentDepthHint",
                    "This task has subtasks, so only places where its branch still fits into {0} levels are listed.",
                    3);
        }

        /// <summary>
        /// Lists the no-parent entry first, then each candidate tree depth first in Sort order. The
        /// edited task and the descendants found by GetDescendantIds are excluded so a task cannot
        /// be placed under itself, and deleted tasks or tasks deeper than the limit are dropped.
        /// </summary>
        public static List<TaskParentOption> CreateParentOptions(
            IEnumerable<TaskPlannerTask> tasks,
            TaskPlannerTask edited,
            int branchHeight)
        {
            var all = (tasks ?? Enumerable.Empty<TaskPlannerTask>())
                .Where(task => task != null)
                .ToList();
            var excluded = new HashSet<int>();
            if (edited != null)
            {
                excluded.Add(edited.Id);
                excluded.UnionWith(GetDescendantIds(edited.Id, all));
            }

            var maxDepth = GetMaxParentDepth(branchHeight);
            var candidates = all
                .Where(task => !task.IsDeleted
                    && !excluded.Contains(task.Id)
                    && task.Depth <= maxDepth)
                .ToList();
            var candidateIds = new HashSet<int>(candidates.Select(task => task.Id));
            // Only candidates whose parent also passed the filter become children; the others are
            // treated as roots, so a task whose parent is deleted is listed at level 0.
            var children = candidates
                .Where(task => IsNestedIn(task, candidateIds))
                .ToLookup(task => task.ParentId);
            var result = new List<TaskParentOption> { CreateNoParentOption() };
            foreach (var task in Sort(candidates.Where(task => !IsNestedIn(task, candidateIds))))
            {
                AddBranch(result, task, children, new List<TaskPlannerTask>());
            }

            return result;
        }

        /// <summary>
        /// Appends an entry when no option has parentId, with the title falling back to "#" plus
        /// the id, level 0 and no ancestors. A null list, a null id or an id already present leaves
        /// the options unchanged.
        /// </summary>
        public static void AddMissingParent(
            List<TaskParentOption> options,
            int? parentId,
            string title,
            string projectColor,
            string contextText)
        {
            if (options == null || !parentId.HasValue
                || options.Any(option => option.Id == parentId.Value))
                return;

            var fallbackTitle = string.IsNullOrWhiteSpace(title)
                ? "#" + parentId.Value.ToString(CultureInfo.InvariantCulture)
                : title;
            options.Add(new TaskParentOption(
                parentId,
                fallbackTitle,
                0,
                projectColor,
                false,
                false,
                contextText,
                new int[0]));
        }

        private static bool IsNestedIn(TaskPlannerTask task, HashSet<int> candidateIds)
        {
            return task.ParentId.HasValue
                && candidateIds.Contains(task.ParentId.Value);
        }

        /// <summary>
        /// ancestors holds the path from the tree root, so its count becomes the entry's Level.
        /// Recursion stops once three ancestors are above, and each level gets a new list so
        /// sibling branches do not share it.
        /// </summary>
        private static void AddBranch(
            List<TaskParentOption> options,
            TaskPlannerTask task,
            ILookup<int?, TaskPlannerTask> children,
            List<TaskPlannerTask> ancestors)
        {
            options.Add(CreateOption(task, ancestors));
            if (ancestors.Count >= 3)
                return;

            var nextAncestors = ancestors.Concat(new[] { task }).ToList();
            foreach (var child in Sort(children[task.Id]))
                AddBranch(options, child, children, nextAncestors);
        }

        /// <summary>
        /// Orders projects first, then unfinished before done, then by title ignoring case in the
        /// current culture, and finally by Id so equal titles keep a fixed order.
        /// </summary>
        private static IEnumerable<TaskPlannerTask> Sort(IEnumerable<TaskPlannerTask> tasks)
        {
            return tasks.OrderBy(task => task.IsProject ? 0 : 1)
                .ThenBy(task => task.IsDone ? 1 : 0)
                .ThenBy(task => task.Title ?? "", StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(task => task.Id);
        }

        private static TaskParentOption CreateOption(
            TaskPlannerTask task,
            List<TaskPlannerTask> ancestors)
        {
            // Root entries have no ancestors in the list, so their context falls back to the
            // stored ParentTitle, which may name a parent that was filtered out.
            var branchContext = ancestors.Count > 0
                ? string.Join(PathSeparator, ancestors.Select(item => item.Title))
                : task.ParentTitle;
            return new TaskParentOption(
                task.Id,
                task.Title,
                ancestors.Count,
                GetProjectColor(task),
                task.IsProject,
                task.IsDone,
                branchContext,
                ancestors.Select(item => item.Id).ToList());
        }

        private static TaskParentOption CreateNoParentOption()
        {
            var text = TaskPlannerText.Get("Editor.NoParent", "No parent (top level)");
            // A null Id marks the top level; SearchParentOptions drops this entry whenever the
            // query is not blank.
            return new TaskParentOption(null, text, 0, null, false, false, "", new int[0]);
        }

        /// <summary>
        /// Keeps each matching option plus all of its ancestors, so a match with AncestorIds [5, 8]
        /// also keeps options 5 and 8. Source order is kept, and a blank query returns every
        /// option.
        /// </summary>
        public static List<TaskParentOption> SearchParentOptions(
            IEnumerable<TaskParentOption> options,
            string query)
        {
            var source = (options ?? Enumerable.Empty<TaskParentOption>()).ToList();
            var normalized = (query ?? "").Trim();
            if (normalized.Length == 0)
                return source;

            var kept = new HashSet<int>();
            foreach (var option in source.Where(item => IsMatch(item, normalized)))
            {
                // IsMatch returns true only for options with an Id, so Value always has one here.
                kept.Add(option.Id.Value);
                kept.UnionWith(option.AncestorIds);
            }

            return source.Where(option => option.Id.HasValue
                && kept.Contains(option.Id.Value))
                .ToList();
        }

        /// <summary>
        /// True when the trimmed query occurs anywhere in the title, ignoring case in the current
        /// culture; a null option, an option without an Id or a blank query never matches.
        /// </summary>
        public static bool IsMatch(TaskParentOption option, string query)
        {
            var normalized = (query ?? "").Trim();
            return option != null && option.Id.HasValue && normalized.Length > 0
                && (option.Title ?? "").IndexOf(
                    normalized,
                    StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    /// <summary>
    /// Level is the entry's position in the shown tree, and AncestorIds holds the path ids that
    /// SearchParentOptions uses to keep a match's path visible.
    /// </summary>
    internal sealed class TaskParentOption
    {
        /// <summary>
        /// A null title or context becomes empty, a negative level becomes 0 and a null ancestor
        /// list becomes empty, so readers of these properties need no null checks.
        /// </summary>
        public TaskParentOption(
            int? id,
            string title,
            int level,
            string projectColor,
            bool isProject,
            bool isDone,
            string contextText,
            IReadOnlyList<int> ancestorIds)
        {
            Id = id;
            Title = title ?? "";
            Level = Math.Max(0, level);
            ProjectColor = projectColor;
            IsProject = isProject;
            IsDone = isDone;
            ContextText = contextText ?? "";
            AncestorIds = ancestorIds ?? new int[0];
        }

        public int? Id { get; }
        public string Title { get; }
        public int Level { get; }
        public string ProjectColor { get; }
        public bool IsProject { get; }
        public bool IsDone { get; }
        public string ContextText { get; }
        public IReadOnlyList<int> AncestorIds { get; }
    }
}
