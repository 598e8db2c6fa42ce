/*
 * Converts account dictionaries into view models for usage, credit source and business accounts.
 * ChatUsageInfo.FromDictionary reads the nested user, plan, credits, desktop_model_uploads,
 * billing and spending_limit sections and flattens them into one object. Where a value is missing
 * it falls back: the plan name falls back to the plan code, the personal credits to the overall
 * balance, and the daily limit to the first of three keys that holds a value.
 * ChatBusinessAccountOverview combines the credit source with lists of memberships and pending
 * invitations, dropping entries whose id is not positive. Member-management permission is decided
 * by BusinessAccountRoles.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatUsageInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Plan { get; set; }
        public string PlanCode { get; set; }
        /// <summary>
        /// Nullable so that a limit the data does not report stays distinct from a limit of zero.
        /// </summary>
        public int? ModelLimit { get; set; }
        /// <summary>
        /// Null means the flag was not reported, which keeps it distinct from false.
        /// </summary>
        public bool? IsDesktopModelUploadsUnlimited { get; set; }
        public int CreditsBalance { get; set; }
        public string MinimumPaymentUsd { get; set; }
        public int CreditsPerUsd { get; set; }
        public int HourlyCredits { get; set; }
        public int? DailySpendingLimitUsd { get; set; }
        public ChatCreditSourceInfo CreditSource { get; set; }

        public static ChatUsageInfo FromDictionary(Dictionary<string, object> data)
        {
            var user = JsonObjectReader.GetObject(data, "user");
            var planData = JsonObjectReader.GetObject(data, "plan");
            var credits = JsonObjectReader.GetObject(data, "credits");
            var desktopModelUploads = JsonObjectReader.GetObject(data, "desktop_model_uploads");
            var billing = JsonObjectReader.GetObject(data, "billing");
            var spendingLimit = JsonObjectReader.GetObject(data, "spending_limit");
            var planName = JsonObjectReader.GetString(planData, "name");

            // The credits section is passed in so that a credit source without its own personal
            // balance can borrow the overall balance.
            var creditSource = GetCreditSource(data, credits);

            return new ChatUsageInfo
            {
                Name = JsonObjectReader.GetString(user, "name"),
                Email = JsonObjectReader.GetString(user, "email"),
                Plan = planName.Length > 0 ? planName : JsonObjectReader.GetString(planData, "code"),
                PlanCode = JsonObjectReader.GetString(planData, "code"),
                ModelLimit = GetModelLimit(desktopModelUploads),
                IsDesktopModelUploadsUnlimited = GetDesktopModelUploadsUnlimited(desktopModelUploads),
                CreditsBalance = JsonObjectReader.GetInt(credits, "balance"),
                MinimumPaymentUsd = JsonObjectReader.GetString(billing, "minimum_payment_usd"),
                CreditsPerUsd = JsonObjectReader.GetInt(billing, "credits_per_usd"),
                HourlyCredits = JsonObjectReader.GetInt(billing, "hourly_credits"),
                DailySpendingLimitUsd = GetDailySpendingLimit(spendingLimit, data),
                CreditSource = creditSource
            };
        }

        private static int? GetModelLimit(Dictionary<string, object> desktopModelUploads)
        {
            return JsonObjectReader.GetNullableInt(desktopModelUploads, "model_limit");
        }

        private static bool? GetDesktopModelUploadsUnlimited(Dictionary<string, object> desktopModelUploads)
        {
            // An absent is_unlimited key yields null rather than false, so callers can tell "not
            // reported" from "limited".
            if (!desktopModelUploads.ContainsKey("is_unlimited"))
            {
                return null;
            }

            return JsonObjectReader.GetBool(desktopModelUploads, "is_unlimited");
        }

        private static ChatCreditSourceInfo GetCreditSource(Dictionary<string, object> data, Dictionary<string, object> credits)
        {
            var sourceData = JsonObjectReader.GetObject(data, "credit_source");
            var source = ChatCreditSourceInfo.FromDictionary(sourceData);
            // Only an absent key triggers the fallback, so a reported balance, even 0, is kept.
            // For example, if credit_source lacks the key and credits.balance is 120,
            // PersonalCreditsBalance becomes 120.
            if (!sourceData.ContainsKey("personal_credits_balance"))
            {
                source.PersonalCreditsBalance = JsonObjectReader.GetInt(credits, "balance");
            }

            return source;
        }

        /// <summary>
        /// Tries spending_limit.limit_usd, then spending_limit.daily_spending_limit_usd, then the
        /// top-level daily_spending_limit_usd, and the first that has a value wins. With limit_usd
        /// missing, an inner value of 25 is returned even if the top level says 50. The result is
        /// null when none of the three has a value.
        /// </summary>
        private static int? GetDailySpendingLimit(Dictionary<string, object> spendingLimit, Dictionary<string, object> data)
        {
            var value = JsonObjectReader.GetNullableInt(spendingLimit, "limit_usd");
            if (value.HasValue)
            {
                return value;
            }

            value = JsonObjectReader.GetNullableInt(spendingLimit, "daily_spending_limit_usd");
            if (value.HasValue)
            {
                return value;
            }

            return JsonObjectReader.GetNullableInt(data, "daily_spending_limit_usd");
        }
    }

    internal sealed class ChatCreditSourceInfo
    {
        public string Type { get; set; }
        public int? BusinessAccountId { get; set; }
        public string BusinessAccountName { get; set; }
        public int BusinessCreditsBalance { get; set; }
        public int PersonalCreditsBalance { get; set; }
        public string MemberRole { get; set; }

        /// <summary>
        /// Both the type and an id are needed, so a "business_account" source without an id reports
        /// false.
        /// </summary>
        public bool IsBusinessAccount => Type == "business_account" && BusinessAccountId.HasValue;

        public static ChatCreditSourceInfo FromDictionary(Dictionary<string, object> data)
        {
            var business = JsonObjectReader.GetObject(data, "business_account");
            var type = JsonObjectReader.GetString(data, "type");
            // Any type other than exactly "business_account", including a missing or differently
            // cased value, is normalised to "personal".
            if (type != "business_account")
            {
                type = "personal";
            }

            return new ChatCreditSourceInfo
            {
                Type = type,
                BusinessAccountId = JsonObjectReader.GetNullableInt(business, "id"),
                BusinessAccountName = JsonObjectReader.GetString(business, "name"),
                BusinessCreditsBalance = JsonObjectReader.GetInt(business, "credits_balance"),
                PersonalCreditsBalance = JsonObjectReader.GetInt(data, "personal_credits_balance"),
                MemberRole = JsonObjectReader.GetString(business, "member_role")
            };
        }
    }

    internal static class BusinessAccountRoles
    {
        public const string Owner = "owner";
        public const string Manager = "manager";
        public const string Member = "member";

        /// <summary>
        /// Case-sensitive comparison: only "owner" and "manager" pass, while "member", null,
        /// unknown roles and differently cased roles return false.
        /// </summary>
        public static bool CanManageMembers(string role)
        {
            return role == Owner || role == Manager;
        }
    }

    internal sealed class ChatBusinessAccountOption
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Starts as an empty list so a directly constructed option never holds a null list;
        /// FromMembership replaces it with the parsed invitations.
        /// </summary>
        public List<ChatBusinessSentInvitation> SentInvitations { get; set; } = new List<ChatBusinessSentInvitation>();
        public int CreditsBalance { get; set; }
        public string MemberRole { get; set; }
        public bool CanManageMembers => BusinessAccountRoles.CanManageMembers(MemberRole);

        /// <summary>
        /// The id, name, balance and invitations come from the nested business account, while
        /// MemberRole comes from the membership record itself.
        /// </summary>
        public static ChatBusinessAccountOption FromMembership(Dictionary<string, object> membership)
        {
            var business = JsonObjectReader.GetObject(membership, "business_account");
            return new ChatBusinessAccountOption
            {
                Id = JsonObjectReader.GetInt(business, "id"),
                Name = JsonObjectReader.GetString(business, "name"),
                CreditsBalance = JsonObjectReader.GetInt(business, "credits_balance"),
                MemberRole = JsonObjectReader.GetString(membership, "role"),
                SentInvitations = ChatBusinessSentInvitation.FromList(JsonObjectReader.GetObjectList(business, "invitations"))
            };
        }
    }

    internal sealed class ChatBusinessInvitation
    {
        public int Id { get; set; }
        public string BusinessAccountName { get; set; }
        public string Role { get; set; }
        public string InvitedByName { get; set; }
        public string InvitedByEmail { get; set; }

        public static ChatBusinessInvitation FromDictionary(Dictionary<string, object> data)
        {
            var business = JsonObjectReader.GetObject(data, "business_account");
            var invitedBy = JsonObjectReader.GetObject(data, "invited_by");
            return new ChatBusinessInvitation
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                BusinessAccountName = JsonObjectReader.GetString(business, "name"),
                Role = JsonObjectReader.GetString(data, "role"),
                InvitedByName = JsonObjectReader.GetString(invitedBy, "name"),
                InvitedByEmail = JsonObjectReader.GetString(invitedBy, "email")
            };
        }
    }

    internal sealed class ChatBusinessAccountOverview
    {
        public ChatCreditSourceInfo CreditSource { get; set; }
        public List<ChatBusinessAccountOption> BusinessAccounts { get; set; }
        public List<ChatBusinessInvitation> PendingInvitations { get; set; }
        /// <summary>
        /// A null list counts as zero pending invitations.
        /// </summary>
        public int PendingInvitationCount => PendingInvitations == null ? 0 : PendingInvitations.Count;

        public static ChatBusinessAccountOverview FromDictionary(Dictionary<string, object> data)
        {
            return new ChatBusinessAccountOverview
            {
                CreditSource = ChatCreditSourceInfo.FromDictionary(JsonObjectReader.GetObject(data, "credit_source")),
                BusinessAccounts = ReadBusinessAccounts(data),
                PendingInvitations = ReadPendingInvitations(data)
            };
        }

        private static List<ChatBusinessAccountOption> ReadBusinessAccounts(Dictionary<string, object> data)
        {
            var result = new List<ChatBusinessAccountOption>();
            foreach (var item in JsonObjectReader.GetObjectList(data, "business_accounts"))
            {
                var business = ChatBusinessAccountOption.FromMembership(item);
                // Memberships whose business id is zero or negative are left out of the list.
                if (business.Id > 0)
                {
                    result.Add(business);
                }
            }

            return result;
        }

        private static List<ChatBusinessInvitation> ReadPendingInvitations(Dictionary<string, object> data)
        {
            var result = new List<ChatBusinessInvitation>();
            foreach (var item in JsonObjectReader.GetObjectList(data, "pending_invitations"))
            {
                var invitation = ChatBusinessInvitation.FromDictionary(item);
                // Invitations with an id of zero or below are left out, by the same rule as
                // business accounts.
                if (invitation.Id > 0)
                {
                    result.Add(invitation);
                }
            }

            return result;
        }
    }
}
