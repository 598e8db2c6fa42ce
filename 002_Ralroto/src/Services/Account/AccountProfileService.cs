/*
 * Reads and changes the signed-in account's name through the chat API, using the access token of
 * the shared session in AccountSessionService. Both public calls pass a request lambda to
 * SendAsync. SendAsync checks the session, supplies its token and reads the name from the response
 * data as usage info. When the server answers UNAUTHENTICATED, it clears the shared session.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Services.Account
{
    /// <summary>Loads and updates the name of the signed-in account.</summary>
    internal sealed class AccountProfileService
    {
        public const string UnauthenticatedErrorCode = "UNAUTHENTICATED";
        public const string ValidationErrorCode = "VALIDATION_ERROR";
        public const int MaxNameLength = 255;
        private readonly ChatApiClient apiClient;

        public AccountProfileService() : this(new ChatApiClient()) { }
        internal AccountProfileService(ChatApiClient apiClient) { this.apiClient = apiClient ?? throw new System.ArgumentNullException(nameof(apiClient)); }

        /// <summary>
        /// Trims before measuring, so null, empty or all-space names fail and "  Ann  " counts as 3
        /// characters; 255 trimmed characters pass and 256 fail.
        /// </summary>
        public static bool IsValidName(string name) { int length = (name ?? "").Trim().Length; return length > 0 && length <= MaxNameLength; }
        public Task<ChatOperationResult<string>> GetNameAsync(CancellationToken cancellationToken) => SendAsync((token) => apiClient.GetAsync("usage", token, cancellationToken));
        public Task<ChatOperationResult<string>> UpdateNameAsync(string name, CancellationToken cancellationToken) => SendAsync((token) => apiClient.PatchAsync("account/name", token, new Dictionary<string, object> { { "name", (name ?? "").Trim() } }, cancellationToken));

        /// <summary>
        /// A missing or invalid session fails locally with UNAUTHENTICATED and the sign-in label as
        /// message, and the server is not called.
        /// </summary>
        private static async Task<ChatOperationResult<string>> SendAsync(System.Func<string, Task<ChatApiResult>> request)
        {
            Models.Chat.ChatLoginSession session = AccountSessionService.Current.GetCurrentSession();
            if (session == null || !session.IsValid()) return ChatOperationResult<string>.Failure(LocalizationText.Common("MenuSignIn", "Sign in"), UnauthenticatedErrorCode);
            ChatApiResult result = await request(session.AccessToken);
            if (result.IsSuccessful) return ChatOperationResult<string>.Success(Models.Chat.ChatUsageInfo.FromDictionary(result.Data).Name);
            if (result.ErrorCode == UnauthenticatedErrorCode) AccountSessionService.Current.ClearSession();
            return ChatOperationResult<string>.Failure(result.Message, result.ErrorCode);
        }
    }
}
