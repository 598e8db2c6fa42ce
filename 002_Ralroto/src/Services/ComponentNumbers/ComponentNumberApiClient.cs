/*
 * Wraps a chat API client to call a component number registry: listing scopes, paging numbers,
 * finding matches, creating, updating and deleting numbers, bulk remembering, and reading or
 * changing business account member permissions. Every public call goes through SendAsync, which
 * reads the current sign-in session, passes its access token to a request delegate, and turns the
 * response data into a typed value through a parse delegate. Query strings start with the scope's
 * type and, for business scopes, the account id, and every name and value is URI-escaped; POST
 * payloads carry the same scope fields. Null required arguments throw ArgumentNullException before
 * any request is made, while sign-in and server errors come back as ChatOperationResult failures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Models.ComponentNumbers;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Services.ComponentNumbers
{
    internal sealed class ComponentNumberApiClient
    {
        /// <summary>
        /// Returned when no valid local session exists, and also compared with server error codes
        /// to decide whether the stored session should be cleared.
        /// </summary>
        public const string UnauthenticatedErrorCode = "UNAUTHENTICATED";
        /// <summary>
        /// Returned by GetMembersAsync when the requested business account is not in the caller's
        /// account list.
        /// </summary>
        public const string BusinessAccountUnavailableErrorCode = "BUSINESS_ACCOUNT_NOT_AVAILABLE";
        /// <summary>
        /// Used as-is for create, and with "/" plus the id appended for update and delete.
        /// </summary>
        private const string NumbersPath = "component-numbers";
        private const string BusinessAccountsPath = "business-accounts";

        private readonly ChatApiClient apiClient;

        /// <summary>
        /// Builds its own ChatApiClient; the internal overload lets a caller supply a shared one
        /// instead.
        /// </summary>
        public ComponentNumberApiClient()
            : this(new ChatApiClient())
        {
        }

        internal ComponentNumberApiClient(ChatApiClient apiClient)
        {
            if (apiClient == null)
            {
                throw new ArgumentNullException("apiClient");
            }

            this.apiClient = apiClient;
        }

        /// <summary>
        /// Scopes that ParseScopes cannot turn into a ComponentNumberScope are dropped, so the list
        /// holds only parsed entries.
        /// </summary>
        public Task<ChatOperationResult<List<ComponentNumberScope>>> GetScopesAsync(
            CancellationToken cancellationToken)
        {
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.GetAsync("component-numbers/scopes", token, cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    return ParseScopes(data);
                });
        }

        public Task<ChatOperationResult<ComponentNumberListResult>> GetNumbersAsync(
            ComponentNumberScope scope,
            string project,
            string search,
            int limit,
            int offset,
            CancellationToken cancellationToken)
        {
            if (scope == null)
            {
                throw new ArgumentNullException("scope");
            }

            // The path is built once, outside the delegate, so the request closure reuses it; it
            // is built even when SendAsync then stops for a missing session.
            string path = "component-numbers?" + CreateListQuery(scope, project, search, limit, offset);
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.GetAsync(path, token, cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    return ComponentNumberListResult.FromDictionary(data);
                });
        }

        public Task<ChatOperationResult<ComponentNumberMatchResult>> FindMatchesAsync(
            ComponentNumberScope scope,
            string project,
            string number,
            int limit,
            CancellationToken cancellationToken)
        {
            if (scope == null)
            {
                throw new ArgumentNullException("scope");
            }

            // Unlike the list query, the match query always sends a project, falling back to the
            // settings default.
            string path = "component-numbers/matches?" +
                CreateMatchQuery(scope, project, number, limit);
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.GetAsync(path, token, cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    return ComponentNumberMatchResult.FromDictionary(data);
                });
        }

        public Task<ChatOperationResult<ComponentNumberCreateResult>> CreateAsync(
            ComponentNumberScope scope,
            ComponentNumberInput input,
            CancellationToken cancellationToken)
        {
            if (scope == null)
            {
                throw new ArgumentNullException("scope");
            }

            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The project that ToPayload wrote is overwritten with the settings-resolved project,
            // and SetScope then adds the scope fields.
            Dictionary<string, object> payload = input.ToPayload(false);
            payload["project"] = ComponentNumberSettingsService.GetProjectOrDefault(input.Project);
            SetScope(payload, scope);
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.PostAsync(NumbersPath, token, payload, cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    return ComponentNumberCreateResult.FromDictionary(data);
                });
        }

        public Task<ChatOperationResult<ComponentNumberRecord>> UpdateAsync(
            int id,
            ComponentNumberInput input,
            CancellationToken cancellationToken)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Update addresses the record only by id in the path, so no scope or project override
            // is added to the payload.
            Dictionary<string, object> payload = input.ToPayload(true);
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.PatchAsync(
                        GetNumberPath(id),
                        token,
                        payload,
                        cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    // Only the nested "component_number" object of the response is parsed into the
                    // returned record.
                    return ComponentNumberRecord.FromDictionary(
                        JsonObjectReader.GetObject(data, "component_number"));
                });
        }

        public Task<ChatOperationResult<bool>> DeleteAsync(int id, CancellationToken cancellationToken)
        {
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.DeleteAsync(GetNumberPath(id), token, cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    // The success value is the server's "deleted" flag, so a successful call can
                    // still report false.
                    return JsonObjectReader.GetBool(data, "deleted");
                });
        }

        public Task<ChatOperationResult<ComponentNumberRememberResult>> RememberAsync(
            ComponentNumberScope scope,
            string project,
            IReadOnlyList<ComponentNumberInput> components,
            CancellationToken cancellationToken)
        {
            if (scope == null)
            {
                throw new ArgumentNullException("scope");
            }

            // A null or empty list returns an empty success without checking the session or
            // contacting the server.
            if (components == null || components.Count == 0)
            {
                return Task.FromResult(ChatOperationResult<ComponentNumberRememberResult>.Success(
                    CreateEmptyRememberResult()));
            }

            Dictionary<string, object> payload = CreateRememberPayload(scope, project, components);
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.PostAsync(
                        "component-numbers/remember",
                        token,
                        payload,
                        cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    return ComponentNumberRememberResult.FromDictionary(data);
                });
        }

        /// <summary>
        /// Fetches every business account the user belongs to, then keeps only the one whose id
        /// matches businessAccountId.
        /// </summary>
        public async Task<ChatOperationResult<List<ComponentNumberMember>>> GetMembersAsync(
            int businessAccountId,
            CancellationToken cancellationToken)
        {
            ChatOperationResult<List<ComponentNumberMember>> result =
                await SendAsync(
                    delegate(string token)
                    {
                        return apiClient.GetAsync(BusinessAccountsPath, token, cancellationToken);
                    },
                    delegate(Dictionary<string, object> data)
                    {
                        return FindMembers(data, businessAccountId);
                    });
            // A successful call with a null value means FindMembers found no matching account, and
            // only that case is turned into a failure; errors from SendAsync pass through
            // unchanged.
            if (!result.IsSuccessful || result.Value != null)
            {
                return result;
            }

            return ChatOperationResult<List<ComponentNumberMember>>.Failure(
                LocalizationText.Common(
                    "ComponentNumberBusinessAccountUnavailable",
                    "You are not an active member of this business account."),
                BusinessAccountUnavailableErrorCode);
        }

        public Task<ChatOperationResult<ComponentNumberMember>> UpdateMemberPermissionsAsync(
            int businessAccountId,
            int memberId,
            ComponentNumberPermissions permissions,
            CancellationToken cancellationToken)
        {
            if (permissions == null)
            {
                throw new ArgumentNullException("permissions");
            }

            // For example, account 12 and member 5 give "business-accounts/12/members/5".
            string path = "business-accounts/" + ToText(businessAccountId) +
                "/members/" + ToText(memberId);
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "component_numbers_permissions", permissions.ToDictionary() }
            };
            return SendAsync(
                delegate(string token)
                {
                    return apiClient.PatchAsync(path, token, payload, cancellationToken);
                },
                delegate(Dictionary<string, object> data)
                {
                    // Only the nested "member" object of the response is parsed into the returned
                    // member.
                    return ComponentNumberMember.FromDictionary(
                        JsonObjectReader.GetObject(data, "member"));
                });
        }

        /// <summary>
        /// Returns the members of the first account whose id matches, skipping entries that parse
        /// to null. Null means no account matched, while an empty list means a matching account has
        /// no parseable members; GetMembersAsync relies on this difference.
        /// </summary>
        private static List<ComponentNumberMember> FindMembers(
            Dictionary<string, object> data,
            int businessAccountId)
        {
            foreach (Dictionary<string, object> item in
                JsonObjectReader.GetObjectList(data, "business_accounts"))
            {
                Dictionary<string, object> business =
                    JsonObjectReader.GetObject(item, "business_account");
                if (JsonObjectReader.GetInt(business, "id") != businessAccountId)
                {
                    continue;
                }

                List<ComponentNumberMember> result = new List<ComponentNumberMember>();
                foreach (Dictionary<string, object> memberData in
                    JsonObjectReader.GetObjectList(business, "members"))
                {
                    ComponentNumberMember member = ComponentNumberMember.FromDictionary(memberData);
                    if (member != null)
                    {
                        result.Add(member);
                    }
                }
                return result;
            }

            return null;
        }
        /// <summary>
        /// Shared pipeline for every request: check the session, send with its token, and parse
        /// only on success. Exceptions thrown by the parse delegate are not caught here.
        /// </summary>
        private async Task<ChatOperationResult<T>> SendAsync<T>(
            Func<string, Task<ChatApiResult>> request,
            Func<Dictionary<string, object>, T> parse)
        {
            // The session is read on each call, so a sign-in or sign-out takes effect on the next
            // request without rebuilding this client.
            ChatLoginSession session = AccountSessionService.Current.GetCurrentSession();
            if (session == null || !session.IsValid())
            {
                return ChatOperationResult<T>.Failure(
                    LocalizationText.Common(
                        "ComponentNumberSignInRequired",
                        "Sign in to RALROTO to use the component number registry."),
                    UnauthenticatedErrorCode);
            }

            ChatApiResult response = await request(session.AccessToken);
            if (response.IsSuccessful)
            {
                return ChatOperationResult<T>.Success(parse(response.Data));
            }

            // When the server reports UNAUTHENTICATED, the stored session is cleared, so later
            // calls fail locally with UnauthenticatedErrorCode; this call still returns the
            // server's own message and code.
            if (response.ErrorCode == UnauthenticatedErrorCode)
            {
                AccountSessionService.Current.ClearSession();
            }

            return ChatOperationResult<T>.Failure(response.Message, response.ErrorCode);
        }

        private static List<ComponentNumberScope> ParseScopes(Dictionary<string, object> data)
        {
            List<ComponentNumberScope> scopes = new List<ComponentNumberScope>();
            foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(data, "scopes"))
            {
                ComponentNumberScope scope = ComponentNumberScope.FromDictionary(item);
                if (scope != null)
                {
                    scopes.Add(scope);
                }
            }

            return scopes;
        }

        /// <summary>
        /// For example, a business scope with account 7, a blank project, search " bolt ", limit 50
        /// and offset -3 gives
        /// scope_type=…&amp;business_account_id=7&amp;search=bolt&amp;limit=50&amp;offset=0.
        /// </summary>
        private static string CreateListQuery(
            ComponentNumberScope scope,
            string project,
            string search,
            int limit,
            int offset)
        {
            List<string> parameters = CreateScopeParameters(scope);
            // Blank project and search values are left out of the query rather than sent empty.
            if (!string.IsNullOrWhiteSpace(project))
            {
                parameters.Add(CreateParameter("project", project.Trim()));
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                parameters.Add(CreateParameter("search", search.Trim()));
            }

            parameters.Add(CreateParameter("limit", ToText(limit)));
            // Negative offsets are clamped to 0; limit is sent exactly as given.
            parameters.Add(CreateParameter("offset", ToText(Math.Max(0, offset))));
            return string.Join("&", parameters);
        }

        private static string CreateMatchQuery(
            ComponentNumberScope scope,
            string project,
            string number,
            int limit)
        {
            List<string> parameters = CreateScopeParameters(scope);
            parameters.Add(CreateParameter(
                "project",
                ComponentNumberSettingsService.GetProjectOrDefault(project)));
            // A null number is sent as an empty value after trimming.
            parameters.Add(CreateParameter("number", (number ?? "").Trim()));
            parameters.Add(CreateParameter("limit", ToText(limit)));
            return string.Join("&", parameters);
        }

        private static List<string> CreateScopeParameters(ComponentNumberScope scope)
        {
            List<string> parameters = new List<string>
            {
                CreateParameter("scope_type", scope.ScopeType)
            };
            // BusinessAccountId.Value is read only when IsBusiness is true, so a business scope
            // must carry an account id or this throws.
            if (scope.IsBusiness)
            {
                parameters.Add(CreateParameter("business_account_id", ToText(scope.BusinessAccountId.Value)));
            }

            return parameters;
        }

        private static Dictionary<string, object> CreateRememberPayload(
            ComponentNumberScope scope,
            string project,
            IReadOnlyList<ComponentNumberInput> components)
        {
            List<Dictionary<string, object>> payloads =
                new List<Dictionary<string, object>>();
            // Null entries are skipped, so a list of only nulls still gets past the empty check in
            // RememberAsync and sends an empty "components" array.
            foreach (ComponentNumberInput component in components)
            {
                if (component != null)
                {
                    payloads.Add(component.ToPayload(false));
                }
            }

            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "project", ComponentNumberSettingsService.GetProjectOrDefault(project) },
                { "components", payloads }
            };
            SetScope(result, scope);
            return result;
        }

        private static void SetScope(
            Dictionary<string, object> payload,
            ComponentNumberScope scope)
        {
            payload["scope_type"] = scope.ScopeType;
            // The business_account_id key is always written, holding null for non-business scopes,
            // so the payload always has both scope fields.
            payload["business_account_id"] = scope.IsBusiness
                ? (object)scope.BusinessAccountId.Value
                : null;
        }

        /// <summary>
        /// Returns empty lists rather than null, so callers of the short-circuit in RememberAsync
        /// can enumerate the result directly.
        /// </summary>
        private static ComponentNumberRememberResult CreateEmptyRememberResult()
        {
            return new ComponentNumberRememberResult
            {
                CreatedNumbers = new List<ComponentNumberRecord>(),
                SkippedNumbers = new List<ComponentNumberSkipped>()
            };
        }

        private static string GetNumberPath(int id)
        {
            return NumbersPath + "/" + ToText(id);
        }

        private static string CreateParameter(string name, string value)
        {
            // Both name and value are escaped and a null value becomes empty; for example "a b"
            // becomes "a%20b".
            return Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? "");
        }
        private static string ToText(int value)
        {
            // Invariant culture keeps ids and limits as plain digits whatever the user's locale
            // is.
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
