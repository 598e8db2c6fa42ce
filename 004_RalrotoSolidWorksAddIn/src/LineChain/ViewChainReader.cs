/*
 * Reads the lines shown in a drawing view as chain links. It keeps the view's polylines whose
 * entity is a model edge or silhouette edge and labels each one with a line type built from its
 * section role and line style. The links then go to ViewSeedMatcher to find the seeds.
 */
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class ViewChainReader
    {
        private const short CrossHatchesAsSeparateRecords = 0;

        public static ChainLinkSet Read(SldWorks application, View view, object selected)
        {
            object data;
            var entities = view.GetPolylines7(CrossHatchesAsSeparateRecords, out data) as object[];
            if (entities == null)
            {
                // A null entity array gives an empty set, which the service reports as
                // LineNotFound.
                return new ChainLinkSet(new ChainLink[0], new ChainLink[0]);
            }

            var sectionFaces = SectionFaceSet.Create(view);
            var links = ViewPolylineParser.Parse(data as double[], entities.Length)
                .Where(polyline => IsModelLine(entities[polyline.EntityIndex]))
                .Select(polyline => CreateLink(polyline, entities[polyline.EntityIndex], sectionFaces))
                .ToList();
            return new ChainLinkSet(ViewSeedMatcher.FindSeeds(application, links, selected), links);
        }

        private static bool IsModelLine(object entity)
        {
            return entity is Edge || entity is SilhouetteEdge;
        }

        private static ChainLink CreateLink(ViewPolyline polyline, object entity, SectionFaceSet sectionFaces)
        {
            // The line type is passed as a delegate, so the hatch comparison runs only when the
            // ChainLink invokes it.
            return new ChainLink(entity, polyline.Start, polyline.End, () => GetLineType(entity, polyline.LineStyle, sectionFaces));
        }

        private static string GetLineType(object entity, int lineStyle, SectionFaceSet sectionFaces)
        {
            var edge = entity as Edge;
            // Silhouette edges are always outline, while an Edge becomes section when it borders a
            // hatched face. The results view|section|1 and view|outline|1 differ, so the tracer
            // never joins them.
            var role = edge != null && sectionFaces.IsSectionEdge(edge) ? "section" : "outline";
            return "view|" + role + "|" + lineStyle.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
