/*
 * Finds sketch segments and points again by a text key built from each entity's ID array, so
 * callers can keep a key instead of a live object. GetSegments and GetPoints turn the untyped
 * arrays from the sketch into typed sequences. The Find methods scan those sequences in order and
 * return the first entity whose key matches. GetKey joins the integer ID parts, each followed by a
 * colon, and an empty key never matches anything.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal static class SketchEntityLookup
    {
        public static IEnumerable<SketchSegment> GetSegments(Sketch sketch)
        {
            // If the call does not return an object array, including null, the sequence is empty
            // instead of throwing.
            object[] segments = sketch.GetSketchSegments() as object[];
            if (segments == null)
            {
                yield break;
            }

            foreach (object item in segments)
            {
                // Items that are not SketchSegment are skipped silently.
                SketchSegment segment = item as SketchSegment;
                if (segment != null)
                {
                    yield return segment;
                }
            }
        }

        public static string GetSegmentKey(SketchSegment segment)
        {
            // A null segment gives an empty key, which the Find methods treat as no match.
            return segment == null ? string.Empty : GetKey(segment.GetID());
        }

        public static SketchLine FindLineByKey(Sketch sketch, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            foreach (SketchSegment segment in GetSegments(sketch))
            {
                // Only the first segment with a matching key is considered.
                if (GetSegmentKey(segment) != key)
                {
                    continue;
                }

                // If that segment is not a line, the result is null and later segments are not
                // checked.
                return segment as SketchLine;
            }

            return null;
        }

        public static IEnumerable<SketchPoint> GetPoints(Sketch sketch)
        {
            // Same pattern as GetSegments: a result that is not an object array yields an empty
            // sequence.
            object[] points = sketch.GetSketchPoints2() as object[];
            if (points == null)
            {
                yield break;
            }

            foreach (object item in points)
            {
                SketchPoint point = item as SketchPoint;
                if (point != null)
                {
                    yield return point;
                }
            }
        }

        public static string GetPointKey(SketchPoint point)
        {
            return point == null ? string.Empty : GetKey(point.GetID());
        }

        public static SketchPoint FindPointByKey(Sketch sketch, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            foreach (SketchPoint point in GetPoints(sketch))
            {
                if (GetPointKey(point) == key)
                {
                    return point;
                }
            }

            return null;
        }

        private static string GetKey(object identifier)
        {
            // An ID that is not an array gives an empty key, so any lookup using it returns null.
            Array values = identifier as Array;
            if (values == null)
            {
                return string.Empty;
            }

            string key = string.Empty;
            foreach (object value in values)
            {
                // For the ID array {1, 5} the key is "1:5:"; the separator keeps {1, 5} and {15}
                // ("15:") from colliding.
                key += Convert.ToInt32(value) + ":";
            }

            return key;
        }
    }
}
