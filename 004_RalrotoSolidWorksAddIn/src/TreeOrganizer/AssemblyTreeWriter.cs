/*
 * Applies an AssemblyTreeOrder to the assembly through ReorderComponents. When there are standard
 * products and no standard folder, a folder is first created at the tree's FolderPosition. The
 * standard products are then moved to the end of that folder. The roots are placed either just
 * above the folder or, when no folder exists, at the top anchored on the first root component. Any
 * failing step logs a coded warning, sets ErrorMessage and makes SetOrder return false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal sealed class AssemblyTreeWriter
    {
        private const swReorderComponentsWhere_e Before = swReorderComponentsWhere_e.swReorderComponents_Before;
        private const swReorderComponentsWhere_e After = swReorderComponentsWhere_e.swReorderComponents_After;
        private const swReorderComponentsWhere_e LastInFolder =
            swReorderComponentsWhere_e.swReorderComponents_LastInFolder;
        private readonly ModelDoc2 _model;
        private readonly AssemblyDoc _assembly;

        public string ErrorMessage { get; private set; } = string.Empty;

        public AssemblyTreeWriter(ModelDoc2 model)
        {
            _model = model;
            // The cast throws if the model is not an assembly, so callers must check the document
            // type first.
            _assembly = (AssemblyDoc)model;
        }

        public bool SetOrder(AssemblyTree tree, AssemblyTreeOrder order)
        {
            var folder = tree.StandardFolder;
            // A folder is created only when there are standard products to fill it. An existing
            // folder is used even when there are none.
            if (folder == null && order.StandardProducts.Count > 0)
            {
                folder = CreateStandardFolder(tree.FolderPosition);
                if (folder == null)
                {
                    return false;
                }
            }
            if (!SetStandardProducts(tree, order.StandardProducts, folder))
            {
                return false;
            }
            var rootNames = order.GetRootNames();
            // With a folder, all roots move in one call to sit directly above it in the planned
            // order. For example, A, B and C end up as A, B, C just above standard.
            var arranged = folder == null
                ? SetRootOrder(tree, rootNames)
                : SetRootOrderBeforeFolder(tree, rootNames, folder);
            // Refreshes the tree even when arranging the roots failed, so any moves that did
            // happen are shown.
            _model.FeatureManager.UpdateFeatureTree();
            return arranged;
        }

        private Feature CreateStandardFolder(Feature position)
        {
            // Clearing first leaves the position as the only selection, and the folder is inserted
            // empty before it. With no position, nothing is selected.
            _model.ClearSelection2(true);
            if (position != null)
            {
                position.Select2(false, 0);
            }
            var folder = _model.FeatureManager.InsertFeatureTreeFolder2((int)swFeatureTreeFolderType_e.swFeatureTreeFolder_EmptyBefore);
            // Clearing again keeps the helper's selection from lingering for the user.
            _model.ClearSelection2(true);
            if (folder == null)
            {
                SetError("TREEORG-003", "The standard folder was not created in the assembly tree.");
                return null;
            }
            folder.Name = AssemblyTreeOrderPlanner.StandardFolderName;
            // Reading the name back confirms that the rename took effect. A name already used
            // elsewhere leaves a different name and ends in TREEORG-004.
            if (AssemblyTreeOrderPlanner.IsStandardFolder(folder.Name))
            {
                return folder;
            }
            SetError(
                "TREEORG-004",
                "The new folder was not renamed to standard because another item of the assembly tree already uses this name.");
            return null;
        }

        private bool SetStandardProducts(AssemblyTree tree, IReadOnlyList<string> names, Feature folder)
        {
            if (names.Count == 0)
            {
                return true;
            }
            // SetError always returns false, so each "||" chain yields true only when the reorder
            // succeeded.
            return Reorder(tree.GetComponents(names), folder, LastInFolder)
                || SetError("TREEORG-005", "The standard products were not moved into the standard folder.");
        }

        private bool SetRootOrderBeforeFolder(AssemblyTree tree, List<string> names, Feature folder)
        {
            if (names.Count == 0)
            {
                return true;
            }
            return Reorder(tree.GetComponents(names), folder, Before)
                || SetError("TREEORG-006", "The subassemblies and parts were not sorted.");
        }

        private bool SetRootOrder(AssemblyTree tree, List<string> names)
        {
            if (names.Count == 0)
            {
                return true;
            }
            // Without a folder, the first name is moved above the current first root component,
            // and the rest are then moved after it in one call. For example, roots Y, X, Z with
            // plan X, Y, Z: X goes before Y, then Y and Z go after X.
            if (!SetFirst(tree, names[0]))
            {
                return SetError("TREEORG-007", "The first subassembly or part was not moved to the top.");
            }
            if (names.Count == 1)
            {
                return true;
            }
            var first = tree.GetComponent(names[0]);
            return Reorder(tree.GetComponents(names.Skip(1)), first, After)
                || SetError("TREEORG-006", "The subassemblies and parts were not sorted.");
        }

        private bool SetFirst(AssemblyTree tree, string name)
        {
            var first = tree.FirstRootComponent;
            // No move is made when the planned first component is already first at the top.
            return name == first.Name2 || Reorder(tree.GetComponents(new[] { name }), first, Before);
        }

        private bool Reorder(DispatchWrapper[] components, object target, swReorderComponentsWhere_e where)
        {
            return _assembly.ReorderComponents(components, target, (int)where);
        }

        private bool SetError(string errorCode, string message)
        {
            AddInDiagnosticsLog.WriteWarning(errorCode, message);
            // Stored with its code for the command to show to the user.
            ErrorMessage = "[" + errorCode + "] " + message;
            return false;
        }
    }
}
