/*
 * Turns the configured chat API base URL into an account page address and opens it through the
 * Windows shell. Every outcome comes back as a ChatOperationResult rather than an exception.
 * TryGetAccountUri validates the URL and rebuilds it with the path from GetAccountPath, and
 * OpenAccountPage launches the result; both launch exception types map to the same fixed failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace ralroto.Services.Chat
{
    internal static class AccountWebService
    {
        // Opens the account page in the user's default browser without sharing authentication material.
        public static ChatOperationResult<string> OpenAccountPage()
        {
            // The setting is read on every call, so a changed base URL applies the next time the
            // page is opened.
            if (!TryGetAccountUri(Properties.Settings.Default.chat_api_base_url, out Uri accountUri))
            {
                return ChatOperationResult<string>.Failure("Account page URL is invalid.", "ACCOUNT_URL_INVALID");
            }

            try
            {
                // UseShellExecute hands the address to whatever handler Windows has for its
                // scheme; the check in TryGetAccountUri limits that scheme to http or https.
                Process.Start(new ProcessStartInfo
                {
                    FileName = accountUri.AbsoluteUri,
                    UseShellExecute = true
                });
                return ChatOperationResult<string>.Success(accountUri.AbsoluteUri);
            }
            catch (Win32Exception)
            {
                return GetOpenFailure();
            }
            catch (InvalidOperationException)
            {
                return GetOpenFailure();
            }
        }

        // Maps the configured API root to its browser account page.
        internal static bool TryGetAccountUri(string apiBaseUrl, out Uri accountUri)
        {
            accountUri = null;
            // Only absolute URLs pass; a relative or malformed value returns false with accountUri
            // left null.
            if (!Uri.TryCreate(apiBaseUrl, UriKind.Absolute, out Uri baseUri))
            {
                return false;
            }
            if (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            UriBuilder builder = new UriBuilder(baseUri);
            builder.Path = GetAccountPath(baseUri.AbsolutePath);
            builder.Query = "";
            builder.Fragment = "";
            accountUri = builder.Uri;
            return true;
        }

        // Calculates the account path below the API origin without an API version suffix.
        private static string GetAccountPath(string apiPath)
        {
            // Trailing slashes are removed before the suffix test, so "/api/v1/" also matches, in
            // any letter case. For example, "/svc/api/v1/" becomes "/svc", then "/svc/account"; a
            // root "/" becomes "" and then "/account".
            string normalizedPath = (apiPath ?? "").TrimEnd('/');
            if (normalizedPath.EndsWith("/api/v1", StringComparison.OrdinalIgnoreCase))
            {
                normalizedPath = normalizedPath.Substring(0, normalizedPath.Length - "/api/v1".Length);
            }
            return normalizedPath.TrimEnd('/') + "/account";
        }

        // Creates a caller-facing failure without exposing platform exception details.
        private static ChatOperationResult<string> GetOpenFailure()
        {
            return ChatOperationResult<string>.Failure(
                "Could not open the account page.",
                "ACCOUNT_OPEN_FAILED");
        }
    }
}
