/*
 * Adds every entity of a traced chain to the drawing's selection without clearing what is already
 * selected. It first takes a snapshot of the current selection, pairing each object with its
 * drawing view name, and skips chain entities already present in the same view. Each remaining
 * entity is then selected by the call that fits its type.
 */
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class LineChainSelector
    {
        private const int AnyMark = -1;

        public static void Select(SldWorks application, SelectionMgr selection, View view, IEnumerable<ChainLink> chain)
        {
            // This snapshot is taken once, before anything is selected, so entities added in the
            // loop below are not in it; Distinct on the chain is what stops the same entity
            // reference from being selected twice.
            var selected = GetSelectedObjects(selection);
            var viewName = view == null ? null : view.Name;
            foreach (var entity in chain.Select(link => link.Entity).Distinct())
            {
                // A match needs the same view name as well as the same entity, so when view is
                // null only entries with no drawing view can match.
                var wasSelected = selected.Any(selectedObject => selectedObject.Value == viewName && EntityIdentity.IsSame(application, selectedObject.Key, entity));
                if (!wasSelected)
                {
                    SelectEntity(selection, view, entity);
                }
            }
        }

        private static List<KeyValuePair<object, string>> GetSelectedObjects(SelectionMgr selection)
        {
            var result = new List<KeyValuePair<object, string>>();
            var count = selection.GetSelectedObjectCount2(AnyMark);
            for (var index = 1; index <= count; index++)
            {
                var view = selection.GetSelectedObjectsDrawingView2(index, AnyMark);
                result.Add(new KeyValuePair<object, string>(
                    selection.GetSelectedObject6(index, AnyMark),
                    view == null ? null : view.Name));
            }

            return result;
        }

        /// <summary>
        /// The true arguments append to the selection. An Edge always arrives with a view, because
        /// LineChainSeed drops edges without one. Types other than these three stay unselected.
        /// </summary>
        private static void SelectEntity(SelectionMgr selection, View view, object entity)
        {
            if (entity is SketchSegment segment)
            {
                segment.Select4(true, null);
            }
            else if (entity is Edge edge)
            {
                view.SelectEntity(edge, true);
            }
            else if (entity is SilhouetteEdge silhouette)
            {
                var data = selection.CreateSelectData();
                data.View = view;
                silhouette.Select2(true, data);
            }
        }
    }
}
