/*
 * Groups board tasks into lanes, one for each project that has tasks on the board plus one for
 * tasks with no project, and each lane holds its own copy of the board's columns. Build walks
 * every column's tasks, resolves each task's lane id with GetLaneId, creates the lane the first
 * time that id is seen, and puts the task in the lane column at the same index. GetPeopleByProject
 * and GetActivitiesByLane skip null and deleted tasks in the same way and use the same lane-id
 * rule to index assignees and activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    internal static class BoardLaneLayout
    {
        /// <summary>
        /// Lane id for tasks that have no project; it is the value a null ProjectId collapses to.
        /// </summary>
        public const int NoProjectLaneId = 0;

        public static List<BoardLane> Build(IReadOnlyList<BoardColumnLayout> columns,
            IEnumerable<TaskPlannerTask> allTasks)
        {
            // A null column list yields no lanes. Lane columns mirror this list by index, so
            // columnIndex addresses the same column in every lane.
            var columnList = (columns ?? new BoardColumnLayout[0]).ToList();
            var projects = GetProjects(allTasks);
            var lanes = new Dictionary<int, BoardLane>();

            for (int columnIndex = 0; columnIndex < columnList.Count; columnIndex++)
            {
                foreach (var task in columnList[columnIndex].Tasks)
                {
                    var lane = GetOrCreateLane(lanes, task, columnList, projects);
                    lane.Columns[columnIndex].Tasks.Add(task);
                }
            }

            // Project lanes come before the no-project lane because false sorts first. Open lanes
            // then come before done ones, then lanes sort by title ignoring case, and lane id
            // breaks ties.
            return lanes.Values
                .OrderBy(lane => lane.LaneId == NoProjectLaneId)
                .ThenBy(lane => lane.IsDone)
                .ThenBy(lane => lane.Title, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(lane => lane.LaneId)
                .ToList();
        }

        public static int GetLaneId(TaskPlannerTask task)
        {
            if (task == null)
                return NoProjectLaneId;
            // A project card is the key of its own lane, and a child task uses its ProjectId. A
            // null ProjectId gives 0, the no-project lane.
            return task.IsProject
                ? task.Id
                : task.ProjectId.GetValueOrDefault();
        }

        private static Dictionary<int, TaskPlannerTask> GetProjects(IEnumerable<TaskPlannerTask> allTasks)
        {
            var projects = new Dictionary<int, TaskPlannerTask>();
            // If two live projects share an id, the later one wins.
            foreach (var project in GetLiveTasks(allTasks).Where(task => task.IsProject))
                projects[project.Id] = project;
            return projects;
        }

        private static BoardLane GetOrCreateLane(Dictionary<int, BoardLane> lanes,
            TaskPlannerTask task,
            List<BoardColumnLayout> columns,
            Dictionary<int, TaskPlannerTask> projects)
        {
            int laneId = GetLaneId(task);
            BoardLane lane;
            if (lanes.TryGetValue(laneId, out lane))
                return lane;

            TaskPlannerTask project;
            // The project may be missing, for example when it is deleted. CreateLane then falls
            // back to the task's ProjectTitle and ProjectColor.
            projects.TryGetValue(laneId, out project);
            lane = CreateLane(laneId, project, task, columns);
            lanes[laneId] = lane;
            return lane;
        }

        private static BoardLane CreateLane(int laneId,
            TaskPlannerTask project,
            TaskPlannerTask task,
            List<BoardColumnLayout> columns)
        {
            bool hasProject = laneId != NoProjectLaneId;
            var lane = new BoardLane(
                laneId,
                project,
                columns.Select(column => new BoardColumnLayout(column.Column)))
            {
                // A null title becomes an empty string. The no-project lane gets an empty title
                // and a null colour.
                Title = project != null ? project.Title ?? "" : (hasProject ? task.ProjectTitle ?? "" : ""),
                Color = project != null ? project.Color : (hasProject ? task.ProjectColor : null),
                IsDone = project != null && project.IsDone
            };
            return lane;
        }

        public static Dictionary<int, List<int>> GetPeopleByProject(IEnumerable<TaskPlannerTask> allTasks)
        {
            var liveTasks = GetLiveTasks(allTasks).ToList();
            var people = new Dictionary<int, List<int>>();

            // Each live project starts its list with its own assignee, if it has one.
            foreach (var project in liveTasks.Where(task => task.IsProject))
                people[project.Id] = project.AssigneeUserId.HasValue
                    ? new List<int> { project.AssigneeUserId.Value }
                    : new List<int>();

            // Open, assigned child tasks are counted per project and user, and users are appended
            // in order of most tasks, then lowest id. For example, user 5 with three tasks and
            // user 2 with one task give [owner, 5, 2].
            foreach (var group in liveTasks
                .Where(task => !task.IsProject && task.ProjectId.HasValue &&
                    !task.IsDone && task.AssigneeUserId.HasValue)
                .GroupBy(task => new { ProjectId = task.ProjectId.Value, UserId = task.AssigneeUserId.Value })
                .OrderByDescending(group => group.Count())
                .ThenBy(group => group.Key.UserId))
            {
                List<int> userIds;
                // A project id with no live project card still gets an entry here.
                if (!people.TryGetValue(group.Key.ProjectId, out userIds))
                {
                    userIds = new List<int>();
                    people[group.Key.ProjectId] = userIds;
                }
                // Skips a user who is already listed, such as the project assignee who also holds
                // child tasks.
                if (!userIds.Contains(group.Key.UserId))
                    userIds.Add(group.Key.UserId);
            }
            return people;
        }

        private static IEnumerable<TaskPlannerTask> GetLiveTasks(IEnumerable<TaskPlannerTask> allTasks)
        {
            return (allTasks ?? Enumerable.Empty<TaskPlannerTask>()).Where(task =>
                task != null && !task.IsDeleted);
        }

        public static Dictionary<int, List<TaskPlannerActivity>> GetActivitiesByLane(
            IEnumerable<TaskPlannerTask> allTasks, IEnumerable<TaskPlannerActivity> activities)
        {
            var tasksById = new Dictionary<int, TaskPlannerTask>();
            foreach (var task in GetLiveTasks(allTasks))
                tasksById[task.Id] = task;

            var byLane = new Dictionary<int, List<TaskPlannerActivity>>();
            foreach (var activity in (activities ?? Enumerable.Empty<TaskPlannerActivity>()).Where(
                item => item != null))
            {
                int laneId = GetActivityLaneId(activity, tasksById);
                List<TaskPlannerActivity> list;
                if (!byLane.TryGetValue(laneId, out list))
                {
                    list = new List<TaskPlannerActivity>();
                    byLane[laneId] = list;
                }
                list.Add(activity);
            }
            return byLane;
        }

        private static int GetActivityLaneId(TaskPlannerActivity activity,
            Dictionary<int, TaskPlannerTask> tasksById)
        {
            TaskPlannerTask task;
            // A live task decides the lane. For a deleted or unknown task, the activity's own task
            // type and project id are used instead.
            if (tasksById.TryGetValue(activity.TaskId, out task))
                return GetLaneId(task);
            if (activity.TaskType == "project")
                return activity.TaskId;
            return activity.ProjectId.GetValueOrDefault();
        }
    }

    internal sealed class BoardLane
    {
        public BoardLane(int laneId, TaskPlannerTask project, IEnumerable<BoardColumnLayout> columns)
        {
            LaneId = laneId;
            Project = project;
            Columns = columns.ToList();
        }

        public int LaneId { get; }
        public TaskPlannerTask Project { get; }
        public string Title { get; set; } = "";
        public string Color { get; set; }
        public bool IsDone { get; set; }
        public List<BoardColumnLayout> Columns { get; }
        /// <summary>
        /// Leaves out the project's own card, whose id equals LaneId. For example, lane 7 holding
        /// project 7 and two child tasks counts 2.
        /// </summary>
        public int TaskCount => Columns.Sum(column => column.Tasks.Count(task => !task.IsProject || task.Id != LaneId));
    }
}
