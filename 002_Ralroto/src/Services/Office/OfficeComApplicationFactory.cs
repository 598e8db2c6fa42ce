/*
 * Looks up an Office application's COM ProgID from a profile and either reports whether it is
 * registered or returns an automation object for it. Connect attaches to a running instance when
 * mode is "active" and otherwise starts a new one. It turns COM activation failures into
 * OfficeComException messages that name the profile's application and its fallback tool. The
 * parameterless constructor uses the Excel profile.
 */
using System;
using System.Runtime.InteropServices;
using ralroto.Models.Office;

namespace ralroto.Services.Office {
    internal sealed class OfficeComApplicationFactory : IOfficeComApplicationFactory {
        private readonly OfficeComProfile profile;

        public OfficeComApplicationFactory()
            : this(OfficeComProfile.Excel) {}

        public OfficeComApplicationFactory(OfficeComProfile profile) {
            if (profile == null)
                throw new ArgumentNullException("profile");
            this.profile = profile;
        }

        public bool IsInstalled() {
            // A null type means the ProgID is not registered, so the application counts as not
            // installed; so does a runtime without COM activation (Mono).
            try {
                return Type.GetTypeFromProgID(profile.ProgramId, false) != null;
            } catch (NotImplementedException) {
                return false;
            }
        }

        public object Connect(string mode) {
            var type = Type.GetTypeFromProgID(profile.ProgramId, false);
            if (type == null) {
                throw new OfficeComException("Microsoft " + profile.Name + " is not installed. Use " + profile.FallbackTool + ".");
            }

            try {
                // Only the exact string "active" attaches; any other mode, including an unknown
                // one, creates a new instance.
                return mode == "active"
                    ? Marshal.GetActiveObject(profile.ProgramId)
                    : Activator.CreateInstance(type);
            } catch (COMException exception) when (exception.ErrorCode == unchecked((int)0x800401E3)) {
                throw new OfficeComException(
                    "No running " + profile.Name + " instance is registered for automation. Switch away from Office and retry, or connect with mode 'new'.",
                    exception
                );
            } catch (Exception exception) when (exception is COMException || exception is System.Reflection.TargetInvocationException) {
                throw new OfficeComException(
                    "Unable to connect to Office COM. Check or repair the Office installation.",
                    exception
                );
            }
        }
    }
}
