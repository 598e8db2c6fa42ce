/*
 * Wraps the chat server's HTTP endpoints in typed async calls: each public method builds a
 * payload, sends it through the shared ChatApiClient and turns the ChatApiResult into a
 * ChatOperationResult holding either parsed model objects or the server's message and error code.
 * Login, registration and Google sign-in send an empty token, while most calls that take a session
 * send its access token. Google sign-in runs as a fixed sequence: start a desktop session, open
 * the returned page in the system browser, poll its status every two seconds, then exchange it for
 * a login session. Outgoing chat messages also carry a client context gathered from SolidWorks,
 * the app's version and language, and Windows registry and environment data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Ralroto.Localization;
using ralroto.Models.Chat;
using ralroto.Services.Automation;
using ralroto.Services.Localization;

namespace ralroto.Services.Chat
{
    internal sealed class RalrotoChatService
    {
        /// <summary>
        /// Together with the two-second interval below, this caps the wait at 300 × 2 s = 600 s
        /// (about ten minutes) of delays, plus the time each status request takes. After that,
        /// WaitForGoogleAuthAsync reports GOOGLE_AUTH_EXPIRED.
        /// </summary>
        private const int GoogleAuthPollAttemptCount = 300;
        private static readonly TimeSpan GoogleAuthPollInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Set only through the constructor, so every request from one service instance goes
        /// through the same client.
        /// </summary>
        private readonly ChatApiClient apiClient;

        public RalrotoChatService(ChatApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        /// <summary>
        /// Sends the credentials with an empty token, since no session exists yet. The typed email
        /// is passed to ParseSession as the fallback for when the response has no user email.
        /// </summary>
        public async Task<ChatOperationResult<ChatLoginSession>> LoginAsync(
            string email,
            string password,
            bool keepSignedIn,
            CancellationToken cancellationToken)
        {
            object payload = CreateLoginPayload(email, password, keepSignedIn);

            ChatApiResult result = await apiClient.PostAsync("auth/login", "", payload, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatLoginSession>.Success(ParseSession(result.Data, email))
                : ChatOperationResult<ChatLoginSession>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Follows the same flow as LoginAsync against auth/register. The confirmation password is
        /// sent next to the password without the two being compared here.
        /// </summary>
        public async Task<ChatOperationResult<ChatLoginSession>> RegisterAsync(
            string name,
            string email,
            string password,
            string passwordConfirmation,
            bool keepSignedIn,
            CancellationToken cancellationToken)
        {
            object payload = CreateRegistrationPayload(name, email, password, passwordConfirmation, keepSignedIn);

            ChatApiResult result = await apiClient.PostAsync("auth/register", "", payload, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatLoginSession>.Success(ParseSession(result.Data, email))
                : ChatOperationResult<ChatLoginSession>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Each step depends on the one before it. The start response supplies the session id,
        /// browser address and exchange token used later, and the browser opens only after a valid
        /// start. Progress is reported as WaitingForBrowser before polling and as Exchanging before
        /// the final exchange. Each failure returns early with its own message and code.
        /// </summary>
        public async Task<ChatOperationResult<ChatLoginSession>> LoginWithGoogleAsync(
            bool keepSignedIn,
            IProgress<DesktopGoogleAuthStage> progress,
            CancellationToken cancellationToken)
        {
            ChatOperationResult<DesktopGoogleAuthStartData> startResult = await StartGoogleAuthAsync(keepSignedIn, cancellationToken).ConfigureAwait(false);
            if (!startResult.IsSuccessful)
            {
                return ChatOperationResult<ChatLoginSession>.Failure(startResult.ErrorMessage, startResult.ErrorCode);
            }

            // Checks cancellation again before launching the browser, so a cancel that arrives
            // during the start request does not open a sign-in page.
            cancellationToken.ThrowIfCancellationRequested();
            string openErrorCode;
            if (!TryOpenGoogleAuthPage(startResult.Value.AuthUrl, out openErrorCode))
            {
                return ChatOperationResult<ChatLoginSession>.Failure("Could not open the Google sign-in page.", openErrorCode);
            }

            ReportGoogleAuthStage(progress, DesktopGoogleAuthStage.WaitingForBrowser);
            ChatOperationResult<object> authResult = await WaitForGoogleAuthAsync(startResult.Value, cancellationToken).ConfigureAwait(false);
            if (!authResult.IsSuccessful)
            {
                return ChatOperationResult<ChatLoginSession>.Failure(authResult.ErrorMessage, authResult.ErrorCode);
            }

            ReportGoogleAuthStage(progress, DesktopGoogleAuthStage.Exchanging);
            // The exchange token from the start response is sent only here, after polling has
            // reported completion.
            return await ExchangeGoogleAuthAsync(startResult.Value, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A start response is accepted only if IsValid holds. ParseDate falls back to the current
        /// time, so a missing or unparsable expires_at yields an expiry that has already passed by
        /// the time IsValid compares it. Such a response therefore ends as
        /// GOOGLE_AUTH_RESPONSE_INVALID.
        /// </summary>
        private async Task<ChatOperationResult<DesktopGoogleAuthStartData>> StartGoogleAuthAsync(bool keepSignedIn, CancellationToken cancellationToken)
        {
            object payload = CreateGoogleLoginPayload(keepSignedIn);
            ChatApiResult result = await apiClient.PostAsync("auth/google/desktop/start", "", payload, cancellationToken).ConfigureAwait(false);
            if (!result.IsSuccessful)
            {
                return ChatOperationResult<DesktopGoogleAuthStartData>.Failure(result.Message, result.ErrorCode);
            }

            DesktopGoogleAuthStartData startData = DesktopGoogleAuthStartData.FromDictionary(result.Data);
            return startData.IsValid()
                ? ChatOperationResult<DesktopGoogleAuthStartData>.Success(startData)
                : ChatOperationResult<DesktopGoogleAuthStartData>.Failure(
                    "Google sign-in returned an invalid response.",
                    "GOOGLE_AUTH_RESPONSE_INVALID");
        }

        /// <summary>
        /// Keeps polling while GetGoogleAuthCompletion returns null, which means pending. Any
        /// non-null result, success or failure, ends the wait at once, including a failed status
        /// request, which is not retried.
        /// </summary>
        private async Task<ChatOperationResult<object>> WaitForGoogleAuthAsync(
            DesktopGoogleAuthStartData startData,
            CancellationToken cancellationToken)
        {
            for (int attempt = 0; attempt < GoogleAuthPollAttemptCount; attempt++)
            {
                ChatOperationResult<string> statusResult = await GetGoogleAuthStatusAsync(startData.SessionId, cancellationToken).ConfigureAwait(false);
                ChatOperationResult<object> completed = GetGoogleAuthCompletion(statusResult);
                if (completed != null)
                {
                    return completed;
                }

                // The delay comes after the check, so the first status request goes out
                // immediately and a finished sign-in is noticed within about two seconds.
                // Cancelling the token here throws OperationCanceledException instead of returning
                // a failure result.
                await Task.Delay(GoogleAuthPollInterval, cancellationToken).ConfigureAwait(false);
            }

            return ChatOperationResult<object>.Failure(
                "Google sign-in session expired.",
                "GOOGLE_AUTH_EXPIRED");
        }

        private async Task<ChatOperationResult<string>> GetGoogleAuthStatusAsync(string sessionId, CancellationToken cancellationToken)
        {
            // Escaping keeps characters such as '/' or '?' in the server-issued id from changing
            // the request path.
            string escapedSessionId = Uri.EscapeDataString(sessionId);
            string path = "auth/google/desktop/" + escapedSessionId + "/status";
            ChatApiResult result = await apiClient.GetAsync(path, "", cancellationToken).ConfigureAwait(false);
            return result.IsSuccessful
                ? ChatOperationResult<string>.Success(JsonObjectReader.GetString(result.Data, "status"))
                : ChatOperationResult<string>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Maps the polled status to three outcomes: null for "pending" (keep polling), success for
        /// "completed", and a failure for anything else. Comparison is exact and case-sensitive, so
        /// "Pending" falls through to GOOGLE_AUTH_RESPONSE_INVALID.
        /// </summary>
        private static ChatOperationResult<object> GetGoogleAuthCompletion(ChatOperationResult<string> statusResult)
        {
            if (!statusResult.IsSuccessful)
            {
                return ChatOperationResult<object>.Failure(statusResult.ErrorMessage, statusResult.ErrorCode);
            }

            if (statusResult.Value == "pending")
            {
                return null;
            }

            if (statusResult.Value == "completed")
            {
                // The payload is a placeholder. LoginWithGoogleAsync reads only IsSuccessful and
                // the error fields of this result.
                return ChatOperationResult<object>.Success(new object());
            }

            if (statusResult.Value == "expired")
            {
                return ChatOperationResult<object>.Failure("Google sign-in session expired.", "GOOGLE_AUTH_EXPIRED");
            }

            if (statusResult.Value == "consumed")
            {
                return ChatOperationResult<object>.Failure("Google sign-in session was already used.", "GOOGLE_AUTH_ALREADY_USED");
            }

            return ChatOperationResult<object>.Failure("Google sign-in returned an invalid status.", "GOOGLE_AUTH_RESPONSE_INVALID");
        }

        /// <summary>
        /// Passes an empty fallback email, so the session's Email comes only from the response's
        /// user object. Unlike LoginAsync, the parsed session is also checked with IsValid before
        /// it is returned.
        /// </summary>
        private async Task<ChatOperationResult<ChatLoginSession>> ExchangeGoogleAuthAsync(
            DesktopGoogleAuthStartData startData,
            CancellationToken cancellationToken)
        {
            object payload = CreateGoogleExchangePayload(startData);
            ChatApiResult result = await apiClient.PostAsync("auth/google/desktop/exchange", "", payload, cancellationToken).ConfigureAwait(false);
            if (!result.IsSuccessful)
            {
                return ChatOperationResult<ChatLoginSession>.Failure(result.Message, result.ErrorCode);
            }

            ChatLoginSession session = ParseSession(result.Data, "");
            return session.IsValid()
                ? ChatOperationResult<ChatLoginSession>.Success(session)
                : ChatOperationResult<ChatLoginSession>.Failure(
                    "Google sign-in returned an invalid session.",
                    "GOOGLE_AUTH_RESPONSE_INVALID");
        }

        private static bool TryOpenGoogleAuthPage(string authUrl, out string errorCode)
        {
            // This default means every false return after the address check carries the
            // browser-open code. Only a rejected address replaces it with GOOGLE_AUTH_URL_INVALID.
            errorCode = "GOOGLE_AUTH_BROWSER_OPEN_FAILED";
            Uri authUri;
            if (!TryGetGoogleAuthUri(authUrl, out authUri))
            {
                errorCode = "GOOGLE_AUTH_URL_INVALID";
                return false;
            }

            try
            {
                // UseShellExecute hands the address to the system's default handler instead of
                // treating it as an executable path. The absolute form of the parsed Uri is used
                // rather than the raw string.
                Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = authUri.AbsoluteUri,
                    UseShellExecute = true
                });
                // A null Process is reported as a failed open.
                if (process == null)
                {
                    return false;
                }

                // Disposing releases only this process handle; the opened browser keeps running.
                process.Dispose();
                return true;
            }
            catch (Win32Exception)
            {
                // Launch errors are reported through the false return and error code rather than
                // propagated to the caller.
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private static bool TryGetGoogleAuthUri(string authUrl, out Uri authUri)
        {
            if (!Uri.TryCreate(authUrl, UriKind.Absolute, out authUri))
            {
                return false;
            }

            if (authUri.Scheme == Uri.UriSchemeHttps)
            {
                return true;
            }

            return authUri.Scheme == Uri.UriSchemeHttp && authUri.IsLoopback;
        }

        /// <summary>
        /// Progress reporting is optional; a null reporter is ignored.
        /// </summary>
        private static void ReportGoogleAuthStage(IProgress<DesktopGoogleAuthStage> progress, DesktopGoogleAuthStage stage)
        {
            if (progress != null)
            {
                progress.Report(stage);
            }
        }

        /// <summary>
        /// Each entry of the response's models array becomes a ChatModel, kept in response order.
        /// </summary>
        public async Task<ChatOperationResult<List<ChatModel>>> GetModelsAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            ChatApiResult result = await apiClient.GetAsync("models", session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<List<ChatModel>>.Success(ParseModels(result.Data))
                : ChatOperationResult<List<ChatModel>>.Failure(result.Message, result.ErrorCode);
        }

        public async Task<ChatOperationResult<ChatUsageInfo>> GetUsageAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            ChatApiResult result = await apiClient.GetAsync("usage", session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatUsageInfo>.Success(ChatUsageInfo.FromDictionary(result.Data))
                : ChatOperationResult<ChatUsageInfo>.Failure(result.Message, result.ErrorCode);
        }

        public async Task<ChatOperationResult<ChatBusinessAccountOverview>> GetBusinessAccountsAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            ChatApiResult result = await apiClient.GetAsync("business-accounts", session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatBusinessAccountOverview>.Success(ChatBusinessAccountOverview.FromDictionary(result.Data))
                : ChatOperationResult<ChatBusinessAccountOverview>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// After a successful PATCH, its body is ignored and usage is fetched again with a separate
        /// GET, so the returned info reflects the server state after the switch. A failure of that
        /// second call is returned as is, even though the switch itself succeeded. A null
        /// businessAccountId keeps its key in the payload with a null value.
        /// </summary>
        public async Task<ChatOperationResult<ChatUsageInfo>> SwitchCreditSourceAsync(
            ChatLoginSession session,
            string creditSource,
            int? businessAccountId,
            CancellationToken cancellationToken)
        {
            object payload = CreateCreditSourcePayload(creditSource, businessAccountId);

            ChatApiResult result = await apiClient.PatchAsync("credit-source", session.AccessToken, payload, cancellationToken).ConfigureAwait(false);
            if (!result.IsSuccessful)
            {
                return ChatOperationResult<ChatUsageInfo>.Failure(result.Message, result.ErrorCode);
            }

            return await GetUsageAsync(session, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike SwitchCreditSourceAsync, this parses the PATCH response itself as the new usage
        /// info. A null limit is still sent under daily_spending_limit_usd rather than left out.
        /// </summary>
        public async Task<ChatOperationResult<ChatUsageInfo>> UpdateDailySpendingLimitAsync(ChatLoginSession session, int? dailySpendingLimitUsd, CancellationToken cancellationToken)
        {
            object payload = CreateDailySpendingLimitPayload(dailySpendingLimitUsd);

            ChatApiResult result = await apiClient.PatchAsync("spending-limit", session.AccessToken, payload, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatUsageInfo>.Success(ChatUsageInfo.FromDictionary(result.Data))
                : ChatOperationResult<ChatUsageInfo>.Failure(result.Message, result.ErrorCode);
        }

        public async Task<ChatOperationResult<List<ChatConversation>>> GetConversationsAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            ChatApiResult result = await apiClient.GetAsync("chat/conversations", session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<List<ChatConversation>>.Success(ParseConversations(result.Data))
                : ChatOperationResult<List<ChatConversation>>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// The returned list holds only the items that pass ParseTimeline's IsRenderable filter.
        /// </summary>
        public async Task<ChatOperationResult<List<ChatTimelineItem>>> GetTimelineAsync(ChatLoginSession session, int conversationId, CancellationToken cancellationToken)
        {
            ChatApiResult result = await apiClient.GetAsync("chat/conversations/" + conversationId.ToString(), session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<List<ChatTimelineItem>>.Success(ParseTimeline(result.Data))
                : ChatOperationResult<List<ChatTimelineItem>>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Success carries only a placeholder object; callers can rely on IsSuccessful alone.
        /// </summary>
        public async Task<ChatOperationResult<object>> DeleteConversationAsync(ChatLoginSession session, int conversationId, CancellationToken cancellationToken)
        {
            ChatApiResult result = await apiClient.DeleteAsync("chat/conversations/" + conversationId.ToString(), session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<object>.Success(new object())
                : ChatOperationResult<object>.Failure(result.Message, result.ErrorCode);
        }

        public async Task<ChatOperationResult<ChatImageAttachment>> GetImageAsync(
            ChatLoginSession session,
            string imageId,
            CancellationToken cancellationToken)
        {
            // A null id is escaped as an empty segment, which gives the path chat/images/.
            string path = "chat/images/" + Uri.EscapeDataString(imageId ?? "");
            ChatApiResult result = await apiClient.GetAsync(path, session.AccessToken, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatImageAttachment>.Success(ChatImageAttachment.FromDictionary(result.Data))
                : ChatOperationResult<ChatImageAttachment>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Makes no apiClient call. It refreshes the shared DesktopToolCatalogService with the
        /// session, then builds the catalog from its current data, passing the same dictionary as
        /// both arguments to FromApiData. This method always returns success and builds no failure
        /// result itself.
        /// </summary>
        public async Task<ChatOperationResult<ChatToolCatalog>> GetToolCatalogAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            DesktopToolCatalogService catalogs = DesktopToolCatalogService.Current;
            await catalogs.RefreshAsync(session, cancellationToken).ConfigureAwait(false);
            Dictionary<string, object> source = catalogs.GetCatalog().Data;
            return ChatOperationResult<ChatToolCatalog>.Success(ChatToolCatalog.FromApiData(source, source));
        }

        /// <summary>
        /// The result is read from the conversation object inside the response rather than from its
        /// top level.
        /// </summary>
        public async Task<ChatOperationResult<ChatConversation>> SendMessageAsync(
            ChatLoginSession session,
            ChatSendMessageData message,
            CancellationToken cancellationToken)
        {
            Dictionary<string, object> payload = CreateMessagePayload(message);
            ChatApiResult result = await apiClient.PostAsync("chat/messages", session.AccessToken, payload, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatConversation>.Success(ParseAcceptedConversation(result.Data))
                : ChatOperationResult<ChatConversation>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// A 404 that has no server error code gets its own CHATFEED_404 failure through
        /// CreateFeedbackFailure. On success, the updated message is read from the response's
        /// message object.
        /// </summary>
        public async Task<ChatOperationResult<ChatMessage>> UpdateMessageFeedbackAsync(
            ChatLoginSession session,
            int messageId,
            string feedback,
            CancellationToken cancellationToken)
        {
            string path = "chat/messages/" + messageId.ToString() + "/feedback";
            Dictionary<string, object> payload = CreateFeedbackPayload(feedback);
            ChatApiResult result = await apiClient.PatchAsync(path, session.AccessToken, payload, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<ChatMessage>.Success(ParseFeedbackMessage(result.Data))
                : CreateFeedbackFailure(result);
        }

        /// <summary>
        /// Posts a tool call's status, result and error, keyed by its request id and tool call id.
        /// Success carries only a placeholder object.
        /// </summary>
        public async Task<ChatOperationResult<object>> SendToolResultAsync(ChatLoginSession session, ChatToolResultData toolResult, CancellationToken cancellationToken)
        {
            object payload = CreateToolPayload(toolResult);
            ChatApiResult result = await apiClient.PostAsync("chat/tool-results", session.AccessToken, payload, cancellationToken).ConfigureAwait(false);

            return result.IsSuccessful
                ? ChatOperationResult<object>.Success(new object())
                : ChatOperationResult<object>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// No request is made for a null or invalid session. Otherwise the PostAsync task is
        /// returned as a plain Task, so its ChatApiResult is discarded and a failed logout is not
        /// reported to the caller.
        /// </summary>
        public Task LogoutAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            if (session == null || !session.IsValid())
            {
                return Task.FromResult(0);
            }

            return apiClient.PostAsync("auth/logout", session.AccessToken, new { }, cancellationToken);
        }

        private static Dictionary<string, object> CreateDailySpendingLimitPayload(int? limitUsd)
        {
            return new Dictionary<string, object>
            {
                { "daily_spending_limit_usd", limitUsd }
            };
        }

        private static Dictionary<string, object> CreateCreditSourcePayload(string creditSource, int? businessAccountId)
        {
            return new Dictionary<string, object>
            {
                { "credit_source", creditSource },
                { "business_account_id", businessAccountId }
            };
        }

        private static object CreateLoginPayload(string email, string password, bool keepSignedIn)
        {
            return new
            {
                email = email,
                password = password,
                login_days = GetLoginDays(keepSignedIn),
                login_hours = GetLoginHours(keepSignedIn)
            };
        }

        private static object CreateRegistrationPayload(
            string name,
            string email,
            string password,
            string passwordConfirmation,
            bool keepSignedIn)
        {
            return new
            {
                name = name,
                email = email,
                password = password,
                password_confirmation = passwordConfirmation,
                login_days = GetLoginDays(keepSignedIn),
                login_hours = GetLoginHours(keepSignedIn)
            };
        }

        private static object CreateGoogleLoginPayload(bool keepSignedIn)
        {
            return new
            {
                login_days = GetLoginDays(keepSignedIn),
                login_hours = GetLoginHours(keepSignedIn)
            };
        }

        private static object CreateGoogleExchangePayload(DesktopGoogleAuthStartData startData)
        {
            return new
            {
                session_id = startData.SessionId,
                exchange_token = startData.ExchangeToken
            };
        }

        /// <summary>
        /// keepSignedIn chooses between a 30-day login (30 days, 0 hours) and an 8-hour one (0
        /// days, 8 hours). Each payload uses this helper together with GetLoginHours, so exactly
        /// one of the two fields is non-zero.
        /// </summary>
        private static int GetLoginDays(bool keepSignedIn)
        {
            return keepSignedIn ? 30 : 0;
        }

        private static int GetLoginHours(bool keepSignedIn)
        {
            return keepSignedIn ? 0 : 8;
        }

        /// <summary>
        /// Every key is always present, even when its value is null. client_context is added last,
        /// and only when at least one context block has content.
        /// </summary>
        private static Dictionary<string, object> CreateMessagePayload(ChatSendMessageData message)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "request_id", message.RequestId },
                { "conversation_id", message.ConversationId },
                { "model_id", message.ModelId },
                { "reasoning", message.Reasoning },
                { "message", message.Message },
                { "max_tokens", message.MaxTokens },
                { "attachments", GetAttachmentPayload(message.Attachments) }
            };
            AddContextBlock(payload, "client_context", CreateClientContext());
            return payload;
        }

        private static Dictionary<string, object> CreateFeedbackPayload(string feedback)
        {
            return new Dictionary<string, object>
            {
                { "feedback", feedback }
            };
        }

        /// <summary>
        /// Treats a 404 with no error code as the feedback endpoint being unavailable. For example,
        /// StatusCode 404 with ErrorCode "" gives CHATFEED_404, while a 404 that carries an error
        /// code keeps the server's own message and code.
        /// </summary>
        private static ChatOperationResult<ChatMessage> CreateFeedbackFailure(ChatApiResult result)
        {
            if (result.StatusCode == (int)HttpStatusCode.NotFound
                && string.IsNullOrWhiteSpace(result.ErrorCode))
            {
                return ChatOperationResult<ChatMessage>.Failure(
                    "Message feedback is not available on this server yet.",
                    "CHATFEED_404");
            }

            return ChatOperationResult<ChatMessage>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Skips null or unsendable attachments and stops once four payloads have been added, so
        /// six sendable images send only the first four. A null list gives an empty array rather
        /// than null.
        /// </summary>
        private static List<Dictionary<string, object>> GetAttachmentPayload(List<ChatImageAttachment> attachments)
        {
            List<Dictionary<string, object>> payload = new List<Dictionary<string, object>>();
            if (attachments == null)
            {
                return payload;
            }

            foreach (ChatImageAttachment attachment in attachments)
            {
                if (attachment == null || !attachment.IsSendable())
                {
                    continue;
                }

                payload.Add(attachment.ToPayload());
                if (payload.Count == 4)
                {
                    break;
                }
            }

            return payload;
        }

        /// <summary>
        /// Each block is left out when null or empty, so the result can itself be empty, in which
        /// case CreateMessagePayload drops it.
        /// </summary>
        private static Dictionary<string, object> CreateClientContext()
        {
            Dictionary<string, object> context = new Dictionary<string, object>();
            AddContextBlock(context, "solidworks", ApiToolsSolidWorks.GetClientContext());
            AddContextBlock(context, "ralroto", CreateRalrotoContext());
            AddContextBlock(context, "windows", CreateWindowsContext());
            return context;
        }

        /// <summary>
        /// The product version is added first. Locale and language follow only when a current
        /// language is set, and blank values are dropped by AddContextValue.
        /// </summary>
        private static Dictionary<string, object> CreateRalrotoContext()
        {
            Dictionary<string, object> context = new Dictionary<string, object>();
            SupportedLanguage language = LocalizationService.Current.CurrentLanguage;
            AddContextValue(context, "version", System.Windows.Forms.Application.ProductVersion);
            if (language == null)
            {
                return context;
            }
            AddContextValue(context, "locale", language.CultureName);
            AddContextValue(context, "language", language.EnglishName);
            return context;
        }

        private static Dictionary<string, object> CreateWindowsContext()
        {
            Dictionary<string, object> context = new Dictionary<string, object>();
            AddContextValue(context, "version", GetWindowsRegistryValue("ProductName"));
            AddContextValue(context, "build", GetWindowsBuild());
            AddContextValue(context, "architecture", GetWindowsArchitecture());
            return context;
        }

        /// <summary>
        /// Prefers CurrentBuildNumber and reads CurrentBuild only when the first value comes back
        /// empty.
        /// </summary>
        private static string GetWindowsBuild()
        {
            string build = GetWindowsRegistryValue("CurrentBuildNumber");
            if (build.Length > 0)
            {
                return build;
            }

            return GetWindowsRegistryValue("CurrentBuild");
        }

        /// <summary>
        /// Registry.GetValue returns the "" default when the value is missing and null when the key
        /// is missing. Convert.ToString turns null into "", and the caught read errors also give
        /// "", which AddContextValue then leaves out.
        /// </summary>
        private static string GetWindowsRegistryValue(string name)
        {
            try
            {
                return Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", name, "")) ?? "";
            }
            catch (System.IO.IOException)
            {
                return "";
            }
            catch (System.Security.SecurityException)
            {
                return "";
            }
            catch (UnauthorizedAccessException)
            {
                return "";
            }
        }

        /// <summary>
        /// PROCESSOR_ARCHITEW6432 is set for a 32-bit process on 64-bit Windows and holds the
        /// machine's real architecture, so it is read first, with PROCESSOR_ARCHITECTURE as the
        /// fallback. Known names are normalised, so AMD64 becomes x64. Other values are
        /// lower-cased, and a missing value gives "".
        /// </summary>
        private static string GetWindowsArchitecture()
        {
            string value = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            if (string.IsNullOrWhiteSpace(value))
            {
                value = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            }

            if (string.Equals(value, "AMD64", StringComparison.OrdinalIgnoreCase))
            {
                return "x64";
            }

            if (string.Equals(value, "ARM64", StringComparison.OrdinalIgnoreCase))
            {
                return "arm64";
            }

            if (string.Equals(value, "x86", StringComparison.OrdinalIgnoreCase))
            {
                return "x86";
            }

            return string.IsNullOrWhiteSpace(value) ? "" : value.ToLowerInvariant();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key; callers use fixed, distinct keys. Skipping
        /// null or empty blocks means no empty object is ever sent.
        /// </summary>
        private static void AddContextBlock(Dictionary<string, object> parent, string key, Dictionary<string, object> context)
        {
            if (context == null || context.Count == 0)
            {
                return;
            }

            parent.Add(key, context);
        }

        /// <summary>
        /// Blank values are left out entirely instead of being sent as empty strings.
        /// </summary>
        private static void AddContextValue(Dictionary<string, object> context, string key, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            context.Add(key, value);
        }

        private static object CreateToolPayload(ChatToolResultData toolResult)
        {
            return new
            {
                request_id = toolResult.RequestId,
                tool_call_id = toolResult.ToolCallId,
                status = toolResult.Status,
                result = toolResult.Result,
                error = toolResult.Error
            };
        }

        /// <summary>
        /// A missing or unparsable expires_at becomes the current UTC time through ParseDate. The
        /// email comes from user.email when it is present, otherwise from the caller's fallback.
        /// </summary>
        private static ChatLoginSession ParseSession(Dictionary<string, object> data, string email)
        {
            string userEmail = GetSessionEmail(data, email);

            return new ChatLoginSession
            {
                AccessToken = JsonObjectReader.GetString(data, "token"),
                TokenType = JsonObjectReader.GetString(data, "token_type"),
                Email = userEmail,
                ExpiresAt = ParseDate(JsonObjectReader.GetString(data, "expires_at"))
            };
        }

        private static string GetSessionEmail(Dictionary<string, object> data, string fallbackEmail)
        {
            Dictionary<string, object> user = JsonObjectReader.GetObject(data, "user");
            string userEmail = JsonObjectReader.GetString(user, "email");
            return userEmail.Length > 0 ? userEmail : fallbackEmail;
        }

        /// <summary>
        /// Parsed dates are normalised to UTC. Anything TryParse rejects, including an empty
        /// string, gives the current UTC time instead of an error.
        /// </summary>
        private static DateTimeOffset ParseDate(string value)
        {
            DateTimeOffset parsed;

            if (DateTimeOffset.TryParse(value, out parsed))
            {
                return parsed.ToUniversalTime();
            }

            return DateTimeOffset.UtcNow;
        }

        private static List<ChatModel> ParseModels(Dictionary<string, object> data)
        {
            List<ChatModel> models = new List<ChatModel>();
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "models"))
            {
                models.Add(ChatModel.FromDictionary(item));
            }

            return models;
        }

        private static List<ChatConversation> ParseConversations(Dictionary<string, object> data)
        {
            List<ChatConversation> conversations = new List<ChatConversation>();
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "conversations"))
            {
                conversations.Add(ChatConversation.FromDictionary(item));
            }

            return conversations;
        }

        /// <summary>
        /// Items whose IsRenderable is false are dropped, so the list can be shorter than the
        /// server's timeline.
        /// </summary>
        private static List<ChatTimelineItem> ParseTimeline(Dictionary<string, object> data)
        {
            List<ChatTimelineItem> items = new List<ChatTimelineItem>();
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "timeline"))
            {
                ChatTimelineItem timelineItem = ChatTimelineItem.FromDictionary(item);
                if (timelineItem.IsRenderable())
                {
                    items.Add(timelineItem);
                }
            }

            return items;
        }

        private static ChatConversation ParseAcceptedConversation(Dictionary<string, object> data)
        {
            Dictionary<string, object> conversation = JsonObjectReader.GetObject(data, "conversation");
            return ChatConversation.FromDictionary(conversation);
        }

        private static ChatMessage ParseFeedbackMessage(Dictionary<string, object> data)
        {
            Dictionary<string, object> message = JsonObjectReader.GetObject(data, "message");
            return ChatMessage.FromDictionary(message);
        }

        /// <summary>
        /// Holds the start response. Its properties have private setters and are filled only by
        /// FromDictionary, and ExchangeToken is kept here until ExchangeGoogleAuthAsync sends it.
        /// </summary>
        private sealed class DesktopGoogleAuthStartData
        {
            public string SessionId { get; private set; }

            public string ExchangeToken { get; private set; }

            public string AuthUrl { get; private set; }

            public DateTimeOffset ExpiresAt { get; private set; }

            /// <summary>
            /// All three strings must be non-blank and the expiry must be later than the time of
            /// the check; any other case makes the start response invalid.
            /// </summary>
            public bool IsValid()
            {
                return !string.IsNullOrWhiteSpace(SessionId)
                    && !string.IsNullOrWhiteSpace(ExchangeToken)
                    && !string.IsNullOrWhiteSpace(AuthUrl)
                    && ExpiresAt > DateTimeOffset.UtcNow;
            }

            public static DesktopGoogleAuthStartData FromDictionary(Dictionary<string, object> data)
            {
                return new DesktopGoogleAuthStartData
                {
                    SessionId = JsonObjectReader.GetString(data, "session_id"),
                    ExchangeToken = JsonObjectReader.GetString(data, "exchange_token"),
                    AuthUrl = JsonObjectReader.GetString(data, "auth_url"),
                    ExpiresAt = ParseDate(JsonObjectReader.GetString(data, "expires_at"))
                };
            }
        }
    }
}
