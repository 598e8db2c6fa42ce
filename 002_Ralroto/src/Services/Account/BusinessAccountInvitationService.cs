/*
 * Sends invite, accept, decline, resend and cancel requests for business-account invitations to
 * the chat API. Each public call builds a relative path such as
 * business-accounts/7/invitations/12. It hands a request lambda plus a response reader to
 * SendAsync, which supplies the current session's access token and turns the ChatApiResult into a
 * typed ChatOperationResult. Invite and resend read a delivery record from the response, while
 * accept, decline and cancel only report success. An UNAUTHENTICATED reply clears the shared
 * session in AccountSessionService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Services.Account
{
    /// <summary>Shared Business member and invitation lifecycle used by Account UI.</summary>
    internal sealed class BusinessAccountInvitationService
    {
        public const string UnauthenticatedErrorCode = "UNAUTHENTICATED";
        public const string MemberAlreadyExistsErrorCode = "MEMBER_ALREADY_EXISTS";
        public const string InvitationAlreadyExistsErrorCode = "INVITATION_ALREADY_EXISTS";
        public const string InvitationNotFoundErrorCode = "INVITATION_NOT_FOUND";
        public const string InvitationRateLimitedErrorCode = "INVITATION_RATE_LIMITED";
        public const string ForbiddenErrorCode = "BUSINESS_ACCOUNT_FORBIDDEN";
        public const int MaxEmailLength = 255;
        private readonly ChatApiClient apiClient;

        public BusinessAccountInvitationService() : this(new ChatApiClient()) { }
        internal BusinessAccountInvitationService(ChatApiClient apiClient) { this.apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient)); }
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email) || email.Length > MaxEmailLength || email != email.Trim()) return false;
            try { return string.Equals(new MailAddress(email).Address, email, StringComparison.Ordinal); }
            catch (FormatException) { return false; }
        }

        public Task<ChatOperationResult<ChatBusinessInvitationDelivery>> InviteAsync(int businessAccountId, string email, string role, CancellationToken cancellationToken)
        {
            string path = GetInvitationsPath(businessAccountId);
            // The payload is built once outside the lambda; the email is trimmed and the role is
            // sent as given.
            Dictionary<string, object> payload = new Dictionary<string, object> { { "email", (email ?? "").Trim() }, { "role", role } };
            return SendAsync((token) => apiClient.PostAsync(path, token, payload, cancellationToken), ChatBusinessInvitationDelivery.FromDictionary);
        }
        public Task<ChatOperationResult<bool>> AcceptAsync(int invitationId, CancellationToken cancellationToken) => RespondAsync(invitationId, "accept", cancellationToken);
        /// <summary>
        /// Decline posts to the reject action, e.g. business-account-invitations/12/reject.
        /// </summary>
        public Task<ChatOperationResult<bool>> DeclineAsync(int invitationId, CancellationToken cancellationToken) => RespondAsync(invitationId, "reject", cancellationToken);

        private Task<ChatOperationResult<bool>> RespondAsync(int invitationId, string action, CancellationToken cancellationToken)
        {
            // Responses are addressed by invitation id alone, without a business account id in the
            // path.
            string path = "business-account-invitations/" + ToText(invitationId) + "/" + action;
            return SendAsync((token) => apiClient.PostAsync(path, token, new Dictionary<string, object>(), cancellationToken), IsCompleted);
        }

        public Task<ChatOperationResult<ChatBusinessInvitationDelivery>> ResendInvitationAsync(int businessAccountId, int invitationId, CancellationToken cancellationToken)
        {
            string path = GetSentInvitationPath(businessAccountId, invitationId) + "/resend";
            return SendAsync((token) => apiClient.PostAsync(path, token, new Dictionary<string, object>(), cancellationToken), ChatBusinessInvitationDelivery.FromDictionary);
        }

        public Task<ChatOperationResult<bool>> CancelInvitationAsync(int businessAccountId, int invitationId, CancellationToken cancellationToken)
        {
            string path = GetSentInvitationPath(businessAccountId, invitationId);
            return SendAsync((token) => apiClient.DeleteAsync(path, token, cancellationToken), IsCompleted);
        }

        private static string GetInvitationsPath(int businessAccountId) { return "business-accounts/" + ToText(businessAccountId) + "/invitations"; }
        private static string GetSentInvitationPath(int businessAccountId, int invitationId) { return GetInvitationsPath(businessAccountId) + "/" + ToText(invitationId); }
        /// <summary>
        /// A missing or invalid session fails locally with UNAUTHENTICATED and no request is sent;
        /// otherwise readValue runs only on successful results.
        /// </summary>
        private static async Task<ChatOperationResult<T>> SendAsync<T>(System.Func<string, Task<ChatApiResult>> request, System.Func<Dictionary<string, object>, T> readValue)
        {
            ChatLoginSession session = AccountSessionService.Current.GetCurrentSession();
            if (session == null || !session.IsValid()) return ChatOperationResult<T>.Failure(LocalizationText.Common("MenuSignIn", "Sign in"), UnauthenticatedErrorCode);
            ChatApiResult result = await request(session.AccessToken);
            if (result.IsSuccessful) return ChatOperationResult<T>.Success(readValue(result.Data));
            if (result.ErrorCode == UnauthenticatedErrorCode) AccountSessionService.Current.ClearSession();
            return ChatOperationResult<T>.Failure(result.Message, result.ErrorCode);
        }

        /// <summary>
        /// Used as the reader for actions whose body is not needed, so any successful response
        /// becomes true.
        /// </summary>
        private static bool IsCompleted(Dictionary<string, object> data) => true;
        /// <summary>
        /// Invariant culture keeps ids as plain digits in paths whatever the user's locale, e.g.
        /// 1234 stays "1234".
        /// </summary>
        private static string ToText(int value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
