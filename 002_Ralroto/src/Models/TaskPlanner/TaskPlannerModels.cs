/*
 * Holds the shared vocabulary and the JSON conversion helpers of the task planner models.
 * TaskPlannerCodes gathers the string codes sent to and received from the server: roles, policies,
 * kinds, live events and error codes. TaskPlannerJson reads dates, instants, numbers and object
 * lists out of loosely typed dictionaries and writes dates and instants back as invariant strings;
 * its date, instant and number readers return null or 0 on absent or malformed values instead of
 * throwing. TaskPlannerInput records which fields a caller has set, so that ToDictionary emits
 * only those fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>
    /// Codes are compared by plain string equality, and several groups share a value: "day_off"
    /// appears in three groups, "task" in three and "disabled" in two. A bare value therefore does
    /// not say which group it came from.
    /// </summary>
    internal static class TaskPlannerCodes
    {
        public const string ModuleTaskPlanner = "task_planner";

        /// <summary>
        /// Role codes; IsManagerRole below treats owner and manager alike.
        /// </summary>
        public const string RoleOwner = "owner";
        public const string RoleManager = "manager";
        public const string RoleMember = "member";

        /// <summary>
        /// Policy codes that decide who may act.
        /// </summary>
        public const string PolicyEveryone = "everyone";
        public const string PolicyEveryoneExceptManagers = "everyone_except_managers";
        public const string PolicySelfOnly = "self_only";
        public const string PolicyManagersOnly = "managers_only";

        /// <summary>
        /// Modes that limit how far back past records may be edited.
        /// </summary>
        public const string PastEditDisabled = "disabled";
        public const string PastEditLastDays = "last_days";
        public const string PastEditCurrentMonth = "current_month";
        public const string PastEditUnlimited = "unlimited";

        public const string TypeTask = "task";
        public const string TypeProject = "project";
        public const string PriorityLow = "low";
        public const string PriorityNormal = "normal";
        public const string PriorityHigh = "high";

        /// <summary>
        /// AbsenceDayOff, WorkDayDayOff and ExceptionDayOff all equal "day_off", so one check
        /// against any of them matches all three.
        /// </summary>
        public const string AbsenceVacation = "vacation";
        public const string AbsenceSickLeave = "sick_leave";
        public const string AbsenceDayOff = "day_off";

        public const string WorkDayRegular = "regular";
        public const string WorkDayWeekend = "weekend";
        public const string WorkDayDayOff = "day_off";
        public const string WorkDayWorkingDay = "working_day";

        public const string ExceptionDayOff = "day_off";
        public const string ExceptionWorkingDay = "working_day";

        /// <summary>
        /// Where a work log came from: the running timer or manual entry.
        /// </summary>
        public const string SourceTimer = "timer";
        public const string SourceManual = "manual";

        /// <summary>
        /// Why a running timer was stopped.
        /// </summary>
        public const string StopReasonUser = "user";
        public const string StopReasonSwitched = "switched";
        public const string StopReasonEdited = "edited";
        public const string StopReasonTaskDeleted = "task_deleted";
        public const string StopReasonModuleDisabled = "module_disabled";

        /// <summary>
        /// Notification kinds.
        /// </summary>
        public const string NotificationTaskAssigned = "task_assigned";
        public const string NotificationTaskUpdated = "task_updated";
        public const string NotificationTaskComment = "task_comment";
        public const string NotificationMentioned = "mentioned";
        public const string NotificationDirectMessage = "direct_message";
        public const string NotificationVacationAdded = "vacation_added";
        public const string NotificationModuleEnabled = "module_enabled";

        /// <summary>
        /// ConversationTask equals TypeTask and EntityTask, so the conversation kind must be read
        /// together with its context.
        /// </summary>
        public const string ConversationGeneral = "general";
        public const string ConversationDirect = "direct";
        public const string ConversationTask = "task";

        public const string AttachmentKindImage = "image";
        public const string AttachmentKindFile = "file";

        /// <summary>
        /// Entity and action pairs name what changed and how.
        /// </summary>
        public const string EntityModule = "module";
        public const string EntitySettings = "settings";
        public const string EntitySchedule = "schedule";
        public const string EntityColumn = "column";
        public const string EntityTask = "task";
        public const string EntityWorkLog = "work_log";
        public const string EntityVacation = "vacation";
        public const string EntityMessage = "message";
        public const string EntityActivity = "activity";
        public const string EntityMember = "member";
        public const string EntityWorkspace = "workspace";

        public const string ActionCreated = "created";
        public const string ActionUpdated = "updated";
        public const string ActionDeleted = "deleted";
        public const string ActionMoved = "moved";
        public const string ActionReordered = "reordered";
        public const string ActionTemplateApplied = "template_applied";
        public const string ActionStarted = "started";
        public const string ActionStopped = "stopped";
        public const string ActionEnabled = "enabled";
        public const string ActionDisabled = "disabled";
        public const string ActionLoaded = "loaded";

        /// <summary>
        /// View codes; the Views list below keeps them in this order.
        /// </summary>
        public const string ViewBoard = "board";
        public const string ViewCalendar = "calendar";
        public const string ViewTeam = "team";
        public const string ViewReports = "reports";
        public const string ViewMessages = "messages";
        public const string ViewHistory = "history";

        /// <summary>
        /// Template keys; TaskPlannerPalette.GetTemplate accepts only these two.
        /// </summary>
        public const string TemplateBasic = "basic";
        public const string TemplateEngineering = "engineering";

        /// <summary>
        /// Every LiveEvent constant below begins with this prefix, so testing for the prefix picks
        /// out planner events.
        /// </summary>
        public const string LiveEventPrefix = "planner.";
        public const string LiveEventChanged = "planner.changed";
        public const string LiveEventActivityChanged = "planner.activity.changed";
        public const string LiveEventNotificationCreated = "planner.notification.created";
        public const string LiveEventMessageCreated = "planner.message.created";
        public const string LiveEventUnreadChanged = "planner.unread.changed";
        public const string LiveEventAttachmentDeleted = "planner.attachment.deleted";

        /// <summary>
        /// Error codes in upper snake case; the first five carry no planner prefix, the others
        /// begin with "PLANNER_".
        /// </summary>
        public const string ErrorUnauthenticated = "UNAUTHENTICATED";
        public const string ErrorNetwork = "NETWORK_ERROR";
        public const string ErrorRequestTimeout = "REQUEST_TIMEOUT";
        public const string ErrorRateLimited = "RATE_LIMITED";
        public const string ErrorValidation = "VALIDATION_ERROR";
        public const string ErrorBusinessForbidden = "PLANNER_BUSINESS_FORBIDDEN";
        public const string ErrorModuleDisabled = "PLANNER_MODULE_DISABLED";
        public const string ErrorOwnerRequired = "PLANNER_OWNER_REQUIRED";
        public const string ErrorManagerRequired = "PLANNER_MANAGER_REQUIRED";
        public const string ErrorForbidden = "PLANNER_FORBIDDEN";
        public const string ErrorTaskCreateForbidden = "PLANNER_TASK_CREATE_FORBIDDEN";
        public const string ErrorAssignmentForbidden = "PLANNER_ASSIGNMENT_FORBIDDEN";
        public const string ErrorNotFound = "PLANNER_NOT_FOUND";
        public const string ErrorAssigneeInvalid = "PLANNER_ASSIGNEE_INVALID";
        public const string ErrorParentInvalid = "PLANNER_PARENT_INVALID";
        public const string ErrorNestingTooDeep = "PLANNER_NESTING_TOO_DEEP";
        public const string ErrorNotAProject = "PLANNER_NOT_A_PROJECT";
        public const string ErrorProjectHasSubtasks = "PLANNER_PROJECT_HAS_SUBTASKS";
        public const string ErrorScheduleInvalid = "PLANNER_SCHEDULE_INVALID";
        public const string ErrorColumnLimit = "PLANNER_COLUMN_LIMIT";
        public const string ErrorColumnNotEmpty = "PLANNER_COLUMN_NOT_EMPTY";
        public const string ErrorColumnsNotEmpty = "PLANNER_COLUMNS_NOT_EMPTY";
        public const string ErrorColumnInvalid = "PLANNER_COLUMN_INVALID";
        public const string ErrorWorkLogInvalid = "PLANNER_WORK_LOG_INVALID";
        public const string ErrorTimerAlreadyRunning = "PLANNER_TIMER_ALREADY_RUNNING";
        public const string ErrorEditWindowClosed = "PLANNER_EDIT_WINDOW_CLOSED";
        public const string ErrorPastEditInvalid = "PLANNER_PAST_EDIT_INVALID";
        public const string ErrorWorkLogOverlap = "PLANNER_WORK_LOG_OVERLAP";
        public const string ErrorWorkLogNotRunning = "PLANNER_WORK_LOG_NOT_RUNNING";
        public const string ErrorVacationOverlap = "PLANNER_VACATION_OVERLAP";
        public const string ErrorTimeZoneInvalid = "PLANNER_TIME_ZONE_INVALID";
        public const string ErrorWorkWeekInvalid = "PLANNER_WORK_WEEK_INVALID";
        public const string ErrorScheduleExceptionInvalid = "PLANNER_SCHEDULE_EXCEPTION_INVALID";
        public const string ErrorDirectSelf = "PLANNER_DIRECT_SELF";
        public const string ErrorRecipientInactive = "PLANNER_RECIPIENT_INACTIVE";
        public const string ErrorMessageEmpty = "PLANNER_MESSAGE_EMPTY";
        public const string ErrorMessageTokenInvalid = "PLANNER_MESSAGE_TOKEN_INVALID";
        public const string ErrorAttachmentTooLarge = "PLANNER_ATTACHMENT_TOO_LARGE";
        public const string ErrorStorageQuotaExceeded = "PLANNER_STORAGE_QUOTA_EXCEEDED";
        public const string ErrorAttachmentTypeForbidden = "PLANNER_ATTACHMENT_TYPE_FORBIDDEN";
        public const string ErrorAttachmentInvalid = "PLANNER_ATTACHMENT_INVALID";

        /// <summary>
        /// The six view codes in display order, as an array exposed read-only.
        /// </summary>
        public static readonly IReadOnlyList<string> Views =
            new[] { ViewBoard, ViewCalendar, ViewTeam, ViewReports, ViewMessages, ViewHistory };

        /// <summary>
        /// Each Error constant declared above appears here exactly once, so a membership test tells
        /// known server error codes from unknown ones.
        /// </summary>
        public static readonly IReadOnlyList<string> ErrorCodes = new[]
        {
            ErrorUnauthenticated, ErrorNetwork, ErrorRequestTimeout, ErrorRateLimited, ErrorValidation,
            ErrorBusinessForbidden, ErrorModuleDisabled, ErrorOwnerRequired, ErrorManagerRequired,
            ErrorForbidden, ErrorTaskCreateForbidden, ErrorAssignmentForbidden, ErrorNotFound,
            ErrorAssigneeInvalid, ErrorParentInvalid, ErrorNestingTooDeep, ErrorNotAProject,
            ErrorProjectHasSubtasks, ErrorScheduleInvalid, ErrorColumnLimit, ErrorColumnNotEmpty,
            ErrorColumnsNotEmpty, ErrorColumnInvalid, ErrorWorkLogInvalid, ErrorTimerAlreadyRunning,
            ErrorEditWindowClosed, ErrorPastEditInvalid, ErrorWorkLogOverlap, ErrorWorkLogNotRunning,
            ErrorVacationOverlap, ErrorTimeZoneInvalid, ErrorWorkWeekInvalid, ErrorScheduleExceptionInvalid,
            ErrorDirectSelf, ErrorRecipientInactive, ErrorMessageEmpty, ErrorMessageTokenInvalid,
            ErrorAttachmentTooLarge, ErrorStorageQuotaExceeded, ErrorAttachmentTypeForbidden,
            ErrorAttachmentInvalid
        };

        /// <summary>
        /// Exact, case-sensitive match against the owner and manager codes; null or any other value
        /// gives false.
        /// </summary>
        public static bool IsManagerRole(string role) => role == RoleOwner || role == RoleManager;
    }

    /// <summary>
    /// Converts between dictionary values and planner dates and instants, using the invariant
    /// culture so that results do not depend on the user's locale.
    /// </summary>
    internal static class TaskPlannerJson
    {
        /// <summary>
        /// Calendar days travel as "yyyy-MM-dd" with no time or zone.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Instants are written in UTC; "T" and "Z" are literal characters here, so FormatMoment
        /// must convert to UTC before formatting, or the "Z" suffix would be wrong.
        /// </summary>
        private const string MomentFormat = "yyyy-MM-ddTHH:mm:ssZ";

        public static DateTime? GetDate(Dictionary<string, object> data, string key)
            => ParseDate(GetNullableString(data, key));

        /// <summary>
        /// Null data, a missing key and a null value all give null.
        /// </summary>
        public static DateTimeOffset? GetMoment(Dictionary<string, object> data, string key)
        {
            if (data == null || !data.TryGetValue(key, out var raw) || raw == null)
                return null;

            // A value that is already a DateTime is converted to UTC without parsing text; an
            // Unspecified kind is treated as local time by ToUniversalTime.
            if (raw is DateTime dateTime)
            {
                // SpecifyKind marks the value as UTC, so the resulting DateTimeOffset has a zero
                // offset.
                var utc = dateTime.ToUniversalTime();
                return new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc));
            }

            // Any other value is turned into invariant text and parsed, so numbers and other
            // strings fail there and give null.
            return ParseMoment(Convert.ToString(raw, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads only the calendar day. Blank text or text that does not fit yyyy-MM-dd gives null.
        /// </summary>
        public static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var trimmed = text.Trim();
            // A longer value, such as a full timestamp, is cut down to its first ten characters,
            // so only its date part is read and any offset after it is ignored.
            if (trimmed.Length > DateFormat.Length)
                trimmed = trimmed.Substring(0, DateFormat.Length);
            // The exact format needs a four-digit year and two-digit month and day, so a shorter
            // string or a value such as "2024-3-5" fails.
            if (!DateTime.TryParseExact(
                    trimmed,
                    DateFormat,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var value))
                return null;
            // Unspecified kind marks the value as a day on the calendar rather than an instant, so
            // later local or UTC conversions will not shift it.
            return DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Reads an instant from any format the invariant culture accepts. Blank or unparseable
        /// text gives null.
        /// </summary>
        public static DateTimeOffset? ParseMoment(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // AssumeUniversal reads text that has no offset as UTC instead of as local time.
            if (!DateTimeOffset.TryParse(
                    text.Trim(),
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal,
                    out var value))
                return null;
            // The result is normalised to offset zero, so instants compare and format the same
            // whichever offset the text carried.
            return value.ToUniversalTime();
        }

        /// <summary>
        /// Keeps only the date; any time part is dropped.
        /// </summary>
        public static string FormatDate(DateTime date)
            => date.ToString(DateFormat, CultureInfo.InvariantCulture);

        /// <summary>
        /// Converts to UTC first so that the literal "Z" in the format is correct.
        /// </summary>
        public static string FormatMoment(DateTimeOffset moment)
            => moment.ToUniversalTime().ToString(MomentFormat, CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns object so that null can go straight into a dictionary as a JSON null.
        /// </summary>
        public static object FormatNullableDate(DateTime? date) => date.HasValue ? FormatDate(date.Value) : null;

        public static object FormatNullableMoment(DateTimeOffset? moment) => moment.HasValue ? FormatMoment(moment.Value) : null;

        /// <summary>
        /// Returns null unless JsonObjectReader.HasValue reports a value for the key, so an absent
        /// field stays null instead of taking GetString's result.
        /// </summary>
        public static string GetNullableString(Dictionary<string, object> data, string key)
            => JsonObjectReader.HasValue(data, key) ? JsonObjectReader.GetString(data, key) : null;

        /// <summary>
        /// A missing key, a null value and unparseable text all give 0, so 0 cannot be told apart
        /// from an absent value.
        /// </summary>
        public static long GetLong(Dictionary<string, object> data, string key)
        {
            if (data == null || !data.TryGetValue(key, out var raw) || raw == null)
                return 0;
            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no decimal
            // point, so "12.5" gives 0. A value outside the long range also gives 0.
            return long.TryParse(
                Convert.ToString(raw, CultureInfo.InvariantCulture),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var value)
                ? value
                : 0;
        }

        /// <summary>
        /// Treats null and an empty dictionary the same, as "no data".
        /// </summary>
        public static bool IsEmpty(Dictionary<string, object> data) => data == null || data.Count == 0;

        /// <summary>
        /// Parses each object under the key; the result is never null.
        /// </summary>
        public static List<T> GetList<T>(
            Dictionary<string, object> data,
            string key,
            Func<Dictionary<string, object>, T> parse)
            where T : class
        {
            var result = new List<T>();
            foreach (var map in JsonObjectReader.GetObjectList(data, key))
            {
                var item = parse(map);
                // Items the parser rejects by returning null are dropped silently, so the list can
                // be shorter than the source.
                if (item != null)
                    result.Add(item);
            }

            return result;
        }
    }

    /// <summary>
    /// Base for input objects that send only the fields a caller touched. Subclass setters pass
    /// their value through Mark, and GetFieldValue maps a field name back to its current value.
    /// </summary>
    internal abstract class TaskPlannerInput
    {
        /// <summary>
        /// Ordinal set: marking a field twice keeps one entry, and names differing only in case
        /// stay separate.
        /// </summary>
        private readonly HashSet<string> fields = new HashSet<string>(StringComparer.Ordinal);

        public ISet<string> Fields => fields;

        /// <summary>
        /// Emits only marked fields. A field set to null is still included with a null value, while
        /// a field never set is left out, so a partial update can tell "clear" from "unchanged".
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            // HashSet order is not guaranteed, so the key order of the result should not be relied
            // on.
            foreach (var field in fields)
                result[field] = GetFieldValue(field);
            return result;
        }

        /// <summary>
        /// Records the field name and returns the value unchanged, so a setter can assign and mark
        /// in one expression; nothing ever clears the mark.
        /// </summary>
        protected T Mark<T>(T value, string field)
        {
            fields.Add(field);
            return value;
        }

        /// <summary>
        /// Called by ToDictionary only for names that Mark has recorded.
        /// </summary>
        protected abstract object GetFieldValue(string field);
    }
}
