/*
 * Turns worked-time entries from the task planner API, read as string-keyed dictionaries, into
 * TaskPlannerWorkLog models with per-day counted totals, and reads counted spans.
 * TaskPlannerWorkLog.FromDictionary drops an object without id. It then fills identity and timing
 * fields before the counted-time fields. Nested days and spans are parsed by passing their own
 * FromDictionary to TaskPlannerJson.GetList.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>
    /// One worked-time entry from the task planner API.
    /// </summary>
    internal sealed class TaskPlannerWorkLog
    {
        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public string BusinessName { get; set; }
        public int TaskId { get; set; }
        public string TaskTitle { get; set; }
        public string TaskType { get; set; }
        public int? ProjectId { get; set; }
        public int UserId { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset? EndedAt { get; set; }
        public int? DurationMinutes { get; set; }
        public string Source { get; set; }
        public string Note { get; set; }
        public bool IsOvertime { get; set; }
        /// <summary>
        /// Counted and overtime minutes for the whole entry, taken as sent. CountedDays gives the
        /// same kind of figures per calendar day.
        /// </summary>
        public int CountedMinutes { get; set; }
        public int OvertimeMinutes { get; set; }
        public List<TaskPlannerCountedDay> CountedDays { get; set; } =
            new List<TaskPlannerCountedDay>();
        /// <summary>
        /// An entry without ended_at counts as still running.
        /// </summary>
        public bool IsRunning => EndedAt == null;
        /// <summary>
        /// Nullable, unlike the other flags, so an unknown state can stay apart from false.
        /// </summary>
        public bool? IsCountingNow { get; set; }
        public DateTimeOffset? NextCountingAt { get; set; }
        public DateTimeOffset? CountingUntil { get; set; }
        public DateTimeOffset? ReminderAt { get; set; }
        public string StopReason { get; set; }
        public bool CanEdit { get; set; }
        public int? CreatedByUserId { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }

        public static TaskPlannerWorkLog FromDictionary(Dictionary<string, object> data)
        {
            // Without an id the entry comes back as null rather than being built with Id 0.
            if (!JsonObjectReader.HasValue(data, "id"))
            {
                return null;
            }

            var log = new TaskPlannerWorkLog();
            SetIdentity(log, data);
            SetCountedTime(log, data);
            return log;
        }

        private static void SetIdentity(
            TaskPlannerWorkLog log,
            Dictionary<string, object> data
        )
        {
            log.Id = JsonObjectReader.GetInt(data, "id");
            log.BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id");
            log.BusinessName = JsonObjectReader.GetString(data, "business_name");
            log.TaskId = JsonObjectReader.GetInt(data, "task_id");
            log.TaskTitle = JsonObjectReader.GetString(data, "task_title");
            log.TaskType = JsonObjectReader.GetString(data, "task_type");
            log.ProjectId = JsonObjectReader.GetNullableInt(data, "project_id");
            log.UserId = JsonObjectReader.GetInt(data, "user_id");
            // StartedAt is not nullable, so an entry without started_at carries
            // DateTimeOffset.MinValue instead of null.
            log.StartedAt = TaskPlannerJson.GetMoment(data, "started_at") ?? DateTimeOffset.MinValue;
            log.EndedAt = TaskPlannerJson.GetMoment(data, "ended_at");
            log.DurationMinutes = JsonObjectReader.GetNullableInt(data, "duration_minutes");
            log.Source = JsonObjectReader.GetString(data, "source");
            log.Note = TaskPlannerJson.GetNullableString(data, "note");
            log.StopReason = TaskPlannerJson.GetNullableString(data, "stop_reason");
            log.CanEdit = JsonObjectReader.GetBool(data, "can_edit");
            log.CreatedByUserId = JsonObjectReader.GetNullableInt(data, "created_by_user_id");
            log.CreatedAt = TaskPlannerJson.GetMoment(data, "created_at");
            log.UpdatedAt = TaskPlannerJson.GetMoment(data, "updated_at");
        }

        private static void SetCountedTime(
            TaskPlannerWorkLog log,
            Dictionary<string, object> data
        )
        {
            log.IsOvertime = JsonObjectReader.GetBool(data, "is_overtime");
            log.CountedMinutes = JsonObjectReader.GetInt(data, "counted_minutes");
            log.OvertimeMinutes = JsonObjectReader.GetInt(data, "overtime_minutes");
            log.CountedDays = TaskPlannerJson.GetList(
                data,
                "counted_days",
                TaskPlannerCountedDay.FromDictionary
            );
            // The remaining timestamps stay null when GetMoment yields no value.
            log.IsCountingNow = JsonObjectReader.GetNullableBool(data, "is_counting_now");
            log.NextCountingAt = TaskPlannerJson.GetMoment(data, "next_counting_at");
            log.CountingUntil = TaskPlannerJson.GetMoment(data, "counting_until");
            log.ReminderAt = TaskPlannerJson.GetMoment(data, "reminder_at");
        }
    }

    /// <summary>
    /// Counted minutes and overtime for one worked calendar day.
    /// </summary>
    internal sealed class TaskPlannerCountedDay
    {
        public DateTime Date { get; set; }
        public int Counted { get; set; }
        public int Overtime { get; set; }

        /// <summary>
        /// Returns null when GetDate yields no date, so a day is never built without one. Counted
        /// and Overtime come straight from GetInt.
        /// </summary>
        public static TaskPlannerCountedDay FromDictionary(
            Dictionary<string, object> data
        )
        {
            var date = TaskPlannerJson.GetDate(data, "date");
            if (date == null)
            {
                return null;
            }
            return new TaskPlannerCountedDay
            {
                Date = date.Value,
                Counted = JsonObjectReader.GetInt(data, "counted"),
                Overtime = JsonObjectReader.GetInt(data, "overtime")
            };
        }
    }

    /// <summary>
    /// Counted calendar-day span.
    /// </summary>
    internal sealed class TaskPlannerCountedSpan
    {
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset EndedAt { get; set; }

        /// <summary>
        /// Returns null when HasValue reports no counted_spans, and otherwise the parsed list.
        /// Callers can therefore tell a span list that was not sent from an empty one.
        /// </summary>
        public static List<TaskPlannerCountedSpan> GetSpans(
            Dictionary<string, object> data
        )
        {
            return JsonObjectReader.HasValue(data, "counted_spans")
                ? TaskPlannerJson.GetList(
                    data,
                    "counted_spans",
                    FromDictionary
                )
                : null;
        }

        /// <summary>
        /// A zero-length span is kept, unlike a work period; only a missing time or an end before
        /// the start gives null. Example: 09:00 to 09:00 is kept, while 09:00 to 08:59 is rejected.
        /// </summary>
        public static TaskPlannerCountedSpan FromDictionary(
            Dictionary<string, object> data
        )
        {
            var start = TaskPlannerJson.GetMoment(data, "started_at");
            var end = TaskPlannerJson.GetMoment(data, "ended_at");
            return start != null && end != null && end >= start
                ? new TaskPlannerCountedSpan
                {
                    StartedAt = start.Value,
                    EndedAt = end.Value
                }
                : null;
        }
    }
}
