/*
 * Builds the request side of work logging. It has an input object whose setters go through Mark
 * with each field's wire name, and a query that turns a time range and optional filters into
 * query-string pairs. It also holds the read models for the replies to timer and manual-log calls.
 * A small holder of optional default user, task and date values sits alongside them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>
    /// Request body for a work log. As with the vacation input, each setter stores what Mark
    /// returns for the value and its field name constant.
    /// </summary>
    internal sealed class TaskPlannerWorkLogInput : TaskPlannerInput
    {
        public const string FieldUserId = "user_id";
        public const string FieldTaskId = "task_id";
        public const string FieldNewTask = "new_task";
        public const string FieldStartedAt = "started_at";
        public const string FieldEndedAt = "ended_at";
        public const string FieldNote = "note";

        private int? userId;
        private int? taskId;
        private TaskPlannerNewTaskInput newTask;
        private DateTimeOffset startedAt;
        private DateTimeOffset endedAt;
        private string note;

        public int? UserId
        {
            get { return userId; }
            set { userId = Mark(value, FieldUserId); }
        }

        public int? TaskId
        {
            get { return taskId; }
            set { taskId = Mark(value, FieldTaskId); }
        }

        public TaskPlannerNewTaskInput NewTask
        {
            get { return newTask; }
            set { newTask = Mark(value, FieldNewTask); }
        }

        public DateTimeOffset StartedAt
        {
            get { return startedAt; }
            set { startedAt = Mark(value, FieldStartedAt); }
        }

        public DateTimeOffset EndedAt
        {
            get { return endedAt; }
            set { endedAt = Mark(value, FieldEndedAt); }
        }

        public string Note
        {
            get { return note; }
            set { note = Mark(value, FieldNote); }
        }

        /// <summary>
        /// Serializes one field. NewTask is converted with its own ToDictionary so it is sent as a
        /// nested object, or as null when unset. Both moments go through FormatMoment. A blank note
        /// becomes null and any other note is trimmed. Unknown names give null.
        /// </summary>
        protected override object GetFieldValue(string field)
        {
            switch (field)
            {
                case FieldUserId:
                    return UserId;
                case FieldTaskId:
                    return TaskId;
                case FieldNewTask:
                    return NewTask == null ? null : NewTask.ToDictionary();
                case FieldStartedAt:
                    return TaskPlannerJson.FormatMoment(StartedAt);
                case FieldEndedAt:
                    return TaskPlannerJson.FormatMoment(EndedAt);
                case FieldNote:
                    return string.IsNullOrWhiteSpace(Note) ? null : Note.Trim();
                default:
                    return null;
            }
        }
    }

    internal sealed class TaskPlannerWorkLogQuery
    {
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }
        public int? UserId { get; set; }
        public int? TaskId { get; set; }
        public int? ProjectId { get; set; }
        public int? Limit { get; set; }
        public int? Offset { get; set; }

        /// <summary>
        /// From and to are always sent, even if never assigned, in which case they carry default
        /// DateTimeOffset values. The other filters are appended only when set, in the order user,
        /// task, project, limit, offset. With only ProjectId 7 set, the result is from, to, then
        /// ("project_id","7").
        /// </summary>
        public List<KeyValuePair<string, string>> GetParameters()
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("from", TaskPlannerJson.FormatMoment(From)),
                new KeyValuePair<string, string>("to", TaskPlannerJson.FormatMoment(To))
            };

            Add(parameters, "user_id", UserId);
            Add(parameters, "task_id", TaskId);
            Add(parameters, "project_id", ProjectId);
            Add(parameters, "limit", Limit);
            Add(parameters, "offset", Offset);
            return parameters;
        }

        /// <summary>
        /// Leaves unset filters out of the request. Numbers use the invariant culture so the text
        /// does not change with the machine's locale.
        /// </summary>
        private static void Add(List<KeyValuePair<string, string>> parameters,
            string name, int? value)
        {
            if (!value.HasValue)
            {
                return;
            }

            parameters.Add(new KeyValuePair<string, string>(name,
                value.Value.ToString(CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// Reply to a timer call. The two work logs are parsed independently from "work_log" and
    /// "stopped_work_log", and the flag is read from "started_after_hours".
    /// </summary>
    internal sealed class TaskPlannerTimerResult
    {
        public TaskPlannerWorkLog WorkLog { get; set; }
        public TaskPlannerWorkLog StoppedWorkLog { get; set; }
        public bool StartedAfterHours { get; set; }

        public static TaskPlannerTimerResult FromDictionary(
            Dictionary<string, object> data)
        {
            return new TaskPlannerTimerResult
            {
                WorkLog = TaskPlannerWorkLog.FromDictionary(
                    JsonObjectReader.GetObject(data, "work_log")),
                StoppedWorkLog = TaskPlannerWorkLog.FromDictionary(
                    JsonObjectReader.GetObject(data, "stopped_work_log")),
                StartedAfterHours = JsonObjectReader.GetBool(data, "started_after_hours")
            };
        }
    }

    internal sealed class TaskPlannerManualLogResult
    {
        public TaskPlannerWorkLog WorkLog { get; set; }
        public TaskPlannerTask Task { get; set; }

        public static TaskPlannerManualLogResult FromDictionary(
            Dictionary<string, object> data)
        {
            return new TaskPlannerManualLogResult
            {
                WorkLog = TaskPlannerWorkLog.FromDictionary(
                    JsonObjectReader.GetObject(data, "work_log")),
                Task = TaskPlannerTask.FromDictionary(
                    JsonObjectReader.GetObject(data, "task"))
            };
        }
    }

    /// <summary>
    /// Plain holder of three optional values with no parsing or validation; any of them may be
    /// null.
    /// </summary>
    internal sealed class WorkLogDefaults
    {
        public int? UserId { get; set; }
        public int? TaskId { get; set; }
        public DateTime? Date { get; set; }
    }
}
