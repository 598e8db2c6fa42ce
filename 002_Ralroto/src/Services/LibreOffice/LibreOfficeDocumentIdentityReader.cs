/*
 * Builds an identity for an open LibreOffice document from its RuntimeUID property, plus a
 * readable name derived from its URL. The Get overloads throw LibreOfficeUnoException when the UID
 * is missing or blank. The TryGet overloads turn that exception into null, so callers can treat an
 * unidentifiable document as absent. The session overloads first ask the session for the document
 * of the requested application kind, then pass it to the object overloads.
 */
using System;
using System.IO;
using ralroto.Models.LibreOffice;

namespace ralroto.Services.LibreOffice
{
    internal static class LibreOfficeDocumentIdentityReader
    {
        public static LibreOfficeDocumentIdentity TryGet(
            ILibreOfficeUnoSession session,
            LibreOfficeApplicationKind application,
            UnoLateBoundInvoker invoker)
        {
            try {
                return Get(session, application, invoker);
            } catch (LibreOfficeUnoException) {
                return null;
            }
        }

        public static LibreOfficeDocumentIdentity Get(
            ILibreOfficeUnoSession session,
            LibreOfficeApplicationKind application,
            UnoLateBoundInvoker invoker)
        {
            return Get(session.GetDocument(application), application, invoker);
        }

        public static LibreOfficeDocumentIdentity TryGet(
            object document,
            LibreOfficeApplicationKind application,
            UnoLateBoundInvoker invoker)
        {
            try {
                return Get(document, application, invoker);
            } catch (LibreOfficeUnoException) {
                return null;
            }
        }

        public static LibreOfficeDocumentIdentity Get(
            object document,
            LibreOfficeApplicationKind application,
            UnoLateBoundInvoker invoker)
        {
            // Trimming and the null fallback turn a null, empty or whitespace-only RuntimeUID into
            // the empty string, which is rejected below.
            var uid = Convert.ToString(invoker.GetProperty(document, "RuntimeUID"))?.Trim() ?? "";
            if (uid.Length == 0) {
                throw new LibreOfficeUnoException(
                    "LibreOffice document identity is unavailable.");
            }

            // The prefix yields keys such as "runtime:42" for a UID of "42". The bridge and the
            // permission service compare these keys ordinally.
            return new LibreOfficeDocumentIdentity {
                Key = "runtime:" + uid,
                DisplayName = GetDisplayName(document, application, invoker)
            };
        }

        private static string GetDisplayName(
            object document,
            LibreOfficeApplicationKind application,
            UnoLateBoundInvoker invoker)
        {
            var url = "";
            // A failing getURL is swallowed, so the document keeps its identity and only falls
            // back to a generic display name.
            try {
                url = Convert.ToString(invoker.Invoke(document, "getURL")) ?? "";
            } catch (LibreOfficeUnoException) {
            }

            var fileName = GetUrlFileName(url);
            return fileName.Length > 0
                ? "LibreOffice document '" + fileName + "'"
                : "LibreOffice " + (application == LibreOfficeApplicationKind.Writer ? "Writer" : "Calc") + " document";
        }

        private static string GetUrlFileName(string url)
        {
            try {
                Uri uri;
                // Only absolute file URIs yield a name; other schemes and unparseable text give
                // the empty string.
                return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile
                    ? Path.GetFileName(uri.LocalPath)
                    : "";
            } catch (Exception exception) when (
                exception is ArgumentException || exception is NotSupportedException) {
                return "";
            }
        }
    }

    internal sealed class LibreOfficeDocumentIdentity
    {
        public string Key { get; set; }
        public string DisplayName { get; set; }
    }
}
