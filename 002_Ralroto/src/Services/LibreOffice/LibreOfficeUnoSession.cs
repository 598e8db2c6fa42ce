/*
 * Wraps one UNO service manager obtained through COM Automation and hands out the objects that
 * requests start from. These are the service manager itself, its default component context, a
 * lazily created Desktop, and the open Writer or Calc document. A document is found by checking
 * the desktop's current component first and then enumerating all components. The desktop is cached
 * for the session's lifetime, and both it and the service manager are released on Dispose.
 */
using System;
using System.Runtime.InteropServices;
using ralroto.Models.LibreOffice;

namespace ralroto.Services.LibreOffice
{
    internal sealed class LibreOfficeUnoSession : ILibreOfficeUnoSession
    {
        /// <summary>
        /// Caps the enumeration at 100 components before reporting that no matching document is
        /// open.
        /// </summary>
        private const int MaxDocumentCount = 100;
        private const string WriterService = "com.sun.star.text.TextDocument";
        private const string CalcService = "com.sun.star.sheet.SpreadsheetDocument";

        private readonly object serviceManager;
        private readonly UnoLateBoundInvoker invoker;
        private object desktop;

        public LibreOfficeUnoSession(
            object serviceManager,
            UnoLateBoundInvoker invoker)
        {
            this.serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        public object GetRoot(string root, LibreOfficeApplicationKind application)
        {
            // Root names match exactly and case-sensitively; any other name, including null,
            // throws.
            if (root == "service_manager") {
                return serviceManager;
            }
            if (root == "component_context") {
                return GetComponentContext();
            }
            if (root == "desktop") {
                return GetDesktop();
            }
            if (root == "document") {
                return GetDocument(application);
            }
            throw new LibreOfficeUnoException("LibreOffice UNO root is not supported.");
        }

        public object GetDocument(LibreOfficeApplicationKind application)
        {
            // The current component is preferred, so with several Calc documents open the active
            // one is chosen when it is a Calc document.
            var currentComponent = invoker.Invoke(GetDesktop(), "getCurrentComponent");
            if (IsMatchingDocument(currentComponent, application)) {
                return currentComponent;
            }

            var components = invoker.Invoke(GetDesktop(), "getComponents");
            var enumeration = invoker.Invoke(components, "createEnumeration");
            return FindDocument(enumeration, application);
        }

        public object CreateService(string serviceName)
        {
            if (string.IsNullOrWhiteSpace(serviceName)) {
                throw new LibreOfficeUnoException("UNO service name is empty.");
            }
            return invoker.Invoke(serviceManager, "createInstance", serviceName);
        }

        public object CreateStruct(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName)) {
                throw new LibreOfficeUnoException("UNO struct type is empty.");
            }
            // Both the struct and value-object helpers are called on the service manager object
            // itself, not on a created service.
            return invoker.Invoke(serviceManager, "Bridge_GetStruct", typeName);
        }

        public object CreateValueObject()
        {
            return invoker.Invoke(serviceManager, "Bridge_GetValueObject");
        }

        private object GetDesktop()
        {
            // The Desktop is created on first use and reused, so every lookup in one session
            // shares it.
            if (desktop == null) {
                desktop = CreateService("com.sun.star.frame.Desktop");
            }
            return desktop;
        }

        private object GetComponentContext()
        {
            // Property access is tried first, and getPropertyValue is the fallback when the
            // invoker reports a UNO failure.
            try {
                return invoker.GetProperty(serviceManager, "DefaultContext");
            } catch (LibreOfficeUnoException) {
                return invoker.Invoke(serviceManager, "getPropertyValue",
                    "DefaultContext");
            }
        }

        private object FindDocument(
            object enumeration,
            LibreOfficeApplicationKind application)
        {
            // The loop ends when hasMoreElements is false or the cap is reached, and both cases
            // lead to the same exception below.
            for (var index = 0; index < MaxDocumentCount; index++) {
                var hasMore = Convert.ToBoolean(
                    invoker.Invoke(enumeration, "hasMoreElements"));
                if (!hasMore) {
                    break;
                }

                var document = invoker.Invoke(enumeration, "nextElement");
                if (IsMatchingDocument(document, application)) {
                    return document;
                }
            }

            var applicationName = application == LibreOfficeApplicationKind.Writer
                ? "Writer"
                : "Calc";
            throw new LibreOfficeUnoException(
                "LibreOffice has no open " + applicationName
                + " document. Create one through UNO first.");
        }

        private bool IsMatchingDocument(
            object document,
            LibreOfficeApplicationKind application)
        {
            if (document == null) {
                return false;
            }

            var service = application == LibreOfficeApplicationKind.Writer
                ? WriterService
                : CalcService;
            try {
                // A UNO failure from supportsService counts as a non-match, so enumeration
                // continues past components that do not answer it.
                return Convert.ToBoolean(
                    invoker.Invoke(document, "supportsService", service));
            } catch (LibreOfficeUnoException) {
                return false;
            }
        }

        public void Dispose()
        {
            // Only COM objects are released, and FinalReleaseComObject drops all runtime
            // references to each wrapper, so other holders of the same wrapper lose it too.
            ReleaseComObject(desktop);
            ReleaseComObject(serviceManager);
            desktop = null;
        }

        private static void ReleaseComObject(object value)
        {
            if (value == null || !Marshal.IsComObject(value)) {
                return;
            }
            try {
                Marshal.FinalReleaseComObject(value);
            } catch (InvalidComObjectException) {
                // The COM object may already be gone before cleanup.
            }
        }
    }
}
