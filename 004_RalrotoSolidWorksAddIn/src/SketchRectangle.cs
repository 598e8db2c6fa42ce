/*
 * Keeps a rectangle outline together with text keys for its right side, top side, center point and
 * native construction entities. It stores no live SolidWorks objects: each getter looks the entity
 * up again in the given sketch through SketchEntityLookup. The center key starts empty and is
 * filled only by SetCenterPoint. Until that finds a point, GetCenterPoint returns null.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Tracks one rectangle and its SolidWorks sketch segments.
    /// </summary>
    internal sealed class SketchRectangle
    {
        /// <summary>
        /// Computed once in the constructor. A null side gives an empty key, so its getter returns
        /// null and HasSides is false.
        /// </summary>
        private readonly string _rightSideKey;
        private readonly string _topSideKey;
        /// <summary>
        /// The only mutable key. It is reset and set again by each SetCenterPoint call.
        /// </summary>
        private string _centerPointKey;

        public SketchRectangle(
            RectangleOutline outline,
            SketchLine rightSide,
            SketchLine topSide,
            IList<string> nativeConstructionKeys,
            string nativeCenterPointKey)
        {
            Outline = outline;
            // The caller's list reference is kept, so later changes to that list are visible
            // through this property.
            NativeConstructionKeys = nativeConstructionKeys;
            NativeCenterPointKey = nativeCenterPointKey;
            _rightSideKey = SketchEntityLookup.GetSegmentKey(rightSide as SketchSegment);
            _topSideKey = SketchEntityLookup.GetSegmentKey(topSide as SketchSegment);
            _centerPointKey = string.Empty;
        }

        public RectangleOutline Outline { get; private set; }

        public IList<string> NativeConstructionKeys { get; private set; }

        public string NativeCenterPointKey { get; private set; }

        public string CenterPointKey
        {
            get
            {
                return _centerPointKey;
            }
        }

        public string RightSideKey
        {
            get
            {
                return _rightSideKey;
            }
        }

        public string TopSideKey
        {
            get
            {
                return _topSideKey;
            }
        }

        public void SetCenterPoint(Sketch sketch)
        {
            // Clear first, so that if no point matches, the key stays empty rather than naming an
            // older point.
            _centerPointKey = string.Empty;
            foreach (SketchPoint point in SketchEntityLookup.GetPoints(sketch))
            {
                // The first sketch point at the outline's center wins. Any other coincident points
                // are ignored.
                if (!Outline.IsAtCenter(point.X, point.Y))
                {
                    continue;
                }

                _centerPointKey = SketchEntityLookup.GetPointKey(point);
                return;
            }
        }

        public bool HasSides(Sketch sketch)
        {
            // True only while both stored keys still resolve to lines. If either side is gone from
            // the sketch, it is false.
            return GetRightSide(sketch) != null && GetTopSide(sketch) != null;
        }

        public SketchLine GetRightSide(Sketch sketch)
        {
            return SketchEntityLookup.FindLineByKey(sketch, _rightSideKey);
        }

        public SketchLine GetTopSide(Sketch sketch)
        {
            return SketchEntityLookup.FindLineByKey(sketch, _topSideKey);
        }

        /// <summary>
        /// Returns null if SetCenterPoint was never called or found no point at the center.
        /// </summary>
        public SketchPoint GetCenterPoint(Sketch sketch)
        {
            return SketchEntityLookup.FindPointByKey(sketch, _centerPointKey);
        }
    }
}
