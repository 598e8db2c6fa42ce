/*
 * Persists the chat login session in the application settings and encrypts the access token with
 * Windows DPAPI for the current user. Load reads and decrypts the stored values into a
 * ChatLoginSession. Save writes them back, storing the expiry as a round-trip "o" string. Clear
 * wipes the token and the expiry.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ralroto.Models.Chat;
using ralroto.Properties;

namespace ralroto.Services.Chat
{
    internal sealed class ChatSessionStorage
    {
        /// <summary>
        /// Protect and Unprotect both mix in these entropy bytes. If they change, every stored
        /// token stops decrypting and Load returns an empty token.
        /// </summary>
        private static readonly byte[] Entropy =
            Encoding.UTF8.GetBytes("RALROTO-2.Chat.Session.v1");

        public ChatLoginSession Load()
        {
            string accessToken = Unprotect(Settings.Default.chat_access_token);
            DateTimeOffset expiresAt;
            if (!DateTimeOffset.TryParse(
                Settings.Default.chat_token_expires_at,
                out expiresAt))
            {
                // An empty or unparsable expiry becomes MinValue, so the loaded session reads as
                // already expired.
                expiresAt = DateTimeOffset.MinValue;
            }

            return new ChatLoginSession
            {
                AccessToken = accessToken,
                TokenType = "Bearer",
                ExpiresAt = expiresAt.ToUniversalTime(),
                Email = Settings.Default.chat_user_email
            };
        }

        public void Save(ChatLoginSession session)
        {
            Settings.Default.chat_access_token = Protect(session.AccessToken);
            Settings.Default.chat_token_expires_at = session.ExpiresAt.ToString("o");
            Settings.Default.chat_user_email = session.Email ?? "";
            Settings.Default.Save();
        }

        /// <summary>
        /// The email is kept; only the token and the expiry are cleared.
        /// </summary>
        public void Clear()
        {
            Settings.Default.chat_access_token = "";
            Settings.Default.chat_token_expires_at = "";
            Settings.Default.Save();
        }

        private static string Protect(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            byte[] protectedBytes = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(value),
                Entropy,
                DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        private static string Unprotect(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";

            try
            {
                byte[] unprotected = ProtectedData.Unprotect(
                    Convert.FromBase64String(value),
                    Entropy,
                    DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(unprotected);
            }
            catch (FormatException)
            {
                // Stored text that is not valid Base64, or that DPAPI cannot decrypt for the
                // current user, yields an empty token instead of an exception.
                return "";
            }
            catch (CryptographicException)
            {
                return "";
            }
        }
    }
}
