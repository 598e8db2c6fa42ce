/*
 * Turns server data, read as nested dictionaries through JsonObjectReader, into open-invitation
 * objects. FromList maps each entry through FromDictionary and drops those whose id is not
 * positive. ChatBusinessInvitationDelivery wraps one invitation together with the email-sent flag.
 * Expiry comes from the server's flag or from comparing the expiry date with the current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    /// <summary>An invitation a business account sent and that is still open.</summary>
    internal sealed class ChatBusinessSentInvitation
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public string InviteUrl { get; set; }
        public string InvitedByName { get; set; }
        /// <summary>
        /// Null when expires_at is missing or cannot be parsed.
        /// </summary>
        public DateTimeOffset? ExpiresAt { get; set; }
        /// <summary>
        /// Computed once against the clock when parsing, so it does not change later as time
        /// passes.
        /// </summary>
        public bool IsExpired { get; set; }

        public static ChatBusinessSentInvitation FromDictionary(Dictionary<string, object> data)
        {
            DateTimeOffset? expiresAt = ParseDate(JsonObjectReader.GetString(data, "expires_at"));
            return new ChatBusinessSentInvitation
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Email = JsonObjectReader.GetString(data, "email"),
                Role = JsonObjectReader.GetString(data, "role"),
                InviteUrl = JsonObjectReader.GetString(data, "invite_url"),
                InvitedByName = JsonObjectReader.GetString(JsonObjectReader.GetObject(data, "invited_by"), "name"),
                ExpiresAt = expiresAt,
                // The server's flag counts, and so does an expiry date already past.
                IsExpired = JsonObjectReader.GetBool(data, "is_expired") ||
                    (expiresAt.HasValue && expiresAt.Value <= DateTimeOffset.UtcNow)
            };
        }

        public static List<ChatBusinessSentInvitation> FromList(List<Dictionary<string, object>> items)
        {
            List<ChatBusinessSentInvitation> result = new List<ChatBusinessSentInvitation>();
            // A null list yields an empty result.
            foreach (Dictionary<string, object> item in items ?? new List<Dictionary<string, object>>())
            {
                ChatBusinessSentInvitation invitation = FromDictionary(item);
                // Entries whose id is zero or negative are skipped.
                if (invitation.Id > 0) result.Add(invitation);
            }
            return result;
        }

        private static DateTimeOffset? ParseDate(string value)
        {
            DateTimeOffset parsed;
            // AssumeUniversal reads a timestamp with no offset as UTC rather than local time; null
            // or unparseable text gives null.
            return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsed)
                ? parsed : (DateTimeOffset?)null;
        }
    }

    /// <summary>The server's answer to sending an invitation: the invitation and whether it was emailed.</summary>
    internal sealed class ChatBusinessInvitationDelivery
    {
        public ChatBusinessSentInvitation Invitation { get; set; }
        public bool IsEmailSent { get; set; }

        public static ChatBusinessInvitationDelivery FromDictionary(Dictionary<string, object> data)
        {
            return new ChatBusinessInvitationDelivery
            {
                Invitation = ChatBusinessSentInvitation.FromDictionary(JsonObjectReader.GetObject(data, "invitation")),
                IsEmailSent = JsonObjectReader.GetBool(data, "email_sent")
            };
        }
    }
}
