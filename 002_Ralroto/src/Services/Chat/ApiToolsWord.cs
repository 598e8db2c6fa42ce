/*
 * Routes Word chat tool requests to either an OfficeComTool on the Word profile or
 * ApiToolsWordOpenXml. Only the exact name "desktop_word_openxml" takes the Open XML path; every
 * other request, including null, goes to COM. The Open XML side parses arguments when building the
 * confirmation context and again when executing. It refuses confirmation-requiring operations
 * unless the context reports WasConfirmedByUser. ClearConversationState resets both back ends.
 */
using ralroto.Services.Office;

namespace ralroto.Services.Chat
{
internal sealed class ApiToolsWord
{
    private readonly OfficeComTool com;
    /// <summary>
    /// The default constructor builds a COM executor around a Word-profile bridge; the internal
    /// constructor accepts any executor.
    /// </summary>
    public ApiToolsWord() : this(new OfficeComExecutor(new ralroto.Services.Office.OfficeComBridge(ralroto.Services.Office.OfficeComProfile.Word))) { }
    internal ApiToolsWord(ralroto.Services.Office.OfficeComExecutor executor) { com = new OfficeComTool(ralroto.Services.Office.OfficeComProfile.Word, executor); }
    /// <summary>
    /// Exact, case-sensitive match against the two names returned by GetSupportedToolNames.
    /// </summary>
    public bool IsSupported(Models.Chat.ChatToolRequest request) { return request != null && System.Array.IndexOf(GetSupportedToolNames(), request.Tool) >= 0; }
    public static string[] GetSupportedToolNames() { return new[] { "desktop_word_com", "desktop_word_openxml" }; }
    /// <summary>
    /// Tool names are repeated as literals in each routing line, so a rename must change
    /// GetSupportedToolNames and both routing lines together.
    /// </summary>
    public ChatToolExecutionContext CreateExecutionContext(Models.Chat.ChatToolRequest request) { return request?.Tool == "desktop_word_openxml" ? openXml.CreateExecutionContext(request) : com.CreateExecutionContext(request); }
    public System.Threading.Tasks.Task<ChatToolResultData> ExecuteAsync(Models.Chat.ChatToolRequest request, ChatToolExecutionContext context, System.Threading.CancellationToken cancellationToken) { return request?.Tool == "desktop_word_openxml" ? openXml.ExecuteAsync(request, context, cancellationToken) : com.ExecuteAsync(request, context, cancellationToken); }

    private readonly ApiToolsWordOpenXml openXml = new ApiToolsWordOpenXml();

    public void ClearConversationState() { com.ClearConversationState(); openXml.ClearConversationState(); }
}

/// <summary>
/// Handles the Word Open XML tool: parses arguments into a WordOpenXmlRequest, enforces
/// confirmation, and maps the executor's dictionary to a tool result.
/// </summary>
internal sealed class ApiToolsWordOpenXml
{
    private readonly ralroto.Services.Office.OfficeFileExecutor<ralroto.Models.Word.WordOpenXmlRequest> executor;

    public ApiToolsWordOpenXml()
    {
        ralroto.Services.Word.WordOpenXmlBridge bridge = new ralroto.Services.Word.WordOpenXmlBridge();
        // The executor receives the bridge's Execute and Reset methods as delegates and holds no
        // other reference to the bridge.
        executor = new ralroto.Services.Office.OfficeFileExecutor<ralroto.Models.Word.WordOpenXmlRequest>(bridge.Execute, bridge.Reset);
    }

    public ChatToolExecutionContext CreateExecutionContext(Models.Chat.ChatToolRequest request)
    {
        ralroto.Models.Word.WordOpenXmlRequest clientRequest;
        string error;
        // Confirmation is requested only when the arguments parse and the operation asks for it;
        // parse failures surface later as WORDXML-001.
        bool confirm = ralroto.Models.Word.WordOpenXmlRequest.TryCreate(request?.Arguments, out clientRequest, out error) && clientRequest.IsConfirmationRequired();
        // Underscores in the operation are shown as spaces in the prompt.
        return new ChatToolExecutionContext { HasConfirmationDecision = true, IsConfirmationRequired = confirm, ConfirmationMessage = confirm ? "Allow Word Open XML " + clientRequest.Operation.Replace('_', ' ') + "?" + System.Environment.NewLine + "This may read files, change documents or save files. Unsaved changes belong to this conversation." : "" };
    }

    public async System.Threading.Tasks.Task<ChatToolResultData> ExecuteAsync(Models.Chat.ChatToolRequest request, ChatToolExecutionContext context, System.Threading.CancellationToken cancellationToken)
    {
        ralroto.Models.Word.WordOpenXmlRequest clientRequest;
        string error;
        if (!ralroto.Models.Word.WordOpenXmlRequest.TryCreate(request?.Arguments, out clientRequest, out error)) return CreateFailed(request, "[WORDXML-001] " + error);
        // A null context counts as unconfirmed, so a confirming operation fails here with
        // WORDXML-002.
        if (clientRequest.IsConfirmationRequired() && (context == null || !context.WasConfirmedByUser)) return CreateFailed(request, "[WORDXML-002] This Word operation requires user confirmation.");
        try
        {
            System.Collections.Generic.Dictionary<string, object> result = await executor.ExecuteAsync(clientRequest, cancellationToken);
            object success;
            // Failure requires "success" to be boolean false; a missing key means completed.
            bool failed = result.TryGetValue("success", out success) && object.Equals(success, false);
            return new ChatToolResultData { RequestId = request.RequestId, ToolCallId = request.ToolCallId, Status = failed ? "failed" : "completed", Result = result, Error = failed ? new System.Collections.Generic.Dictionary<string, object> { { "message", "[WORDXML-003] " + System.Convert.ToString(result["error"]) } } : null };
        }
        catch (System.Exception exception) { return CreateFailed(request, "[WORDXML-004] " + ralroto.Services.Word.WordOpenXmlBridge.GetError(exception)); }
    }

    public void ClearConversationState() { executor.ClearConversationState(); }
    /// <summary>
    /// Supplies empty ids when the request is null.
    /// </summary>
    private static ChatToolResultData CreateFailed(Models.Chat.ChatToolRequest request, string message) { return ChatToolResultData.CreateFailed(request?.RequestId ?? "", request?.ToolCallId ?? "", message); }
}
}
