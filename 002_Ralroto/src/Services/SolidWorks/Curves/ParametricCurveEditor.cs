/*
 * Creates, edits and deletes equation-driven splines in SolidWorks sketches. Every public
 * operation first refuses to run while any sketch is open. It then opens a new 3D sketch or the
 * matched sketch, makes its change, and closes the sketch in a finally block so SolidWorks is not
 * left in sketch editing. Create writes the spline, names the new feature and reads the curve back
 * through ParametricCurveFinder. Update rewrites the equation of a matched spline, and Delete
 * removes the segment or, for a lone segment, the whole sketch feature; failures it detects come
 * back as coded error text through an out parameter.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.Curves
{
    /// <summary>
    /// Holds no state between calls; every method works on the document or objects passed in.
    /// </summary>
    internal static class ParametricCurveEditor
    {
        /// <summary>
        /// Creates a standalone 3D sketch with one parametric equation spline and returns the
        /// created curve. The sketch is closed after the spline is written and remains in the feature tree.
        /// </summary>
        public static ParametricCurveMatch Create(ModelDoc2 document, ParametricCurveRequest request, out string error)
        {
            // Insert3DSketch toggles sketch mode, so with a sketch already open the call below
            // would close that sketch instead of starting a new one.
            if (!IsSketchClosed(document, out error))
            {
                return null;
            }

            // The sketch comes back even when the spline fails, so the empty sketch created for it
            // can be removed again.
            Sketch sketch;
            if (CreateSpline(document.SketchManager, request, out sketch) == null)
            {
                // Removes the empty 3D sketch so a failed request leaves no feature behind in the
                // tree.
                DeleteEmptySketch(document, sketch);
                error = "[PARAMCURVEEDIT-001] SolidWorks did not create the curve. Check that every expression uses the parameter 't' and that the range is valid.";
                return null;
            }

            // If no feature can be found, it is null here; naming is then skipped and
            // GetCreatedCurve reports error 002.
            var feature = GetSketchFeature(document, sketch);
            SetFeatureName(feature, request.Name);
            // The rebuild comes after the rename, so the curve is read back by its final name.
            document.EditRebuild3();
            document.ClearSelection2(true);
            return GetCreatedCurve(document, feature, out error);
        }

        /// <summary>
        /// Insert3DSketch(true) is called twice: first to open a new 3D sketch, then in the finally
        /// block to close it, so the sketch is closed even when CreateEquationSpline2 throws.
        /// ActiveSketch is captured just before closing, because afterwards no sketch is active;
        /// the spline is null when SolidWorks rejects the expressions or range.
        /// </summary>
        private static SketchSpline CreateSpline(SketchManager manager, ParametricCurveRequest request, out Sketch sketch)
        {
            manager.Insert3DSketch(true);
            try
            {
                // The last six arguments follow the option order that SetEquation copies: no angle
                // range, zero rotation, zero x and y offsets, and start and end both locked.
                return manager.CreateEquationSpline2(
                    request.X,
                    request.Y,
                    request.Z,
                    request.TStart,
                    request.TEnd,
                    false,
                    0,
                    0,
                    0,
                    true,
                    true);
            }
            finally
            {
                sketch = manager.ActiveSketch;
                manager.Insert3DSketch(true);
            }
        }

        /// <summary>
        /// A sketch normally casts to its Feature; otherwise the newest feature is used, but only
        /// when it is a 3D sketch, else null.
        /// </summary>
        private static Feature GetSketchFeature(ModelDoc2 document, Sketch sketch)
        {
            var feature = sketch as Feature;
            if (feature != null)
            {
                return feature;
            }

            // Position 0 counted from the end is the last feature in the tree, which is the sketch
            // just closed.
            feature = document.FeatureByPositionReverse(0) as Feature;
            return ParametricCurveFinder.Is3DSketchFeature(feature) ? feature : null;
        }

        private static void SetFeatureName(Feature feature, string name)
        {
            // An empty name keeps the name SolidWorks gave the sketch.
            if (feature == null || name.Length == 0)
            {
                return;
            }

            feature.Name = name;
        }

        private static ParametricCurveMatch GetCreatedCurve(ModelDoc2 document, Feature feature, out string error)
        {
            error = "";
            // A null feature or null name both become "", which skips the lookup and gives error
            // 002.
            var featureName = feature == null ? "" : (feature.Name ?? "");
            if (featureName.Length > 0)
            {
                var matches = ParametricCurveFinder.Find(document, featureName);
                if (matches.Count > 0)
                {
                    // When several curves match the feature name, the first is returned.
                    return matches[0];
                }
            }

            error = "[PARAMCURVEEDIT-002] SolidWorks created the curve, but it could not be read back from the document.";
            return null;
        }

        /// <summary>
        /// Deletion is best effort: without a feature or a successful selection it does nothing.
        /// swDelete_Children also removes anything built on the sketch.
        /// </summary>
        private static void DeleteEmptySketch(ModelDoc2 document, Sketch sketch)
        {
            var feature = sketch as Feature;
            if (feature == null)
            {
                return;
            }

            document.ClearSelection2(true);
            if (!feature.Select2(false, 0))
            {
                return;
            }

            document.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Children);
            document.ClearSelection2(true);
        }

        /// <summary>
        /// CloseSketch runs in finally, so the sketch is closed even when SetEquationParameters2
        /// throws. The rebuild runs before success is checked, so a rejected change still refreshes
        /// the model; error 003 covers only a false return.
        /// </summary>
        public static bool Update(ModelDoc2 document, ParametricCurveMatch match, ParametricCurveRequest request, out string error)
        {
            if (!OpenSketch(document, match, out error))
            {
                return false;
            }

            bool success;
            try
            {
                success = SetEquation(match, request);
            }
            finally
            {
                CloseSketch(document);
            }

            document.EditRebuild3();
            document.ClearSelection2(true);
            if (success)
            {
                return true;
            }

            error = "[PARAMCURVEEDIT-003] SolidWorks rejected the new curve parameters. Check that every expression uses the parameter 't'.";
            return false;
        }

        /// <summary>
        /// Each Has flag picks the request value or keeps the current one from match.Info, and
        /// every option is copied unchanged. For example, a request with only HasX and HasTEnd
        /// changes x(t) and the end of the range and keeps y, z and the start.
        /// </summary>
        private static bool SetEquation(ParametricCurveMatch match, ParametricCurveRequest request)
        {
            var info = match.Info;
            var options = match.Options;
            return match.Spline.SetEquationParameters2(
                request.HasX ? request.X : info.X,
                request.HasY ? request.Y : info.Y,
                request.HasZ ? request.Z : info.Z,
                request.HasTStart ? request.TStartValue : info.TStart,
                request.HasTEnd ? request.TEndValue : info.TEnd,
                options.IsAngleRange,
                options.RotationAngle,
                options.OffsetX,
                options.OffsetY,
                options.LockStart,
                options.LockEnd);
        }

        /// <summary>
        /// Deletes the matched curve. When the curve is the only segment of its sketch,
        /// the whole sketch feature is deleted instead.
        /// </summary>
        public static bool Delete(ModelDoc2 document, ParametricCurveMatch match, out bool isSketchDeleted, out string error)
        {
            // A SegmentCount of 0 or 1 deletes the whole sketch feature; with 3 segments only the
            // matched one is removed and the sketch stays.
            isSketchDeleted = match.SegmentCount <= 1;
            if (!(isSketchDeleted ? DeleteSketchFeature(document, match, out error) : DeleteSegment(document, match, out error)))
            {
                return false;
            }

            document.EditRebuild3();
            document.ClearSelection2(true);
            return true;
        }

        /// <summary>
        /// The feature is selected in the tree, so no sketch needs to be opened; a null feature or
        /// a failed selection gives error 004.
        /// </summary>
        private static bool DeleteSketchFeature(ModelDoc2 document, ParametricCurveMatch match, out string error)
        {
            error = "";
            document.ClearSelection2(true);
            if (match.Feature == null || !match.Feature.Select2(false, 0))
            {
                error = "[PARAMCURVEEDIT-004] Sketch '" + match.Info.SketchName + "' could not be selected for deletion.";
                return false;
            }

            if (document.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Children))
            {
                return true;
            }

            error = "[PARAMCURVEEDIT-008] SolidWorks did not delete sketch '" + match.Info.SketchName + "'.";
            return false;
        }

        /// <summary>
        /// The segment can only be selected inside the open sketch, so the sketch is opened first
        /// and closed in finally whatever happens.
        /// </summary>
        private static bool DeleteSegment(ModelDoc2 document, ParametricCurveMatch match, out string error)
        {
            if (!OpenSketch(document, match, out error))
            {
                return false;
            }

            document.ClearSelection2(true);
            bool selected;
            bool deleted = false;
            try
            {
                selected = match.Segment.Select4(false, null);
                if (selected)
                {
                    deleted = document.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Children);
                }
            }
            finally
            {
                CloseSketch(document);
            }

            if (deleted)
            {
                return true;
            }

            // Error 009 means the segment was never selected; error 005 means it was selected but
            // DeleteSelection2 returned false.
            error = selected
                ? "[PARAMCURVEEDIT-005] SolidWorks did not delete the curve from sketch '" + match.Info.SketchName + "'."
                : "[PARAMCURVEEDIT-009] The curve could not be selected in sketch '" + match.Info.SketchName + "'.";
            return false;
        }

        /// <summary>
        /// Opens the matched sketch for editing; every caller that gets true must later call
        /// CloseSketch.
        /// </summary>
        private static bool OpenSketch(ModelDoc2 document, ParametricCurveMatch match, out string error)
        {
            if (!IsSketchClosed(document, out error))
            {
                return false;
            }

            document.ClearSelection2(true);
            // The sketch is found by its name with type "3DSKETCH" or "SKETCH". A renamed or
            // missing sketch gives error 006.
            var sketchType = ParametricCurveFinder.Is3DSketchFeature(match.Feature) ? "3DSKETCH" : "SKETCH";
            if (!document.Extension.SelectByID2(match.Info.SketchName, sketchType, 0, 0, 0, false, 0, null, 0))
            {
                error = "[PARAMCURVEEDIT-006] Sketch '" + match.Info.SketchName + "' was not found in the active document.";
                return false;
            }

            // EditSketch opens the sketch that SelectByID2 just selected, which is why the
            // selection was cleared beforehand.
            document.EditSketch();
            return true;
        }

        /// <summary>
        /// Closes whichever sketch is active, using the 3D or 2D toggle that matches it; with no
        /// active sketch it does nothing.
        /// </summary>
        private static void CloseSketch(ModelDoc2 document)
        {
            var manager = document.SketchManager;
            var sketch = manager.ActiveSketch;
            if (sketch == null)
            {
                return;
            }

            if (sketch.Is3D())
            {
                manager.Insert3DSketch(true);
                return;
            }

            manager.InsertSketch(true);
        }

        /// <summary>
        /// Returns true with an empty error when no sketch is active; otherwise returns false with
        /// error 007.
        /// </summary>
        private static bool IsSketchClosed(ModelDoc2 document, out string error)
        {
            error = "";
            if (document.SketchManager.ActiveSketch == null)
            {
                return true;
            }

            error = "[PARAMCURVEEDIT-007] A sketch is open in SolidWorks. Close it and repeat the request.";
            return false;
        }
    }
}
