/*
 * Runs one Office COM request on behalf of a caller. Status, connect and disconnect go straight to
 * the session. Every other operation needs a live connection, and each action in it goes through
 * the same steps: resolve an object path, convert the arguments, call the member, track any COM
 * values that come back, and serialize the result. An object path can start at the application, at
 * a stored handle, or at the raw result of an earlier action in the same request, so rawResults
 * holds those values only while one request runs. When the request ends, the finally block
 * releases every COM reference that did not receive a handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ralroto.Models.Office;

namespace ralroto.Services.Office;
internal sealed class OfficeComBridge {
    /// <summary>
    /// The object store is shared with the session, and with the serializers and metadata readers
    /// created per request, so they all see the same handles and temporary references.
    /// </summary>
    private readonly OfficeComInvoker invoker; private readonly OfficeComSession session; private readonly OfficeComObjectStore objects = new();
    /// <summary>
    /// Holds the unserialized value of each completed action in the current request, in order.
    /// GetRoot reads it for "result" paths.
    /// </summary>
    private readonly OfficeComValueConverter converter; private readonly List<object> rawResults = new(); private readonly OfficeComProfile profile;
    /// <summary>
    /// ResolvePath takes no token parameter because the converter also calls it as a callback, so
    /// the current request's token is kept here.
    /// </summary>
    private CancellationToken currentCancellation;
    public OfficeComBridge() : this(new OfficeComApplicationFactory(), new OfficeComInvoker(), null) { }
    public OfficeComBridge(OfficeComProfile profile) : this(new OfficeComApplicationFactory(profile), new OfficeComInvoker(), profile) { }
    internal OfficeComBridge(IOfficeComApplicationFactory factory, OfficeComInvoker invoker, OfficeComProfile profile = null) {
        this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        // A null profile means Excel, and the parameterless constructor relies on this.
        this.profile = profile ?? OfficeComProfile.Excel;
        session = new OfficeComSession(factory, invoker, objects, this.profile);
        // The converter gets ResolvePath as a callback. That is why ResolvePath must work without
        // being passed a token.
        converter = new OfficeComValueConverter(ResolvePath);
    }
    public Dictionary<string, object?> Execute(OfficeComRequest request, CancellationToken cancellationToken) {
        if (request is null) throw new ArgumentNullException(nameof(request)); cancellationToken.ThrowIfCancellationRequested();
        // The token is stored before any path resolution can happen, so ResolvePath checks the
        // token of this request and not a stale one.
        currentCancellation = cancellationToken;
        rawResults.Clear();
        try {
            // Status, connect and disconnect run before ValidateConnected, so they work while no
            // Office instance is attached.
            if (request.Operation == "status") return session.GetStatus();
            if (request.Operation == "connect") return session.Connect(request.Mode, request.Visible);
            if (request.Operation == "disconnect") { session.Disconnect(false); return session.GetStatus(); }
            session.ValidateConnected();
            if (request.Operation == "release") { session.Release(request.Handle); return new() { ["released"] = true }; }
            var serializer = new OfficeComResultSerializer(objects);
            // A request that is not a batch runs only Actions[0]. A batch shares one serializer
            // across its actions, so the serializer's size limits add up over the whole batch.
            return request.Operation == "batch" ? ExecuteBatch(request.Actions, serializer, cancellationToken) : ExecuteAction(request.Actions[0], serializer, cancellationToken);
        }
        finally {
            // This runs on success and on failure alike. Raw results and every temporary COM
            // reference are dropped, and only objects given a handle during serialization stay
            // alive.
            rawResults.Clear();
            objects.ClearTemporaryReferences();
        }
    }
    /// <summary>
    /// Runs the actions in order and stops at the first failure. Earlier actions are not undone. If
    /// the second of three actions throws, the result has completed_count 1, failed_index 1 and the
    /// one earlier result.
    /// </summary>
    private Dictionary<string, object?> ExecuteBatch(IList<OfficeComAction> actions, OfficeComResultSerializer serializer, CancellationToken cancellationToken) {
        var results = new List<object?>();
        for (var index = 0; index < actions.Count; index++) {
            // This stays false only if cancellation is seen before the action starts. Once
            // ExecuteAction is entered, the action may have touched the document, so it is
            // reported as possibly changed.
            var mayHaveChanged = false;
            try { cancellationToken.ThrowIfCancellationRequested(); mayHaveChanged = true; results.Add(ExecuteAction(actions[index], serializer, cancellationToken)); }
            catch (Exception exception) { return new() {
                ["success"] = false,
                ["completed_count"] = results.Count,
                ["failed_index"] = index,
                ["failed_action_may_have_changed_" + profile.Code] = mayHaveChanged,
                ["error"] = GetBatchError(exception),
                ["results"] = results.ToArray()
            }; }
        }
        return new() { ["success"] = true, ["completed_count"] = results.Count, ["results"] = results.ToArray() };
    }
    /// <summary>
    /// Messages from OfficeComException pass through unchanged. Any other failure gets a generic
    /// message.
    /// </summary>
    private static string GetBatchError(Exception exception) => exception is OperationCanceledException
        ? "Office batch was cancelled. Completed changes are retained."
        : exception is OfficeComException
            ? exception.Message
            : "The Office COM action failed. Inspect Office before retrying changes.";
    private Dictionary<string, object?> ExecuteAction(OfficeComAction action, OfficeComResultSerializer serializer, CancellationToken cancellationToken) {
        // Records the handle count before the action so that handles created by a failing action
        // can be released, newest first, before the exception is rethrown.
        var previousHandleCount = objects.Count;
        try { return ExecuteActionCore(action, serializer, cancellationToken); }
        catch { objects.ReleaseNewHandles(previousHandleCount); throw; }
    }
    private Dictionary<string, object?> ExecuteActionCore(OfficeComAction action, OfficeComResultSerializer serializer, CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested(); session.ValidateConnected();
        // An action is assumed to carry an ObjectPath here.
        var target = ResolvePath(action.ObjectPath!);
        var arguments = converter.ConvertArguments(action.Arguments, action.Operation == "invoke");
        cancellationToken.ThrowIfCancellationRequested();
        var value = ExecuteMember(target, action, arguments);
        // For Range Value and Value2 reads, integers in the cell-error range are wrapped as
        // ErrorWrapper so the serializer emits them as error objects instead of plain numbers.
        if (action.Operation == "get_property" && target is Microsoft.Office.Interop.Excel.Range && action.Member is "Value" or "Value2") value = OfficeComResultSerializer.WrapCellErrors(value);
        objects.Track(value);
        // Out arguments may also hold COM objects written back by the call, so they are tracked
        // too.
        foreach (var index in arguments.Outputs) objects.Track(arguments.Values[index]);
        // Raw results are added only for successful actions, and a batch stops at the first
        // failure, so index N always refers to the Nth action.
        rawResults.Add(value);
        var result = new Dictionary<string, object?> { ["operation"] = action.Operation, ["member"] = action.Member, ["value"] = serializer.Serialize(value) };
        if (arguments.Outputs.Count > 0) result["out_arguments"] = SerializeOutputs(arguments, serializer);
        // After Quit on the application itself, the session is disconnected with true.
        if (action.Operation == "invoke" && target == session.Application && string.Equals(action.Member, "Quit", StringComparison.OrdinalIgnoreCase)) session.Disconnect(true);
        return result;
    }
    /// <summary>
    /// Any operation that is not inspect, get_constant, invoke or get_property is treated as a
    /// property set. The converted value is appended as the final argument.
    /// </summary>
    private object? ExecuteMember(object target, OfficeComAction action, OfficeComArguments arguments) {
        if (action.Operation == "inspect") return new OfficeComMetadataReader(objects).Inspect(target, action.Member!, action.Offset, action.Limit);
        if (action.Operation == "get_constant") return new OfficeComMetadataReader(objects).GetConstant(target, action.Member!);
        if (action.Operation == "invoke") return session.InvokeMethod(target, action.Member!, arguments);
        return action.Operation == "get_property"
            ? invoker.Invoke(target, action.Member!, System.Reflection.BindingFlags.GetProperty, arguments)
            : invoker.Invoke(target, action.Member!, System.Reflection.BindingFlags.SetProperty, arguments.AppendValue(converter.ConvertValue(action.Value)));
    }
    /// <summary>
    /// Returns one entry per out-argument index, with the argument's name added when named
    /// arguments were used.
    /// </summary>
    private static object?[] SerializeOutputs(OfficeComArguments arguments, OfficeComResultSerializer serializer) {
        var result = new List<object?>();
        foreach (var index in arguments.Outputs) {
            var output = new Dictionary<string, object?> { ["index"] = index, ["value"] = serializer.Serialize(arguments.Values[index]) };
            if (arguments.Names is not null) output["name"] = arguments.Names[index];
            result.Add(output);
        }
        return result.ToArray();
    }
    /// <summary>
    /// Starts at the root and applies each step to the previous value. Every intermediate object is
    /// tracked so it is released at the end of the request, and a null at any step aborts the path.
    /// </summary>
    private object ResolvePath(OfficeComObjectPath path) {
        object? value = GetRoot(path);
        foreach (var step in path.Steps) {
            currentCancellation.ThrowIfCancellationRequested();
            var arguments = converter.ConvertArguments(step.Arguments, false);
            // An "index" step binds as both property get and method invoke, so a parameterized
            // default member can answer. Any step type other than method or index is a plain
            // property get.
            value = objects.Track(step.Type == "method" ? session.InvokeMethod(value, step.Name, arguments) : invoker.Invoke(value, step.Name, step.Type == "index" ? System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.InvokeMethod : System.Reflection.BindingFlags.GetProperty, arguments));
            if (value is null) throw new OfficeComException("Office object_path resolved to null.");
        }
        return value;
    }
    /// <summary>
    /// A result root must point at an index below rawResults.Count, that is, an action already
    /// completed in this request.
    /// </summary>
    private object? GetRoot(OfficeComObjectPath path) => path.Root == "application" ? session.Application : path.Root == "handle" ? objects.Get(path.Handle!) : path.ResultIndex < rawResults.Count ? rawResults[path.ResultIndex] : throw new OfficeComException("A result path must refer to an earlier action in this batch.");
    /// <summary>
    /// Drops raw results and disconnects without the flag used after Quit. OfficeComExecutor calls
    /// this on its worker thread.
    /// </summary>
    public void Reset() { rawResults.Clear(); session.Disconnect(false); }
}
