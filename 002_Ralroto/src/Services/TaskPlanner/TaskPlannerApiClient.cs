/*
 * Calls the task planner server endpoints and turns each response into a ChatOperationResult
 * holding a typed model or an error. Each public method builds a relative path, an optional
 * escaped query string and, where needed, a dictionary payload. It then passes a request delegate
 * and a parse function to SendAsync, or to SendTransferAsync for file transfers. Both check the
 * current account session and give its access token to the delegate. On success they hand the
 * response data to Parse, and when the server answers UNAUTHENTICATED they clear the stored
 * session. Most paths sit under business-accounts/{id}/task-planner/, while status, the current
 * work log and notifications use account-wide task-planner/ paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Account;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    internal sealed class TaskPlannerApiClient
    {
        /// <summary>
        /// SendAsync and SendTransferAsync return this code when there is no valid local session.
        /// They also compare server error codes against it, and a match clears the stored session.
        /// </summary>
        public const string UnauthenticatedErrorCode = "UNAUTHENTICATED";
        /// <summary>
        /// Parse returns this code when a parse delegate throws one of the exception types it
        /// catches, so callers can tell an unreadable response apart from a server-reported error.
        /// </summary>
        public const string InvalidResponseErrorCode = "PLANAPI_RESPONSE_INVALID";
        private const string PlannerPath = "task-planner";

        /// <summary>
        /// Carries every JSON GET, POST, PATCH and DELETE request in this class, including
        /// attachment deletion.
        /// </summary>
        private readonly ChatApiClient apiClient;
        /// <summary>
        /// Used only for multipart upload and streaming download. It is always created here rather
        /// than passed in, so both constructors get a fresh instance.
        /// </summary>
        private readonly TaskPlannerFileTransferClient fileTransferClient = new TaskPlannerFileTransferClient();

        /// <summary>
        /// Builds its own ChatApiClient and delegates to the internal constructor, so both
        /// construction routes share the same null check.
        /// </summary>
        public TaskPlannerApiClient()
            : this(new ChatApiClient())
        {
        }

        /// <summary>
        /// Rejects a null client here, so later requests never fail on a missing client.
        /// </summary>
        internal TaskPlannerApiClient(ChatApiClient apiClient)
        {
            this.apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        /// <summary>
        /// Not scoped to a business account; the whole response data is handed to
        /// TaskPlannerStatus.FromDictionary.
        /// </summary>
        public Task<ChatOperationResult<TaskPlannerStatus>> GetStatusAsync(CancellationToken ct)
        {
            return GetAsync(
                "task-planner/status",
                ct,
                TaskPlannerStatus.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerModuleState>> EnableModuleAsync(
            int businessAccountId,
            string timeZoneWindowsId,
            CancellationToken ct)
        {
            // An empty or whitespace time zone id is sent as null rather than as blank text. The
            // "time_zone" key is always present with a null value.
            var payload = new Dictionary<string, object>
            {
                { "time_zone_windows_id", string.IsNullOrWhiteSpace(timeZoneWindowsId) ? null : timeZoneWindowsId },
                { "time_zone", null }
            };
            return PostAsync(
                GetBusinessPath(businessAccountId, "module"),
                payload,
                ct,
                ParseModuleState);
        }

        /// <summary>
        /// Sends a DELETE to the same module path that EnableModuleAsync posts to, and reads the
        /// response with the same nested "module" parser.
        /// </summary>
        public Task<ChatOperationResult<TaskPlannerModuleState>> DisableModuleAsync(
            int businessAccountId,
            CancellationToken ct)
        {
            return DeleteAsync(
                GetBusinessPath(businessAccountId, "module"),
                ct,
                ParseModuleState);
        }

        public Task<ChatOperationResult<TaskPlannerSettings>> GetSettingsAsync(
            int businessAccountId,
            CancellationToken ct = default)
        {
            // Shares its path and its ParseSettings parser with UpdateSettingsAsync, so both
            // return the settings object found under "settings".
            return GetAsync(
                GetBusinessPath(businessAccountId, "settings"),
                ct,
                ParseSettings);
        }

        public Task<ChatOperationResult<TaskPlannerSettings>> UpdateSettingsAsync(
            int businessAccountId,
            TaskPlannerSettingsInput changes,
            CancellationToken ct = default)
        {
            // A null argument throws right away, before any Task is created, instead of coming
            // back as a failed result. The other input guards in this class behave the same way.
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            return PatchAsync(
                GetBusinessPath(businessAccountId, "settings"),
                changes.ToDictionary(),
                ct,
                ParseSettings);
        }

        /// <summary>
        /// The module state sits in a nested "module" object, not at the top level of the response
        /// data.
        /// </summary>
        private static TaskPlannerModuleState ParseModuleState(Dictionary<string, object> data)
        {
            return TaskPlannerModuleState.FromDictionary(
                JsonObjectReader.GetObject(data, "module"));
        }

        /// <summary>
        /// Reads the nested "settings" object. Both the settings read and the settings update
        /// depend on this key.
        /// </summary>
        private static TaskPlannerSettings ParseSettings(Dictionary<string, object> data)
        {
            return TaskPlannerSettings.FromDictionary(
                JsonObjectReader.GetObject(data, "settings"));
        }

        public Task<ChatOperationResult<List<TaskPlannerScheduleException>>> GetScheduleExceptionsAsync(
            int businessAccountId,
            DateTime from,
            DateTime to,
            CancellationToken ct = default)
        {
            // The range goes out as from=<date>&to=<date>, with each date text made by
            // TaskPlannerJson.FormatDate and then escaped by AppendQuery.
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "settings/exceptions"),
                CreateDateRange("from", from, "to", to));
            // Each entry of the "exceptions" list in the response is turned into a
            // TaskPlannerScheduleException.
            return GetAsync(
                path,
                ct,
                data => TaskPlannerJson.GetList(data, "exceptions", TaskPlannerScheduleException.FromDictionary));
        }

        public Task<ChatOperationResult<TaskPlannerScheduleException>> SaveScheduleExceptionAsync(
            int businessAccountId,
            TaskPlannerScheduleException exception,
            CancellationToken ct = default)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // Posts the exception's own dictionary and reads the saved exception back from the
            // nested "exception" object.
            return PostAsync(
                GetBusinessPath(businessAccountId, "settings/exceptions"),
                exception.ToDictionary(),
                ct,
                data => TaskPlannerScheduleException.FromDictionary(
                    JsonObjectReader.GetObject(data, "exception")));
        }

        public Task<ChatOperationResult<bool>> DeleteScheduleExceptionAsync(
            int businessAccountId,
            DateTime date,
            CancellationToken ct = default)
        {
            // The date becomes a path segment through FormatDate and is added without URI
            // escaping, unlike query values and attachment ids.
            string path = GetBusinessPath(
                businessAccountId,
                "settings/exceptions/" + TaskPlannerJson.FormatDate(date));
            // The boolean result comes from the "deleted" field through ParseDeleted.
            return DeleteAsync(path, ct, ParseDeleted);
        }

        public Task<ChatOperationResult<TaskPlannerWorkCalendar>> GetWorkCalendarAsync(
            int businessAccountId,
            DateTime fromBusinessDate,
            DateTime toBusinessDate,
            CancellationToken ct)
        {
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "work-calendar"),
                CreateDateRange("from", fromBusinessDate, "to", toBusinessDate));
            // If FromDictionary returns null, an empty calendar is used instead, so a successful
            // result never carries a null calendar.
            return GetAsync(
                path,
                ct,
                data => TaskPlannerWorkCalendar.FromDictionary(data) ?? new TaskPlannerWorkCalendar());
        }

        public Task<ChatOperationResult<List<TaskPlannerMember>>> GetMembersAsync(
            int businessAccountId,
            DateTime localToday,
            CancellationToken ct)
        {
            // Only the single "date" parameter is sent; localToday goes through the same
            // FormatDate path as the other date parameters.
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "members"),
                new[] { CreateDateParameter("date", localToday) });
            return GetAsync(
                path,
                ct,
                data => TaskPlannerJson.GetList(
                    data,
                    "members",
                    TaskPlannerMember.FromDictionary));
        }

        public Task<ChatOperationResult<List<TaskPlannerColumn>>> GetColumnsAsync(
            int businessAccountId,
            CancellationToken ct)
        {
            // Uses ParseColumns, which reads the full "columns" list.
            return GetAsync(
                GetBusinessPath(businessAccountId, "columns"),
                ct,
                ParseColumns);
        }

        public Task<ChatOperationResult<TaskPlannerColumn>> CreateColumnAsync(
            int businessAccountId,
            TaskPlannerColumnInput input,
            CancellationToken ct = default)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // The created column is read from the nested "column" object through ParseColumn.
            return PostAsync(
                GetBusinessPath(businessAccountId, "columns"),
                input.ToDictionary(),
                ct,
                ParseColumn);
        }

        public Task<ChatOperationResult<TaskPlannerColumn>> UpdateColumnAsync(
            int businessAccountId,
            int columnId,
            TaskPlannerColumnInput changes,
            CancellationToken ct = default)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            // Example: businessAccountId 7 and columnId 3 give the path
            // business-accounts/7/task-planner/columns/3, which receives a PATCH with the changes
            // dictionary.
            return PatchAsync(
                GetBusinessPath(
                    businessAccountId,
                    "columns/" + ToText(columnId)),
                changes.ToDictionary(),
                ct,
                ParseColumn);
        }

        public Task<ChatOperationResult<List<TaskPlannerColumn>>> ReorderColumnsAsync(
            int businessAccountId,
            IReadOnlyList<int> columnIds,
            CancellationToken ct = default)
        {
            // A null id list is sent as an empty "column_ids" list. ToList copies the ids in the
            // order given, so later changes to the caller's list do not affect the payload.
            var payload = new Dictionary<string, object>
            {
                { "column_ids", (columnIds ?? Array.Empty<int>()).ToList() }
            };
            // The response is read as the complete column list through ParseColumns, not as a
            // single column.
            return PostAsync(
                GetBusinessPath(businessAccountId, "columns/reorder"),
                payload,
                ct,
                ParseColumns);
        }

        public Task<ChatOperationResult<List<int>>> DeleteColumnAsync(
            int businessAccountId,
            int columnId,
            int? moveToColumnId,
            CancellationToken ct = default)
        {
            string path = GetBusinessPath(
                businessAccountId,
                "columns/" + ToText(columnId));
            // The target column is added as a query parameter only when one is given. Example:
            // DeleteColumnAsync(7, 3, 5) gives
            // business-accounts/7/task-planner/columns/3?move_to_column_id=5.
            if (moveToColumnId.HasValue)
            {
                path = AppendQuery(path, new[]
                {
                    CreateParameter(
                        "move_to_column_id",
                        ToText(moveToColumnId.Value))
                });
            }

            // The result is the integer list under "moved_task_ids", read by
            // JsonObjectReader.GetIntList.
            return DeleteAsync(
                path,
                ct,
                data => JsonObjectReader.GetIntList(data, "moved_task_ids"));
        }

        public Task<ChatOperationResult<List<TaskPlannerColumn>>> ApplyColumnTemplateAsync(
            int businessAccountId,
            string template,
            IReadOnlyList<string> names,
            CancellationToken ct = default)
        {
            // The template text is sent as given, including null. A null names list becomes an
            // empty list.
            var payload = new Dictionary<string, object>
            {
                { "template", template },
                { "names", (names ?? Array.Empty<string>()).ToList() }
            };

            return PostAsync(
                GetBusinessPath(businessAccountId, "columns/template"),
                payload,
                ct,
                ParseColumns);
        }

        /// <summary>
        /// GetColumns, ReorderColumns and ApplyColumnTemplate all share this parser, so each
        /// expects the complete column list under the "columns" key.
        /// </summary>
        private static List<TaskPlannerColumn> ParseColumns(Dictionary<string, object> data)
        {
            return TaskPlannerJson.GetList(
                data,
                "columns",
                TaskPlannerColumn.FromDictionary);
        }

        /// <summary>
        /// Create and update both use this parser, which reads one column from the nested "column"
        /// object.
        /// </summary>
        private static TaskPlannerColumn ParseColumn(Dictionary<string, object> data)
        {
            return TaskPlannerColumn.FromDictionary(
                JsonObjectReader.GetObject(data, "column"));
        }

        public Task<ChatOperationResult<TaskPlannerTaskList>> GetTasksAsync(
            int businessAccountId,
            TaskPlannerTaskQuery query,
            CancellationToken ct)
        {
            // A null query is replaced by a default TaskPlannerTaskQuery, so its default
            // parameters are still sent.
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "tasks"),
                (query ?? new TaskPlannerTaskQuery()).GetParameters());
            return GetAsync(
                path,
                ct,
                TaskPlannerTaskList.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerTaskDetails>> GetTaskAsync(
            int businessAccountId,
            int taskId,
            CancellationToken ct)
        {
            // Reads the whole response data as the task details. This differs from create and
            // update, which read a nested "task" object through ParseTask.
            return GetAsync(
                GetTaskPath(businessAccountId, taskId),
                ct,
                TaskPlannerTaskDetails.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerTask>> CreateTaskAsync(
            int businessAccountId,
            TaskPlannerTaskInput input,
            CancellationToken ct)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            return PostAsync(
                GetBusinessPath(businessAccountId, "tasks"),
                input.ToDictionary(),
                ct,
                ParseTask);
        }

        public Task<ChatOperationResult<TaskPlannerTask>> UpdateTaskAsync(
            int businessAccountId,
            int taskId,
            TaskPlannerTaskInput changes,
            CancellationToken ct)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            return PatchAsync(
                GetTaskPath(businessAccountId, taskId),
                changes.ToDictionary(),
                ct,
                ParseTask);
        }

        public Task<ChatOperationResult<TaskPlannerMoveResult>> MoveTaskAsync(
            int businessAccountId,
            int taskId,
            int columnId,
            int? afterTaskId,
            bool withSubtasks,
            CancellationToken ct)
        {
            // Posts to the task path with "/move" appended, for example
            // business-accounts/7/task-planner/tasks/42/move.
            return PostAsync(
                GetTaskPath(businessAccountId, taskId) + "/move",
                CreateMovePayload(
                    columnId,
                    afterTaskId,
                    withSubtasks),
                ct,
                TaskPlannerMoveResult.FromDictionary);
        }

        /// <summary>
        /// Internal and static, so the payload shape can be built without an instance or a network
        /// call.
        /// </summary>
        internal static Dictionary<string, object> CreateMovePayload(
            int columnId,
            int? afterTaskId,
            bool withSubtasks)
        {
            // "after_task_id" is always present and holds null when no task is given. Example: (4,
            // null, false) gives {column_id: 4, after_task_id: null}.
            var payload = new Dictionary<string, object>
            {
                { "column_id", columnId },
                { "after_task_id", afterTaskId }
            };
            // "with_subtasks" is added only when true. When false the key is left out entirely
            // rather than sent as false.
            if (withSubtasks)
            {
                payload["with_subtasks"] = true;
            }

            return payload;
        }

        public Task<ChatOperationResult<List<int>>> DeleteTaskAsync(
            int businessAccountId,
            int taskId,
            CancellationToken ct)
        {
            // The result is the integer list read from "deleted_task_ids".
            return DeleteAsync(
                GetTaskPath(businessAccountId, taskId),
                ct,
                data => JsonObjectReader.GetIntList(
                    data,
                    "deleted_task_ids"));
        }

        /// <summary>
        /// Create, update and move payload responses for a single task are read from the nested
        /// "task" object.
        /// </summary>
        private static TaskPlannerTask ParseTask(Dictionary<string, object> data)
        {
            return TaskPlannerTask.FromDictionary(
                JsonObjectReader.GetObject(data, "task"));
        }

        /// <summary>
        /// Example: (7, 42) gives business-accounts/7/task-planner/tasks/42. Task, move and
        /// conversation paths all start from this.
        /// </summary>
        private static string GetTaskPath(int businessAccountId, int taskId)
        {
            return GetBusinessPath(
                businessAccountId,
                "tasks/" + ToText(taskId));
        }

        /// <summary>
        /// This helper and the three below only wrap the path, payload and cancellation token into
        /// a delegate. The access token is supplied later by SendAsync after the session check, and
        /// no request starts before that check passes.
        /// </summary>
        private Task<ChatOperationResult<T>> GetAsync<T>(
            string path,
            CancellationToken ct,
            Func<Dictionary<string, object>, T> parse)
        {
            return SendAsync(
                token => apiClient.GetAsync(path, token, ct),
                parse);
        }

        private Task<ChatOperationResult<T>> PostAsync<T>(
            string path,
            object payload,
            CancellationToken ct,
            Func<Dictionary<string, object>, T> parse)
        {
            return SendAsync(
                token => apiClient.PostAsync(path, token, payload, ct),
                parse);
        }

        private Task<ChatOperationResult<T>> PatchAsync<T>(
            string path,
            object payload,
            CancellationToken ct,
            Func<Dictionary<string, object>, T> parse)
        {
            return SendAsync(
                token => apiClient.PatchAsync(path, token, payload, ct),
                parse);
        }

        private Task<ChatOperationResult<T>> DeleteAsync<T>(
            string path,
            CancellationToken ct,
            Func<Dictionary<string, object>, T> parse)
        {
            return SendAsync(
                token => apiClient.DeleteAsync(path, token, ct),
                parse);
        }

        /// <summary>
        /// Every JSON request passes through here. It checks the session, sends the request with
        /// the access token, turns success into Parse output, clears the session on an
        /// UNAUTHENTICATED reply and passes other failures through.
        /// </summary>
        private static async Task<ChatOperationResult<T>> SendAsync<T>(
            Func<string, Task<ChatApiResult>> request,
            Func<Dictionary<string, object>, T> parse)
        {
            ChatLoginSession session =
                AccountSessionService.Current.GetCurrentSession();
            // With no session, or one that IsValid rejects, no request is sent. The failure text
            // comes from TaskPlannerText.GetErrorMessage, with the English sentence given as the
            // fallback.
            if (session == null || !session.IsValid())
            {
                return ChatOperationResult<T>.Failure(
                    TaskPlannerText.GetErrorMessage(
                        UnauthenticatedErrorCode,
                        "Sign in to RALROTO to use Task planner."),
                    UnauthenticatedErrorCode);
            }

            // The token is read at send time, so a session replaced between building the request
            // and sending it is the one used.
            ChatApiResult result = await request(session.AccessToken);
            if (result.IsSuccessful)
            {
                return Parse(result.Data, parse);
            }

            // Only this exact error code clears the stored session; every other server failure
            // leaves it untouched.
            if (result.ErrorCode == UnauthenticatedErrorCode)
            {
                AccountSessionService.Current.ClearSession();
            }

            // For other failures the server's message and error code are returned unchanged.
            return ChatOperationResult<T>.Failure(
                result.Message,
                result.ErrorCode);
        }

        /// <summary>
        /// Runs the parse delegate and wraps its output as a success.
        /// </summary>
        private static ChatOperationResult<T> Parse<T>(
            Dictionary<string, object> data,
            Func<Dictionary<string, object>, T> parse)
        {
            try
            {
                return ChatOperationResult<T>.Success(parse(data));
            }
            catch (Exception ex) when (
                ex is InvalidCastException ||
                ex is FormatException ||
                ex is OverflowException ||
                ex is ArgumentException)
            {
                // The exception detail is written only to the trace log, while the caller gets a
                // fixed message with the InvalidResponseErrorCode code.
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANAPI-001] Task planner response could not be read. " +
                    ex.Message);
                return ChatOperationResult<T>.Failure(
                    "[PLANAPI-001] The server response could not be read.",
                    InvalidResponseErrorCode);
            }
        }

        /// <summary>
        /// Example: (7, "settings") gives business-accounts/7/task-planner/settings. The relative
        /// part is joined without escaping, so callers escape any free text themselves, as
        /// GetAttachmentPath does.
        /// </summary>
        private static string GetBusinessPath(
            int businessAccountId,
            string relative)
        {
            return "business-accounts/" +
                ToText(businessAccountId) +
                "/task-planner/" +
                relative;
        }

        private static string AppendQuery(
            string path,
            IEnumerable<KeyValuePair<string, string>> parameters)
        {
            // A null parameter list counts as empty, and parameters whose value is null are
            // dropped. Keys and values are escaped with Uri.EscapeDataString and joined with "&".
            // Example: limit=20 plus a null before_id gives "limit=20".
            string query = string.Join(
                "&",
                (parameters ?? Enumerable.Empty<KeyValuePair<string, string>>())
                    .Where(parameter => parameter.Value != null)
                    .Select(parameter =>
                        Uri.EscapeDataString(parameter.Key) +
                        "=" +
                        Uri.EscapeDataString(parameter.Value)));
            // When nothing is left to send, the path is returned without a trailing "?".
            return query.Length == 0 ? path : path + "?" + query;
        }

        /// <summary>
        /// Builds two date parameters in from-then-to order; the caller chooses the parameter
        /// names.
        /// </summary>
        private static KeyValuePair<string, string>[] CreateDateRange(
            string fromName,
            DateTime from,
            string toName,
            DateTime to)
        {
            return new[]
            {
                CreateDateParameter(fromName, from),
                CreateDateParameter(toName, to)
            };
        }

        /// <summary>
        /// Every date query value goes through TaskPlannerJson.FormatDate, so dates sent in queries
        /// and in paths share one format.
        /// </summary>
        private static KeyValuePair<string, string> CreateDateParameter(
            string name,
            DateTime date)
        {
            return CreateParameter(
                name,
                TaskPlannerJson.FormatDate(date));
        }

        private static KeyValuePair<string, string> CreateParameter(
            string name,
            string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// Shared by every delete call that returns a boolean; it reads the "deleted" field.
        /// </summary>
        private static bool ParseDeleted(Dictionary<string, object> data)
        {
            return JsonObjectReader.GetBool(data, "deleted");
        }

        /// <summary>
        /// Uses the invariant culture so ids in paths and queries do not depend on the user's
        /// regional settings.
        /// </summary>
        private static string ToText(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public Task<ChatOperationResult<List<TaskPlannerWorkLog>>> GetWorkLogsAsync(
            int businessAccountId, TaskPlannerWorkLogQuery query, CancellationToken ct = default)
        {
            // Unlike the task and history queries, a null work-log query is not replaced with a
            // default; it throws.
            if (query == null) { throw new ArgumentNullException(nameof(query)); }
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "work-logs"),
                query.GetParameters());
            return GetAsync(
                path,
                ct,
                data => TaskPlannerJson.GetList(
                    data,
                    "work_logs",
                    TaskPlannerWorkLog.FromDictionary));
        }

        public Task<ChatOperationResult<TaskPlannerTimerResult>> StartTimerAsync(
            int businessAccountId, int taskId, string note = null, CancellationToken ct = default)
        {
            // The note is trimmed, and a null or whitespace note is sent as null. Example: "
            // fixed  " is sent as "fixed".
            var payload = new Dictionary<string, object>
            {
                { "task_id", taskId },
                { "note", string.IsNullOrWhiteSpace(note) ? null : note.Trim() }
            };
            // Posts to the business-scoped work-logs/start path and reads the whole response as a
            // TaskPlannerTimerResult.
            return PostAsync(
                GetBusinessPath(businessAccountId, "work-logs/start"),
                payload,
                ct,
                TaskPlannerTimerResult.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerWorkLog>> StopTimerAsync(
            string note = null, CancellationToken ct = default)
        {
            // Takes no business account or task. The request targets the account-wide current
            // timer, and the note is cleaned the same way as in StartTimerAsync.
            var payload = new Dictionary<string, object>
            {
                { "note", string.IsNullOrWhiteSpace(note) ? null : note.Trim() }
            };
            return PostAsync(
                "task-planner/work-logs/current/stop",
                payload,
                ct,
                ParseWorkLog);
        }

        public Task<ChatOperationResult<TaskPlannerWorkLog>> GetCurrentWorkLogAsync(
            CancellationToken ct)
        {
            // Reads the running entry from the nested "work_log" object, using the same parser as
            // stop and update.
            return GetAsync("task-planner/work-logs/current", ct, ParseWorkLog);
        }

        public Task<ChatOperationResult<TaskPlannerManualLogResult>> CreateManualWorkLogAsync(
            int businessAccountId, TaskPlannerWorkLogInput input, CancellationToken ct)
        {
            if (input == null) { throw new ArgumentNullException(nameof(input)); }
            // The manual log result is read from the whole response data, not from a nested
            // "work_log" object.
            return PostAsync(
                GetBusinessPath(businessAccountId, "work-logs"),
                input.ToDictionary(), ct, TaskPlannerManualLogResult.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerWorkLog>> UpdateWorkLogAsync(
            int businessAccountId, int workLogId,
            TaskPlannerWorkLogInput changes, CancellationToken ct)
        {
            if (changes == null) { throw new ArgumentNullException(nameof(changes)); }
            // Example: account 7 and work log 9 give a PATCH to
            // business-accounts/7/task-planner/work-logs/9.
            return PatchAsync(
                GetBusinessPath(businessAccountId, "work-logs/" + ToText(workLogId)),
                changes.ToDictionary(), ct, ParseWorkLog);
        }

        public Task<ChatOperationResult<bool>> DeleteWorkLogAsync(
            int businessAccountId, int workLogId, CancellationToken ct = default)
        {
            // Uses the same work-log path as the update and reads the "deleted" flag.
            return DeleteAsync(
                GetBusinessPath(businessAccountId, "work-logs/" + ToText(workLogId)),
                ct, ParseDeleted);
        }

        public Task<ChatOperationResult<TaskPlannerActivityList>> GetActivitiesAsync(
            int businessAccountId, CancellationToken ct)
        {
            // The activity list is parsed from the top-level response data.
            return GetAsync(
                GetBusinessPath(businessAccountId, "activities"),
                ct, TaskPlannerActivityList.FromDictionary);
        }

        /// <summary>
        /// Reads the nested "work_log" object. Stop, current and update all depend on this key.
        /// </summary>
        private static TaskPlannerWorkLog ParseWorkLog(
            Dictionary<string, object> data)
        {
            return TaskPlannerWorkLog.FromDictionary(
                JsonObjectReader.GetObject(data, "work_log"));
        }

        public Task<ChatOperationResult<List<TaskPlannerVacation>>> GetVacationsAsync(
            int businessAccountId, DateTime from, DateTime to, int? userId = null,
            CancellationToken ct = default)
        {
            // The list is copied from the date range so that user_id can be appended when a user
            // filter is given.
            var parameters = new List<KeyValuePair<string, string>>(
                CreateDateRange("from", from, "to", to));
            if (userId.HasValue) { parameters.Add(CreateParameter("user_id", ToText(userId.Value))); }
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "vacations"), parameters);
            return GetAsync(path, ct, data => TaskPlannerJson.GetList(
                data, "vacations", TaskPlannerVacation.FromDictionary));
        }

        public Task<ChatOperationResult<TaskPlannerVacation>> CreateVacationAsync(
            int businessAccountId, TaskPlannerVacationInput input, CancellationToken ct)
        {
            if (input == null) { throw new ArgumentNullException(nameof(input)); }
            // The created vacation is read from the nested "vacation" object through
            // ParseVacation.
            return PostAsync(GetBusinessPath(businessAccountId, "vacations"),
                input.ToDictionary(), ct, ParseVacation);
        }

        public Task<ChatOperationResult<TaskPlannerVacation>> UpdateVacationAsync(
            int businessAccountId, int id,
            TaskPlannerVacationInput changes, CancellationToken ct)
        {
            if (changes == null) { throw new ArgumentNullException(nameof(changes)); }
            // Example: account 7 and vacation 12 give a PATCH to
            // business-accounts/7/task-planner/vacations/12.
            return PatchAsync(
                GetBusinessPath(businessAccountId, "vacations/" + ToText(id)),
                changes.ToDictionary(), ct, ParseVacation);
        }

        public Task<ChatOperationResult<bool>> DeleteVacationAsync(
            int businessAccountId, int id, CancellationToken ct)
        {
            // The boolean result comes from the "deleted" field.
            return DeleteAsync(
                GetBusinessPath(businessAccountId, "vacations/" + ToText(id)),
                ct, ParseDeleted);
        }

        private static TaskPlannerVacation ParseVacation(
            Dictionary<string, object> data)
        {
            return TaskPlannerVacation.FromDictionary(
                JsonObjectReader.GetObject(data, "vacation"));
        }

        public Task<ChatOperationResult<TaskPlannerHistoryPage>> GetHistoryAsync(
            int businessAccountId, TaskPlannerHistoryQuery query,
            CancellationToken ct)
        {
            // A null query falls back to a default TaskPlannerHistoryQuery, as GetTasksAsync does.
            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "history"),
                (query ?? new TaskPlannerHistoryQuery()).GetParameters());
            return GetAsync(path, ct, TaskPlannerHistoryPage.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerMonthlyReport>> GetMonthlyReportAsync(
            int businessAccountId, DateTimeOffset from, DateTimeOffset to,
            int? userId = null, CancellationToken ct = default)
        {
            // The range is turned into local from_date and to_date values by CreateReportRange,
            // and user_id is appended only when given.
            var parameters = CreateReportRange(from, to);
            if (userId.HasValue) { parameters.Add(CreateParameter("user_id", ToText(userId.Value))); }

            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "reports/monthly"), parameters);
            return GetAsync(path, ct, TaskPlannerMonthlyReport.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerProjectReport>> GetProjectReportAsync(
            int businessAccountId, int projectId, DateTimeOffset? from,
            DateTimeOffset? to, CancellationToken ct = default)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            // The range is sent only when both ends are given. If just one end is set, no date
            // parameter is sent at all.
            if (from.HasValue && to.HasValue)
            {
                parameters = CreateReportRange(from.Value, to.Value);
            }

            string path = AppendQuery(GetBusinessPath(
                businessAccountId, "reports/projects/" + ToText(projectId)), parameters);
            return GetAsync(path, ct, TaskPlannerProjectReport.FromDictionary);
        }

        /// <summary>
        /// Treats "to" as an exclusive end. Both values are converted to local time, and one tick
        /// is taken off the end before its date is read. Example: a start at local midnight on the
        /// 1st and an end at local midnight on the 1st of the next month give from_date of the 1st
        /// and to_date of the last day of the first month.
        /// </summary>
        internal static List<KeyValuePair<string, string>> CreateReportRange(DateTimeOffset from, DateTimeOffset to)
        {
            DateTime fromLocal = from.ToLocalTime().Date;
            DateTime toLocal = to.ToLocalTime().AddTicks(-1).Date;

            // When from and to are the same local midnight, the tick subtraction moves the end to
            // the day before. Clamping keeps the sent range one day long and never inverted.
            if (toLocal < fromLocal)
            {
                toLocal = fromLocal;
            }

            return new List<KeyValuePair<string, string>>
            {
                CreateDateParameter("from_date", fromLocal),
                CreateDateParameter("to_date", toLocal)
            };
        }

        public Task<ChatOperationResult<List<TaskPlannerConversation>>> GetConversationsAsync(
            int businessAccountId, CancellationToken ct = default)
        {
            // Each entry of the "conversations" list is parsed with
            // TaskPlannerConversation.FromDictionary.
            return GetAsync(GetBusinessPath(businessAccountId, "conversations"), ct,
                data => TaskPlannerJson.GetList(
                    data, "conversations", TaskPlannerConversation.FromDictionary));
        }

        public Task<ChatOperationResult<TaskPlannerConversation>> GetDirectConversationAsync(
            int businessAccountId, int userId, CancellationToken ct)
        {
            // Sent as a POST with the other user's id; the conversation comes back in the nested
            // "conversation" object.
            var payload = new Dictionary<string, object> { { "user_id", userId } };
            return PostAsync(GetBusinessPath(businessAccountId, "conversations/direct"),
                payload, ct, ParseConversation);
        }

        public Task<ChatOperationResult<TaskPlannerConversation>> GetTaskConversationAsync(
            int businessAccountId, int taskId, CancellationToken ct = default)
        {
            // Appends "/conversation" to the task path and reads the nested "conversation" object.
            return GetAsync(GetTaskPath(businessAccountId, taskId) + "/conversation",
                ct, ParseConversation);
        }

        public Task<ChatOperationResult<TaskPlannerMessagePage>> GetMessagesAsync(
            int businessAccountId, int conversationId, int? beforeId,
            int? afterId, int limit, CancellationToken ct = default)
        {
            // The limit is clamped to the range 1 to 100 before sending. Example: 0 becomes 1, 250
            // becomes 100 and 40 stays 40.
            var parameters = new List<KeyValuePair<string, string>>
            {
                CreateParameter("limit", ToText(Math.Max(1, Math.Min(100, limit))))
            };
            // before_id and after_id are each added only when set, and both may be sent together.
            if (beforeId.HasValue) { parameters.Add(CreateParameter("before_id", ToText(beforeId.Value))); }
            if (afterId.HasValue) { parameters.Add(CreateParameter("after_id", ToText(afterId.Value))); }

            string path = AppendQuery(
                GetConversationPath(businessAccountId, conversationId) + "/messages",
                parameters);
            return GetAsync(path, ct, TaskPlannerMessagePage.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerMessage>> PostMessageAsync(
            int businessAccountId, int conversationId, string body,
            IReadOnlyList<string> attachmentIds, string clientMessageId,
            CancellationToken ct = default)
        {
            // A null body is sent as an empty string, and a blank client message id is sent as
            // null.
            var payload = new Dictionary<string, object>
            {
                { "body", body ?? "" },
                { "client_message_id", string.IsNullOrWhiteSpace(clientMessageId) ? null : clientMessageId }
            };
            // "attachment_ids" is added only when at least one id is given. A null or empty list
            // leaves the key out.
            if (attachmentIds != null && attachmentIds.Count > 0)
            {
                payload["attachment_ids"] = attachmentIds.ToList();
            }

            return PostAsync(GetConversationPath(businessAccountId, conversationId) + "/messages",
                payload, ct, ParseMessage);
        }

        public Task<ChatOperationResult<TaskPlannerMessage>> DeleteMessageAsync(
            int businessAccountId, int conversationId, int messageId, CancellationToken ct = default)
        {
            string path = GetConversationPath(businessAccountId, conversationId) +
                "/messages/" + ToText(messageId);
            // The DELETE reply is read as the message object from "message", not as a deleted
            // flag.
            return DeleteAsync(path, ct, ParseMessage);
        }

        public Task<ChatOperationResult<TaskPlannerUnreadCounts>> MarkConversationReadAsync(
            int businessAccountId, int conversationId, int messageId,
            CancellationToken ct = default)
        {
            // Posts the message id to the conversation's "/read" path and reads the updated counts
            // from the nested "unread" object.
            var payload = new Dictionary<string, object> { { "message_id", messageId } };
            return PostAsync(GetConversationPath(businessAccountId, conversationId) + "/read",
                payload, ct, ParseNestedUnread);
        }

        /// <summary>
        /// Direct, task and list lookups of a single conversation all read the nested
        /// "conversation" object.
        /// </summary>
        private static TaskPlannerConversation ParseConversation(Dictionary<string, object> data)
        {
            return TaskPlannerConversation.FromDictionary(
                JsonObjectReader.GetObject(data, "conversation"));
        }

        private static TaskPlannerMessage ParseMessage(Dictionary<string, object> data)
        {
            return TaskPlannerMessage.FromDictionary(
                JsonObjectReader.GetObject(data, "message"));
        }

        /// <summary>
        /// Example: (7, 3) gives business-accounts/7/task-planner/conversations/3. Messages, reads
        /// and uploads build on this path.
        /// </summary>
        private static string GetConversationPath(int businessAccountId, int conversationId)
        {
            return GetBusinessPath(businessAccountId, "conversations/" + ToText(conversationId));
        }

        public Task<ChatOperationResult<TaskPlannerNotificationPage>> GetNotificationsAsync(
            int? businessAccountId, bool unreadOnly, int? beforeId, int limit, CancellationToken ct = default)
        {
            // The path is account-wide. unread_only is always sent as "1" or "0", and the limit
            // uses the same 1 to 100 clamp as GetMessagesAsync.
            var parameters = new List<KeyValuePair<string, string>>
            {
                CreateParameter("unread_only", unreadOnly ? "1" : "0"),
                CreateParameter("limit", ToText(Math.Max(1, Math.Min(100, limit))))
            };
            // A business account id here only filters the results; it does not change the path.
            if (businessAccountId.HasValue) { parameters.Add(CreateParameter("business_account_id", ToText(businessAccountId.Value))); }
            if (beforeId.HasValue) { parameters.Add(CreateParameter("before_id", ToText(beforeId.Value))); }

            string path = AppendQuery("task-planner/notifications", parameters);
            return GetAsync(path, ct, TaskPlannerNotificationPage.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerUnreadCounts>> GetUnreadCountAsync(CancellationToken ct)
        {
            // The counts are read from the top level of the response, and a null parse result is
            // replaced by an empty TaskPlannerUnreadCounts.
            return GetAsync("task-planner/notifications/unread-count", ct,
                data => TaskPlannerUnreadCounts.FromDictionary(data) ?? new TaskPlannerUnreadCounts());
        }

        public Task<ChatOperationResult<TaskPlannerUnreadCounts>> MarkNotificationsReadAsync(
            TaskPlannerReadRequest r, CancellationToken ct = default)
        {
            if (r == null) { throw new ArgumentNullException(nameof(r)); }
            // The reply is read as the nested "unread" counts, as MarkConversationReadAsync does.
            return PostAsync("task-planner/notifications/read", r.ToDictionary(), ct, ParseNestedUnread);
        }

        /// <summary>
        /// Falls back to empty counts when FromDictionary returns null, so callers never get a null
        /// count.
        /// </summary>
        private static TaskPlannerUnreadCounts ParseNestedUnread(Dictionary<string, object> data)
        {
            return TaskPlannerUnreadCounts.FromDictionary(
                JsonObjectReader.GetObject(data, "unread")) ?? new TaskPlannerUnreadCounts();
        }

        public Task<ChatOperationResult<TaskPlannerAttachmentResult>> UploadAttachmentAsync(
            int businessAccountId,
            int conversationId,
            string filePath,
            string fileName,
            byte[] thumbnailBytes,
            string thumbnailContentType,
            IProgress<long> progress,
            CancellationToken ct)
        {
            // A blank path throws an ArgumentException at once, before the session check.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path is required.", nameof(filePath));
            }

            string path = GetConversationPath(businessAccountId, conversationId) + "/attachments";
            return SendTransferAsync(
                token =>
                {
                    // The multipart parts are built inside the delegate, so nothing is prepared
                    // until the session check has passed.
                    var parts = new List<MultipartFilePart>
                    {
                        MultipartFilePart.FromFile("file", filePath, fileName)
                    };
                    // A thumbnail part is added only when its bytes are non-empty.
                    if (thumbnailBytes != null && thumbnailBytes.Length > 0)
                    {
                        // Only the exact content type "image/jpeg" gives "thumbnail.jpg". Any
                        // other value, null included, gives "thumbnail.png", while the part keeps
                        // the caller's content type.
                        string extension = thumbnailContentType == "image/jpeg" ? "thumbnail.jpg" : "thumbnail.png";
                        parts.Add(MultipartFilePart.FromBytes(
                            "thumbnail",
                            extension,
                            thumbnailContentType,
                            thumbnailBytes));
                    }

                    // Progress and cancellation go straight to the transfer client, and the reply
                    // is read as a TaskPlannerAttachmentResult.
                    return fileTransferClient.UploadAsync(path, token, parts, progress, ct);
                },
                TaskPlannerAttachmentResult.FromDictionary);
        }

        public Task<ChatOperationResult<bool>> DownloadAttachmentAsync(
            int businessAccountId,
            string attachmentId,
            System.IO.Stream destination,
            IProgress<long> progress,
            CancellationToken ct)
        {
            // The id is escaped by GetAttachmentPath before "/download" is added.
            string path = GetAttachmentPath(businessAccountId, attachmentId) + "/download";
            // The file is written to the caller's stream, and the parse step ignores the response
            // data and returns true on success.
            return SendTransferAsync(
                token => fileTransferClient.DownloadAsync(
                    path, token, destination, progress, ct),
                data => true);
        }

        /// <summary>
        /// Like DownloadAttachmentAsync, but it targets "/thumbnail" and passes no progress
        /// reporter.
        /// </summary>
        public Task<ChatOperationResult<bool>> DownloadThumbnailAsync(
            int businessAccountId,
            string attachmentId,
            System.IO.Stream destination,
            CancellationToken ct)
        {
            string path = GetAttachmentPath(businessAccountId, attachmentId) + "/thumbnail";
            return SendTransferAsync(
                token => fileTransferClient.DownloadAsync(
                    path, token, destination, null, ct),
                data => true);
        }

        public Task<ChatOperationResult<TaskPlannerAttachmentResult>> DeleteAttachmentAsync(
            int businessAccountId,
            string attachmentId,
            CancellationToken ct)
        {
            // Deletion is a plain JSON DELETE through apiClient rather than the transfer client,
            // so failures get the server message, not the attachment error text.
            return DeleteAsync(
                GetAttachmentPath(businessAccountId, attachmentId),
                ct,
                TaskPlannerAttachmentResult.FromDictionary);
        }

        public Task<ChatOperationResult<TaskPlannerStorage>> GetStorageAsync(
            int businessAccountId,
            CancellationToken ct = default)
        {
            // The storage figures are read from the nested "storage" object.
            return GetAsync(
                GetBusinessPath(businessAccountId, "storage"),
                ct,
                data => TaskPlannerStorage.FromDictionary(
                    JsonObjectReader.GetObject(data, "storage")));
        }

        public Task<ChatOperationResult<TaskPlannerAttachmentPage>> GetLargestAttachmentsAsync(
            int businessAccountId,
            string before,
            CancellationToken ct = default)
        {
            // "sort=size" is always sent. The "before" cursor is added only when it is a non-empty
            // string.
            var parameters = new List<KeyValuePair<string, string>>
            {
                CreateParameter("sort", "size")
            };
            if (!string.IsNullOrEmpty(before))
            {
                parameters.Add(CreateParameter("before", before));
            }

            string path = AppendQuery(
                GetBusinessPath(businessAccountId, "attachments"),
                parameters);
            return GetAsync(
                path,
                ct,
                TaskPlannerAttachmentPage.FromDictionary);
        }

        /// <summary>
        /// The attachment id is a string, so it is escaped with Uri.EscapeDataString before being
        /// put into the path, and a null id is escaped as an empty string.
        /// </summary>
        private static string GetAttachmentPath(
            int businessAccountId,
            string attachmentId)
        {
            return GetBusinessPath(
                businessAccountId,
                "attachments/" + Uri.EscapeDataString(attachmentId ?? ""));
        }

        /// <summary>
        /// Follows the same session check, token handoff, Parse and session clearing as SendAsync.
        /// The difference is that failure text comes from MessageAttachmentRules.GetUploadErrorText
        /// built from the code, message and details, and this holds for downloads too.
        /// </summary>
        private static async Task<ChatOperationResult<T>> SendTransferAsync<T>(
            Func<string, Task<TaskPlannerTransferResult>> request,
            Func<Dictionary<string, object>, T> parse)
        {
            ChatLoginSession session = AccountSessionService.Current.GetCurrentSession();
            if (session == null || !session.IsValid())
            {
                return ChatOperationResult<T>.Failure(
                    TaskPlannerText.GetErrorMessage(
                        UnauthenticatedErrorCode,
                        "Sign in to RALROTO to use Task planner."),
                    UnauthenticatedErrorCode);
            }

            TaskPlannerTransferResult result = await request(session.AccessToken);
            if (result.IsSuccessful)
            {
                return Parse(result.Data, parse);
            }

            // As in SendAsync, only an UNAUTHENTICATED transfer failure clears the stored session.
            if (result.ErrorCode == UnauthenticatedErrorCode)
            {
                AccountSessionService.Current.ClearSession();
            }

            return ChatOperationResult<T>.Failure(
                MessageAttachmentRules.GetUploadErrorText(
                    result.ErrorCode,
                    result.Message,
                    result.Details),
                result.ErrorCode);
        }
    }
}
