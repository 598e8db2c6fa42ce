/*
 * Finds the parts shown by a selected assembly drawing view and gathers their custom property
 * names. GetSelectedAssemblyView checks that exactly one view on the active sheet is selected.
 * Read then takes the assembly configuration that view shows and walks its component tree through
 * ReadChildren and GetChildren, descending into subassemblies and keeping each unsuppressed part
 * once per path and configuration. Models that are not loaded come from the PartViewModelSession
 * the caller passes to every step. An unreadable level or an unsaved part throws, so Read either
 * returns a full sorted list or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using Ralroto.SolidWorksAddIn.BomPreview;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal static class PartViewSourceReader
    {
        public static View GetSelectedAssemblyView(ModelDoc2 drawing)
        {
            var selection = drawing.SelectionManager as SelectionMgr;
            // A mark of -1 counts selections whatever their mark, so exactly one selected object
            // of any kind is required.
            if (selection == null || selection.GetSelectedObjectCount2(-1) != 1)
                throw new InvalidOperationException("[PARTSRC-001] Select one assembly drawing view before using Part views.");
            var selectedView = selection.GetSelectedObject6(1, -1) as View;
            if (selectedView == null)
                throw new InvalidOperationException("[PARTSRC-002] Select the drawing view itself, rather than its edges or annotations.");
            var view = ((DrawingDoc)drawing).GetFirstView() as View;
            // The first view is the sheet itself and is skipped, so selecting the sheet fails with
            // PARTSRC-003.
            view = view == null ? null : view.GetNextView() as View;
            for (; view != null; view = view.GetNextView() as View)
            {
                // Views are matched by name against those on the current sheet, which rejects a
                // selected view that does not sit on the active sheet.
                if (view.GetName2() == selectedView.GetName2())
                    return selectedView;
            }
            throw new InvalidOperationException("[PARTSRC-003] Select an assembly view on the active sheet.");
        }

        public static List<PartViewSource> Read(View view, PartViewModelSession session)
        {
            // When the view's document is not loaded, the session supplies the model from its file
            // name and the view's configuration.
            var model = view.ReferencedDocument ?? session.GetModel(view.GetReferencedModelName(), view.ReferencedConfiguration);
            if (!(model is AssemblyDoc))
                throw new InvalidOperationException("[PARTSRC-004] The selected drawing view must reference an assembly.");
            var configuration = model.GetConfigurationByName(view.ReferencedConfiguration) as Configuration;
            var root = configuration == null ? null : configuration.GetRootComponent3(true);
            if (root == null)
                throw new InvalidOperationException("[PARTSRC-005] The configuration shown by the assembly view could not be read.");
            // Keys come from GetPartIdentity and are compared ignoring case, so the same file and
            // configuration reached through several instances or subassemblies is kept once.
            var parts = new Dictionary<string, PartViewSource>(StringComparer.OrdinalIgnoreCase);
            ReadChildren(root, session, parts);
            if (parts.Count == 0)
                throw new InvalidOperationException("[PARTSRC-006] The selected assembly configuration contains no unsuppressed parts.");
            // Sorting by path and then by configuration gives an order that does not depend on the
            // tree walk.
            return parts.Values.OrderBy(part => part.Path, StringComparer.OrdinalIgnoreCase)
                .ThenBy(part => part.Configuration, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static void ReadChildren(Component2 parent, PartViewModelSession session, Dictionary<string, PartViewSource> parts)
        {
            foreach (var item in GetChildren(parent, session))
            {
                var component = item as Component2;
                // A suppressed subassembly is skipped as a whole, so none of its parts are
                // collected.
                if (component == null || component.IsSuppressed())
                    continue;
                string path = component.GetPathName();
                string configuration = component.ReferencedConfiguration;
                var model = component.GetModelDoc2() as ModelDoc2 ?? session.GetModel(path, configuration);
                // Components whose model is neither an assembly nor a part, or cannot be obtained,
                // are passed over without error.
                if (model is AssemblyDoc)
                {
                    ReadChildren(component, session, parts);
                }
                else if (model is PartDoc)
                {
                    // A single virtual or unsaved part aborts the whole read rather than being
                    // skipped.
                    if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                        throw new InvalidOperationException("[PARTSRC-007] Save virtual or unsaved parts as external files before creating their views.");
                    string id = GetPartIdentity(path, configuration);
                    if (!parts.ContainsKey(id))
                        parts.Add(id, new PartViewSource { Path = path, Configuration = configuration, Model = model });
                }
            }
        }

        private static Array GetChildren(Component2 parent, PartViewModelSession session)
        {
            // When the component gives no child array, the subassembly's own model is fetched and
            // the root of its referenced configuration is read instead; a root with no children
            // yields an empty array.
            if (parent.GetChildren() is Array directChildren)
                return directChildren;
            var parentModel = parent.GetModelDoc2() as ModelDoc2 ?? session.GetModel(parent.GetPathName(), parent.ReferencedConfiguration);
            var configuration = parentModel.GetConfigurationByName(parent.ReferencedConfiguration) as Configuration;
            var root = configuration == null ? null : configuration.GetRootComponent3(true);
            if (root == null)
                throw new InvalidOperationException("[PARTSRC-008] A subassembly configuration could not be inspected.");
            return root.GetChildren() as Array ?? new object[0];
        }

        /// <summary>
        /// The null character separates path and configuration, so "a" with "bc" and "ab" with "c"
        /// give different keys.
        /// </summary>
        public static string GetPartIdentity(string path, string configuration) { return path + "\0" + configuration; }

        public static List<string> GetPropertyNames(IEnumerable<PartViewSource> parts)
        {
            // Names that differ only in case are merged, keeping the spelling from the first part
            // that supplied them.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in parts)
                names.UnionWith(PartViewLabelCatalog.GetPropertyNames(part.Model, part.Configuration, false));
            return names.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
