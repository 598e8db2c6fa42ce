using System;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Store addresses: the catalogue lies under the update service's base URL, and every store
    /// address must be absolute HTTPS.
    /// </summary>
    internal static class AddInStoreAddress
    {
        private const string CatalogPath = "add-ins";

        /// <summary>
        /// {base}/add-ins?sdk={major}: the catalogue of add-ins built for that SDK major.
        /// </summary>
        public static Uri GetCatalogUri(string baseUrl, int sdkMajor)
        {
            return new Uri((baseUrl ?? "").Trim().TrimEnd('/') + "/" + CatalogPath + "?sdk=" + sdkMajor);
        }

        public static bool IsAllowed(string address)
        {
            Uri uri;
            return Uri.TryCreate((address ?? "").Trim(), UriKind.Absolute, out uri) && IsAllowed(uri);
        }

        public static bool IsAllowed(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri && uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
