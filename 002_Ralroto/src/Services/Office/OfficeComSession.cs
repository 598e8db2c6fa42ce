/*
 * Holds at most one connected Office application and registers it, and every object fetched
 * through it, in a shared object store keyed by handles. Connect must run before object-model
 * calls (ValidateConnected enforces this), and Disconnect clears the store and resets all session
 * state. A failed Connect disconnects again before rethrowing. When the session launched the
 * application itself (mode "new"), it sets AutomationSecurity and Visible at connect time. On
 * disconnect it quits that application if no documents are open, or makes it visible if some are.
 * InvokeMethod forces AutomationSecurity for the length of each method call and then puts the
 * earlier value back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using ralroto.Models.Office;

namespace ralroto.Services.Office {
    internal sealed class OfficeComSession {
        private const int AutomationSecurityForceDisable = 3;
        private readonly IOfficeComApplicationFactory factory;
        private readonly OfficeComInvoker invoker;
        private readonly OfficeComObjectStore objects;
        private readonly OfficeComProfile profile;
        /// <summary>
        /// True only after Connect with mode "new"; it decides whether Connect changes application
        /// settings and whether Disconnect may quit or reveal the application.
        /// </summary>
        private bool ownsApplication;
        /// <summary>
        /// Handle of the application object in the store, kept so Release can refuse it and Connect
        /// can report it.
        /// </summary>
        private string applicationHandle;

        public object Application { get; private set; }

        public OfficeComSession(
            IOfficeComApplicationFactory factory,
            OfficeComInvoker invoker,
            OfficeComObjectStore objects,
            OfficeComProfile profile
        ) {
            if (factory == null)
                throw new ArgumentNullException("factory");
            if (invoker == null)
                throw new ArgumentNullException("invoker");
            if (objects == null)
                throw new ArgumentNullException("objects");
            if (profile == null)
                throw new ArgumentNullException("profile");

            this.factory = factory;
            this.invoker = invoker;
            this.objects = objects;
            this.profile = profile;
        }

        /// <summary>
        /// Works while disconnected too; the keys set here overwrite any keys of the same name in
        /// the profile's base status.
        /// </summary>
        public Dictionary<string, object> GetStatus() {
            var installed = factory.IsInstalled();
            var status = profile.GetStatus(installed);
            status["installed"] = installed;
            status["connected"] = Application != null;
            status["owns_application"] = ownsApplication;
            status["handle_count"] = objects.Count;
            status["backend"] = profile.Code + "_com";
            return status;
        }

        public Dictionary<string, object> Connect(string mode, bool visible) {
            if (Application != null)
                throw new OfficeComException("An Office session is already connected. Disconnect it before connecting again.");

            // The application is tracked and assigned before the try block, so a later failure
            // still lets Disconnect see it and quit or reveal an owned instance.
            Application = objects.Track(factory.Connect(mode));
            ownsApplication = mode == "new";
            try {
                applicationHandle = objects.GetHandle(Application);
                if (ownsApplication) {
                    // Settings are changed only on an instance this session launched; an instance
                    // the user already had running is left as it was.
                    invoker.SetProperty(Application, "AutomationSecurity", AutomationSecurityForceDisable);
                    invoker.SetProperty(Application, "Visible", visible);
                }

                var status = GetStatus();
                // The application is reported as a "reference" descriptor with its handle, the
                // same shape the value converter resolves back to an object.
                status["application"] = new Dictionary<string, object> {
                    { "$com_kind", "reference" },
                    { "handle", applicationHandle }
                };
                status["version"] = invoker.GetProperty(Application, "Version");
                return status;
            } catch {
                Disconnect();
                throw;
            }
        }

        public void ValidateConnected() {
            if (Application == null)
                throw new OfficeComException("Connect to Office before using its object model.");
        }

        public void Release(string handle) {
            if (handle == applicationHandle) {
                throw new OfficeComException(
                    "Use disconnect to release the Office application handle."
                );
            }
            objects.Release(handle);
        }

        public object InvokeMethod(object target, string member, OfficeComArguments arguments) {
            // The current value is read first so it can be restored afterwards, whether or not
            // this session owns the application.
            var automationSecurity = invoker.GetProperty(Application, "AutomationSecurity");
            try {
                invoker.SetProperty(Application, "AutomationSecurity", AutomationSecurityForceDisable);
                return invoker.Invoke(
                    target,
                    member,
                    BindingFlags.InvokeMethod,
                    arguments
                );
            } finally {
                // Runs on success and on failure, so the forced setting never outlives a single
                // call.
                RestoreAutomationSecurity(automationSecurity, member);
            }
        }

        private void RestoreAutomationSecurity(object value, string member) {
            // After Quit the application is gone, so there is nothing to restore.
            if (string.Equals(member, "Quit", StringComparison.OrdinalIgnoreCase))
                return;
            try {
                invoker.SetProperty(Application, "AutomationSecurity", value);
            } catch (OfficeComException) {
                // Preserve the Office result or error.
            }
        }

        /// <summary>
        /// Pass applicationExited when the process has already ended so no calls are made to it;
        /// the finally block resets state even if PreserveDocumentsOrQuit throws something other
        /// than OfficeComException.
        /// </summary>
        public void Disconnect(bool applicationExited = false) {
            try {
                if (Application != null && ownsApplication && !applicationExited)
                    PreserveDocumentsOrQuit();
            } finally {
                objects.Clear();
                Application = null;
                applicationHandle = null;
                ownsApplication = false;
            }
        }

        private void PreserveDocumentsOrQuit() {
            try {
                // The documents collection is tracked so the objects.Clear in Disconnect releases
                // it as well.
                var documents = objects.Track(
                    invoker.GetProperty(Application, profile.DocumentsProperty)
                );
                var count = Convert.ToInt32(
                    invoker.GetProperty(documents, "Count"),
                    CultureInfo.InvariantCulture
                );
                // With no open documents the owned application quits, passing no arguments;
                // otherwise it is shown, so open documents are not left in an invisible process.
                if (count == 0) {
                    invoker.Invoke(
                        Application,
                        "Quit",
                        BindingFlags.InvokeMethod,
                        new OfficeComArguments(0)
                    );
                } else {
                    invoker.SetProperty(Application, "Visible", true);
                }
            } catch (OfficeComException) {
                // The caller should still release every handle.
            }
        }
    }
}
