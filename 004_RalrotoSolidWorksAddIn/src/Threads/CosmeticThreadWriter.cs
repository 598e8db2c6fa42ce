/*
 * Puts a cosmetic thread annotation on a part's circular start edge. Create first rejects a start
 * with no edge, then InsertThread selects that edge and asks the FeatureManager for the thread.
 * Each failure is logged as a warning with its own code, and null is returned so the part is built
 * without the thread. Lengths arrive in millimetres and are divided by 1000 because the API works
 * in metres.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class CosmeticThreadWriter
    {
        private const int CustomStandard = -2;
        private const int BlindThreadEnd = 0;
        private const double MillimetresPerMetre = 1000.0;

        public static Feature Create(ModelDoc2 model, ThreadStartGeometry start, ThreadParameters parameters)
        {
            if (!start.HasEdge)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "COSMTHREAD-003",
                    "The thread start has no circular edge, so the part is built without a cosmetic thread.");
                return null;
            }

            var feature = InsertThread(model, start, parameters);
            if (feature == null)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "COSMTHREAD-001",
                    "SOLIDWORKS did not create the cosmetic thread on the selected edge, so the part is built without it.");
            }

            return feature;
        }

        private static Feature InsertThread(ModelDoc2 model, ThreadStartGeometry start, ThreadParameters parameters)
        {
            var edgeHandler = start.Edge as Entity;

            // Clearing first leaves the edge as the only selection, because Select2 with false
            // does not append to the current selection.
            model.ClearSelection2(true);
            if (edgeHandler == null || !edgeHandler.Select2(false, 0))
            {
                return null;
            }

            // Example: a 10 mm reference diameter is passed as 0.01, and a 20 mm full thread
            // length is passed as 0.02.
            return model.FeatureManager.InsertCosmeticThread3(
                CustomStandard,
                string.Empty,
                string.Empty,
                parameters.ReferenceDiameter / MillimetresPerMetre,
                BlindThreadEnd,
                parameters.GetFullThreadLength() / MillimetresPerMetre,
                parameters.Designation);
        }
    }
}
