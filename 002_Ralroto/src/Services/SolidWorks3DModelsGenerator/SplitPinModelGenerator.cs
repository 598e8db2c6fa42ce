/*
 * Creates a new part and builds a split pin wire in it: a path sketch on the front plane, a plane
 * through the short leg tip, a profile sketch on that plane, and a sweep of the profile along the
 * path. Each step needs the result of the one before it. The plane is placed through the path's
 * tip, the profile is drawn on that plane at the same tip, and the sweep selects both sketch
 * features by mark. The finished document is zoomed to fit and returned to the caller.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Diagnostics;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // Builds a split-pin wire from a profile on the wire end plane and a
    // path in the front plane.
    internal sealed class SplitPinModelGenerator
    {
        /// <summary>
        /// Index of the reference plane that the wire end plane is made parallel to.
        /// </summary>
        private const int RightPlaneIndex = 2;
        /// <summary>
        /// Marks 0 and 1 separate the first and second references when the end plane is inserted.
        /// </summary>
        private const int FirstReferenceMark = 0;
        private const int SecondReferenceMark = 1;
        /// <summary>
        /// A sweep reads its profile from the selection with mark 1 and its path from mark 4.
        /// </summary>
        private const int SweepProfileMark = 1;
        private const int SweepPathMark = 4;
        /// <summary>
        /// Largest allowed gap between the new plane's X position and the expected leg length for
        /// the plane to be kept.
        /// </summary>
        private const double PlaneTolerance = 0.00000001;

        public ModelDoc2 GenerateSplitPin(SldWorks application, ralroto.Models.StandardProducts.StandardProductParameters parameters)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[SPLITPINGEN-001] SolidWorks application is not connected.");
            }

            // Geometry is derived before any document exists, so a throw from Create leaves no
            // empty part open.
            SplitPinGeometry geometry = SplitPinGeometry.Create(parameters);

            ModelDoc2 model = CreatePartDocument(application);
            SplitPinPath path = SplitPinPathSketchBuilder.CreatePath(application, model, geometry);

            Feature endPlane = CreateWireEndPlane(model, path, geometry);
            Feature profile = SplitPinProfileSketchBuilder.CreateProfile(
                application, model, geometry, endPlane, path.ShortLegTip);
            CreateWireSweep(model, profile, path.SketchFeature);

            model.ViewZoomtofit2();
            return model;
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // Use the configured default part template.
            string template = application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            // With an empty preference there is no template to create the part from, so the build
            // stops.
            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException("[SPLITPINGEN-002] Default SolidWorks part template is not configured.");
            }

            ModelDoc2 model = (ModelDoc2)application.NewDocument(template, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException("[SPLITPINGEN-003] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        /// <summary>
        /// When no plane through the tip can be kept, this logs a warning and falls back to
        /// ScrewBuildTools.CreateSectionPlane with geometry.Length instead of failing.
        /// </summary>
        private static Feature CreateWireEndPlane(ModelDoc2 model, SplitPinPath path, SplitPinGeometry geometry)
        {
            Feature plane = InsertPlaneThroughTip(model, path.ShortLegTip, geometry.Length);
            if (plane == null)
            {
                Trace.TraceWarning("[SPLITPINGEN-004] The wire end plane could not pass through the short leg tip; "
                    + "it is offset by l from the right plane instead.");
                return ScrewBuildTools.CreateSectionPlane(model, geometry.Length, "WireEndPlane");
            }

            SketchDefinitionTools.SetFeatureName(model, plane, "WireEndPlane");
            ScrewBuildTools.HideReferenceGeometry(model, plane);
            return plane;
        }

        // Inserts a plane parallel to the right reference plane and coincident
        // with the tip; the plane is kept only if it lies at the expected X.
        private static Feature InsertPlaneThroughTip(ModelDoc2 model, SketchPoint tip, double expectedX)
        {
            // The right plane must be the first selection and the tip the appended second one,
            // matching the parallel and coincident constraints passed to InsertRefPlane.
            model.ClearSelection2(true);
            Feature referencePlane = ReferencePlaneSelector.GetReferencePlane(model, RightPlaneIndex);
            if (referencePlane == null || !referencePlane.Select2(false, FirstReferenceMark))
            {
                throw new InvalidOperationException("[SPLITPINGEN-005] Right reference plane was not found.");
            }

            SelectData data = (SelectData)model.SelectionManager.CreateSelectData();
            data.Mark = SecondReferenceMark;
            // A missing or unselectable tip returns null, which sends the caller to the fallback
            // plane.
            if (tip == null || !tip.Select4(true, data))
            {
                model.ClearSelection2(true);
                return null;
            }

            object created = model.FeatureManager.InsertRefPlane(
                (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Parallel, 0,
                (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Coincident, 0,
                0, 0);
            model.ClearSelection2(true);

            // The call's return value only signals success. The plane itself is read back as the
            // last added feature, and any feature that is not a RefPlane counts as failure.
            Feature plane = created == null ? null : model.Extension.GetLastFeatureAdded() as Feature;
            if (plane == null || plane.GetTypeName2() != "RefPlane")
            {
                return null;
            }

            // A plane found at another X is deleted before returning null, so it does not stay in
            // the tree next to the fallback plane.
            if (IsPlaneAt(plane, expectedX))
            {
                return plane;
            }

            DeleteFeature(model, plane);
            return null;
        }

        private static bool IsPlaneAt(Feature plane, double x)
        {
            RefPlane refPlane = plane.GetSpecificFeature2() as RefPlane;
            MathTransform transform = refPlane == null ? null : refPlane.Transform as MathTransform;
            double[] data = transform == null ? null : transform.ArrayData as double[];
            // Elements 9 to 11 of a MathTransform's ArrayData hold its translation, so data[9] is
            // the plane's X origin. With x = 0.02, a plane at 0.020000005 passes and one at 0.0201
            // fails.
            return data != null && data.Length >= 12 && Math.Abs(data[9] - x) < PlaneTolerance;
        }

        private static void DeleteFeature(ModelDoc2 model, Feature feature)
        {
            model.ClearSelection2(true);
            if (feature.Select2(false, 0))
            {
                model.EditDelete();
            }

            model.ClearSelection2(true);
        }

        private static void CreateWireSweep(ModelDoc2 model, Feature profile, Feature path)
        {
            // Direction 1 is tried first. If it returns no feature, the selections are rebuilt and
            // direction 2 is tried, and the build only throws when both fail.
            Feature sweep = InsertSweep(model, profile, path, (int)swSweepDirection_e.swSweepDirection1);
            if (sweep == null)
            {
                sweep = InsertSweep(model, profile, path, (int)swSweepDirection_e.swSweepDirection2);
            }

            if (sweep == null)
            {
                throw new InvalidOperationException("[SPLITPINGEN-006] Failed to sweep the split pin wire along its path.");
            }

            SketchDefinitionTools.SetFeatureName(model, sweep, "WireSweep");
        }

        private static Feature InsertSweep(ModelDoc2 model, Feature profile, Feature path, int direction)
        {
            model.ClearSelection2(true);
            dynamic selectionManager = model.SelectionManager;
            // With contour selection off, Select2 picks whole sketch features as the profile and
            // path.
            selectionManager.EnableContourSelection = false;

            // A failed selection throws at once and is not retried with the other direction.
            if (!profile.Select2(false, SweepProfileMark))
            {
                throw new InvalidOperationException("[SPLITPINGEN-007] Failed to select the split pin wire profile.");
            }

            if (!path.Select2(true, SweepPathMark))
            {
                throw new InvalidOperationException("[SPLITPINGEN-008] Failed to select the split pin wire path.");
            }

            Feature sweep = model.FeatureManager.InsertProtrusionSwept4(
                false,
                false,
                0,
                false,
                false,
                0,
                0,
                false,
                0,
                0,
                0,
                0,
                true,
                true,
                true,
                0,
                true,
                false,
                0,
                direction);

            model.ClearSelection2(true);
            return sweep;
        }
    }
}
