/*
 * Turns task planner API objects, read as string-keyed dictionaries, into task, task detail, page
 * and move-result models, and builds the outgoing values for editing and listing tasks. Each
 * FromDictionary reads keys through JsonObjectReader and TaskPlannerJson. Nested items are parsed
 * by passing another FromDictionary to TaskPlannerJson.GetList. TaskPlannerTaskInput routes every
 * property assignment through the inherited Mark. CreateChanges then compares the listed fields
 * against a snapshot of the loaded task and keeps only those that differ. TaskPlannerTaskQuery
 * turns list filters into query parameters and leaves out every filter that has no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>
    /// Task from the task planner API.
    /// </summary>
    internal sealed class TaskPlannerTask
    {
        /// <summary>
        /// Depth counts from 0, so three levels are depths 0, 1 and 2. This matches
        /// CanHaveSubtasks, which allows children only below depth 2.
        /// </summary>
        public const int MaxLevels = 3;

        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public string Type { get; set; }
        public int? ParentId { get; set; }
        public string ParentTitle { get; set; }
        public string ParentColor { get; set; }
        public int? ProjectId { get; set; }
        public string ProjectTitle { get; set; }
        public string ProjectColor { get; set; }
        /// <summary>
        /// Nesting level, 0 for a top-level item. It is read from the API's depth key or derived in
        /// SetProject.
        /// </summary>
        public int Depth { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Priority { get; set; }
        public string Color { get; set; }
        public int? ColumnId { get; set; }
        /// <summary>
        /// Sort key in the backlog, read as a long. Move results report new values as (Id,
        /// Position) pairs.
        /// </summary>
        public long Position { get; set; }
        public int? AssigneeUserId { get; set; }
        public int? CreatedByUserId { get; set; }
        public int? UpdatedByUserId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Timed start as a moment, kept apart from the date-only StartDate.
        /// </summary>
        public DateTimeOffset? StartsAt { get; set; }
        public int? DurationMinutes { get; set; }
        public DateTimeOffset? CompletedAt { get; set; }
        public bool IsDone { get; set; }
        public int LoggedMinutes { get; set; }
        /// <summary>
        /// Both lists start empty on a new instance. FromDictionary replaces them with whatever the
        /// readers return.
        /// </summary>
        public List<int> RunningUserIds { get; set; } = new List<int>();
        public List<TaskPlannerWorkPeriod> WorkPeriods { get; set; } = new List<TaskPlannerWorkPeriod>();
        public int SubtaskCount { get; set; }
        public int SubtaskDoneCount { get; set; }
        public bool CanEdit { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public DateTimeOffset? DeletedAt { get; set; }

        /// <summary>
        /// True for either kind of schedule, a date-only StartDate or a timed StartsAt.
        /// </summary>
        public bool IsScheduled => StartDate != null || StartsAt != null;
        /// <summary>
        /// Type is compared exactly, so only the lowercase value "project" counts.
        /// </summary>
        public bool IsProject => Type == "project";
        /// <summary>
        /// Only DeletedAt decides this. IsDone and CompletedAt play no part.
        /// </summary>
        public bool IsDeleted => DeletedAt != null;
        /// <summary>
        /// Children are allowed at depths 0 and 1 only, so an item at depth 2 is a leaf.
        /// </summary>
        public bool CanHaveSubtasks => Depth < 2;

        public static TaskPlannerTask FromDictionary(Dictionary<string, object> data)
        {
            // When HasValue reports no id, callers get null instead of a task with Id 0. List and
            // detail parsing rely on that null to treat an object as absent.
            if (!JsonObjectReader.HasValue(data, "id"))
            {
                return null;
            }

            var task = new TaskPlannerTask();
            SetIdentity(task, data);
            // Runs after SetIdentity because its fallback reads Id, Type, Title, Color and the
            // parent fields set there.
            SetProject(task, data);
            SetSchedule(task, data);
            SetProgress(task, data);
            return task;
        }

        private static void SetProject(TaskPlannerTask task, Dictionary<string, object> data)
        {
            // The API's own project fields win whenever either project_id or depth is present. All
            // four values are then read as given, even if only one of the two keys was sent.
            if (data.ContainsKey("project_id") || data.ContainsKey("depth"))
            {
                task.ProjectId = JsonObjectReader.GetNullableInt(data, "project_id");
                task.ProjectTitle = TaskPlannerJson.GetNullableString(data, "project_title");
                task.ProjectColor = TaskPlannerJson.GetNullableString(data, "project_color");
                task.Depth = JsonObjectReader.GetInt(data, "depth");
                return;
            }
            // Fallback when neither key is sent: a project is its own project, and any other item
            // takes its parent as the project. Example: a project with Id 7 and no parent gets
            // ProjectId 7 and Depth 0. A task with ParentId 7 and ParentTitle "Launch" gets
            // ProjectId 7, ProjectTitle "Launch" and Depth 1.
            task.ProjectId = task.IsProject ? task.Id : task.ParentId;
            task.ProjectTitle = task.IsProject ? task.Title : task.ParentTitle;
            task.ProjectColor = task.IsProject ? task.Color : task.ParentColor;
            // Only depths 0 and 1 can come from this fallback. Depth 2 needs the depth key from
            // the API.
            task.Depth = task.ParentId != null ? 1 : 0;
        }

        /// <summary>
        /// Title, type and priority use GetString. Description, color and the parent labels use
        /// TaskPlannerJson.GetNullableString, so those can be left null.
        /// </summary>
        private static void SetIdentity(TaskPlannerTask task, Dictionary<string, object> data)
        {
            task.Id = JsonObjectReader.GetInt(data, "id");
            task.BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id");
            task.Type = JsonObjectReader.GetString(data, "type");
            task.ParentId = JsonObjectReader.GetNullableInt(data, "parent_id");
            task.ParentTitle = TaskPlannerJson.GetNullableString(data, "parent_title");
            task.ParentColor = TaskPlannerJson.GetNullableString(data, "parent_color");
            task.Title = JsonObjectReader.GetString(data, "title");
            task.Description = TaskPlannerJson.GetNullableString(data, "description");
            task.Priority = JsonObjectReader.GetString(data, "priority");
            task.Color = TaskPlannerJson.GetNullableString(data, "color");
            task.ColumnId = JsonObjectReader.GetNullableInt(data, "column_id");
            // Position is read as a long through TaskPlannerJson, unlike the int ids around it.
            task.Position = TaskPlannerJson.GetLong(data, "position");
            task.AssigneeUserId = JsonObjectReader.GetNullableInt(data, "assignee_user_id");
            task.CreatedByUserId = JsonObjectReader.GetNullableInt(data, "created_by_user_id");
            task.UpdatedByUserId = JsonObjectReader.GetNullableInt(data, "updated_by_user_id");
            task.CanEdit = JsonObjectReader.GetBool(data, "can_edit");
        }

        /// <summary>
        /// Date-only values (start_date, end_date) go through GetDate into DateTime. Timestamps go
        /// through GetMoment into DateTimeOffset.
        /// </summary>
        private static void SetSchedule(TaskPlannerTask task, Dictionary<string, object> data)
        {
            task.StartDate = TaskPlannerJson.GetDate(data, "start_date");
            task.EndDate = TaskPlannerJson.GetDate(data, "end_date");
            task.StartsAt = TaskPlannerJson.GetMoment(data, "starts_at");
            task.DurationMinutes = JsonObjectReader.GetNullableInt(data, "duration_minutes");
            task.CreatedAt = TaskPlannerJson.GetMoment(data, "created_at");
            task.UpdatedAt = TaskPlannerJson.GetMoment(data, "updated_at");
            task.DeletedAt = TaskPlannerJson.GetMoment(data, "deleted_at");
        }

        /// <summary>
        /// subtask_count and subtask_done_count are taken as sent by the API, not counted from any
        /// loaded subtasks.
        /// </summary>
        private static void SetProgress(TaskPlannerTask task, Dictionary<string, object> data)
        {
            task.CompletedAt = TaskPlannerJson.GetMoment(data, "completed_at");
            task.IsDone = JsonObjectReader.GetBool(data, "is_done");
            task.LoggedMinutes = JsonObjectReader.GetInt(data, "logged_minutes");
            task.RunningUserIds = JsonObjectReader.GetIntList(data, "running_user_ids");
            task.SubtaskCount = JsonObjectReader.GetInt(data, "subtask_count");
            task.SubtaskDoneCount = JsonObjectReader.GetInt(data, "subtask_done_count");
            // Each entry goes through TaskPlannerWorkPeriod.FromDictionary, which returns null for
            // an entry it rejects.
            task.WorkPeriods = TaskPlannerJson.GetList(
                data,
                "work_periods",
                TaskPlannerWorkPeriod.FromDictionary
            );
        }
    }

    /// <summary>
    /// Running period for one user on a task.
    /// </summary>
    internal sealed class TaskPlannerWorkPeriod
    {
        public int UserId { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset EndedAt { get; set; }

        /// <summary>
        /// Returns null when either time is missing or the period has no positive length. Example:
        /// started 10:00 and ended 10:00 is rejected, while ended 10:30 gives a 30-minute period.
        /// </summary>
        public static TaskPlannerWorkPeriod FromDictionary(
            Dictionary<string, object> data
        )
        {
            var startedAt = TaskPlannerJson.GetMoment(data, "started_at");
            var endedAt = TaskPlannerJson.GetMoment(data, "ended_at");
            if (startedAt == null || endedAt == null || endedAt <= startedAt)
            {
                return null;
            }

            return new TaskPlannerWorkPeriod
            {
                UserId = JsonObjectReader.GetInt(data, "user_id"),
                StartedAt = startedAt.Value,
                EndedAt = endedAt.Value
            };
        }
    }

    /// <summary>
    /// Task plus its parent and the logged time of the current user.
    /// </summary>
    internal sealed class TaskPlannerTaskDetails
    {
        public TaskPlannerTask Task { get; set; }
        public TaskPlannerTask Parent { get; set; }
        public List<TaskPlannerTask> Subtasks { get; set; } = new List<TaskPlannerTask>();
        /// <summary>
        /// Minutes logged by the current user only, read from my_logged_minutes.
        /// </summary>
        public int MyLoggedMinutes { get; set; }

        /// <summary>
        /// Returns null when the task object yields no task. Parent is null whenever
        /// TaskPlannerTask.FromDictionary rejects the parent object, for example one without an id.
        /// </summary>
        public static TaskPlannerTaskDetails FromDictionary(Dictionary<string, object> data)
        {
            var task = TaskPlannerTask.FromDictionary(
                JsonObjectReader.GetObject(data, "task")
            );
            if (task == null)
            {
                return null;
            }
            return new TaskPlannerTaskDetails
            {
                Task = task,
                Parent = TaskPlannerTask.FromDictionary(
                    JsonObjectReader.GetObject(data, "parent")
                ),
                Subtasks = TaskPlannerJson.GetList(
                    data,
                    "subtasks",
                    TaskPlannerTask.FromDictionary
                ),
                MyLoggedMinutes = JsonObjectReader.GetInt(data, "my_logged_minutes")
            };
        }
    }

    /// <summary>
    /// One page of tasks with totals.
    /// </summary>
    internal sealed class TaskPlannerTaskList
    {
        public List<TaskPlannerTask> Tasks { get; set; } = new List<TaskPlannerTask>();
        /// <summary>
        /// Count is the number reported for this page and Total the number across all pages. Both
        /// are taken from the API rather than counted from Tasks.
        /// </summary>
        public int Count { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// Server clock sent with the page, read as a moment.
        /// </summary>
        public DateTimeOffset? ServerTime { get; set; }

        public static TaskPlannerTaskList FromDictionary(Dictionary<string, object> data)
        {
            return new TaskPlannerTaskList
            {
                Tasks = TaskPlannerJson.GetList(data, "tasks", TaskPlannerTask.FromDictionary),
                Count = JsonObjectReader.GetInt(data, "count"),
                Total = JsonObjectReader.GetInt(data, "total"),
                ServerTime = TaskPlannerJson.GetMoment(data, "server_time")
            };
        }
    }

    /// <summary>
    /// Result of moving a task in the backlog.
    /// </summary>
    internal sealed class TaskPlannerMoveResult
    {
        public TaskPlannerTask Task { get; set; }
        /// <summary>
        /// Tasks whose positions changed, as (Id, Position) pairs read from the reordered array.
        /// </summary>
        public List<(int Id, long Position)> Reordered { get; set; } = new List<(int, long)>();
        public List<TaskPlannerTask> MovedSubtasks { get; set; } = new List<TaskPlannerTask>();

        public static TaskPlannerMoveResult FromDictionary(Dictionary<string, object> data)
        {
            // Task is left null when the task object has no id. MovedSubtasks uses the same
            // per-item parser.
            var result = new TaskPlannerMoveResult
            {
                Task = TaskPlannerTask.FromDictionary(
                    JsonObjectReader.GetObject(data, "task")
                ),
                MovedSubtasks = TaskPlannerJson.GetList(
                    data,
                    "moved_subtasks",
                    TaskPlannerTask.FromDictionary
                )
            };
            foreach (var value in JsonObjectReader.GetObjectList(data, "reordered"))
            {
                // Pairs are added in the order the API lists them.
                result.Reordered.Add((
                    JsonObjectReader.GetInt(value, "id"),
                    TaskPlannerJson.GetLong(value, "position")
                ));
            }
            return result;
        }
    }

    /// <summary>
    /// User input for creating or updating a task.
    /// </summary>
    internal sealed class TaskPlannerTaskInput : TaskPlannerInput
    {
        /// <summary>
        /// Each constant is both the API key and the name a setter passes to Mark. GetFieldValue
        /// and CopyField switch on the same names.
        /// </summary>
        public const string FieldType = "type";
        public const string FieldParentId = "parent_id";
        public const string FieldTitle = "title";
        public const string FieldDescription = "description";
        public const string FieldPriority = "priority";
        public const string FieldColor = "color";
        public const string FieldColumnId = "column_id";
        public const string FieldAssigneeUserId = "assignee_user_id";
        public const string FieldStartDate = "start_date";
        public const string FieldEndDate = "end_date";
        public const string FieldStartsAt = "starts_at";
        public const string FieldDurationMinutes = "duration_minutes";

        private string type;
        public string Type
        {
            get { return type; }
            // Every setter stores what Mark returns for the value and its field name, so Mark sees
            // each assignment, including null ones.
            set { type = Mark(value, FieldType); }
        }
        private int? parentId;
        public int? ParentId
        {
            get { return parentId; }
            set { parentId = Mark(value, FieldParentId); }
        }
        private string title;
        public string Title
        {
            get { return title; }
            set { title = Mark(value, FieldTitle); }
        }
        private string description;
        public string Description
        {
            get { return description; }
            set { description = Mark(value, FieldDescription); }
        }
        private string priority;
        public string Priority
        {
            get { return priority; }
            set { priority = Mark(value, FieldPriority); }
        }
        private string color;
        public string Color
        {
            get { return color; }
            set { color = Mark(value, FieldColor); }
        }
        private int? columnId;
        public int? ColumnId
        {
            get { return columnId; }
            set { columnId = Mark(value, FieldColumnId); }
        }
        private int? assigneeUserId;
        public int? AssigneeUserId
        {
            get { return assigneeUserId; }
            set { assigneeUserId = Mark(value, FieldAssigneeUserId); }
        }
        private DateTime? startDate;
        public DateTime? StartDate
        {
            get { return startDate; }
            set { startDate = Mark(value, FieldStartDate); }
        }
        private DateTime? endDate;
        public DateTime? EndDate
        {
            get { return endDate; }
            set { endDate = Mark(value, FieldEndDate); }
        }
        private DateTimeOffset? startsAt;
        public DateTimeOffset? StartsAt
        {
            get { return startsAt; }
            set { startsAt = Mark(value, FieldStartsAt); }
        }
        private int? durationMinutes;
        public int? DurationMinutes
        {
            get { return durationMinutes; }
            set { durationMinutes = Mark(value, FieldDurationMinutes); }
        }

        /// <summary>
        /// Gives the value to send or compare for a field. Title is trimmed, a blank description
        /// becomes null, dates and times are formatted as text by TaskPlannerJson, and unknown
        /// names give null.
        /// </summary>
        protected override object GetFieldValue(string field)
        {
            switch (field)
            {
                case FieldType:
                    return Type;
                case FieldParentId:
                    return ParentId;
                case FieldTitle:
                    // Example: " Plan " gives "Plan", so surrounding spaces never count as a
                    // change.
                    return Title == null ? null : Title.Trim();
                case FieldDescription:
                    // A whitespace-only description yields null, so "   " and no description
                    // compare equal in CreateChanges.
                    return string.IsNullOrWhiteSpace(Description) ? null : Description;
                case FieldPriority:
                    return Priority;
                case FieldColor:
                    return Color;
                case FieldColumnId:
                    return ColumnId;
                case FieldAssigneeUserId:
                    return AssigneeUserId;
                case FieldStartDate:
                    return TaskPlannerJson.FormatNullableDate(StartDate);
                case FieldEndDate:
                    return TaskPlannerJson.FormatNullableDate(EndDate);
                case FieldStartsAt:
                    return TaskPlannerJson.FormatNullableMoment(StartsAt);
                case FieldDurationMinutes:
                    return DurationMinutes;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates values that changed or must be sent again to fix data.
        /// </summary>
        public static TaskPlannerTaskInput CreateChanges(
            TaskPlannerTask original,
            TaskPlannerTaskInput edited
        )
        {
            // edited is required. With no original, edited is returned as it is, with all its set
            // fields.
            if (edited == null)
            {
                throw new ArgumentNullException("edited");
            }
            if (original == null)
            {
                return edited;
            }

            // The snapshot turns the loaded task into an input, so both sides pass through the
            // same GetFieldValue trimming and formatting.
            var snapshot = CreateSnapshot(original);
            var changes = new TaskPlannerTaskInput();
            // Only names in edited.Fields are visited, and column_id is skipped. The snapshot
            // never sets ColumnId and CopyField has no case for it, so a column change never
            // appears in the result.
            foreach (var field in edited.Fields.Where(item => item != FieldColumnId))
            {
                if (!AreEqual(snapshot.GetFieldValue(field), edited.GetFieldValue(field)))
                {
                    // Copying through the setter passes the value through Mark on changes as well.
                    changes.CopyField(edited, field);
                }
            }
            return changes;
        }

        private static TaskPlannerTaskInput CreateSnapshot(TaskPlannerTask task)
        {
            return new TaskPlannerTaskInput
            {
                Type = task.Type,
                ParentId = task.ParentId,
                Title = task.Title,
                Description = task.Description,
                Priority = task.Priority,
                Color = task.Color,
                AssigneeUserId = task.AssigneeUserId,
                StartDate = task.StartDate,
                EndDate = task.EndDate,
                StartsAt = task.StartsAt,
                DurationMinutes = task.DurationMinutes
            };
        }

        /// <summary>
        /// Compares values as invariant-culture strings with null read as empty, so null and an
        /// empty string count as equal. Example: original title "Plan" against edited " Plan "
        /// gives "Plan" on both sides, so title is not copied.
        /// </summary>
        private static bool AreEqual(object first, object second)
        {
            var left = Convert.ToString(
                first,
                System.Globalization.CultureInfo.InvariantCulture
            )
                ?? "";
            var right = Convert.ToString(
                second,
                System.Globalization.CultureInfo.InvariantCulture
            )
                ?? "";
            return string.Equals(left, right, StringComparison.Ordinal);
        }

        /// <summary>
        /// Copies one field from source through its setter. Names without a case, column_id among
        /// them, are ignored.
        /// </summary>
        private void CopyField(TaskPlannerTaskInput source, string field)
        {
            switch (field)
            {
                case FieldType:
                    Type = source.Type;
                    break;
                case FieldParentId:
                    ParentId = source.ParentId;
                    break;
                case FieldTitle:
                    Title = source.Title;
                    break;
                case FieldDescription:
                    Description = source.Description;
                    break;
                case FieldPriority:
                    Priority = source.Priority;
                    break;
                case FieldColor:
                    Color = source.Color;
                    break;
                case FieldAssigneeUserId:
                    AssigneeUserId = source.AssigneeUserId;
                    break;
                case FieldStartDate:
                    StartDate = source.StartDate;
                    break;
                case FieldEndDate:
                    EndDate = source.EndDate;
                    break;
                case FieldStartsAt:
                    StartsAt = source.StartsAt;
                    break;
                case FieldDurationMinutes:
                    DurationMinutes = source.DurationMinutes;
                    break;
            }
        }
    }

    /// <summary>
    /// Filters for listing tasks.
    /// </summary>
    internal sealed class TaskPlannerTaskQuery
    {
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public bool IncludeWorked { get; set; }
        public int? AssigneeUserId { get; set; }
        public bool IsUnassignedOnly { get; set; }
        public int? ProjectId { get; set; }
        public int? ColumnId { get; set; }
        public string Type { get; set; }
        public bool? IncludeDone { get; set; }
        public DateTime? DoneSince { get; set; }
        public DateTimeOffset? UpdatedSince { get; set; }
        public IReadOnlyList<int> Ids { get; set; }
        public string Search { get; set; }
        public int? Limit { get; set; }
        public int? Offset { get; set; }

        /// <summary>
        /// Builds name/value pairs in a fixed order. Add drops every null value, so unset filters
        /// are omitted.
        /// </summary>
        public List<KeyValuePair<string, string>> GetParameters()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            Add(parameters, "from", From == null ? null : TaskPlannerJson.FormatDate(From.Value));
            Add(parameters, "to", To == null ? null : TaskPlannerJson.FormatDate(To.Value));
            // include_worked is sent only as "1"; false leaves the key out rather than sending
            // "0".
            Add(parameters, "include_worked", IncludeWorked ? "1" : null);
            // IsUnassignedOnly takes precedence and sends "none", ignoring AssigneeUserId.
            Add(parameters, "assignee_user_id", IsUnassignedOnly ? "none" : ToText(AssigneeUserId));
            Add(parameters, "project_id", ToText(ProjectId));
            Add(parameters, "column_id", ToText(ColumnId));
            Add(parameters, "type", Type);
            // Three states: null omits the key, true sends "1" and false sends "0".
            Add(
                parameters,
                "include_done",
                IncludeDone == null ? null : (IncludeDone.Value ? "1" : "0")
            );
            Add(
                parameters,
                "done_since",
                DoneSince == null ? null : TaskPlannerJson.FormatDate(DoneSince.Value)
            );
            Add(
                parameters,
                "updated_since",
                UpdatedSince == null
                    ? null
                    : TaskPlannerJson.FormatMoment(UpdatedSince.Value)
            );
            // Ids are joined as invariant text, so [3, 14] gives "3,14". A null or empty list
            // omits the key.
            Add(
                parameters,
                "ids",
                Ids == null || Ids.Count == 0
                    ? null
                    : string.Join(
                        ",",
                        Ids.Select(id => ToText(id)).ToArray()
                    )
            );
            // Search is trimmed, and a blank search leaves q out.
            Add(
                parameters,
                "q",
                string.IsNullOrWhiteSpace(Search) ? null : Search.Trim()
            );
            Add(parameters, "limit", ToText(Limit));
            Add(parameters, "offset", ToText(Offset));
            return parameters;
        }

        private static void Add(
            List<KeyValuePair<string, string>> parameters,
            string name,
            string value
        )
        {
            if (value != null)
            {
                parameters.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        /// <summary>
        /// Invariant culture keeps the digits plain whatever the machine culture is.
        /// </summary>
        private static string ToText(int? value)
        {
            return value == null
                ? null
                : value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Values used when opening the new task window.
    /// </summary>
    internal sealed class TaskEditorDefaults
    {
        /// <summary>
        /// A new item gets the "task" type unless the caller sets another.
        /// </summary>
        public string Type { get; set; } = "task";
        public int? ParentId { get; set; }
        public int? ColumnId { get; set; }
        public int? AssigneeUserId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTimeOffset? StartsAt { get; set; }
        public int? DurationMinutes { get; set; }
    }
}
