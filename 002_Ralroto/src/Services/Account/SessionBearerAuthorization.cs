/*
 * Adds the session's access token as a Bearer Authorization header, but only when the request
 * targets the same scheme and server as the configured API base URL.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using ralroto.Models.Chat;

namespace ralroto.Services.Account
{
    internal static class SessionBearerAuthorization
    {
        private const string BearerScheme = "Bearer";

        public static void SetForApiHost(HttpRequestMessage request, ChatLoginSession session, string apiBaseUrl)
        {
            // With no valid session the request is left unchanged, including any header it already
            // has.
            if (request == null || session == null || !session.IsValid()) return;
            if (!IsApiHost(request.RequestUri, apiBaseUrl)) return;

            request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, session.AccessToken);
        }

        internal static bool IsApiHost(Uri requestUri, string apiBaseUrl)
        {
            if (requestUri == null || !requestUri.IsAbsoluteUri) return false;

            Uri apiUri;
            if (!Uri.TryCreate(apiBaseUrl, UriKind.Absolute, out apiUri)) return false;

            return Uri.Compare(requestUri, apiUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
