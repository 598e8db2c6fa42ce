/*
 * Runs JSON-shaped Excel requests against ClosedXML workbooks held in a session. Each action is
 * first tried as a lifecycle operation and otherwise handled as a range read or write, a constant
 * lookup, or reflective member access through ExcelClosedXmlApi. The raw value of each successful
 * action is kept in rawResults, so a later action in the same request can start an object path
 * from it. Session handle checkpoints let a failing action release the handles it created.
 * ExcelClosedXmlExecutor hands the bridge's Execute and Reset to an OfficeFileExecutor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using ClosedXML.Excel;
using ralroto.Models.Excel;

namespace ralroto.Services.Excel
{
    internal sealed class ExcelClosedXmlBridge
    {
        private readonly ExcelClosedXmlApi api;
        private readonly ExcelClosedXmlRanges ranges;
        private readonly ExcelClosedXmlSession session = new ExcelClosedXmlSession();
        /// <summary>
        /// Holds the unserialized values of completed actions in completion order, so index N
        /// matches result N of a batch. The list is emptied before and after every request.
        /// </summary>
        private readonly List<object> rawResults = new List<object>();
        /// <summary>
        /// Stored so nested helpers such as ResolvePath and GetItems can check for cancellation
        /// between steps.
        /// </summary>
        private CancellationToken cancellation;

        public ExcelClosedXmlBridge()
        {
            // The values decoder shared by the API and the range handler receives ResolvePath as a
            // callback.
            var values = new ExcelClosedXmlValues(ResolvePath);
            api = new ExcelClosedXmlApi(values);
            ranges = new ExcelClosedXmlRanges(values);
        }

        public Dictionary<string, object> Execute(ExcelClosedXmlRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException("request");
            cancellationToken.ThrowIfCancellationRequested();
            cancellation = cancellationToken;
            rawResults.Clear();
            try
            {
                Dictionary<string, object> result = request.Operation == "batch" ?
                    ExecuteBatch(request.Actions) : ExecuteAction(request);
                // The combined result is size-checked again, because a batch can pass each
                // per-action check and still exceed the limit as a whole.
                ExcelClosedXmlJson.ValidateSize(result);
                return result;
            }
            finally
            {
                rawResults.Clear();
            }
        }

        /// <summary>
        /// Runs actions in order and stops at the first failure. Instead of throwing, it returns a
        /// failure report that keeps the completed results. Each action takes its own handle
        /// checkpoint, so only handles created by the failing action are released.
        /// </summary>
        private Dictionary<string, object> ExecuteBatch(IList<ExcelClosedXmlRequest> actions)
        {
            var results = new List<object>();
            for (int i = 0; i < actions.Count; i++)
            {
                bool mayHaveChanged = false;
                HashSet<string> handleCheckpoint = session.GetHandleCheckpoint();
                try
                {
                    cancellation.ThrowIfCancellationRequested();
                    // Set only after the cancellation check passes, so a cancellation seen before
                    // the action starts is reported as having changed nothing.
                    mayHaveChanged = true;
                    Dictionary<string, object> result = ExecuteAction(actions[i]);
                    // The list is measured with the new result before that result is accepted. If
                    // it is too large, this action is reported as the failed one.
                    ValidateBatchResultSize(new List<object>(results) { result });
                    results.Add(result);
                }
                catch (Exception exception)
                {
                    session.ReleaseUnreturnedHandles(handleCheckpoint);
                    return new Dictionary<string, object>
                    {
                        { "success", false }, { "completed_count", results.Count },
                        { "failed_index", i },
                        { "failed_action_may_have_changed_workbooks", mayHaveChanged },
                        { "error", GetError(exception) }, { "results", results.ToArray() }
                    };
                }
            }
            return new Dictionary<string, object>
            {
                { "success", true }, { "completed_count", results.Count },
                { "results", results.ToArray() }
            };
        }

        /// <summary>
        /// Measures the results inside a failure-shaped payload carrying a 1024-character error.
        /// This way, the report returned if a later action fails is held to the same size limit.
        /// </summary>
        private static void ValidateBatchResultSize(List<object> results)
        {
            var validationPayload = new Dictionary<string, object>
            {
                { "success", false }, { "completed_count", results.Count },
                { "failed_index", 99 },
                { "failed_action_may_have_changed_workbooks", true },
                { "error", new string(' ', 1024) },
                { "results", results.ToArray() }
            };
            ExcelClosedXmlJson.ValidateSize(validationPayload);
        }

        private Dictionary<string, object> ExecuteAction(ExcelClosedXmlRequest request)
        {
            cancellation.ThrowIfCancellationRequested();
            // Taken before the action runs, so a failure releases only the handles this action
            // created.
            HashSet<string> handleCheckpoint = session.GetHandleCheckpoint();
            try
            {
                object value;
                Dictionary<string, object> result = ExecuteLifecycle(request, out value);
                if (result == null) result = ExecuteObjectAction(request, out value);
                ExcelClosedXmlJson.ValidateSize(result);
                // Added only on success, which keeps rawResults indexes aligned with the batch's
                // results.
                rawResults.Add(value);
                return result;
            }
            catch
            {
                session.ReleaseUnreturnedHandles(handleCheckpoint);
                throw;
            }
        }

        private Dictionary<string, object> ExecuteLifecycle(ExcelClosedXmlRequest request, out object value)
        {
            Dictionary<string, object> data = request.Data;
            value = null;
            switch (request.Operation)
            {
                case "status":
                    return session.GetStatus();
                case "create":
                    value = session.Create(ExcelClosedXmlJson.GetString(data, "worksheet", "Sheet1"));
                    return WrapValue(value);
                case "open":
                    value = session.Open(ExcelClosedXmlJson.GetString(data, "path", null), cancellation);
                    return WrapValue(value);
                case "save":
                    session.Save(ExcelClosedXmlJson.GetString(data, "handle", null),
                        ExcelClosedXmlJson.GetString(data, "path", ""),
                        ExcelClosedXmlJson.GetBoolean(data, "overwrite", false),
                        ExcelClosedXmlJson.GetBoolean(data, "evaluate_formulas", false), cancellation);
                    return session.GetStatus();
                case "close":
                    session.Close(ExcelClosedXmlJson.GetString(data, "handle", null),
                        ExcelClosedXmlJson.GetBoolean(data, "discard_changes", false));
                    // Entries are nulled rather than removed so indexes stay aligned; a path that
                    // refers to an earlier result then fails in GetPreviousResult.
                    for (int i = 0; i < rawResults.Count; i++) rawResults[i] = null;
                    return session.GetStatus();
                case "release":
                    session.Release(ExcelClosedXmlJson.GetString(data, "handle", null));
                    return new Dictionary<string, object> { { "released", true } };
                default:
                    return null;
            }
        }

        private Dictionary<string, object> ExecuteObjectAction(ExcelClosedXmlRequest request, out object value)
        {
            Dictionary<string, object> data = request.Data;
            value = null;
            if (request.Operation == "read_range" || request.Operation == "write_range")
                return ExecuteRange(request);
            string member = ExcelClosedXmlJson.GetString(data, "member", "");
            if (request.Operation == "get_constant")
            {
                value = ExcelClosedXmlApi.GetConstant(
                    ExcelClosedXmlJson.GetString(data, "type", null), member);
                return WrapValue(value);
            }
            // Every remaining operation needs a target object, which is resolved from object_path.
            object target = ResolvePath(data["object_path"]);
            // Paging values for inspect and list_items are passed with bounds 0 to 100000 and
            // default 0 for offset, and bounds 1 to 1000 and default 50 for limit.
            int offset = ExcelClosedXmlJson.GetInteger(data, "offset", 0, 100000, 0);
            int limit = ExcelClosedXmlJson.GetInteger(data, "limit", 1, 1000, 50);
            if (request.Operation == "inspect") return api.Inspect(target, member, offset, limit);
            if (request.Operation == "list_items") return GetItems(target, offset, limit);
            object arguments, submittedValue;
            data.TryGetValue("arguments", out arguments);
            data.TryGetValue("value", out submittedValue);
            // Marked before the call, so an invocation or setter that fails partway still counts
            // as a possible change.
            if (request.Operation != "get_property") session.MarkChanged();
            ExcelClosedXmlCall call = api.Execute(target, request.Operation, member, arguments, submittedValue,
                ExcelClosedXmlJson.GetArray(data, "generic_types", false));
            value = call.Value;
            Dictionary<string, object> result = WrapValue(value);
            SetOutArguments(result, call);
            return result;
        }

        private Dictionary<string, object> ExecuteRange(ExcelClosedXmlRequest request)
        {
            Dictionary<string, object> data = request.Data;
            ExcelClosedXmlDocument document = session.GetDocument(ExcelClosedXmlJson.GetString(data, "handle", null));
            IXLRange range = document.Workbook.Worksheet(ExcelClosedXmlJson.GetString(data, "worksheet", null))
                .Range(ExcelClosedXmlJson.GetString(data, "range", null));
            if (request.Operation == "read_range")
                return ranges.Read(range, ExcelClosedXmlJson.GetBoolean(data, "cached", true), cancellation);
            // Flagged before writing, so a write that fails partway still leaves the document
            // marked as changed.
            document.HasChanges = true;
            int written = ranges.Write(range, ExcelClosedXmlJson.GetArray(data, "values", true), cancellation);
            return new Dictionary<string, object> { { "written_cells", written } };
        }

        /// <summary>
        /// Starts from a session handle when root is "handle", and otherwise from a previous result
        /// at index 0 to 99. Each step then runs in turn: "index" calls the Item accessor with the
        /// step's arguments, "method" invokes the named method and marks the session changed, and
        /// any other type reads the named property.
        /// </summary>
        private object ResolvePath(object input)
        {
            ExcelClosedXmlRequest.ValidatePath(input);
            Dictionary<string, object> path = ExcelClosedXmlJson.GetObject(input);
            object current = ExcelClosedXmlJson.GetString(path, "root", null) == "handle" ?
                session.GetObject(ExcelClosedXmlJson.GetString(path, "handle", null)) :
                GetPreviousResult(ExcelClosedXmlJson.GetInteger(path, "index", 0, 99, null));
            object[] steps = ExcelClosedXmlJson.GetArray(path, "steps", false);
            foreach (object step in steps)
            {
                cancellation.ThrowIfCancellationRequested();
                Dictionary<string, object> values = ExcelClosedXmlJson.GetObject(step);
                string type = ExcelClosedXmlJson.GetString(values, "type", null);
                string member = type == "index" ? "Item" :
                    ExcelClosedXmlJson.GetString(values, "name", null);
                object arguments;
                values.TryGetValue("arguments", out arguments);
                if (type == "method") session.MarkChanged();
                current = api.Execute(current, type == "method" ? "invoke" : "get_property", member, arguments,
                    null, ExcelClosedXmlJson.GetArray(values, "generic_types", false)).Value;
            }
            return current;
        }

        private object GetPreviousResult(int index)
        {
            if (index >= rawResults.Count || rawResults[index] == null)
                throw new ExcelClosedXmlException("The referenced batch result is unavailable or has no object value.");
            return rawResults[index];
        }

        private Dictionary<string, object> WrapValue(object value)
        {
            return new Dictionary<string, object> { { "value", session.Serialize(value) } };
        }

        /// <summary>
        /// Serializes each by-ref parameter from the argument array that Invoke updated, under its
        /// parameter name. out_arguments is omitted when there are none.
        /// </summary>
        private void SetOutArguments(Dictionary<string, object> result, ExcelClosedXmlCall call)
        {
            var outArguments = new Dictionary<string, object>();
            ParameterInfo[] parameters = call.Method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType.IsByRef)
                    outArguments[parameters[i].Name] = session.Serialize(call.Arguments[i]);
            if (outArguments.Count > 0) result["out_arguments"] = outArguments;
        }

        /// <summary>
        /// Reads up to offset + limit + 1 items, so one extra item reveals whether more remain.
        /// Example: offset 10 and limit 5 skip items 0 to 9 and add 10 to 14; item 15 then sets
        /// has_more, but if the collection ends at 15 items, has_more stays false.
        /// </summary>
        private Dictionary<string, object> GetItems(object target, int offset, int limit)
        {
            var collection = target as IEnumerable;
            if (!(target is IEnumerable) || target is string)
                throw new ExcelClosedXmlException("list_items requires a ClosedXML collection.");
            var items = new List<object>();
            IEnumerator enumerator = collection.GetEnumerator();
            bool hasMore = false;
            try
            {
                for (int index = 0; index <= offset + limit; index++)
                {
                    cancellation.ThrowIfCancellationRequested();
                    if (!enumerator.MoveNext()) break;
                    if (index < offset) continue;
                    if (items.Count == limit)
                    {
                        hasMore = true;
                        break;
                    }
                    items.Add(session.Serialize(enumerator.Current));
                }
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
            return new Dictionary<string, object> { { "items", items.ToArray() }, { "offset", offset }, { "has_more", hasMore } };
        }

        public void Reset()
        {
            session.Reset();
            rawResults.Clear();
        }

        public static string GetError(Exception exception)
        {
            // Exceptions thrown through reflection arrive wrapped in TargetInvocationException, so
            // the innermost cause is examined. Only the bridge's own exceptions pass their message
            // through; other failures report just their type name.
            while (exception is TargetInvocationException && exception.InnerException != null)
                exception = exception.InnerException;
            if (exception is ExcelClosedXmlException) return exception.Message;
            if (exception is OperationCanceledException)
                return "The operation was cancelled. Completed changes are retained.";
            return "ClosedXML could not complete the operation (" + exception.GetType().Name + "). Inspect the workbook before retrying changes.";
        }
    }

    /// <summary>
    /// The parameterless constructor creates its own bridge and wires that bridge's Execute and
    /// Reset into an OfficeFileExecutor.
    /// </summary>
    internal sealed class ExcelClosedXmlExecutor
    {
        private readonly Office.OfficeFileExecutor<ExcelClosedXmlRequest> executor;

        public ExcelClosedXmlExecutor()
            : this(new ExcelClosedXmlBridge())
        {
        }

        internal ExcelClosedXmlExecutor(ExcelClosedXmlBridge bridge)
        {
            if (bridge == null) throw new ArgumentNullException("bridge");
            executor = new Office.OfficeFileExecutor<ExcelClosedXmlRequest>(bridge.Execute, bridge.Reset);
        }

        public System.Threading.Tasks.Task<Dictionary<string, object>> ExecuteAsync(
            ExcelClosedXmlRequest request, CancellationToken cancellationToken)
        {
            return executor.ExecuteAsync(request, cancellationToken);
        }

        public void ClearConversationState()
        {
            executor.ClearConversationState();
        }
    }
}
