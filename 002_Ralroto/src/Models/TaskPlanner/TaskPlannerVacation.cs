/*
 * Defines typed views of several planner payloads: vacations and the input used to save one,
 * history entries with the query and page that fetch them, and the monthly and per-project time
 * reports with their row types. Each read model has a static FromDictionary that pulls fields from
 * a parsed JSON dictionary by snake_case key, and most item types return null when their
 * identifying key is missing. Report and page types build their lists through
 * TaskPlannerJson.GetList, passing the matching row parser. In the other direction, the input and
 * query types turn their values into request fields or query-string pairs, formatting dates and
 * numbers in fixed formats.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>
    /// Vacation read model whose start and end are whole days; Contains treats the range as
    /// inclusive at both ends.
    /// </summary>
    internal sealed class TaskPlannerVacation
    {
        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public int UserId { get; set; }
        public string Kind { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Note { get; set; }
        public int? CreatedByUserId { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }

        /// <summary>
        /// Compares only the date parts, so the time of day on either side is ignored. For a
        /// vacation from the 10th to the 12th, a value on the 12th at 23:59 is inside and one on
        /// the 13th at 00:00 is not. If EndDate is before StartDate, no date matches.
        /// </summary>
        public bool Contains(DateTime date)
        {
            return date.Date >= StartDate.Date && date.Date <= EndDate.Date;
        }

        /// <summary>
        /// Start_date is parsed before the id check because both are required: a payload missing
        /// either yields null. When end_date gives no date, the vacation ends on its start date and
        /// becomes a single-day vacation.
        /// </summary>
        public static TaskPlannerVacation FromDictionary(
            Dictionary<string, object> data)
        {
            var startDate = TaskPlannerJson.GetDate(data, "start_date");
            if (!JsonObjectReader.HasValue(data, "id") || !startDate.HasValue)
            {
                return null;
            }

            return new TaskPlannerVacation
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id"),
                UserId = JsonObjectReader.GetInt(data, "user_id"),
                Kind = JsonObjectReader.GetString(data, "kind"),
                StartDate = startDate.Value,
                EndDate = TaskPlannerJson.GetDate(data, "end_date") ?? startDate.Value,
                Note = TaskPlannerJson.GetNullableString(data, "note"),
                CreatedByUserId = JsonObjectReader.GetNullableInt(data, "created_by_user_id"),
                CreatedAt = TaskPlannerJson.GetMoment(data, "created_at"),
                UpdatedAt = TaskPlannerJson.GetMoment(data, "updated_at")
            };
        }
    }

    /// <summary>
    /// Request body for saving a vacation. Each setter passes its value through Mark together with
    /// the field's wire name and stores what Mark returns. GetFieldValue maps those wire names back
    /// to the values that are sent.
    /// </summary>
    internal sealed class TaskPlannerVacationInput : TaskPlannerInput
    {
        /// <summary>
        /// These constants are both the keys written into the request and the names given to Mark,
        /// so a setter and its case in GetFieldValue must use the same constant.
        /// </summary>
        public const string FieldUserId = "user_id";
        public const string FieldKind = "kind";
        public const string FieldStartDate = "start_date";
        public const string FieldEndDate = "end_date";
        public const string FieldNote = "note";

        private int? userId;
        private string kind;
        private DateTime startDate;
        private DateTime endDate;
        private string note;

        public int? UserId
        {
            get { return userId; }
            set { userId = Mark(value, FieldUserId); }
        }

        public string Kind
        {
            get { return kind; }
            set { kind = Mark(value, FieldKind); }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = Mark(value, FieldStartDate); }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = Mark(value, FieldEndDate); }
        }

        public string Note
        {
            get { return note; }
            set { note = Mark(value, FieldNote); }
        }

        /// <summary>
        /// Converts one field to its wire form. Both dates are formatted by
        /// TaskPlannerJson.FormatDate. The note is trimmed, so "  off sick " becomes "off sick",
        /// and a blank or whitespace-only note becomes null. An unknown field name yields null
        /// rather than throwing.
        /// </summary>
        protected override object GetFieldValue(string field)
        {
            switch (field)
            {
                case FieldUserId:
                    return UserId;
                case FieldKind:
                    return Kind;
                case FieldStartDate:
                    return TaskPlannerJson.FormatDate(StartDate);
                case FieldEndDate:
                    return TaskPlannerJson.FormatDate(EndDate);
                case FieldNote:
                    return string.IsNullOrWhiteSpace(Note) ? null : Note.Trim();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// History entry read model; FromDictionary returns null when "id" is missing.
    /// </summary>
    internal sealed class TaskPlannerHistoryEntry
    {
        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public int? ActorUserId { get; set; }
        public string ActorName { get; set; }
        public int? SubjectUserId { get; set; }
        public string EntityType { get; set; }
        public int? EntityId { get; set; }
        public string Action { get; set; }
        public string EntityTitle { get; set; }
        public Dictionary<string, object[]> Changes { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }

        public static TaskPlannerHistoryEntry FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "id"))
            {
                return null;
            }

            return new TaskPlannerHistoryEntry
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id"),
                ActorUserId = JsonObjectReader.GetNullableInt(data, "actor_user_id"),
                ActorName = TaskPlannerJson.GetNullableString(data, "actor_name"),
                SubjectUserId = JsonObjectReader.GetNullableInt(data, "subject_user_id"),
                EntityType = JsonObjectReader.GetString(data, "entity_type"),
                EntityId = JsonObjectReader.GetNullableInt(data, "entity_id"),
                Action = JsonObjectReader.GetString(data, "action"),
                EntityTitle = TaskPlannerJson.GetNullableString(data, "entity_title"),
                Changes = ParseChanges(data),
                CreatedAt = TaskPlannerJson.GetMoment(data, "created_at")
            };
        }

        /// <summary>
        /// Keeps only values that are object arrays of exactly two elements; any other shape, such
        /// as a single value or a three-element array, is dropped without error. Keys use ordinal
        /// comparison, so "Title" and "title" stay separate entries. Returning null for an absent
        /// key keeps "no changes value" apart from "changes present but none usable", which yields
        /// an empty dictionary.
        /// </summary>
        private static Dictionary<string, object[]> ParseChanges(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "changes"))
            {
                return null;
            }

            var result = new Dictionary<string, object[]>(StringComparer.Ordinal);
            foreach (var pair in JsonObjectReader.GetObject(data, "changes"))
            {
                var pairValue = pair.Value as object[];
                if (pairValue != null && pairValue.Length == 2)
                {
                    result[pair.Key] = pairValue;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// One page of history entries. FromDictionary always returns a page, never null. The empty
    /// list set as the initial value of Entries is replaced by whatever GetList returns.
    /// </summary>
    internal sealed class TaskPlannerHistoryPage
    {
        public List<TaskPlannerHistoryEntry> Entries { get; set; }
            = new List<TaskPlannerHistoryEntry>();
        public int? NextBeforeId { get; set; }

        public static TaskPlannerHistoryPage FromDictionary(
            Dictionary<string, object> data)
        {
            return new TaskPlannerHistoryPage
            {
                Entries = TaskPlannerJson.GetList(data, "entries",
                    TaskPlannerHistoryEntry.FromDictionary),
                NextBeforeId = JsonObjectReader.GetNullableInt(data, "next_before_id")
            };
        }
    }

    /// <summary>
    /// Filter for a history request in which every property is optional.
    /// </summary>
    internal sealed class TaskPlannerHistoryQuery
    {
        public string EntityType { get; set; }
        public int? EntityId { get; set; }
        public int? ActorUserId { get; set; }
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }
        public int? BeforeId { get; set; }
        public int? Limit { get; set; }

        /// <summary>
        /// Builds query-string pairs in a fixed order and adds only those that have a value. A null
        /// property or a blank EntityType is left out entirely instead of being sent empty. For
        /// example, EntityId 42 and Limit 50 with everything else null give [("entity_id","42"),
        /// ("limit","50")]. The two moments go through TaskPlannerJson.FormatMoment.
        /// </summary>
        public List<KeyValuePair<string, string>> GetParameters()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            Add(parameters, "entity_type",
                string.IsNullOrWhiteSpace(EntityType) ? null : EntityType);
            Add(parameters, "entity_id", ToText(EntityId));
            Add(parameters, "actor_user_id", ToText(ActorUserId));
            Add(parameters, "from", From.HasValue
                ? TaskPlannerJson.FormatMoment(From.Value) : null);
            Add(parameters, "to", To.HasValue
                ? TaskPlannerJson.FormatMoment(To.Value) : null);
            Add(parameters, "before_id", ToText(BeforeId));
            Add(parameters, "limit", ToText(Limit));
            return parameters;
        }

        private static void Add(List<KeyValuePair<string, string>> parameters,
            string name, string value)
        {
            if (value != null)
            {
                parameters.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        /// <summary>
        /// Formats with the invariant culture so the digits never pick up locale-specific
        /// characters. Null stays null, so Add drops the parameter.
        /// </summary>
        private static string ToText(int? value)
        {
            return value.HasValue
                ? value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : null;
        }
    }

    /// <summary>
    /// Aggregate minute counts and a completed-task count. FromDictionary reads these five keys
    /// from whatever dictionary it is given. This lets the monthly report pass its nested "totals"
    /// object while the member and project reports pass their own flat dictionaries.
    /// </summary>
    internal sealed class TaskPlannerReportTotals
    {
        public int LoggedMinutes { get; set; }
        public int RegularMinutes { get; set; }
        public int OvertimeMinutes { get; set; }
        public int RunningMinutes { get; set; }
        public int CompletedTaskCount { get; set; }

        public static TaskPlannerReportTotals FromDictionary(
            Dictionary<string, object> data)
        {
            return new TaskPlannerReportTotals
            {
                LoggedMinutes = JsonObjectReader.GetInt(data, "logged_minutes"),
                RegularMinutes = JsonObjectReader.GetInt(data, "regular_minutes"),
                OvertimeMinutes = JsonObjectReader.GetInt(data, "overtime_minutes"),
                RunningMinutes = JsonObjectReader.GetInt(data, "running_minutes"),
                CompletedTaskCount = JsonObjectReader.GetInt(data, "completed_task_count")
            };
        }
    }

    /// <summary>
    /// Monthly report whose FromDictionary always returns an object. Totals come from the nested
    /// "totals" object and Members from "members", with each member parsed by
    /// TaskPlannerMemberReport.FromDictionary.
    /// </summary>
    internal sealed class TaskPlannerMonthlyReport
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public DateTimeOffset? ServerTime { get; set; }
        public TaskPlannerReportTotals Totals { get; set; }
            = new TaskPlannerReportTotals();
        public List<TaskPlannerMemberReport> Members { get; set; }
            = new List<TaskPlannerMemberReport>();

        public static TaskPlannerMonthlyReport FromDictionary(
            Dictionary<string, object> data)
        {
            return new TaskPlannerMonthlyReport
            {
                FromDate = TaskPlannerJson.GetDate(data, "from_date"),
                ToDate = TaskPlannerJson.GetDate(data, "to_date"),
                ServerTime = TaskPlannerJson.GetMoment(data, "server_time"),
                Totals = TaskPlannerReportTotals.FromDictionary(
                    JsonObjectReader.GetObject(data, "totals")),
                Members = TaskPlannerJson.GetList(data, "members",
                    TaskPlannerMemberReport.FromDictionary)
            };
        }
    }

    internal sealed class TaskPlannerMemberReport
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public TaskPlannerReportTotals Totals { get; set; }
            = new TaskPlannerReportTotals();
        public List<TaskPlannerCompletedTaskRow> CompletedTasks { get; set; }
            = new List<TaskPlannerCompletedTaskRow>();
        public List<TaskPlannerProjectHoursRow> Projects { get; set; }
            = new List<TaskPlannerProjectHoursRow>();
        public List<TaskPlannerWorkedTaskRow> WorkedTasks { get; set; }
            = new List<TaskPlannerWorkedTaskRow>();

        /// <summary>
        /// Returns null without "user_id". Totals are read from the member's own dictionary, not
        /// from a nested object, so the minute counts sit next to user_id and name in the payload.
        /// The worked-task list comes from the key "tasks", even though the property is named
        /// WorkedTasks.
        /// </summary>
        public static TaskPlannerMemberReport FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "user_id"))
            {
                return null;
            }

            return new TaskPlannerMemberReport
            {
                UserId = JsonObjectReader.GetInt(data, "user_id"),
                Name = JsonObjectReader.GetString(data, "name"),
                Totals = TaskPlannerReportTotals.FromDictionary(data),
                CompletedTasks = TaskPlannerJson.GetList(data,
                    "completed_tasks", TaskPlannerCompletedTaskRow.FromDictionary),
                Projects = TaskPlannerJson.GetList(data, "projects",
                    TaskPlannerProjectHoursRow.FromDictionary),
                WorkedTasks = TaskPlannerJson.GetList(data, "tasks",
                    TaskPlannerWorkedTaskRow.FromDictionary)
            };
        }
    }

    /// <summary>
    /// One task a member logged time on; FromDictionary returns null without "task_id".
    /// </summary>
    internal sealed class TaskPlannerWorkedTaskRow
    {
        public int TaskId { get; set; }
        public string Title { get; set; }
        public int? ProjectId { get; set; }
        public bool IsDone { get; set; }
        public int LoggedMinutes { get; set; }

        public static TaskPlannerWorkedTaskRow FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "task_id"))
            {
                return null;
            }

            return new TaskPlannerWorkedTaskRow
            {
                TaskId = JsonObjectReader.GetInt(data, "task_id"),
                Title = JsonObjectReader.GetString(data, "title"),
                ProjectId = JsonObjectReader.GetNullableInt(data, "project_id"),
                IsDone = JsonObjectReader.GetBool(data, "is_done"),
                LoggedMinutes = JsonObjectReader.GetInt(data, "logged_minutes")
            };
        }
    }

    /// <summary>
    /// Completed-task row that is null when "id" is missing. CompletedAt stays null when the
    /// payload gives no moment.
    /// </summary>
    internal sealed class TaskPlannerCompletedTaskRow
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTimeOffset? CompletedAt { get; set; }
        public int? ProjectId { get; set; }

        public static TaskPlannerCompletedTaskRow FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "id"))
            {
                return null;
            }

            return new TaskPlannerCompletedTaskRow
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Title = JsonObjectReader.GetString(data, "title"),
                CompletedAt = TaskPlannerJson.GetMoment(data, "completed_at"),
                ProjectId = JsonObjectReader.GetNullableInt(data, "project_id")
            };
        }
    }

    internal sealed class TaskPlannerProjectHoursRow
    {
        public int? ProjectId { get; set; }
        public string Title { get; set; }
        public int LoggedMinutes { get; set; }

        /// <summary>
        /// Unlike the other rows, only a null dictionary makes this return null. A row with no
        /// project_id is still kept, with ProjectId left null.
        /// </summary>
        public static TaskPlannerProjectHoursRow FromDictionary(
            Dictionary<string, object> data)
        {
            if (data == null)
            {
                return null;
            }

            return new TaskPlannerProjectHoursRow
            {
                ProjectId = JsonObjectReader.GetNullableInt(data, "project_id"),
                Title = TaskPlannerJson.GetNullableString(data, "title"),
                LoggedMinutes = JsonObjectReader.GetInt(data, "logged_minutes")
            };
        }
    }

    internal sealed class TaskPlannerProjectReport
    {
        public TaskPlannerTask Project { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public DateTimeOffset? ServerTime { get; set; }
        public TaskPlannerReportTotals Totals { get; set; }
            = new TaskPlannerReportTotals();
        public List<TaskPlannerProjectMemberRow> Members { get; set; }
            = new List<TaskPlannerProjectMemberRow>();
        public List<TaskPlannerSubtaskRow> Subtasks { get; set; }
            = new List<TaskPlannerSubtaskRow>();
        public List<TaskPlannerWorkLog> Logs { get; set; }
            = new List<TaskPlannerWorkLog>();

        /// <summary>
        /// Project comes from the nested "project" object through TaskPlannerTask.FromDictionary.
        /// Totals are read from the top-level dictionary itself, as in the member report. Members,
        /// subtasks and logs are each parsed by their own row parser.
        /// </summary>
        public static TaskPlannerProjectReport FromDictionary(
            Dictionary<string, object> data)
        {
            return new TaskPlannerProjectReport
            {
                Project = TaskPlannerTask.FromDictionary(
                    JsonObjectReader.GetObject(data, "project")),
                FromDate = TaskPlannerJson.GetDate(data, "from_date"),
                ToDate = TaskPlannerJson.GetDate(data, "to_date"),
                ServerTime = TaskPlannerJson.GetMoment(data, "server_time"),
                Totals = TaskPlannerReportTotals.FromDictionary(data),
                Members = TaskPlannerJson.GetList(data, "members",
                    TaskPlannerProjectMemberRow.FromDictionary),
                Subtasks = TaskPlannerJson.GetList(data, "subtasks",
                    TaskPlannerSubtaskRow.FromDictionary),
                Logs = TaskPlannerJson.GetList(data, "logs",
                    TaskPlannerWorkLog.FromDictionary)
            };
        }
    }

    internal sealed class TaskPlannerProjectMemberRow
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public int LoggedMinutes { get; set; }
        public int RegularMinutes { get; set; }
        public int OvertimeMinutes { get; set; }

        /// <summary>
        /// Per-member minutes on one project; FromDictionary returns null when "user_id" is
        /// missing.
        /// </summary>
        public static TaskPlannerProjectMemberRow FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "user_id"))
            {
                return null;
            }

            return new TaskPlannerProjectMemberRow
            {
                UserId = JsonObjectReader.GetInt(data, "user_id"),
                Name = JsonObjectReader.GetString(data, "name"),
                LoggedMinutes = JsonObjectReader.GetInt(data, "logged_minutes"),
                RegularMinutes = JsonObjectReader.GetInt(data, "regular_minutes"),
                OvertimeMinutes = JsonObjectReader.GetInt(data, "overtime_minutes")
            };
        }
    }

    internal sealed class TaskPlannerSubtaskRow
    {
        public int TaskId { get; set; }
        public string Title { get; set; }
        public int? ColumnId { get; set; }
        public bool IsDone { get; set; }
        public int? AssigneeUserId { get; set; }
        public int LoggedMinutes { get; set; }

        /// <summary>
        /// Subtask row that is null when "task_id" is missing. ColumnId and AssigneeUserId stay
        /// null when the payload leaves them out.
        /// </summary>
        public static TaskPlannerSubtaskRow FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "task_id"))
            {
                return null;
            }

            return new TaskPlannerSubtaskRow
            {
                TaskId = JsonObjectReader.GetInt(data, "task_id"),
                Title = JsonObjectReader.GetString(data, "title"),
                ColumnId = JsonObjectReader.GetNullableInt(data, "column_id"),
                IsDone = JsonObjectReader.GetBool(data, "is_done"),
                AssigneeUserId = JsonObjectReader.GetNullableInt(data, "assignee_user_id"),
                LoggedMinutes = JsonObjectReader.GetInt(data, "logged_minutes")
            };
        }
    }
}
