using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Mates the origin planes of every further selected component to those of the first one.
    /// </summary>
    internal sealed class ComponentPlaneMateCommand
    {
        private readonly SldWorks _application;

        public ComponentPlaneMateCommand(SldWorks application)
        {
            _application = application;
        }

        public bool IsAvailable()
        {
            return _application.IActiveDoc2 is AssemblyDoc;
        }

        public void CreateComponentMates()
        {
            try
            {
                ModelDoc2 assembly = _application.IActiveDoc2;
                // The document is checked again here rather than trusting that IsAvailable was
                // asked first.
                if (!(assembly is AssemblyDoc))
                {
                    ShowMessage("[COMPMATE-001] Open an assembly before adding component mates.", swMessageBoxIcon_e.swMbStop);
                    return;
                }

                List<Component2> components = SelectedComponentReader.GetComponents(assembly);
                if (components.Count < 2)
                {
                    ShowMessage("[COMPMATE-002] Select at least two components; the others are mated to the first.", swMessageBoxIcon_e.swMbStop);
                    return;
                }

                // The first selected component is the fixed reference; its planes are read once
                // and reused for every other component.
                List<Feature> basePlanes = PlaneMateWriter.GetOriginPlanes(components[0]);
                int count = 0;
                // Starts at 1, so the first component is never mated to itself.
                for (int index = 1; index < components.Count; index++)
                {
                    List<Feature> planes = PlaneMateWriter.GetOriginPlanes(components[index]);
                    // The total is the sum of what AddMates reports for each component, not the
                    // number of components.
                    count += PlaneMateWriter.AddMates(assembly, planes, basePlanes,
                        PlaneMateWriter.GetMatedAxes(_application, components[index], planes));
                }

                ShowMessage("Mates added: " + count + ".", swMessageBoxIcon_e.swMbInformation);
            }
            catch (Exception exception)
            {
                // The full exception text goes to the log; the user sees only its message.
                AddInDiagnosticsLog.WriteError("COMPMATE-003", exception.ToString());
                ShowMessage("[COMPMATE-003] The component mates were not added. " + exception.Message, swMessageBoxIcon_e.swMbStop);
            }
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
