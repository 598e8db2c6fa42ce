/*
 * Names the faces and edges of a part document. With one configuration or none, it names the
 * active configuration's entities. With several, it names the active one first, then activates
 * each other configuration in turn and gives the entities still unnamed there a name carrying that
 * configuration's number. It finally reactivates the original configuration. Names follow the
 * order of the topology index, and failed names and failed switches are traced as warnings instead
 * of thrown.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class ModelEntityNameWriter
    {
        public static void SetEntityNames(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.PartDoc part = model as SolidWorks.Interop.sldworks.PartDoc;
            if (part == null) return;

            // A COM failure anywhere stops the remaining naming and is only traced; the finally
            // block in SetEveryConfigurationNames still switches back first.
            try
            {
                string[] configurations = model.GetConfigurationNames() as string[];
                if (configurations == null || configurations.Length < 2)
                {
                    SetActiveConfigurationNames(model, part);
                    return;
                }

                SetEveryConfigurationNames(model, part, configurations);
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                System.Diagnostics.Trace.TraceWarning("[ENTITYNAME-002] Faces of the generated part were not named: " + exception.Message);
            }
        }

        private static void SetEveryConfigurationNames(SolidWorks.Interop.sldworks.ModelDoc2 model, SolidWorks.Interop.sldworks.PartDoc part, string[] configurations)
        {
            // The active name is read first so the loop can skip it and the finally block can
            // return to it. When it is null, no configuration is skipped and no restore is
            // attempted.
            string activeName = GetActiveConfigurationName(model);
            SetActiveConfigurationNames(model, part);

            try
            {
                for (int configurationIndex = 0; configurationIndex < configurations.Length; configurationIndex++)
                {
                    if (configurations[configurationIndex] == activeName) continue;
                    if (!model.ShowConfiguration2(configurations[configurationIndex]))
                    {
                        System.Diagnostics.Trace.TraceWarning("[ENTITYNAME-003] Faces of the configuration '" + configurations[configurationIndex] + "' were not named: the configuration was not activated.");
                        continue;
                    }

                    // The number comes from the configuration's position in the name list, not
                    // from how many were processed. Skipping the active configuration or one that
                    // failed to activate therefore leaves a gap in the numbering.
                    SetOtherConfigurationNames(model, part, configurations[configurationIndex], configurationIndex + 1);
                }
            }
            finally
            {
                RestoreActiveConfiguration(model, activeName);
            }
        }

        private static void SetActiveConfigurationNames(SolidWorks.Interop.sldworks.ModelDoc2 model, SolidWorks.Interop.sldworks.PartDoc part)
        {
            ModelTopologyIndex topology = ModelTopologyIndex.Read(model);
            // The index given to each name function is the entity's position in the topology
            // lists, so the names depend on the order ModelTopologyIndex.Read returns.
            int failedCount = SetNames(part, topology.Faces, ModelTopologyIndex.GetFaceName) + SetNames(part, topology.Edges, ModelTopologyIndex.GetEdgeName);
            WarnUnnamed(failedCount, null);
        }

        private static void SetOtherConfigurationNames(SolidWorks.Interop.sldworks.ModelDoc2 model, SolidWorks.Interop.sldworks.PartDoc part, string configuration, int configurationNumber)
        {
            ModelTopologyIndex topology = ModelTopologyIndex.Read(model);
            int failedCount = SetUnnamedNames(part, topology.Faces, delegate (int index) { return ModelTopologyIndex.GetFaceName(index, configurationNumber); })
                + SetUnnamedNames(part, topology.Edges, delegate (int index) { return ModelTopologyIndex.GetEdgeName(index, configurationNumber); });
            WarnUnnamed(failedCount, configuration);
        }

        /// <summary>
        /// Counts the entities whose SetEntityName call returns false; the caller adds the face and
        /// edge counts together.
        /// </summary>
        private static int SetNames<T>(SolidWorks.Interop.sldworks.PartDoc part, System.Collections.Generic.IReadOnlyList<T> entities, System.Func<int, string> getName)
        {
            int failedCount = 0;
            for (int index = 0; index < entities.Count; index++)
            {
                if (!part.SetEntityName(entities[index], getName(index))) failedCount++;
            }
            return failedCount;
        }

        private static int SetUnnamedNames<T>(SolidWorks.Interop.sldworks.PartDoc part, System.Collections.Generic.IReadOnlyList<T> entities, System.Func<int, string> getName)
        {
            int failedCount = 0;
            for (int index = 0; index < entities.Count; index++)
            {
                // Entities that already report a name are left as they are and never counted as
                // failures, so in a non-active configuration only the still-unnamed entities get a
                // numbered name.
                if (string.IsNullOrEmpty(part.GetEntityName(entities[index])) && !part.SetEntityName(entities[index], getName(index))) failedCount++;
            }
            return failedCount;
        }

        private static void WarnUnnamed(int failedCount, string configuration)
        {
            if (failedCount == 0) return;
            // Example: 3 failures in configuration B give "[ENTITYNAME-001] 3 faces or edges of
            // the generated part were not named in the configuration 'B'."
            string suffix = configuration == null ? "." : " in the configuration '" + configuration + "'.";
            System.Diagnostics.Trace.TraceWarning("[ENTITYNAME-001] " + failedCount + " faces or edges of the generated part were not named" + suffix);
        }

        private static string GetActiveConfigurationName(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.Configuration configuration = model.ConfigurationManager.ActiveConfiguration;
            return configuration == null ? null : configuration.Name;
        }

        private static void RestoreActiveConfiguration(SolidWorks.Interop.sldworks.ModelDoc2 model, string activeName)
        {
            // Nothing is switched when the original name is unknown or that configuration is
            // already active.
            if (activeName == null || GetActiveConfigurationName(model) == activeName) return;
            if (!model.ShowConfiguration2(activeName))
            {
                System.Diagnostics.Trace.TraceWarning("[ENTITYNAME-004] The configuration '" + activeName + "' was not activated again after naming the faces.");
            }
        }
    }
}
