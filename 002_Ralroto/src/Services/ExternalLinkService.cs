using System;
using System.ComponentModel;
using System.Diagnostics;

namespace ralroto.Services
{
    /// <summary>Web links in cell values and text: which values are links, and opening them in the browser.</summary>
    internal static class ExternalLinkService
    {
        /// <summary>A whole value that is an http, https or www address.</summary>
        internal static bool IsLink(string value)
        {
            return GetLinkUrl(value) != null;
        }

        /// <summary>The address to open for a link value ("www." gets "https://"), or null.</summary>
        internal static string GetLinkUrl(string value)
        {
            string text = (value ?? "").Trim();
            if (text.Length == 0 || text.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) >= 0) return null;
            if (text.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) text = "https://" + text;
            Uri uri;
            return Uri.TryCreate(text, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && uri.Host.Length > 0
                ? uri.AbsoluteUri
                : null;
        }

        /// <summary>Opens a web address in the default browser; false when it is no web address or cannot be opened.</summary>
        internal static bool OpenUrl(string url)
        {
            string link = GetLinkUrl(url);
            if (link == null) return false;
            try
            {
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    /// <summary>The program's website and documentation pages.</summary>
    internal static class WebsiteLinkService
    {
        internal const string WebsiteUrl = "https://ralroto.example";
        internal const string DocumentationUrl = WebsiteUrl + "/docs";

        internal static bool OpenWebsite()
        {
            return ExternalLinkService.OpenUrl(WebsiteUrl);
        }

        internal static bool OpenDocumentationPage()
        {
            return ExternalLinkService.OpenUrl(DocumentationUrl);
        }
    }
}
