/*
 * Turns the sketch that holds a selected segment into chain links and finds which of them are
 * seeds. Each line, arc, ellipse, parabola or spline with both end points becomes a link from
 * start to end in sketch X and Y. Each link is labelled with a line type built from its
 * construction flag and style, and other segments are dropped. The seed is the link whose entity
 * is the selected segment, or, failing that, the links with the same line type and ends.
 */
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class SketchChainReader
    {
        public static ChainLinkSet Read(SldWorks application, SketchSegment selected)
        {
            var sketch = selected.GetSketch();
            var segments = sketch != null ? sketch.GetSketchSegments() as object[] : null;
            // A segment with no sketch, or a sketch that returns no array, gives an empty link
            // list and therefore no seeds, which the service reports as LineNotFound.
            if (segments == null)
            {
                segments = new object[0];
            }
            var links = segments
                .OfType<SketchSegment>()
                .Select(CreateLink)
                .Where(link => link != null)
                .ToList();
            return new ChainLinkSet(FindSeeds(application, links, selected), links);
        }

        private static List<ChainLink> FindSeeds(SldWorks application, List<ChainLink> links, SketchSegment selected)
        {
            var seeds = links.Where(link => EntityIdentity.IsSame(application, link.Entity, selected)).ToList();
            var selectedLink = CreateLink(selected);
            // An identity match wins. The end-point fallback runs only when identity finds nothing
            // and the selected segment itself has usable ends.
            if (seeds.Count > 0 || selectedLink == null)
            {
                return seeds;
            }

            return links.Where(link => HasSameEnds(link, selectedLink)).ToList();
        }

        private static bool HasSameEnds(ChainLink link, ChainLink other)
        {
            const double tolerance = 0.000001;
            if (link.LineType != other.LineType)
            {
                return false;
            }

            // Ends may match in either direction, so a line from (0,0) to (1,0) matches one stored
            // from (1,0) to (0,0).
            return link.Start.IsNear(other.Start, tolerance) && link.End.IsNear(other.End, tolerance)
                || link.Start.IsNear(other.End, tolerance) && link.End.IsNear(other.Start, tolerance);
        }

        private static ChainLink CreateLink(SketchSegment segment)
        {
            SketchPoint start, end;
            if (!TryGetEnds(segment, out start, out end))
            {
                return null;
            }

            return new ChainLink(segment, ToChainPoint(start), ToChainPoint(end), GetLineType(segment));
        }

        private static string GetLineType(SketchSegment segment)
        {
            // The tracer joins only links with equal line types, so construction and regular
            // geometry, or segments of different styles, never chain together. For example, a
            // regular segment of style 0 gives sketch|regular|0.
            return "sketch|" + (segment.ConstructionGeometry ? "construction" : "regular") + "|" + segment.Style.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool TryGetEnds(SketchSegment segment, out SketchPoint start, out SketchPoint end)
        {
            start = null;
            end = null;
            if (segment is SketchLine line)
            {
                start = line.GetStartPoint2() as SketchPoint;
                end = line.GetEndPoint2() as SketchPoint;
            }
            else if (segment is SketchArc arc)
            {
                start = arc.GetStartPoint2() as SketchPoint;
                end = arc.GetEndPoint2() as SketchPoint;
            }
            else if (segment is SketchEllipse ellipse)
            {
                start = ellipse.GetStartPoint2() as SketchPoint;
                end = ellipse.GetEndPoint2() as SketchPoint;
            }
            else if (segment is SketchParabola parabola)
            {
                start = parabola.GetStartPoint2() as SketchPoint;
                end = parabola.GetEndPoint2() as SketchPoint;
            }
            else if (segment is SketchSpline spline)
            {
                SetSplineEnds(spline, out start, out end);
            }

            return start != null && end != null;
        }

        private static void SetSplineEnds(SketchSpline spline, out SketchPoint start, out SketchPoint end)
        {
            var points = spline.GetPoints2() as object[];
            start = points == null || points.Length == 0 ? null : points[0] as SketchPoint;
            // A spline's ends are the first and last entries of GetPoints2; a null or empty array
            // leaves both null, which drops the segment.
            end = points == null || points.Length == 0 ? null : points[points.Length - 1] as SketchPoint;
        }

        private static ChainPoint ToChainPoint(SketchPoint point)
        {
            // Z is discarded, so ends are compared in sketch-plane coordinates only.
            return new ChainPoint(point.X, point.Y);
        }
    }
}
