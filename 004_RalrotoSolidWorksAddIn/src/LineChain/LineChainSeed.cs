/*
 * Finds the entity a chain starts from by scanning the current selection from the most recent
 * entry backwards. It returns the first sketch segment it meets, or the first model or silhouette
 * edge that has a drawing view.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class LineChainSeed
    {
        /// <summary>
        /// Passed as the mark argument, so the selection calls consider entries whatever their
        /// mark.
        /// </summary>
        private const int AnyMark = -1;

        private LineChainSeed(object entity, View view)
        {
            Entity = entity;
            View = view;
        }

        public object Entity { get; }

        public View View { get; }

        public static LineChainSeed GetLastSelected(SelectionMgr selection)
        {
            // Selection indices are 1-based. Entities of other types, and edges with no drawing
            // view, are skipped so that an earlier selection can still serve as the seed.
            for (var index = selection.GetSelectedObjectCount2(AnyMark); index >= 1; index--)
            {
                var seed = Create(selection, index);
                if (seed != null)
                {
                    return seed;
                }
            }

            return null;
        }

        private static LineChainSeed Create(SelectionMgr selection, int index)
        {
            var entity = selection.GetSelectedObject6(index, AnyMark);
            if (entity is SketchSegment)
            {
                return new LineChainSeed(entity, null);
            }

            if (entity is Edge || entity is SilhouetteEdge)
            {
                var view = selection.GetSelectedObjectsDrawingView2(index, AnyMark);
                return view == null ? null : new LineChainSeed(entity, view);
            }

            return null;
        }
    }
}
