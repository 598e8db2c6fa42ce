/*
 * Decides whether a UNO request must be confirmed against a document, and remembers which document
 * keys were already confirmed. GetTarget sorts requests into three cases. Requests that touch no
 * document need nothing. Requests that load or create a document get a pending target named from
 * the load URL. For all others it opens a short-lived session, reads the current document's
 * identity, and requires confirmation unless that key is already in the granted set. Grant adds
 * keys after a confirmed run, including the document id reported by execution, and Clear empties
 * the set this instance keeps across calls.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.LibreOffice;

namespace ralroto.Services.LibreOffice
{
    internal sealed class LibreOfficeDocumentPermissionService
    {
        private readonly ILibreOfficeUnoSessionFactory sessionFactory;
        private readonly UnoLateBoundInvoker invoker;
        /// <summary>
        /// Ordinal comparison matches the exact "runtime:" keys produced by
        /// LibreOfficeDocumentIdentityReader.
        /// </summary>
        private readonly ISet<string> grantedDocumentIds =
            new HashSet<string>(StringComparer.Ordinal);

        public LibreOfficeDocumentPermissionService(
            ILibreOfficeUnoSessionFactory sessionFactory,
            UnoLateBoundInvoker invoker)
        {
            this.sessionFactory = sessionFactory ?? throw new ArgumentNullException(nameof(sessionFactory));
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        public LibreOfficePermissionTarget GetTarget(LibreOfficeUnoRequest request)
        {
            if (request == null || !NeedsDocumentPermission(request)) {
                return LibreOfficePermissionTarget.NotRequired();
            }
            // Creation is checked before any session is opened, because the document being loaded
            // has no identity to look up yet.
            if (IsDocumentCreation(request)) {
                return LibreOfficePermissionTarget.Pending(
                    GetPendingDocumentName(request));
            }

            try {
                // The session exists only for this lookup and is disposed before returning, which
                // releases its COM objects.
                using (var session = sessionFactory.Create()) {
                    var document = LibreOfficeDocumentIdentityReader.TryGet(
                        session.GetDocument(request.Application),
                        request.Application,
                        invoker);
                    // A document that exposes no usable RuntimeUID still needs confirmation, shown
                    // as a pending target.
                    if (document == null) {
                        return LibreOfficePermissionTarget.Pending(
                            GetPendingDocumentName(request));
                    }

                    // Permission is required only when this key has not been granted earlier on
                    // this service instance.
                    return LibreOfficePermissionTarget.ForDocument(
                        document.Key,
                        document.DisplayName,
                        !grantedDocumentIds.Contains(document.Key));
                }
            } catch (LibreOfficeUnoException) {
                // A UNO failure, such as no open Writer or Calc document, still yields a pending
                // target, so confirmation is still required.
                return LibreOfficePermissionTarget.Pending(
                    "LibreOffice " + GetApplicationName(request.Application) + " document");
            } catch (LibreOfficeNotInstalledException) {
                // When no LibreOffice installation is found, no permission is requested.
                return LibreOfficePermissionTarget.NotRequired();
            }
        }

        public void Grant(
            LibreOfficePermissionTarget target,
            string executedDocumentId,
            bool wasConfirmed)
        {
            // Nothing is recorded unless the user confirmed, so declined runs never widen the
            // granted set.
            if (target == null || !wasConfirmed) {
                return;
            }

            // Pending targets carry no key, so only ForDocument targets with a nonempty key are
            // remembered here.
            if (!target.IsPending && target.Key.Length > 0) {
                grantedDocumentIds.Add(target.Key);
            }
            // This covers a document that was loaded or created while the target was pending,
            // whose key is only known after execution reports it.
            if (!string.IsNullOrWhiteSpace(executedDocumentId)) {
                grantedDocumentIds.Add(executedDocumentId);
            }
        }

        public void Clear()
        {
            grantedDocumentIds.Clear();
        }

        private static bool NeedsDocumentPermission(LibreOfficeUnoRequest request)
        {
            // Dispatch always needs permission, even without an object path, because it then
            // targets the frame of the application's document.
            if (request.Operation == LibreOfficeUnoOperation.Dispatch) {
                return true;
            }
            if (request.ObjectPath == null) {
                return false;
            }
            // Paths rooted elsewhere, such as the desktop or service manager, need permission only
            // when they create a document or call getCurrentComponent or getComponents along the
            // way.
            if (request.ObjectPath.Root == "document") {
                return true;
            }
            if (IsDocumentCreation(request)) {
                return true;
            }
            return HasDocumentLookupStep(request.ObjectPath.Steps);
        }

        private static bool HasDocumentLookupStep(
            IList<LibreOfficeUnoPathStep> steps)
        {
            foreach (var step in steps) {
                if (step.Type == "method"
                    && (step.Name == "getCurrentComponent" || step.Name == "getComponents")) {
                    return true;
                }
            }
            return false;
        }

        private static bool IsDocumentCreation(LibreOfficeUnoRequest request)
        {
            // A direct Invoke of loadComponentFromURL counts as creation whatever its target. So
            // does any method step of that name along the path.
            if (request.Operation == LibreOfficeUnoOperation.Invoke
                && request.Method == "loadComponentFromURL") {
                return true;
            }
            if (request.ObjectPath == null) {
                return false;
            }

            foreach (var step in request.ObjectPath.Steps) {
                if (step.Type == "method" && step.Name == "loadComponentFromURL") {
                    return true;
                }
            }
            return false;
        }

        private static string GetPendingDocumentName(LibreOfficeUnoRequest request)
        {
            var url = GetLoadUrl(request);
            // For example, "private:factory/swriter" with the Writer application gives "new
            // LibreOffice Writer document". A file URL gives its file name, and anything else
            // gives the generic application name.
            if (url.StartsWith("private:factory/", StringComparison.Ordinal)) {
                return "new LibreOffice " + GetApplicationName(request.Application) + " document";
            }

            var fileName = GetFileName(url);
            return fileName.Length > 0
                ? "LibreOffice document '" + fileName + "'"
                : "LibreOffice " + GetApplicationName(request.Application) + " document";
        }

        private static string GetLoadUrl(LibreOfficeUnoRequest request)
        {
            // Arguments are inspected only when they are an object array, and then the first
            // element is taken as the URL.
            var arguments = request.Arguments as object[];
            if (request.Method == "loadComponentFromURL"
                && arguments != null
                && arguments.Length > 0) {
                return Convert.ToString(arguments[0]) ?? "";
            }

            // Otherwise the URL is the first argument of the first path step named
            // loadComponentFromURL that has arguments. An empty string means no URL was found.
            foreach (var step in request.ObjectPath.Steps) {
                if (step.Name == "loadComponentFromURL" && step.Arguments.Length > 0) {
                    return Convert.ToString(step.Arguments[0]) ?? "";
                }
            }
            return "";
        }

        private static string GetFileName(string url)
        {
            try {
                Uri uri;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile) {
                    return System.IO.Path.GetFileName(uri.LocalPath);
                }
            } catch (Exception exception) when (
                exception is ArgumentException || exception is NotSupportedException) {
                return "";
            }
            return "";
        }

        private static string GetApplicationName(
            LibreOfficeApplicationKind application)
        {
            return application == LibreOfficeApplicationKind.Writer ? "Writer" : "Calc";
        }
    }

    /// <summary>
    /// NotRequired leaves every member at its default: no key, not pending, no permission. Pending
    /// always requires permission and has no key. ForDocument carries a key, and the caller decides
    /// whether permission is required.
    /// </summary>
    internal sealed class LibreOfficePermissionTarget
    {
        public string Key { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsPending { get; private set; }
        public bool IsPermissionRequired { get; private set; }

        public static LibreOfficePermissionTarget NotRequired()
        {
            return new LibreOfficePermissionTarget();
        }

        public static LibreOfficePermissionTarget Pending(string displayName)
        {
            return new LibreOfficePermissionTarget {
                DisplayName = displayName ?? "LibreOffice document",
                IsPending = true,
                IsPermissionRequired = true
            };
        }

        public static LibreOfficePermissionTarget ForDocument(
            string key,
            string displayName,
            bool isPermissionRequired)
        {
            return new LibreOfficePermissionTarget {
                Key = key ?? "",
                DisplayName = displayName ?? "LibreOffice document",
                IsPermissionRequired = isPermissionRequired
            };
        }
    }
}
