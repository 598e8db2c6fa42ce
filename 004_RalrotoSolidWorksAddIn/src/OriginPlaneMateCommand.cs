using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Mates the origin planes of every selected component to the origin planes of the assembly.
    /// </summary>
    internal sealed class OriginPlaneMateCommand
    {
        private readonly SldWorks _application;

        public OriginPlaneMateCommand(SldWorks application)
        {
            _application = application;
        }

        public bool IsAvailable()
        {
            return _application.IActiveDoc2 is AssemblyDoc;
        }

        public void CreateOriginMates()
        {
            try
            {
                ModelDoc2 assembly = _application.IActiveDoc2;
                if (!(assembly is AssemblyDoc))
                {
                    ShowMessage("[ORIGINMATE-001] Open an assembly before adding origin mates.", swMessageBoxIcon_e.swMbStop);
                    return;
                }

                List<Component2> components = SelectedComponentReader.GetComponents(assembly);
                // One component is enough here, because the assembly rather than a selected
                // component supplies the reference planes.
                if (components.Count == 0)
                {
                    ShowMessage("[ORIGINMATE-002] Select the components to mate to the assembly origin.", swMessageBoxIcon_e.swMbStop);
                    return;
                }

                // The reference planes are looked up from the assembly's first feature and read
                // once for all components.
                List<Feature> originPlanes = PlaneMateWriter.GetOriginPlanes((Feature)assembly.FirstFeature());
                int count = 0;
                // Every selected component is mated, the first one included.
                foreach (Component2 component in components)
                {
                    List<Feature> planes = PlaneMateWriter.GetOriginPlanes(component);
                    // The total is the sum of what AddMates reports for each component.
                    count += PlaneMateWriter.AddMates(
                        assembly, planes, originPlanes, PlaneMateWriter.GetMatedAxes(_application, component, planes));
                }

                ShowMessage("Mates added: " + count + ".", swMessageBoxIcon_e.swMbInformation);
            }
            catch (Exception exception)
            {
                // The full exception text goes to the log; the user sees only its message.
                AddInDiagnosticsLog.WriteError("ORIGINMATE-003", exception.ToString());
                ShowMessage("[ORIGINMATE-003] The origin mates were not added. " + exception.Message, swMessageBoxIcon_e.swMbStop);
            }
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
