/*
 * Runs the tree organizer for the active SOLIDWORKS document. It checks that the document is an
 * assembly, reads its tree, plans the order, writes it, and reports the counts or an error in a
 * message box. Exceptions from these steps are caught, logged in full and shown as TREEORG-002.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal sealed class AssemblyTreeOrganizeCommand
    {
        private static readonly string LineBreak = Environment.NewLine;
        private readonly SldWorks _application;

        public AssemblyTreeOrganizeCommand(SldWorks application)
        {
            _application = application;
        }

        public bool IsAvailable()
        {
            // IActiveDoc2 is null when no document is open, and the type test is then false.
            return _application.IActiveDoc2 is AssemblyDoc;
        }

        public void OrganizeTree()
        {
            try
            {
                var model = _application.IActiveDoc2;
                if (!(model is AssemblyDoc))
                {
                    ShowMessage("[TREEORG-001] Open an assembly before organizing its tree.", swMessageBoxIcon_e.swMbStop);
                    return;
                }
                OrganizeTree(model);
            }
            catch (Exception problem)
            {
                AddInDiagnosticsLog.WriteError("TREEORG-002", problem.ToString());
                ShowMessage(
                    "[TREEORG-002] The assembly tree was not organized. " + problem.Message,
                    swMessageBoxIcon_e.swMbStop);
            }
        }

        private void OrganizeTree(ModelDoc2 model)
        {
            var tree = AssemblyTreeReader.Read(model);
            // With nothing read, no change is made to the tree.
            if (tree.Entries.Count == 0)
            {
                ShowMessage("The assembly has no components to organize.", swMessageBoxIcon_e.swMbInformation);
                return;
            }
            var order = AssemblyTreeOrderPlanner.GetOrder(tree.Entries);
            var writer = new AssemblyTreeWriter(model);
            // When SetOrder fails, it has already set ErrorMessage and logged a coded warning.
            if (!writer.SetOrder(tree, order))
            {
                ShowMessage(writer.ErrorMessage, swMessageBoxIcon_e.swMbStop);
                return;
            }
            ShowReport(order);
        }

        private void ShowReport(AssemblyTreeOrder order)
        {
            // Example: 2 subassemblies, 5 parts and 3 standard products give "Subassemblies: 2,
            // parts: 5." followed by "Standard products in the standard folder: 3.".
            var message =
                "Subassemblies: " + order.Subassemblies.Count +
                ", parts: " + order.Parts.Count + "." + LineBreak +
                "Standard products in the standard folder: " + order.StandardProducts.Count + ".";
            // The folder line appears only when some components were left in other folders.
            if (order.KeptInFoldersCount > 0)
            {
                message += LineBreak + "Left in their own folders: " + order.KeptInFoldersCount + ".";
            }
            ShowMessage(message, swMessageBoxIcon_e.swMbInformation);
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
