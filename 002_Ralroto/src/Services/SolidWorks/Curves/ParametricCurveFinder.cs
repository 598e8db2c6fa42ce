/*
 * Walks the feature tree of a SolidWorks model and collects the sketch splines that are defined by
 * equations, packaging each one with the data read back from it. Find visits every top-level
 * feature, and AddFeatureCurves recurses into sub-features. Each sketch or 3D sketch whose name
 * passes the filter is scanned segment by segment. CreateMatch keeps only spline segments whose
 * equation parameters can be read, and fills a ParametricCurveInfo with the expressions, the
 * parameter range, the sketch identity and the length in millimetres. The one list passed down the
 * calls gathers results in traversal order and is also checked so that a sketch seen before is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.Curves
{
    internal static class ParametricCurveFinder
    {
        /// <summary>
        /// Top-level features are depth 0, and the sketch test runs before the depth check, so
        /// features down to depth 4 are still inspected but their children are not visited: five
        /// levels in all.
        /// </summary>
        private const int MaximumFeatureDepth = 4;
        /// <summary>
        /// Segment lengths come back in meters and are reported in millimetres.
        /// </summary>
        private const double MetersToMillimeters = 1000.0;
        /// <summary>
        /// Compared ordinally against GetTypeName2, so the case must match exactly.
        /// </summary>
        private const string SketchFeatureType = "ProfileFeature";
        private const string Sketch3DFeatureType = "3DProfileFeature";

        /// <summary>
        /// An empty sketchName returns the equation curves of every sketch; otherwise only sketches
        /// whose name matches ignoring case are used. Results follow feature-tree order, and within
        /// a sketch they follow segment order.
        /// </summary>
        public static List<ParametricCurveMatch> Find(ModelDoc2 document, string sketchName)
        {
            List<ParametricCurveMatch> matches = new List<ParametricCurveMatch>();

            for (Feature feature = document.FirstFeature() as Feature; feature != null; feature = feature.GetNextFeature() as Feature)
            {
                AddFeatureCurves(feature, 0, sketchName, matches);
            }

            return matches;
        }

        private static void AddFeatureCurves(
            Feature feature,
            int depth,
            string sketchName,
            List<ParametricCurveMatch> matches)
        {
            if (IsSketchFeature(feature))
            {
                AddSketchCurves(feature, sketchName, matches);
            }

            if (depth >= MaximumFeatureDepth)
            {
                return;
            }

            for (Feature child = feature.GetFirstSubFeature() as Feature; child != null; child = child.GetNextSubFeature() as Feature)
            {
                AddFeatureCurves(child, depth + 1, sketchName, matches);
            }
        }

        /// <summary>
        /// Null-safe, and unlike IsSketchFeature it accepts only the 3D sketch type.
        /// </summary>
        public static bool Is3DSketchFeature(Feature feature)
        {
            if (feature == null)
            {
                return false;
            }

            return string.Equals(feature.GetTypeName2() ?? "", Sketch3DFeatureType, StringComparison.Ordinal);
        }

        /// <summary>
        /// A null type name becomes empty and matches neither sketch type; the feature itself must
        /// be non-null.
        /// </summary>
        private static bool IsSketchFeature(Feature feature)
        {
            string typeName = feature.GetTypeName2() ?? "";

            return
                string.Equals(typeName, SketchFeatureType, StringComparison.Ordinal) ||
                string.Equals(typeName, Sketch3DFeatureType, StringComparison.Ordinal);
        }

        private static void AddSketchCurves(
            Feature feature,
            string sketchName,
            List<ParametricCurveMatch> matches)
        {
            if (!IsNameMatched(feature.Name ?? "", sketchName))
            {
                return;
            }

            // A sketch reached both at the top level and as a sub-feature is listed once.
            if (matches.Exists(m => string.Equals(m.Info.SketchName, feature.Name ?? "", StringComparison.Ordinal)))
            {
                return;
            }

            // A feature that is not a Sketch, or a sketch whose segment list is null, adds
            // nothing.
            Sketch sketch = feature.GetSpecificFeature2() as Sketch;
            object[] segments = sketch == null ? null : sketch.GetSketchSegments() as object[];

            if (segments == null)
            {
                return;
            }

            // Counts only accepted equation splines, not all segments, so lines or plain splines
            // do not shift it. Example: segments [line, equation spline, plain spline, equation
            // spline] give CurveIndex 0 and 1, each with SegmentCount 4.
            int curveIndex = 0;

            foreach (object item in segments)
            {
                ParametricCurveMatch match = CreateMatch(feature, sketch, item, curveIndex, segments.Length);

                if (match != null)
                {
                    matches.Add(match);
                    curveIndex++;
                }
            }
        }

        /// <summary>
        /// An empty filter accepts every name, and the comparison ignores case, so "sketch1"
        /// selects "Sketch1"; the duplicate check in AddSketchCurves is case-sensitive on the real
        /// feature name.
        /// </summary>
        private static bool IsNameMatched(string name, string sketchName)
        {
            return sketchName.Length == 0 || string.Equals(name, sketchName, StringComparison.OrdinalIgnoreCase);
        }

        private static ParametricCurveMatch CreateMatch(
            Feature feature,
            Sketch sketch,
            object item,
            int curveIndex,
            int segmentCount)
        {
            // Kept for the length and the match. It is non-null whenever spline is, because
            // GetSpline requires a SketchSegment.
            SketchSegment segment = item as SketchSegment;
            SketchSpline spline = GetSpline(item);

            if (spline == null)
            {
                return null;
            }

            // A fresh options object per curve, because ReadCurve writes its results straight into
            // its fields.
            ParametricCurveOptions options = new ParametricCurveOptions();
            ParametricCurveInfo info = ReadCurve(spline, options);

            if (info == null)
            {
                return null;
            }

            SetSketchInfo(info, feature, sketch, curveIndex);
            info.LengthMm = GetLengthMm(segment);

            return new ParametricCurveMatch
            {
                Feature = feature,
                Segment = segment,
                Spline = spline,
                Info = info,
                Options = options,
                SegmentCount = segmentCount
            };
        }

        /// <summary>
        /// segment.GetType() here is the SolidWorks SketchSegment method that returns the segment
        /// kind as an int, not System.Object.GetType; only the spline kind passes.
        /// </summary>
        private static SketchSpline GetSpline(object item)
        {
            SketchSegment segment = item as SketchSegment;

            if (segment == null)
            {
                return null;
            }

            if (segment.GetType() != (int)swSketchSegments_e.swSketchSPLINE)
            {
                return null;
            }

            return segment as SketchSpline;
        }

        /// <summary>
        /// Out arguments must be variables or fields, which is why ParametricCurveOptions exposes
        /// public fields. When GetEquationParameters2 returns false, null is returned and the
        /// caller skips the spline.
        /// </summary>
        private static ParametricCurveInfo ReadCurve(SketchSpline spline, ParametricCurveOptions options)
        {
            string xExpression;
            string yExpression;
            string zExpression;
            double tStart;
            double tEnd;

            bool hasEquation = spline.GetEquationParameters2(
                out xExpression,
                out yExpression,
                out zExpression,
                out tStart,
                out tEnd,
                out options.IsAngleRange,
                out options.RotationAngle,
                out options.OffsetX,
                out options.OffsetY,
                out options.LockStart,
                out options.LockEnd);

            if (!hasEquation)
            {
                return null;
            }

            // Null expressions become empty strings, so consumers never see null.
            return new ParametricCurveInfo
            {
                X = xExpression ?? "",
                Y = yExpression ?? "",
                Z = zExpression ?? "",
                TStart = tStart,
                TEnd = tEnd
            };
        }

        /// <summary>
        /// CurveIndex is the position among this sketch's equation curves, and suppression is read
        /// from the owning feature.
        /// </summary>
        private static void SetSketchInfo(
            ParametricCurveInfo info,
            Feature feature,
            Sketch sketch,
            int curveIndex)
        {
            info.SketchName = feature.Name ?? "";
            info.Is3D = sketch.Is3D();
            info.CurveIndex = curveIndex;
            info.IsSuppressed = feature.IsSuppressed();
        }

        /// <summary>
        /// Example: 0.0254 m gives 25.4; 0.012345678 m gives 12.345678, rounded to 12.346. A null
        /// segment or a COM failure gives 0, so a failed length read never drops the curve.
        /// </summary>
        private static double GetLengthMm(SketchSegment segment)
        {
            if (segment == null)
            {
                return 0.0;
            }

            try
            {
                return Math.Round(segment.GetLength() * MetersToMillimeters, 3);
            }
            catch (COMException)
            {
                return 0.0;
            }
        }
    }
}
