/*
 * Collects the distinct components touched by the current selection of a model. Each selected item
 * is read either as a component itself or as the component that owns it. Duplicates are dropped by
 * Name2 and the remaining components keep their selection order. A null model, or a model without
 * a selection manager, yields an empty list.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal static class SelectedComponentReader
    {
        public static List<Component2> GetComponents(ModelDoc2 model)
        {
            var components = new List<Component2>();
            var selectionManager = model == null ? null : model.SelectionManager as SelectionMgr;
            if (selectionManager == null)
            {
                return components;
            }
            // Mark -1 counts selections of any mark. Selection indices are 1-based, so the loop
            // runs from 1 to count inclusive.
            var count = selectionManager.GetSelectedObjectCount2(-1);
            for (var index = 1; index <= count; index++)
            {
                var component = GetComponent(selectionManager, index);
                if (component != null && !IsKnownComponent(components, component))
                {
                    components.Add(component);
                }
            }
            return components;
        }

        private static Component2 GetComponent(SelectionMgr selectionManager, int index)
        {
            var component = selectionManager.GetSelectedObject6(index, -1) as Component2;
            // The fallback finds the component that owns a selected entity when the entity itself
            // is not a component.
            return component ?? selectionManager.GetSelectedObjectsComponent4(index, -1) as Component2;
        }

        private static bool IsKnownComponent(List<Component2> components, Component2 component)
        {
            foreach (var known in components)
            {
                // Names are compared with ordinal, case-sensitive equality.
                if (known.Name2 == component.Name2)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
