/*
 * Holds a login access token with its type, expiry time and email, and checks whether the token
 * can still be used.
 */
using System;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatLoginSession
    {
        public string AccessToken { get; set; }

        public string TokenType { get; set; }

        public DateTimeOffset ExpiresAt { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// A token counts as valid only if it expires more than two minutes from now. A token that
        /// expires in 90 seconds is already treated as invalid.
        /// </summary>
        public bool IsValid()
        {
            return !String.IsNullOrWhiteSpace(AccessToken) && ExpiresAt > DateTimeOffset.UtcNow.AddMinutes(2);
        }
    }
}
