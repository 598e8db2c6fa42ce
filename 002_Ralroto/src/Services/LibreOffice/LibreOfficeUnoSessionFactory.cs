/*
 * Creates UNO sessions by checking that a LibreOffice program directory exists, then resolving the
 * com.sun.star.ServiceManager COM ProgID and instantiating it. Each Create returns a new session
 * owning a new service manager instance, which the caller must dispose. A missing installation
 * raises LibreOfficeNotInstalledException. Failures to resolve or start the service manager are
 * reported as LibreOfficeUnoException.
 */
using System;

namespace ralroto.Services.LibreOffice
{
    internal sealed class LibreOfficeUnoSessionFactory : ILibreOfficeUnoSessionFactory
    {
        private const string ServiceManagerProgId = "com.sun.star.ServiceManager";
        private readonly LibreOfficeInstallationService installationService;
        private readonly UnoLateBoundInvoker invoker;

        public LibreOfficeUnoSessionFactory(UnoLateBoundInvoker invoker)
        {
            this.installationService = new LibreOfficeInstallationService();
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        public ILibreOfficeUnoSession Create()
        {
            // The installation check runs on every Create, rereading the registry and file system
            // each time.
            if (installationService.GetProgramDirectory().Length == 0) {
                throw new LibreOfficeNotInstalledException();
            }

            var serviceManagerType = GetServiceManagerType();
            if (serviceManagerType == null) {
                throw new LibreOfficeUnoException("LibreOffice UNO API is unavailable. Repair LibreOffice and try again.");
            }

            return CreateSession(serviceManagerType);
        }

        private static Type GetServiceManagerType()
        {
            try {
                // With throwOnError false, an unregistered ProgID returns null, which Create
                // handles; only exceptions from the lookup itself are wrapped here.
                return Type.GetTypeFromProgID(ServiceManagerProgId, false);
            } catch (Exception exception) {
                throw new LibreOfficeUnoException(
                    "LibreOffice UNO Automation registration is unavailable.",
                    exception);
            }
        }

        private ILibreOfficeUnoSession CreateSession(Type serviceManagerType)
        {
            try {
                var serviceManager = Activator.CreateInstance(serviceManagerType);
                if (serviceManager == null) {
                    throw new LibreOfficeUnoException("LibreOffice UNO service manager is unavailable.");
                }
                return new LibreOfficeUnoSession(serviceManager, invoker);
            } catch (LibreOfficeUnoException) {
                throw;
            } catch (Exception exception) {
                throw new LibreOfficeUnoException(
                    "Unable to connect to the installed LibreOffice UNO API.",
                    exception);
            }
        }
    }
}
