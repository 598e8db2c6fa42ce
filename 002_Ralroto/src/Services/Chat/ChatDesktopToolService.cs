/*
 * Routes chat tool requests to the desktop tool families that each instance creates: SolidWorks,
 * RALROTO, Windows, LibreOffice, Excel and Word. Rejected, cancelled and invalid requests become
 * failed or rejected results. CreateExecutionContext builds the per-request context,
 * IsConfirmationRequired decides whether the user must be asked, and ExecuteAsync validates the
 * request against the catalog and the "desktop" target before dispatching it with that context.
 * The SolidWorks and Windows tools receive the same file-system scope instance, and the two clear
 * methods reset request-level and conversation-level tool state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    // Aggregates desktop automation capabilities used by chat tools.
    internal sealed class ChatDesktopToolService
    {
        private readonly ApiToolsSolidWorks solidWorksTools;
        private readonly ApiToolsRALROTO ralrotoTools;
        private readonly ApiToolsWindows windowsTools;
        private readonly ApiToolsLibreOffice libreOfficeTools;
        private readonly ApiToolsExcel excelTools;
        private readonly ApiToolsWord wordTools;
        private readonly ChatMaterialToolConfirmationService materialConfirmationService;
        /// <summary>
        /// Static, so one semaphore is shared by every instance in the process, and its count of
        /// one admits a single holder at a time.
        /// </summary>
        internal static readonly SemaphoreSlim ExecutionGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// RALROTO names come from a new instance, while the other families expose static lists,
        /// and LibreOffice adds one fixed name. An ordinal sort gives a culture-independent order;
        /// duplicates are not removed.
        /// </summary>
        public static string[] GetSupportedToolNames()
        {
            List<string> names = new List<string>(new ApiToolsRALROTO().GetSupportedToolNames());
            names.AddRange(ApiToolsSolidWorks.GetSupportedToolNames());
            names.AddRange(ApiToolsWindows.GetSupportedToolNames());
            names.AddRange(ApiToolsExcel.GetSupportedToolNames());
            names.AddRange(ApiToolsWord.GetSupportedToolNames());
            names.Add("desktop_libreoffice_uno");
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        public static bool IsConfirmationRequired(ChatToolDefinition tool, ChatToolExecutionContext context)
        {
            // A recorded decision overrides everything else. For example, HasConfirmationDecision
            // true with IsConfirmationRequired false returns false even for a tool flagged
            // RequiresConfirmation.
            if (context != null && context.HasConfirmationDecision)
            {
                return context.IsConfirmationRequired;
            }
            if (context != null && context.IsConfirmationRequired) return true;
            // Otherwise the tool's own flag decides, except for the work-area image tool, which is
            // never confirmed here; a null tool returns false.
            return tool != null && tool.RequiresConfirmation && tool.Name != "desktop_solidworks_get_work_area_image";
        }

        public ChatDesktopToolService(ChatImageAttachmentService imageAttachmentService)
        {
            ChatFileSystemScopeService fileSystemScope = new ChatFileSystemScopeService();
            solidWorksTools = new ApiToolsSolidWorks(imageAttachmentService, fileSystemScope);
            ralrotoTools = new ApiToolsRALROTO();
            windowsTools = new ApiToolsWindows(imageAttachmentService, fileSystemScope);
            libreOfficeTools = new ApiToolsLibreOffice();
            excelTools = new ApiToolsExcel();
            wordTools = new ApiToolsWord();
            materialConfirmationService = new ChatMaterialToolConfirmationService();
        }

        // Clears state scoped to the current user request.
        public void ClearUserRequestState()
        {
            // Only the Windows tools are reset per user request; conversation reset covers five
            // families but not the RALROTO tools.
            windowsTools.ClearUserRequestState();
        }

        public void ClearConversationState()
        {
            windowsTools.ClearConversationState();
            libreOfficeTools.ClearConversationState();
            excelTools.ClearConversationState();
            wordTools.ClearConversationState();
            solidWorksTools.ClearConversationState();
        }

        public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
        {
            // The material confirmation text is set after the tool context is built, and the
            // access policy is applied last, to the finished context.
            ChatToolExecutionContext context = GetExecutionContext(request);
            SetConfirmationMessage(context, request);
            AssistantAccessPolicy.Apply(context, AssistantAccessPolicy.HasFullAccess);
            return context;
        }

        private ChatToolExecutionContext GetExecutionContext(ChatToolRequest request)
        {
            // Windows, LibreOffice, Excel and Word are tried in that order; every other request,
            // including RALROTO and unknown tools, gets a SolidWorks context.
            if (windowsTools.IsSupported(request))
            {
                return windowsTools.CreateExecutionContext(request);
            }
            if (libreOfficeTools.IsSupported(request))
            {
                return libreOfficeTools.CreateExecutionContext(request);
            }
            if (excelTools.IsSupported(request))
            {
                return excelTools.CreateExecutionContext(request);
            }
            if (wordTools.IsSupported(request))
            {
                return wordTools.CreateExecutionContext(request);
            }
            return solidWorksTools.CreateExecutionContext(request);
        }

        private void SetConfirmationMessage(ChatToolExecutionContext context, ChatToolRequest request)
        {
            string message = materialConfirmationService.GetMessage(request);
            // An empty material message leaves any message set by the tool's own context
            // untouched.
            if (message.Length == 0) return;
            context.ConfirmationMessage = message;
        }

        public async Task<ChatToolResultData> ExecuteAsync(
            ChatToolRequest request,
            ChatToolExecutionContext context,
            ChatToolCatalog catalog,
            CancellationToken cancellationToken)
        {
            if (request == null)
            {
                // With no request there are no ids to echo, so both are empty.
                return ChatToolResultData.CreateFailed("", "", "Invalid tool request.");
            }

            string catalogError;
            // Catalog validation runs before the target check, so a request failing both reports
            // the catalog error.
            if (!IsCatalogRequestValid(request, catalog, out catalogError))
            {
                return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, catalogError);
            }

            if (!IsDesktopTarget(request))
            {
                return ChatToolResultData.CreateFailed(
                    request.RequestId,
                    request.ToolCallId,
                    "Tool execution target is not supported.");
            }

            return await ExecuteSupportedAsync(request, context, cancellationToken);
        }

        private async Task<ChatToolResultData> ExecuteSupportedAsync(
            ChatToolRequest request,
            ChatToolExecutionContext context,
            CancellationToken cancellationToken)
        {
            // A validation error recorded when the context was built stops execution before any
            // tool runs; a null context passes this check.
            if (!string.IsNullOrEmpty(context?.ValidationError))
            {
                return CreateFailedResult(request, context.ValidationError);
            }

            // The first matching family runs the request, in an order that differs from
            // GetExecutionContext: Excel and Word first, then SolidWorks, LibreOffice, RALROTO and
            // Windows. Only the Excel, Word and Windows calls are awaited; the others run
            // synchronously.
            if (excelTools.IsSupported(request))
            {
                return await excelTools.ExecuteAsync(request, context, cancellationToken);
            }

            if (wordTools.IsSupported(request))
            {
                return await wordTools.ExecuteAsync(request, context, cancellationToken);
            }

            if (solidWorksTools.IsSupported(request))
            {
                return solidWorksTools.Execute(request, context);
            }

            if (libreOfficeTools.IsSupported(request))
            {
                return libreOfficeTools.Execute(request, context);
            }

            if (ralrotoTools.IsSupported(request))
            {
                // RALROTO tools are called without the execution context.
                return ralrotoTools.Execute(request);
            }

            if (windowsTools.IsSupported(request))
            {
                return await windowsTools.ExecuteAsync(request, context, cancellationToken);
            }

            return ChatToolResultData.CreateFailed(
                request.RequestId,
                request.ToolCallId,
                "Tool is not supported by this desktop client.");
        }

        public ChatToolResultData Reject(ChatToolRequest request)
        {
            return CreateRejectedResult(request, "User rejected tool execution.");
        }

        public ChatToolResultData Cancel(ChatToolRequest request)
        {
            // Cancellation produces a rejected result, like a user rejection, but with its own
            // message.
            return CreateRejectedResult(request, "Tool execution was cancelled: the chat context changed.");
        }

        private static ChatToolResultData CreateRejectedResult(ChatToolRequest request, string message)
        {
            if (request == null)
            {
                return ChatToolResultData.CreateFailed("", "", "Invalid tool request.");
            }
            return ChatToolResultData.CreateRejected(request.RequestId, request.ToolCallId, message);
        }

        public ChatToolResultData CreateFailedResult(ChatToolRequest request, string message)
        {
            if (request == null)
            {
                return ChatToolResultData.CreateFailed("", "", message);
            }
            return ChatToolResultData.CreateFailed(request.RequestId, request.ToolCallId, message);
        }

        private static bool IsDesktopTarget(ChatToolRequest request)
        {
            // Ordinal comparison is case-sensitive, so a target of "Desktop" is refused.
            return string.Equals(request.ExecutionTarget, "desktop", StringComparison.Ordinal);
        }

        private static bool IsCatalogRequestValid(ChatToolRequest request, ChatToolCatalog catalog, out string error)
        {
            if (catalog == null)
            {
                error = "Tool catalog is unavailable.";
                return false;
            }

            // The catalog's own error message is passed on unchanged when validation fails.
            ChatToolValidationResult validation = catalog.ValidateDesktopRequest(request);
            error = validation.ErrorMessage;
            return validation.IsValid;
        }
    }
}
