/*
 * Exposes an Office COM executor as a chat tool. It parses the request arguments into an
 * OfficeComRequest, decides whether the user must confirm, and only then passes the parsed request
 * to the executor. The confirmation rule is applied twice: CreateExecutionContext builds the
 * prompt beforehand, and ExecuteAsync checks the same rule again against the context's
 * WasConfirmedByUser flag. Every failure path returns a failed result whose message begins with a
 * code prefix built from the profile, instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Models.Office;
using ralroto.Services.Office;

namespace ralroto.Services.Chat
{
    internal sealed class OfficeComTool
    {
        private readonly OfficeComProfile profile;
        private readonly OfficeComExecutor executor;

        public OfficeComTool(OfficeComProfile profile, OfficeComExecutor executor)
        {
            this.profile = profile ?? throw new ArgumentNullException(nameof(profile));
            this.executor = executor ?? throw new ArgumentNullException(nameof(executor));
        }

        public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
        {
            // If the arguments fail to parse, no confirmation is requested and the parse error is
            // dropped; ExecuteAsync later rejects the same arguments with code 001.
            bool confirmationRequired = OfficeComRequest.TryCreate(request?.Arguments,
                out OfficeComRequest parsed,
                out _) && parsed.IsConfirmationRequired();
            // HasConfirmationDecision is true even when parsing failed, so a decision is always
            // recorded.
            return new ChatToolExecutionContext
            {
                HasConfirmationDecision = true,
                IsConfirmationRequired = confirmationRequired,
                ConfirmationMessage = confirmationRequired
                    ? GetConfirmationMessage(parsed)
                    : ""
            };
        }

        private string GetConfirmationMessage(OfficeComRequest request)
        {
            if (request.Operation == "connect")
            {
                // Any mode other than "new" is described as attaching to the running instance.
                return request.Mode == "new"
                    ? "Allow AI to create a new Microsoft " + profile.Name + " instance?"
                    : "Allow AI to connect to the running Microsoft " + profile.Name + " instance?";
            }

            // Batch requests are summarised by action count. Other operations name the first
            // action's member, with underscores turned into spaces; for example, profile "Excel",
            // operation "call_method" and member "Save" give "Excel call method: Save".
            string subject = request.Operation == "batch"
                ? request.Actions.Count + " " + profile.Name + " actions"
                : profile.Name + " " + request.Operation.Replace('_', ' ') + ": " + request.Actions[0].Member;
            return "Allow " + subject + "?" + Environment.NewLine +
                "This may change documents, files or " + profile.Name + " settings.";
        }

        public async Task<ChatToolResultData> ExecuteAsync(ChatToolRequest request,
            ChatToolExecutionContext context,
            CancellationToken cancellationToken)
        {
            // Parsing is repeated rather than taken from the context, so a missing or stale
            // context cannot skip validation.
            if (!OfficeComRequest.TryCreate(request?.Arguments, out OfficeComRequest parsed, out string error))
                return CreateFailed(request, "001", error);
            // A null context counts as not confirmed.
            if (parsed.IsConfirmationRequired() && (context == null || !context.WasConfirmedByUser))
                return CreateFailed(request, "002", "This " + profile.Name + " operation requires user confirmation.");

            try
            {
                Dictionary<string, object> result = await executor.ExecuteAsync(parsed, cancellationToken);
                // Only a "success" entry equal to boolean false marks the call as failed; a
                // missing entry counts as completed. The full dictionary is still returned as
                // Result, and its "error" entry supplies the message.
                bool failed = result.TryGetValue("success", out object success) &&
                    Equals(success, false);
                return new ChatToolResultData
                {
                    RequestId = request.RequestId,
                    ToolCallId = request.ToolCallId,
                    Status = failed ? "failed" : "completed",
                    Result = result,
                    Error = failed
                        ? new Dictionary<string, object>
                        {
                            ["message"] = GetErrorCode("003") + Convert.ToString(result["error"])
                        }
                        : null
                };
            }
            catch (OperationCanceledException)
            {
                // The executor's earlier steps are not rolled back, which is why the message says
                // completed changes are kept.
                return CreateFailed(request, "004",
                    profile.Name + " operation was cancelled. Completed changes are retained.");
            }
            catch (OfficeComException e)
            {
                return CreateFailed(request, "005", e.Message + " Inspect the document before retrying changes.");
            }
            catch (Exception)
            {
                return CreateFailed(request, "006",
                    profile.Name + " COM operation failed. Inspect the document before retrying changes.");
            }
        }

        public void ClearConversationState()
        {
            executor.ClearConversationState();
        }

        private ChatToolResultData CreateFailed(ChatToolRequest request, string code, string message)
        {
            return ChatToolResultData.CreateFailed(request?.RequestId ?? "",
                request?.ToolCallId ?? "",
                GetErrorCode(code) + message);
        }

        private string GetErrorCode(string code)
        {
            // For example, profile Code "xl" with code "003" gives "[XLAPI-003] ".
            return "[" + profile.Code.ToUpperInvariant() + "API-" + code + "] ";
        }
    }
}
