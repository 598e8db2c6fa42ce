/*
 * Sets up a configuration named Drawing in which a thread appears only as cosmetic threads.
 * SetThreadRepresentations first finds or creates that configuration from the active one. It then
 * suppresses the swept thread feature there, and suppresses each cosmetic thread in all
 * configurations before unsuppressing it in Drawing alone. A failed SolidWorks call is logged as a
 * warning and the remaining steps still run; only a missing configuration stops the work.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadConfigurationWriter
    {
        private const string DrawingConfigurationName = "Drawing";
        private const string DrawingConfigurationDescription = "Thread shown as a cosmetic thread";

        /// <summary>
        /// Integer arguments for AddConfiguration2 and Feature.SetSuppression2, each named by the
        /// role it plays in those calls.
        /// </summary>
        private const int DoNotActivate = 128;
        private const int SuppressFeature = 0;
        private const int UnsuppressFeature = 1;
        private const int AllConfigurations = 2;
        private const int SpecifiedConfigurations = 3;

        /// <summary>
        /// Running this again reuses the existing Drawing configuration and applies the same
        /// suppression states again.
        /// </summary>
        public static void SetThreadRepresentations(SolidWorks.Interop.sldworks.ModelDoc2 model, ThreadFeatureSet features)
        {
            string[] drawingConfiguration = GetDrawingConfiguration(model);
            // With no configuration available, this class suppresses nothing in any configuration.
            if (drawingConfiguration == null)
            {
                return;
            }

            SetSweepSuppressedForDrawing(features.ThreadSweep, drawingConfiguration);
            SetCosmeticThreadsForDrawing(features.Annotations, drawingConfiguration);
        }

        private static void SetSweepSuppressedForDrawing(SolidWorks.Interop.sldworks.Feature sweep, string[] drawingConfiguration)
        {
            if (sweep == null)
            {
                return;
            }

            // The swept helix belongs to the 3D design; views generated from
            // the Drawing configuration show the cosmetic thread only.
            bool suppressed = sweep.SetSuppression2(SuppressFeature, SpecifiedConfigurations, drawingConfiguration);
            // A failure is only logged; the cosmetic threads are still processed afterwards.
            if (!suppressed)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "THREADCONF-003",
                    "The swept thread was not suppressed in the drawing configuration, " +
                    "so that configuration shows both representations at once.");
            }
        }

        /// <summary>
        /// cosmeticThreads must not be null because it is enumerated; null entries inside it are
        /// skipped.
        /// </summary>
        private static void SetCosmeticThreadsForDrawing(
            System.Collections.Generic.IList<SolidWorks.Interop.sldworks.Feature> cosmeticThreads,
            string[] drawingConfiguration)
        {
            foreach (SolidWorks.Interop.sldworks.Feature thread in cosmeticThreads)
            {
                if (thread == null)
                {
                    continue;
                }

                // Suppress the cosmetic thread in every configuration and
                // expose it only for the drawing.
                SetSuppressedEverywhere(thread);
                // This must come after SetSuppressedEverywhere: the all-configurations call also
                // suppresses the thread in Drawing, so the reverse order would leave it suppressed
                // there as well.
                SetUnsuppressedForDrawing(thread, drawingConfiguration);
            }
        }

        private static void SetSuppressedEverywhere(SolidWorks.Interop.sldworks.Feature thread)
        {
            bool suppressed = thread.SetSuppression2(SuppressFeature, AllConfigurations, null);
            if (!suppressed)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "THREADCONF-004",
                    "The cosmetic thread was not suppressed, " +
                    "so it stays active alongside the swept thread.");
            }
        }

        private static void SetUnsuppressedForDrawing(SolidWorks.Interop.sldworks.Feature thread, string[] drawingConfiguration)
        {
            bool unsuppressed = thread.SetSuppression2(UnsuppressFeature, SpecifiedConfigurations, drawingConfiguration);
            if (!unsuppressed)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "THREADCONF-005",
                    "The cosmetic thread was not enabled in the drawing configuration, " +
                    "so that configuration shows the thread without a callout.");
            }
        }

        /// <summary>
        /// Returns a one-element array because SetSuppression2 takes configuration names as an
        /// array; an existing Drawing configuration is reused rather than created a second time.
        /// </summary>
        private static string[] GetDrawingConfiguration(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.Configuration existing = model.GetConfigurationByName(DrawingConfigurationName) as SolidWorks.Interop.sldworks.Configuration;
            if (existing != null)
            {
                return new[] { existing.Name };
            }

            SolidWorks.Interop.sldworks.Configuration created = CreateDrawingConfiguration(model);
            if (created != null)
            {
                return new[] { created.Name };
            }

            // Reached when the active configuration could not be read or AddConfiguration2
            // returned null.
            AddInDiagnosticsLog.WriteWarning(
                "THREADCONF-001",
                "The drawing configuration was not created, " +
                "so the thread is left with the swept representation only.");
            return null;
        }

        /// <summary>
        /// Returns null when the manager or its active configuration is missing; otherwise it
        /// returns whatever AddConfiguration2 gives, which GetDrawingConfiguration checks for null.
        /// The DoNotActivate option is passed so that the new configuration is not activated.
        /// </summary>
        private static SolidWorks.Interop.sldworks.Configuration CreateDrawingConfiguration(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.ConfigurationManager configurationManager = model.ConfigurationManager;
            // A null configuration manager is handled the same way as a missing active
            // configuration.
            SolidWorks.Interop.sldworks.Configuration active = configurationManager == null ? null : configurationManager.ActiveConfiguration;
            if (active == null)
            {
                AddInDiagnosticsLog.WriteWarning("THREADCONF-002", "The active configuration was not read, so the drawing configuration was not created.");
                return null;
            }

            // Derive the drawing configuration from the active configuration.
            return configurationManager.AddConfiguration2(
                DrawingConfigurationName,
                string.Empty,
                string.Empty,
                DoNotActivate,
                active.Name,
                DrawingConfigurationDescription,
                false);
        }
    }
}
