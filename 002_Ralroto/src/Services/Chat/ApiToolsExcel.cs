/*
 * Routes Excel chat tool requests to one of two back ends. Requests naming the ClosedXML tool go
 * to ApiToolsExcelClosedXml, and every other request, including null, goes to an OfficeComTool
 * built on the Excel profile. On the ClosedXML path, arguments are parsed both when the
 * confirmation context is built and again at execution. An operation that needs confirmation only
 * runs if the context passed to ExecuteAsync reports WasConfirmedByUser. ClearConversationState
 * resets both back ends together.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Office;

namespace ralroto.Services.Chat
{
internal sealed class ApiToolsExcel
{
    public const string Tool = "desktop_excel_com";
    private readonly OfficeComTool com;

    public ApiToolsExcel() : this(new OfficeComExecutor()) { }

    internal ApiToolsExcel(OfficeComExecutor executor)
    {
        com = new OfficeComTool(ralroto.Services.Office.OfficeComProfile.Excel, executor);
    }

    public bool IsSupported(ChatToolRequest request)
    {
        // Array.IndexOf compares with string equality, so the match is exact and case-sensitive; a
        // null Tool never matches because neither listed name is null.
        return request != null && Array.IndexOf(GetSupportedToolNames(), request.Tool) >= 0;
    }

    public static string[] GetSupportedToolNames()
    {
        return new[] { Tool, ralroto.Services.Excel.ExcelToolSelection.ClosedXmlTool };
    }

    public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
    {
        // Only an exact ClosedXML tool name picks the ClosedXML path; anything else, even an
        // unknown name or a null request, is handed to the COM tool.
        return request?.Tool == ralroto.Services.Excel.ExcelToolSelection.ClosedXmlTool ? closedXml.CreateExecutionContext(request) : com.CreateExecutionContext(request);
    }

    public Task<ChatToolResultData> ExecuteAsync(ChatToolRequest request, ChatToolExecutionContext context, CancellationToken cancellationToken)
    {
        return request?.Tool == ralroto.Services.Excel.ExcelToolSelection.ClosedXmlTool ? closedXml.ExecuteAsync(request, context, cancellationToken) : com.ExecuteAsync(request, context, cancellationToken);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this is ready for both constructors
    /// even though it is declared after the methods that use it.
    /// </summary>
    private readonly ApiToolsExcelClosedXml closedXml = new ApiToolsExcelClosedXml();

    public void ClearConversationState()
    {
        com.ClearConversationState();
        closedXml.ClearConversationState();
    }
}

/// <summary>
/// Handles the ClosedXML tool: parses the arguments, enforces user confirmation, and turns the
/// executor's dictionary result into a completed or failed tool result.
/// </summary>
internal sealed class ApiToolsExcelClosedXml
{
    private readonly ralroto.Services.Excel.ExcelClosedXmlExecutor executor = new ralroto.Services.Excel.ExcelClosedXmlExecutor();

    public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
    {
        ralroto.Models.Excel.ExcelClosedXmlRequest clientRequest;
        string error;
        // Confirmation is asked for only when parsing succeeds and the operation says it needs it;
        // a request that fails to parse gets no prompt and then fails in ExecuteAsync with
        // XLAPI-001.
        bool confirm = ralroto.Models.Excel.ExcelClosedXmlRequest.TryCreate(request?.Arguments, out clientRequest, out error) && clientRequest.IsConfirmationRequired();
        // The decision is always marked as made; the operation name has underscores shown as
        // spaces, so "save_as" reads "save as".
        return new ChatToolExecutionContext { HasConfirmationDecision = true, IsConfirmationRequired = confirm, ConfirmationMessage = confirm ? "Allow ClosedXML " + clientRequest.Operation.Replace('_', ' ') + "?" + Environment.NewLine + "This may read files, change workbooks or save files. Unsaved changes exist only in this conversation." : "" };
    }

    public async Task<ChatToolResultData> ExecuteAsync(ChatToolRequest request, ChatToolExecutionContext context, CancellationToken cancellationToken)
    {
        ralroto.Models.Excel.ExcelClosedXmlRequest clientRequest;
        string error;
        if (!ralroto.Models.Excel.ExcelClosedXmlRequest.TryCreate(request?.Arguments, out clientRequest, out error)) return CreateFailed(request, "[XLAPI-001] " + error);
        // Re-checks here because the context may be missing or unconfirmed; a null context counts
        // as not confirmed.
        if (clientRequest.IsConfirmationRequired() && (context == null || !context.WasConfirmedByUser)) return CreateFailed(request, "[XLAPI-002] This ClosedXML operation requires user confirmation.");
        try
        {
            Dictionary<string, object> result = await executor.ExecuteAsync(clientRequest, cancellationToken);
            object success;
            // Only an explicit boolean false under "success" marks failure; a result without that
            // key is reported as completed.
            bool failed = result.TryGetValue("success", out success) && object.Equals(success, false);
            return new ChatToolResultData { RequestId = request.RequestId, ToolCallId = request.ToolCallId, Status = failed ? "failed" : "completed", Result = result, Error = failed ? new Dictionary<string, object> { { "message", "[XLAPI-003] " + Convert.ToString(result["error"]) } } : null };
        }
        catch (Exception exception) { return CreateFailed(request, "[XLAPI-004] " + ralroto.Services.Excel.ExcelClosedXmlBridge.GetError(exception)); }
    }

    public void ClearConversationState() { executor.ClearConversationState(); }
    /// <summary>
    /// A null request still yields a failed result, with empty request and tool call ids.
    /// </summary>
    private static ChatToolResultData CreateFailed(ChatToolRequest request, string message) { return ChatToolResultData.CreateFailed(request?.RequestId ?? "", request?.ToolCallId ?? "", message); }
}
}
