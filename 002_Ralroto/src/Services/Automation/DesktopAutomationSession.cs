/*
 * Accepts loopback automation requests for one session and runs each as a queued desktop tool
 * call. StartAsync puts the call on the session's AutomationOperationQueue and returns either the
 * finished payload or a polling handle, and GetOperationResult polls or cancels by id.
 * ExecuteAsync takes the shared ChatDesktopToolService.ExecutionGate, then posts ExecuteOnUiAsync
 * to the owner's UI thread. There the request is checked against the current catalog, built from
 * the catalog definition, confirmed by the user when required, and handed to the executor. Along
 * the way the operation's polling state moves through validating, awaiting_confirmation and then
 * running or awaiting_user_input. CloseAsync drains the queue before clearing the executor's state
 * on the UI thread.
 */
namespace ralroto.Services.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using ralroto.Forms.Common;
    using ralroto.Models.Chat;
    using ralroto.Services.Chat;

    /// <summary>
    /// Mechanical desktop-control entry point for the local UI automation
    /// server. It deliberately has no chat model, transcript, or loop concepts.
    /// </summary>
    internal sealed class DesktopAutomationSession
    {
        /// <summary>
        /// Used both as the UI dispatch target and as the owner of the confirmation dialog.
        /// </summary>
        private readonly IWin32Window owner;
        private readonly AutomationOperationQueue operations = new AutomationOperationQueue();
        private readonly ChatDesktopToolService executor = new ChatDesktopToolService(new ChatImageAttachmentService());
        /// <summary>
        /// Fixed for the session's lifetime and sent as the RequestId of every request built here.
        /// </summary>
        private readonly string sessionId = Guid.NewGuid().ToString("N");

        /// <summary>Creates a session bound to the UI thread owner.</summary>
        public DesktopAutomationSession(IWin32Window owner)
        {
            this.owner = owner ?? throw new ArgumentNullException("owner");
        }

        /// <summary>Starts one desktop operation after catalog validation and confirmation.</summary>
        public async Task<object> StartAsync(Dictionary<string, object> data, CancellationToken token)
        {
            AutomationOperation queued;
            if (!this.operations.TryEnqueue(
                    (operation, cancel) => this.ExecuteAsync(data, cancel, operation),
                    token,
                    out queued))
            {
                // The queue is full, so no operation is created and there is nothing to poll.
                return CreateFailure(
                    "[AUTOSESSION-002] This request was not started: " +
                    AutomationOperationQueue.MaxWaitingOperations +
                    " operations are already queued in this session. Wait for a queued " +
                    "operation to finish or cancel one, then retry.");
            }

            // Returns either the terminal payload or a pending handle that the client polls with
            // the operation id.
            return await this.operations.GetInitialResultAsync(queued).ConfigureAwait(false);
        }

        /// <summary>Reads one session-owned operation without preserving semantic task continuity.</summary>
        public object GetOperationResult(string id, bool cancel)
        {
            object result;
            // When cancel is true the call goes to TryCancel, which also returns the current
            // result. Unknown ids and entries already pruned or forgotten both end up as
            // AUTOSESSION-001.
            bool found = cancel ? this.operations.TryCancel(id, out result)
                : this.operations.TryGetResult(id, out result);
            return found ? result : CreateFailure("[AUTOSESSION-001] Operation is not available in this session.");
        }

        /// <summary>Executes one validated request serially on the form thread.</summary>
        public async Task<object> ExecuteAsync(
            Dictionary<string, object> data, CancellationToken token, AutomationOperation operation = null)
        {
            // Tool executors and display images are local singletons, not
            // reentrant per API session. The form lock preserves a single safe
            // mutation order across all loopback callers.
            await ChatDesktopToolService.ExecutionGate.WaitAsync(token).ConfigureAwait(false);
            // The gate is held for the whole UI execution, including any confirmation dialog, so
            // calls from all sessions wait while one dialog is open. The finally releases it even
            // when dispatch fails or is cancelled.
            try
            {
                return await this.InvokeAsync(
                    async () => await ExecuteOnUiAsync(data, operation, token), token).ConfigureAwait(false);
            }
            finally
            {
                ChatDesktopToolService.ExecutionGate.Release();
            }
        }

        private async Task<object> ExecuteOnUiAsync(
            Dictionary<string, object> data, AutomationOperation operation, CancellationToken token)
        {
            // The posted delegate may run after cancellation, so the token is checked again on the
            // UI thread.
            token.ThrowIfCancellationRequested();
            operation?.SetState("validating");
            // The catalog is read once, so a concurrent refresh cannot change definitions in the
            // middle of this request.
            AutomationCatalog catalog = DesktopToolCatalogService.Current.GetCatalog();
            object argumentsValue;
            // A missing arguments key is allowed. A key that is present but not an object is
            // rejected before the name lookup.
            if (data.TryGetValue("arguments", out argumentsValue) && !(argumentsValue is Dictionary<string, object>))
            {
                return CreatePayload(ChatToolResultData.CreateFailed(
                    "",
                    "",
                    "Tool arguments must be an object."));
            }

            string name = JsonObjectReader.GetString(data, "name");
            Dictionary<string, object> definition;
            if (!catalog.Tools.TryGetValue(name, out definition))
            {
                return CreatePayload(ChatToolResultData.CreateFailed(
                    "",
                    "",
                    "Tool is not supported by this desktop."));
            }

            // Tool metadata and the confirmation flags come from the catalog definition, not from
            // the caller. Only the arguments come from the request data.
            ChatToolRequest request = CreateRequest(data, definition);
            ChatToolCatalog validationCatalog = ChatToolCatalog.FromApiData(catalog.Data, catalog.Data);
            ChatToolValidationResult validation = validationCatalog.ValidateDesktopRequest(request);
            if (!validation.IsValid)
            {
                // Validation failures come back as normal payloads with a status rather than as
                // exceptions, so the operation completes with that payload.
                return CreatePayload(this.executor.CreateFailedResult(request, validation.ErrorMessage));
            }

            ChatToolExecutionContext context = this.executor.CreateExecutionContext(request);
            if (!string.IsNullOrEmpty(context.ValidationError))
            {
                return CreatePayload(this.executor.CreateFailedResult(request, context.ValidationError));
            }
            // Returns false only when the user declines. A cancellation during the dialog throws
            // instead.
            bool confirmed = await this.ConfirmExecutionAsync(
                request, validation.Tool, context, operation, token);
            if (!confirmed)
            {
                return CreatePayload(this.executor.Reject(request));
            }

            // The dialog may have taken a long time, so cancellation is checked again before
            // anything changes on the desktop.
            token.ThrowIfCancellationRequested();
            operation?.SetState(
                IsFolderPicker(request) ? "awaiting_user_input" : "running",
                IsFolderPicker(request) ? "Select a folder in the RALROTO dialog." : "");
            // The delay observes the token, so a cancellation here becomes a cancelled task
            // through InvokeAsync and then a cancelled operation result.
            if (request.Tool.Contains("screenshot") || request.Tool.EndsWith("_get_work_area_image"))
            {
                // Modal confirmation and window activation need a moment before
                // DWM snapshots are visually deterministic for verification.
                await Task.Delay(350, token);
            }
            return CreatePayload(await this.executor.ExecuteAsync(
                request, context, validationCatalog, token));
        }

        private ChatToolRequest CreateRequest(
            Dictionary<string, object> data,
            Dictionary<string, object> definition)
        {
            // A fresh ToolCallId is made for each call, while RequestId groups all calls of this
            // session.
            return new ChatToolRequest
            {
                RequestId = this.sessionId,
                ToolCallId = Guid.NewGuid().ToString("N"),
                Tool = JsonObjectReader.GetString(definition, "name"),
                Category = JsonObjectReader.GetString(definition, "category"),
                ExecutionTarget = "desktop",
                Title = JsonObjectReader.GetString(definition, "title"),
                ConfirmationPolicy = JsonObjectReader.GetString(definition, "confirmation_policy"),
                RequiresConfirmation = JsonObjectReader.GetBool(definition, "requires_confirmation"),
                Arguments = JsonObjectReader.GetObject(data, "arguments")
            };
        }

        private async Task<bool> ConfirmExecutionAsync(
            ChatToolRequest request,
            ChatToolDefinition definition,
            ChatToolExecutionContext context,
            AutomationOperation operation,
            CancellationToken token)
        {
            if (!ChatDesktopToolService.IsConfirmationRequired(definition, context))
            {
                return true;
            }

            // When the context gives no message, the user sees the tool title followed by the
            // serialized arguments.
            string message = string.IsNullOrWhiteSpace(context.ConfirmationMessage)
                ? "Allow the connected assistant to run \"" + request.Title + "\"?" +
                    Environment.NewLine + AutomationJson.Serialize(request.Arguments)
                : context.ConfirmationMessage;
            // The message text is also exposed to pollers, so a client can see what the user is
            // being asked.
            operation?.SetState("awaiting_confirmation", message);
            bool confirmed = await ShowConfirmationAsync(
                this.owner,
                message,
                token);
            // Throws even after an approval if cancellation arrived while the dialog was open, so
            // nothing runs.
            token.ThrowIfCancellationRequested();
            if (!confirmed)
            {
                return false;
            }
            // Recorded only after an affirmative answer, for the executor to read from the
            // context.
            context.WasConfirmedByUser = true;
            return true;
        }

        // The WPF dialog is called from its own method, so a call that needs no confirmation
        // loads no WPF type (Mono has none).
        private static Task<bool> ShowConfirmationAsync(IWin32Window owner, string message, CancellationToken token)
        {
            return AssistantConfirmationDialog.ConfirmAsync(owner, message, token);
        }

        private static bool IsFolderPicker(ChatToolRequest request)
        {
            // Every tool with this prefix counts as a picker. The file system tool counts only for
            // select_folder with an empty path, so an explicit path such as C:\data runs without
            // waiting on the user.
            if (request.Tool.StartsWith("desktop_windows_select_", StringComparison.Ordinal))
            {
                return true;
            }
            return request.Tool == "desktop_windows_file_system" &&
                   JsonObjectReader.GetString(request.Arguments, "action") == "select_folder" &&
                   JsonObjectReader.GetString(request.Arguments, "path").Length == 0;
        }

        /// <summary>Clears session state on its owning form thread.</summary>
        public async Task CloseAsync()
        {
            // The running operation finishes or cancels first, so executor state is not cleared
            // underneath it.
            await this.operations.CloseAsync().ConfigureAwait(false);
            // If the window can no longer be dispatched to, clearing is skipped because there is
            // no UI thread to run it on.
            if (!DesktopUiDispatcher.IsAvailable(this.owner))
            {
                return;
            }
            // Uses CancellationToken.None so cleanup runs even when the request that closed the
            // session was cancelled.
            await this.InvokeAsync(() =>
            {
                this.executor.ClearConversationState();
                return Task.FromResult<object>(null);
            }, CancellationToken.None).ConfigureAwait(false);
        }

        private Task<object> InvokeAsync(Func<Task<object>> action, CancellationToken token)
        {
            // RunContinuationsAsynchronously keeps the awaiting callers from resuming inline on
            // the UI thread when the result is set.
            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!DesktopUiDispatcher.IsAvailable(this.owner))
            {
                // Background loopback requests can outlive the desktop window.
                // Reject immediately instead of blocking an automation client
                // on a UI thread that is closing and no longer dispatchable.
                completion.SetException(new InvalidOperationException("RALROTO is closing."));
                return completion.Task;
            }
            // BeginInvoke only posts the work, so this method returns at once. The try block keeps
            // any exception from escaping the async delegate.
            DesktopUiDispatcher.BeginInvoke(
                this.owner,
                new Action(async () =>
                {
                    try
                    {
                        token.ThrowIfCancellationRequested();
                        completion.TrySetResult(await action());
                    }
                    catch (OperationCanceledException)
                    {
                        // Makes the returned task cancelled, so the await in AutomationOperation
                        // sees OperationCanceledException and produces its cancelled payload.
                        completion.TrySetCanceled();
                    }
                    catch (Exception exception)
                    {
                        completion.TrySetException(exception);
                    }
                }));
            return completion.Task;
        }

        private static object CreatePayload(ChatToolResultData result)
        {
            // Uses the same status, result and error keys as CreateFailure, so clients parse one
            // shape.
            return new Dictionary<string, object>
            {
                { "status", result.Status },
                { "result", result.Result },
                { "error", result.Error }
            };
        }

        private static object CreateFailure(string message)
        {
            return new { status = "failed", result = (object)null, error = new { message } };
        }
    }
}
