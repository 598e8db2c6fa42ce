/*
 * Activates a model document by its title, with the rebuild-on-activation choice left to the
 * user's setting. Returns false for a null model or when activation fails, and logs the activation
 * error code in the failure case.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn {
    internal static class DocumentActivator {
        public static bool ActivateDocument(SldWorks application, ModelDoc2 model) {
            if (model == null) {
                return false;
            }

            int activationError = 0;
            object activatedDocument = application.ActivateDoc3(
                model.GetTitle(),
                false,
                (int)swRebuildOnActivation_e.swUserDecision,
                ref activationError);

            // Success is judged by the returned document, not by the error code.
            if (activatedDocument as ModelDoc2 != null) {
                return true;
            }

            AddInDiagnosticsLog.WriteWarning(
                "DOCACT-001",
                "ActivateDoc3 failed. SOLIDWORKS error: " + activationError);
            return false;
        }
    }
}
