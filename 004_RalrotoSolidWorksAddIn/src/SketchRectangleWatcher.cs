/*
 * Detects a rectangle the user has just sketched by comparing the sketch's segments and points
 * against a snapshot of their keys. SetBaseline records the keys of all current segments and
 * points. TryGetNewRectangle then treats any entity whose key is absent from that snapshot as new.
 * It requires exactly four new non-construction lines whose endpoints form an outline, and
 * identifies its right and top sides. TryGetNewRectangle never updates the snapshot, so repeated
 * calls see the same new entities until SetBaseline runs again.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class SketchRectangleWatcher
    {
        private const int RectangleSideCount = 4;
        /// <summary>
        /// Keys come from SketchEntityLookup; an entity counts as new only if its key is missing
        /// here.
        /// </summary>
        private readonly HashSet<string> _knownSegmentIds = new HashSet<string>();
        private readonly HashSet<string> _knownPointIds = new HashSet<string>();

        /// <summary>
        /// Both sets are cleared before refilling, so the baseline always reflects only the sketch
        /// passed most recently.
        /// </summary>
        public void SetBaseline(Sketch sketch)
        {
            _knownSegmentIds.Clear();
            foreach (SketchSegment segment in SketchEntityLookup.GetSegments(sketch))
            {
                _knownSegmentIds.Add(SketchEntityLookup.GetSegmentKey(segment));
            }

            _knownPointIds.Clear();
            foreach (SketchPoint point in SketchEntityLookup.GetPoints(sketch))
            {
                _knownPointIds.Add(SketchEntityLookup.GetPointKey(point));
            }
        }

        public bool TryGetNewRectangle(Sketch sketch, out SketchRectangle rectangle)
        {
            rectangle = null;
            List<SketchLine> sides = new List<SketchLine>();
            List<string> constructionKeys = new List<string>();
            SetNewSegments(sketch, sides, constructionKeys);
            // Arcs and other non-line segments are skipped rather than counted. For example, four
            // new lines plus a new arc still pass, but three new lines fail.
            if (sides.Count != RectangleSideCount)
            {
                return false;
            }

            RectangleOutline outline;
            // All eight endpoints, two per side, are handed to the outline, which decides whether
            // they form a rectangle.
            if (!RectangleOutline.TryCreate(GetEndPoints(sides), out outline))
            {
                return false;
            }

            SketchLine right = FindRightSide(sides, outline);
            SketchLine top = FindTopSide(sides, outline);
            // A side qualifies only if both of its endpoints lie on the edge, so a slanted line
            // never matches.
            if (right == null || top == null)
            {
                return false;
            }

            // The center point key is an empty string when no new point sits at the outline's
            // center.
            rectangle = new SketchRectangle(outline, right, top, constructionKeys, GetNewCenterPointKey(sketch, outline));
            return true;
        }

        private void SetNewSegments(Sketch sketch, List<SketchLine> sides, List<string> constructionKeys)
        {
            foreach (SketchSegment segment in SketchEntityLookup.GetSegments(sketch))
            {
                string key = SketchEntityLookup.GetSegmentKey(segment);
                if (_knownSegmentIds.Contains(key))
                {
                    continue;
                }

                // New construction segments of any type are kept as keys only and never count as
                // sides.
                if (segment.ConstructionGeometry)
                {
                    constructionKeys.Add(key);
                    continue;
                }

                if (segment is SketchLine line)
                {
                    sides.Add(line);
                }
            }
        }

        private string GetNewCenterPointKey(Sketch sketch, RectangleOutline outline)
        {
            foreach (SketchPoint point in SketchEntityLookup.GetPoints(sketch))
            {
                string key = SketchEntityLookup.GetPointKey(point);
                // Only points added since the baseline are considered, so a pre-existing point at
                // the same center is ignored.
                if (!_knownPointIds.Contains(key) && outline.IsAtCenter(point.X, point.Y))
                {
                    return key;
                }
            }

            return string.Empty;
        }

        private static SketchCoordinate[] GetEndPoints(List<SketchLine> sides)
        {
            List<SketchCoordinate> points = new List<SketchCoordinate>();
            foreach (SketchLine side in sides)
            {
                points.Add(GetPoint(side.GetStartPoint2()));
                points.Add(GetPoint(side.GetEndPoint2()));
            }

            return points.ToArray();
        }

        private static SketchCoordinate GetPoint(SketchPoint point)
        {
            return new SketchCoordinate(point.X, point.Y);
        }

        private static SketchLine FindRightSide(List<SketchLine> sides, RectangleOutline outline)
        {
            // Returns the first matching side in segment enumeration order.
            foreach (SketchLine side in sides)
            {
                if (outline.IsAtRight(GetPoint(side.GetStartPoint2()).X)
                    && outline.IsAtRight(GetPoint(side.GetEndPoint2()).X))
                {
                    return side;
                }
            }

            return null;
        }

        private static SketchLine FindTopSide(List<SketchLine> sides, RectangleOutline outline)
        {
            foreach (SketchLine side in sides)
            {
                if (outline.IsAtTop(GetPoint(side.GetStartPoint2()).Y)
                    && outline.IsAtTop(GetPoint(side.GetEndPoint2()).Y))
                {
                    return side;
                }
            }

            return null;
        }
    }
}
