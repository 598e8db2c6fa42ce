/*
 * Exposes LibreOffice UNO operations as a single chat tool with per-document permission.
 * CreateExecutionContext parses the arguments and asks the permission service for a target. It
 * stores that target in ToolState and requests confirmation when the target says permission is
 * required. Execute reads the target back to tell the bridge which document is expected, runs the
 * request, and then records the grant for the document id the bridge reports. The bridge and the
 * permission service share one session factory and invoker. ClearConversationState drops the
 * permissions held in the permission service.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.Chat;
using ralroto.Models.LibreOffice;
using ralroto.Services.LibreOffice;

namespace ralroto.Services.Chat
{
internal sealed class ApiToolsLibreOffice
{
    public const string Tool = "desktop_libreoffice_uno";

    private readonly LibreOfficeUnoBridge bridge;
    private readonly LibreOfficeDocumentPermissionService permissionService;

    /// <summary>
    /// The same invoker and session factory are passed to both the bridge and the permission
    /// service, so both work through one shared set of UNO access objects.
    /// </summary>
    public ApiToolsLibreOffice()
    {
        UnoLateBoundInvoker invoker = new UnoLateBoundInvoker();
        ILibreOfficeUnoSessionFactory sessionFactory = new LibreOfficeUnoSessionFactory(invoker);
        bridge = new LibreOfficeUnoBridge(sessionFactory, invoker);
        permissionService = new LibreOfficeDocumentPermissionService(sessionFactory, invoker);
    }

    public bool IsSupported(ChatToolRequest request)
    {
        // Ordinal comparison: only the exact, case-sensitive tool name is accepted.
        return request != null && string.Equals(request.Tool, Tool, StringComparison.Ordinal);
    }

    public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
    {
        ChatToolExecutionContext context = new ChatToolExecutionContext();
        LibreOfficeUnoRequest unoRequest;
        string error;
        // An unparseable request gets a context that needs no confirmation and carries no target;
        // Execute then reports the same parse error.
        if (!TryGetRequest(request, out unoRequest, out error))
        {
            context.HasConfirmationDecision = true;
            return context;
        }

        LibreOfficePermissionTarget target = permissionService.GetTarget(unoRequest);
        // Kept in ToolState so Execute can recover the target through GetExpectedDocumentId and
        // GrantPermission.
        context.ToolState = target;
        context.HasConfirmationDecision = true;
        context.IsConfirmationRequired = target.IsPermissionRequired;
        if (target.IsPermissionRequired)
        {
            context.ConfirmationMessage = "Allow AI access to this " + target.DisplayName + "?"
                + Environment.NewLine + "This permission covers all UNO reads and changes in the current chat.";
        }
        return context;
    }

    /// <summary>
    /// Runs synchronously, unlike the Excel and Word tools; every exception is turned into a failed
    /// result.
    /// </summary>
    public ChatToolResultData Execute(ChatToolRequest request, ChatToolExecutionContext context)
    {
        LibreOfficeUnoRequest unoRequest;
        string error;
        if (!TryGetRequest(request, out unoRequest, out error)) return CreateFailed(request, error);

        try
        {
            string expectedDocumentId = GetExpectedDocumentId(context);
            LibreOfficeUnoExecutionResult result = bridge.Execute(unoRequest, expectedDocumentId);
            // Runs only after the bridge succeeds, so a failed operation records no permission; it
            // uses the id the bridge returned rather than the target's key.
            GrantPermission(context, result.DocumentId);
            return CreateCompleted(request, result.Data);
        }
        catch (LibreOfficeNotInstalledException exception)
        {
            return CreateFailed(request, exception.Message);
        }
        catch (LibreOfficeUnoException exception)
        {
            return CreateFailed(request, exception.Message);
        }
        catch (Exception)
        {
            // Exceptions of other types get a fixed message, so their details do not reach the
            // result.
            return CreateFailed(request, "LibreOffice UNO operation failed.");
        }
    }

    public void ClearConversationState()
    {
        permissionService.Clear();
    }

    private static string GetExpectedDocumentId(ChatToolExecutionContext context)
    {
        LibreOfficePermissionTarget target = context?.ToolState as LibreOfficePermissionTarget;
        // A pending target or no target yields "", so the bridge is given no expected document.
        if (target != null && !target.IsPending) return target.Key;
        return "";
    }

    private void GrantPermission(ChatToolExecutionContext context, string documentId)
    {
        LibreOfficePermissionTarget target = context?.ToolState as LibreOfficePermissionTarget;
        // A null context counts as not confirmed; the permission service decides what an
        // unconfirmed grant means.
        bool userConfirmed = context != null && context.WasConfirmedByUser;
        permissionService.Grant(target, documentId, userConfirmed);
    }

    private static bool TryGetRequest(ChatToolRequest request, out LibreOfficeUnoRequest unoRequest, out string error)
    {
        if (request == null)
        {
            unoRequest = null;
            error = "Invalid LibreOffice UNO tool request.";
            return false;
        }
        // Null request is rejected here because TryCreate is given request.Arguments directly.
        return LibreOfficeUnoRequest.TryCreate(request.Arguments, out unoRequest, out error);
    }

    private static ChatToolResultData CreateCompleted(ChatToolRequest request, Dictionary<string, object> result)
    {
        // Assumes a non-null request; Execute only gets here after TryGetRequest accepted it.
        return new ChatToolResultData
        {
            RequestId = request.RequestId,
            ToolCallId = request.ToolCallId,
            Status = "completed",
            Result = result,
            Error = null
        };
    }

    private static ChatToolResultData CreateFailed(ChatToolRequest request, string message)
    {
        return ChatToolResultData.CreateFailed(request?.RequestId ?? "", request?.ToolCallId ?? "", message);
    }
}
}
