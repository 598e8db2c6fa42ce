/*
 * Converts dictionaries from the task planner server responses into typed models and builds the
 * input objects for settings and column updates. Each model has a static FromDictionary that reads
 * snake_case keys through helpers such as TaskPlannerJson.GetList, GetMoment and GetDate and the
 * GetInt/GetString/GetBool extensions, and nested objects are parsed by their own FromDictionary.
 * Most parsers return null when the dictionary is empty or lacks its key field, so a missing
 * nested object becomes null rather than a half-filled one. A few models add lookups on the parsed
 * data, such as clipped working spans, the selected working company and per-company unread counts.
 * The two input classes route each property setter through Mark with a field-name constant, and
 * GetFieldValue maps those same constants back to the value to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>The company's working days.</summary>
    internal sealed class TaskPlannerWorkCalendar
    {
        public string TimeZone { get; set; }
        /// <summary>
        /// Starts as an empty list so FindDay and GetWorkingSpans can run on a calendar built
        /// without FromDictionary; FromDictionary replaces it with the list built from "days".
        /// </summary>
        public List<TaskPlannerWorkDay> Days { get; set; } = new List<TaskPlannerWorkDay>();

        public static TaskPlannerWorkCalendar FromDictionary(Dictionary<string, object> data)
        {
            // An empty or missing dictionary yields null, not a calendar with no days, so callers
            // must check for null before using it.
            if (TaskPlannerJson.IsEmpty(data)) return null;
            return new TaskPlannerWorkCalendar
            {
                TimeZone = data.GetString("time_zone"),
                Days = TaskPlannerJson.GetList(data, "days", TaskPlannerWorkDay.FromDictionary)
            };
        }

        /// <summary>
        /// Only the date part of businessDate is compared, so any time of day finds the same entry;
        /// the first matching day wins, and null means the calendar has no entry for that date.
        /// </summary>
        public TaskPlannerWorkDay FindDay(DateTime businessDate)
        {
            return Days.FirstOrDefault(day => day.Date == businessDate.Date);
        }

        /// <summary>The working spans that overlap the given range, ordered and clipped to it.</summary>
        public List<(DateTimeOffset, DateTimeOffset)> GetWorkingSpans(DateTimeOffset from, DateTimeOffset to)
        {
            // Flattens the intervals of every day, keeps those that overlap the half-open range,
            // clips each to it and sorts by start. The tests are strict, so an interval that only
            // touches the range is dropped: with a range of 10:00 to 18:00, an interval
            // 08:00–12:00 becomes (10:00, 12:00), and 08:00–10:00 is left out. Overlapping
            // intervals are neither merged nor deduplicated, and an empty list means no working
            // time in the range.
            return Days
                .SelectMany(day => day.Intervals)
                .Where(interval => interval.Item2 > from && interval.Item1 < to)
                .Select(interval => (Max(interval.Item1, from), Min(interval.Item2, to)))
                .OrderBy(interval => interval.Item1)
                .Select(interval => (interval.Item1, interval.Item2))
                .ToList();
        }

        /// <summary>
        /// DateTimeOffset compares by UTC instant, so when both values are the same instant this
        /// returns second, keeping the offset of the range bound passed in.
        /// </summary>
        private static DateTimeOffset Max(DateTimeOffset first, DateTimeOffset second)
        {
            return first > second ? first : second;
        }

        /// <summary>
        /// Like Max, a tie by instant returns second, so a clipped end keeps the offset of the
        /// range's end.
        /// </summary>
        private static DateTimeOffset Min(DateTimeOffset first, DateTimeOffset second)
        {
            return first < second ? first : second;
        }
    }

    /// <summary>The logged-in user's status in the module.</summary>
    internal sealed class TaskPlannerStatus
    {
        public int UserId { get; set; }
        public int? WorkingBusinessAccountId { get; set; }
        public List<TaskPlannerBusinessStatus> Businesses { get; set; } = new List<TaskPlannerBusinessStatus>();
        public int UnreadNotificationsTotal { get; set; }
        /// <summary>
        /// Parsed by TaskPlannerWorkLog.FromDictionary from the nested "current_work_log" object.
        /// </summary>
        public TaskPlannerWorkLog CurrentWorkLog { get; set; }
        /// <summary>
        /// Read with GetMoment, so it stays null when the server sends no time.
        /// </summary>
        public DateTimeOffset? ServerTime { get; set; }

        /// <summary>Whether at least one of the user's companies has the module switched on.</summary>
        public bool IsModuleAvailable
        {
            // False when Businesses is empty, and also when every company has the module off.
            get { return Businesses.Any(business => business.IsModuleEnabled); }
        }

        /// <summary>
        /// Returns the first company with that id, or null if the user has none with it.
        /// </summary>
        public TaskPlannerBusinessStatus FindBusiness(int businessAccountId)
        {
            return Businesses.FirstOrDefault(business => business.BusinessAccountId == businessAccountId);
        }

        /// <summary>The company currently selected for working, if its module is on.</summary>
        public TaskPlannerBusinessStatus GetWorkingBusiness()
        {
            // Null covers three cases: no company is selected, the selected id is not in
            // Businesses, or that company has the module switched off. Callers cannot tell them
            // apart. For example, WorkingBusinessAccountId 7 with company 7 listed but
            // IsModuleEnabled false still gives null.
            if (!WorkingBusinessAccountId.HasValue) return null;
            var selected = FindBusiness(WorkingBusinessAccountId.Value);
            return selected != null && selected.IsModuleEnabled ? selected : null;
        }

        public static TaskPlannerStatus FromDictionary(Dictionary<string, object> data)
        {
            if (TaskPlannerJson.IsEmpty(data)) return null;
            return new TaskPlannerStatus
            {
                UserId = data.GetInt("user_id"),
                WorkingBusinessAccountId = data.GetNullableInt("working_business_account_id"),
                Businesses = TaskPlannerJson.GetList(data, "businesses", TaskPlannerBusinessStatus.FromDictionary),
                UnreadNotificationsTotal = data.GetInt("unread_notifications_total"),
                CurrentWorkLog = TaskPlannerWorkLog.FromDictionary(data.GetObject("current_work_log")),
                ServerTime = TaskPlannerJson.GetMoment(data, "server_time")
            };
        }
    }

    /// <summary>
    /// One of the logged-in user's companies inside status. For each company
    /// it says whether the module is on and what the user may do there.
    /// </summary>
    internal sealed class TaskPlannerBusinessStatus
    {
        public int BusinessAccountId { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public bool IsModuleEnabled { get; set; }
        public bool CanManageModule { get; set; }
        public DateTimeOffset? ModuleEnabledAt { get; set; }
        public string AssignmentPolicy { get; set; }
        public TaskPlannerPastEdit PastEdit { get; set; }
        public int UnreadNotifications { get; set; }

        public static TaskPlannerBusinessStatus FromDictionary(Dictionary<string, object> data)
        {
            // Keyed on the id field rather than on emptiness, so an entry that has other fields
            // but no business_account_id parses to null.
            if (!data.HasValue("business_account_id")) return null;
            return new TaskPlannerBusinessStatus
            {
                BusinessAccountId = data.GetInt("business_account_id"),
                Name = data.GetString("name"),
                Role = data.GetString("role"),
                IsModuleEnabled = data.GetBool("is_module_enabled"),
                CanManageModule = data.GetBool("can_manage_module"),
                ModuleEnabledAt = TaskPlannerJson.GetMoment(data, "module_enabled_at"),
                AssignmentPolicy = TaskPlannerJson.GetNullableString(data, "assignment_policy"),
                PastEdit = TaskPlannerPastEdit.FromDictionary(data.GetObject("past_edit")),
                UnreadNotifications = data.GetInt("unread_notifications")
            };
        }
    }

    /// <summary>The module state of a company.</summary>
    internal sealed class TaskPlannerModuleState
    {
        public int BusinessAccountId { get; set; }
        public string Module { get; set; }
        public bool IsEnabled { get; set; }
        public DateTimeOffset? EnabledAt { get; set; }
        public int? EnabledByUserId { get; set; }

        public static TaskPlannerModuleState FromDictionary(Dictionary<string, object> data)
        {
            if (TaskPlannerJson.IsEmpty(data)) return null;
            return new TaskPlannerModuleState
            {
                BusinessAccountId = data.GetInt("business_account_id"),
                Module = data.GetString("module"),
                IsEnabled = data.GetBool("is_enabled"),
                EnabledAt = TaskPlannerJson.GetMoment(data, "enabled_at"),
                EnabledByUserId = data.GetNullableInt("enabled_by_user_id")
            };
        }
    }

    /// <summary>How far back a worker may correct tasks and work logs.</summary>
    internal sealed class TaskPlannerPastEdit
    {
        public string Policy { get; set; }
        public int Days { get; set; }
        /// <summary>
        /// These three are plain dates read with GetDate; each is null when the key is absent.
        /// </summary>
        public DateTime? BusinessToday { get; set; }
        public DateTime? AllowedFrom { get; set; }
        public DateTime? ManualLogAllowedFrom { get; set; }
        public bool AppliesToMe { get; set; }

        public static TaskPlannerPastEdit FromDictionary(Dictionary<string, object> data)
        {
            if (TaskPlannerJson.IsEmpty(data)) return null;
            return new TaskPlannerPastEdit
            {
                Policy = data.GetString("policy"),
                Days = data.GetInt("days"),
                BusinessToday = TaskPlannerJson.GetDate(data, "business_today"),
                AllowedFrom = TaskPlannerJson.GetDate(data, "allowed_from"),
                ManualLogAllowedFrom = TaskPlannerJson.GetDate(data, "manual_log_allowed_from"),
                AppliesToMe = data.GetBool("applies_to_me")
            };
        }
    }

    /// <summary>The module configuration.</summary>
    internal sealed class TaskPlannerSettings
    {
        public string AssignmentPolicy { get; set; }
        public string TimeZone { get; set; }
        /// <summary>
        /// Read nullable, alongside the TimeZone string that is read with GetString.
        /// </summary>
        public string TimeZoneWindowsId { get; set; }
        public TaskPlannerWorkWeek WorkWeek { get; set; }
        public TaskPlannerPastEdit PastEdit { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public bool CanUpdate { get; set; }

        public static TaskPlannerSettings FromDictionary(Dictionary<string, object> data)
        {
            if (TaskPlannerJson.IsEmpty(data)) return null;
            return new TaskPlannerSettings
            {
                AssignmentPolicy = data.GetString("assignment_policy"),
                TimeZone = data.GetString("time_zone"),
                TimeZoneWindowsId = TaskPlannerJson.GetNullableString(data, "time_zone_windows_id"),
                WorkWeek = TaskPlannerWorkWeek.FromDictionary(data.GetObject("work_week")),
                PastEdit = TaskPlannerPastEdit.FromDictionary(data.GetObject("past_edit")),
                UpdatedAt = TaskPlannerJson.GetMoment(data, "updated_at"),
                CanUpdate = data.GetBool("can_update")
            };
        }
    }

    /// <summary>Input of a settings update.</summary>
    internal sealed class TaskPlannerSettingsInput : TaskPlannerInput
    {
        /// <summary>
        /// Each constant is both the name handed to Mark in the matching setter and the case
        /// GetFieldValue answers, so a new field needs a constant, a setter using it and a switch
        /// case.
        /// </summary>
        public const string FieldAssignmentPolicy = "assignment_policy";
        public const string FieldTimeZoneWindowsId = "time_zone_windows_id";
        public const string FieldWorkWeek = "work_week";
        public const string FieldPastEditPolicy = "past_edit_policy";
        public const string FieldPastEditDays = "past_edit_days";

        /// <summary>
        /// Backing fields are written only through the setters below, so every assignment passes
        /// through Mark.
        /// </summary>
        private string assignmentPolicy;
        private string timeZoneWindowsId;
        private TaskPlannerWorkWeek workWeek;
        private string pastEditPolicy;
        private int pastEditDays;

        /// <summary>
        /// The setter stores whatever Mark returns for the value and its field name.
        /// </summary>
        public string AssignmentPolicy { get { return assignmentPolicy; } set { assignmentPolicy = Mark(value, FieldAssignmentPolicy); } }
        public string TimeZoneWindowsId { get { return timeZoneWindowsId; } set { timeZoneWindowsId = Mark(value, FieldTimeZoneWindowsId); } }
        public TaskPlannerWorkWeek WorkWeek { get { return workWeek; } set { workWeek = Mark(value, FieldWorkWeek); } }
        public string PastEditPolicy { get { return pastEditPolicy; } set { pastEditPolicy = Mark(value, FieldPastEditPolicy); } }
        public int PastEditDays { get { return pastEditDays; } set { pastEditDays = Mark(value, FieldPastEditDays); } }

        /// <summary>
        /// Unknown field names return null, the same as a field whose value is null. Values come
        /// from the properties, so the work week is sent in its ToDictionary form and PastEditDays
        /// as a boxed int.
        /// </summary>
        protected override object GetFieldValue(string field)
        {
            switch (field)
            {
                case FieldAssignmentPolicy: return AssignmentPolicy;
                case FieldTimeZoneWindowsId: return TimeZoneWindowsId;
                // A null work week stays null instead of being converted.
                case FieldWorkWeek: return WorkWeek != null ? (object)WorkWeek.ToDictionary() : null;
                case FieldPastEditPolicy: return PastEditPolicy;
                case FieldPastEditDays: return PastEditDays;
                default: return null;
            }
        }
    }

    /// <summary>Unread notification counters for the logged-in user.</summary>
    internal sealed class TaskPlannerUnreadCounts
    {
        public int UnreadTotal { get; set; }
        /// <summary>
        /// Maps business account id to that company's unread count; it starts empty so GetUnread
        /// works on an unfilled instance.
        /// </summary>
        public Dictionary<int, int> ByBusiness { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Companies absent from ByBusiness count as 0 unread instead of throwing.
        /// </summary>
        public int GetUnread(int businessAccountId)
        {
            int value;
            return ByBusiness.TryGetValue(businessAccountId, out value) ? value : 0;
        }

        public static TaskPlannerUnreadCounts FromDictionary(Dictionary<string, object> data)
        {
            // Requires unread_total; without it the whole result is null even if by_business is
            // present.
            if (!data.HasValue("unread_total")) return null;
            var counts = new TaskPlannerUnreadCounts { UnreadTotal = data.GetInt("unread_total") };
            foreach (var item in data.GetObjectList("by_business"))
            {
                // Assigning by indexer means a repeated business id overwrites the earlier entry,
                // so entries (3, 2) then (3, 5) leave ByBusiness[3] equal to 5.
                counts.ByBusiness[item.GetInt("business_account_id")] = item.GetInt("unread");
            }
            return counts;
        }
    }

    /// <summary>One person in the module's member list.</summary>
    internal sealed class TaskPlannerMember
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public string Initials { get; set; }
        public string Color { get; set; }
        public bool IsActive { get; set; }
        public string AbsenceToday { get; set; }
        public TaskPlannerActivity CurrentActivity { get; set; }

        /// <summary>
        /// The role check is delegated to TaskPlannerCodes.IsManagerRole on the raw Role string.
        /// </summary>
        public bool IsManager { get { return TaskPlannerCodes.IsManagerRole(Role); } }
        public string DisplayName
        {
            // Uses Name unless it is null, empty or whitespace, then Email, then the empty string;
            // Name "  " with Email null gives "".
            get { return !string.IsNullOrWhiteSpace(Name) ? Name : (Email ?? ""); }
        }

        public static TaskPlannerMember FromDictionary(Dictionary<string, object> data)
        {
            if (!data.HasValue("user_id")) return null;
            var userId = data.GetInt("user_id");
            // The color is read with .Length, so this relies on GetString returning a non-null
            // string.
            var serverColor = data.GetString("color");
            return new TaskPlannerMember
            {
                UserId = userId,
                Name = data.GetString("name"),
                Email = data.GetString("email"),
                Role = data.GetString("role"),
                Initials = data.GetString("initials"),
                Color = serverColor.Length > 0 ? serverColor : TaskPlannerPalette.GetAvatarColor(userId),
                IsActive = data.GetBool("is_active"),
                AbsenceToday = TaskPlannerJson.GetNullableString(data, "absence_today"),
                CurrentActivity = TaskPlannerActivity.FromDictionary(data.GetObject("current_activity"))
            };
        }
    }

    /// <summary>What a member is working on right now.</summary>
    internal sealed class TaskPlannerActivity
    {
        public int WorkLogId { get; set; }
        public int BusinessAccountId { get; set; }
        public int UserId { get; set; }
        public int TaskId { get; set; }
        public string TaskTitle { get; set; }
        public string TaskType { get; set; }
        public int? ProjectId { get; set; }
        public string ProjectTitle { get; set; }
        public string ProjectColor { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public bool IsOvertime { get; set; }
        public int CountedMinutes { get; set; }
        public bool IsCountingNow { get; set; }
        public DateTimeOffset? NextCountingAt { get; set; }
        public DateTimeOffset? CountingUntil { get; set; }
        public bool IsLongRunning { get; set; }
        public List<TaskPlannerCountedSpan> CountedSpans { get; set; }

        public static TaskPlannerActivity FromDictionary(Dictionary<string, object> data)
        {
            // A dictionary without work_log_id parses to null, which is how a member with no
            // running activity gets a null CurrentActivity.
            if (!data.HasValue("work_log_id")) return null;
            return new TaskPlannerActivity
            {
                WorkLogId = data.GetInt("work_log_id"),
                BusinessAccountId = data.GetInt("business_account_id"),
                UserId = data.GetInt("user_id"),
                TaskId = data.GetInt("task_id"),
                TaskTitle = data.GetString("task_title"),
                TaskType = data.GetString("task_type"),
                ProjectId = data.GetNullableInt("project_id"),
                ProjectTitle = TaskPlannerJson.GetNullableString(data, "project_title"),
                ProjectColor = TaskPlannerJson.GetNullableString(data, "project_color"),
                StartedAt = TaskPlannerJson.GetMoment(data, "started_at") ?? DateTimeOffset.MinValue,
                IsOvertime = data.GetBool("is_overtime"),
                CountedMinutes = data.GetInt("counted_minutes"),
                IsCountingNow = data.GetBool("is_counting_now"),
                NextCountingAt = TaskPlannerJson.GetMoment(data, "next_counting_at"),
                CountingUntil = TaskPlannerJson.GetMoment(data, "counting_until"),
                IsLongRunning = data.GetBool("is_long_running"),
                CountedSpans = TaskPlannerCountedSpan.GetSpans(data)
            };
        }
    }

    /// <summary>A list of activities plus the server time.</summary>
    internal sealed class TaskPlannerActivityList
    {
        public List<TaskPlannerActivity> Activities { get; set; } = new List<TaskPlannerActivity>();
        public DateTimeOffset? ServerTime { get; set; }

        public static TaskPlannerActivityList FromDictionary(Dictionary<string, object> data)
        {
            // There is no emptiness check, so this always returns an object, with the activities
            // read by GetList and ServerTime null if absent.
            return new TaskPlannerActivityList
            {
                Activities = TaskPlannerJson.GetList(data, "activities", TaskPlannerActivity.FromDictionary),
                ServerTime = TaskPlannerJson.GetMoment(data, "server_time")
            };
        }
    }

    /// <summary>One status column of the board.</summary>
    internal sealed class TaskPlannerColumn
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Position { get; set; }
        public bool IsDone { get; set; }
        public int TaskCount { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }

        public static TaskPlannerColumn FromDictionary(Dictionary<string, object> data)
        {
            // Columns without an id parse to null.
            if (!data.HasValue("id")) return null;
            return new TaskPlannerColumn
            {
                Id = data.GetInt("id"),
                Name = data.GetString("name"),
                Color = data.GetString("color"),
                Position = data.GetInt("position"),
                IsDone = data.GetBool("is_done"),
                TaskCount = data.GetInt("task_count"),
                CreatedAt = TaskPlannerJson.GetMoment(data, "created_at"),
                UpdatedAt = TaskPlannerJson.GetMoment(data, "updated_at")
            };
        }
    }

    /// <summary>Input of a column create or update.</summary>
    internal sealed class TaskPlannerColumnInput : TaskPlannerInput
    {
        public const string FieldName = "name";
        public const string FieldColor = "color";
        public const string FieldIsDone = "is_done";

        private string name;
        private string color;
        private bool isDone;

        public string Name { get { return name; } set { name = Mark(value, FieldName); } }
        public string Color { get { return color; } set { color = Mark(value, FieldColor); } }
        public bool IsDone { get { return isDone; } set { isDone = Mark(value, FieldIsDone); } }

        protected override object GetFieldValue(string field)
        {
            switch (field)
            {
                // The name is trimmed only when sent, so the stored Name keeps its spaces and a
                // null name is sent as null.
                case FieldName: return Name != null ? Name.Trim() : null;
                case FieldColor: return Color;
                case FieldIsDone: return IsDone;
                default: return null;
            }
        }
    }
}
