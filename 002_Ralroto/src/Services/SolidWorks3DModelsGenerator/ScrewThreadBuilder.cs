/*
 * Builds three thread representations on a part that is already open: a cosmetic thread on the
 * cylinder end edge, reference helices at the major radius, and swept trapezoid turns that follow
 * helices at the root radius. Each public method first checks the model and the thread definition.
 * It then works through the model's current selection, so every step selects what the next API
 * call needs and clears the selection afterwards. For each start, CreateHelix draws a dimensioned
 * circle on a plane at StartX and turns it into a helix. AddThreadTurns then sweeps that start's
 * profile along its helix with SweepTurn and hides the helix. Features get one-based start numbers
 * in their names and are returned in creation order.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Adds the selected screw thread views to an open part document:
    /// cosmetic designation, helix curves and swept thread turns.
    /// </summary>
    internal static class ScrewThreadBuilder
    {
        /// <summary>
        /// Used only for the helix start angle, which is shifted a quarter turn and wrapped into
        /// one full turn.
        /// </summary>
        private const double FullTurn = 2 * Math.PI;
        private const double QuarterTurn = Math.PI / 2.0;
        /// <summary>
        /// Selection marks that InsertProtrusionSwept4 reads to tell the sweep profile (1) from the
        /// sweep path (4).
        /// </summary>
        private const int SweepProfileMark = 1;
        private const int SweepPathMark = 4;
        /// <summary>
        /// Suffixes passed to GetStartName, so each start's profile sketch and sweep get distinct
        /// names.
        /// </summary>
        private const string ProfileOperation = "Profile";
        private const string SweepOperation = "Sweep";

        /// <summary>
        /// Adds a model-tree cosmetic thread designation to the cylindrical surface.
        /// </summary>
        public static Feature AddCosmeticThread(ModelDoc2 model, ScrewThreadDefinition thread)
        {
            ValidateInput(model, thread);

            // The edge at the major radius must be selected first, because InsertCosmeticThread2
            // applies to the current selection.
            ExternalThreadBuilder.SelectEndEdge(
                model,
                thread.MajorRadius,
                "[SCREWTHREAD-001] Failed to select the thread edge.");

            // The designation uses twice the root radius as its diameter and the cylinder length,
            // not the full length.
            Feature cosmetic = model.FeatureManager.InsertCosmeticThread2(
                0,
                thread.RootRadius * 2.0,
                thread.CylinderLength,
                thread.Callout);
            if (cosmetic == null)
                throw new InvalidOperationException(
                    "[SCREWTHREAD-002] Failed to add the cosmetic thread designation.");

            SketchDefinitionTools.SetFeatureName(model, cosmetic, "ThreadCosmetic");
            // Clearing the selection keeps the edge from being carried into the next feature's
            // selection, since later selections append.
            model.ClearSelection2(true);
            return cosmetic;
        }

        /// <summary>
        /// Adds reference helix curves without modifying the model facets.
        /// </summary>
        public static List<Feature> AddHelixCurves(
            SldWorks application,
            ModelDoc2 model,
            ScrewThreadDefinition thread)
        {
            ValidateInput(model, thread);

            // The helices start from this plane at StartX; the plane is returned first in the list
            // together with the helices.
            Feature plane = ScrewBuildTools.CreateSectionPlane(
                model,
                thread.StartX,
                "ThreadCurvePlane");
            List<Feature> created = new List<Feature> { plane };
            // Reference helices run on the major radius, and their circle diameter dimension is
            // named "d".
            HelixCircle curve = new HelixCircle(
                "ThreadHelix",
                thread.MajorRadius,
                "d");
            // After Validate, Starts is 1 or 2, so the list holds 2 or 3 features.
            for (int start = 0; start < thread.Starts; start++)
                created.Add(CreateHelix(
                    application,
                    model,
                    plane,
                    curve,
                    thread.CylinderLength,
                    thread,
                    start));

            return created;
        }

        /// <summary>
        /// Adds one helix and sweep for each thread start.
        /// </summary>
        public static List<Feature> AddThreadTurns(
            SldWorks application,
            ModelDoc2 model,
            ScrewThreadDefinition thread)
        {
            ValidateInput(model, thread);

            Feature plane = ScrewBuildTools.CreateSectionPlane(
                model,
                thread.StartX,
                "ThreadPathPlane");
            List<Feature> created = new List<Feature> { plane };
            // Sweep paths run on the root radius over the full length, and their circle diameter
            // dimension is named "d2". The result is the plane followed by a helix and sweep pair
            // per start, so 3 or 5 features.
            HelixCircle path = new HelixCircle(
                "ThreadPath",
                thread.RootRadius,
                "d2");
            for (int start = 0; start < thread.Starts; start++)
            {
                Feature threadPath = CreateHelix(
                    application, model, plane, path, thread.FullLength, thread, start);
                created.Add(threadPath);
                created.Add(SweepTurn(application, model, thread, threadPath, start));
                // The helix is hidden only after SweepTurn has selected it by name as the path.
                ScrewBuildTools.HideReferenceGeometry(model, threadPath);
            }

            return created;
        }

        /// <summary>
        /// Sketches one start's trapezoid, constrains it, and sweeps it along that start's helix;
        /// the sweep is returned renamed.
        /// </summary>
        private static Feature SweepTurn(
            SldWorks application,
            ModelDoc2 model,
            ScrewThreadDefinition thread,
            Feature path,
            int startIndex)
        {
            ScrewBuildTools.OpenSketch(model, 0);
            string profileName = SketchDefinitionTools.SetActiveSketchName(
                model,
                GetStartName("ThreadTurns", startIndex, ProfileOperation));
            // The profile sits at StartX on the side of the axis chosen by the start angle, so a
            // second start is mirrored.
            double[][] points = thread.GetProfile(startIndex);
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(
                model.SketchManager,
                points);
            ScrewThreadSketchConstraints.ConstrainProfile(application, model, sides, points);
            SketchDefinitionTools.TraceIncompleteDefinition(model, profileName);
            Feature profile = ScrewBuildTools.CloseSketch(model);
            // If the sweep fails in the first direction, the profile and path are selected again
            // and the second direction is tried. The build stops only when both calls return null.
            Feature turn =
                InsertSweep(model, profile, path, swSweepDirection_e.swSweepDirection1) ??
                InsertSweep(model, profile, path, swSweepDirection_e.swSweepDirection2);
            if (turn == null)
                throw new InvalidOperationException(
                    "[SCREWTHREAD-003] Failed to sweep the thread profile along the helix.");

            SketchDefinitionTools.SetFeatureName(
                model,
                turn,
                GetStartName("ThreadTurns", startIndex, SweepOperation));
            model.ClearSelection2(true);
            return turn;
        }

        private static Feature InsertSweep(
            ModelDoc2 model,
            Feature profile,
            Feature path,
            swSweepDirection_e direction)
        {
            // The profile is selected with mark 1 and the helix is appended with mark 4. The helix
            // is found by its feature name as a reference curve.
            ScrewBuildTools.SelectSketch(model, profile, SweepProfileMark);
            if (!model.Extension.SelectByID2(
                path.Name,
                "REFERENCECURVES",
                0.0,
                0.0,
                0.0,
                true,
                SweepPathMark,
                null,
                (int)swSelectOption_e.swSelectOptionDefault))
                throw new InvalidOperationException(
                    "[SCREWTHREAD-004] Failed to select the thread helix as the sweep path.");

            // The last argument is the only one that changes between the two attempts.
            return model.FeatureManager.InsertProtrusionSwept4(
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                0,
                false,
                0.0,
                0.0,
                (int)swThinWallType_e.swThinWallOneDirection,
                (int)swThinWallType_e.swThinWallOneDirection,
                true,
                true,
                true,
                0.0,
                true,
                false,
                0.0,
                (int)direction);
        }

        /// <summary>
        /// Turns a sketched circle into a helix for one start. The helix height is length, and
        /// length / Lead gives the revolutions, so each turn advances one lead. For example, length
        /// 0.02 with Lead 0.004 gives 5 turns.
        /// </summary>
        private static Feature CreateHelix(
            SldWorks application,
            ModelDoc2 model,
            Feature plane,
            HelixCircle circle,
            double length,
            ScrewThreadDefinition thread,
            int startIndex)
        {
            Feature sketch = SketchHelixCircle(
                application, model, plane, circle, startIndex);
            string sketchName = sketch.Name;

            ScrewBuildTools.SelectSketch(model, sketch, 0);

            // Start angle example for two starts: index 0 gives π/2, and index 1 gives (π/2 + π) %
            // 2π = 3π/2, so the starts sit half a turn apart.
            model.InsertHelix(
                false,
                true,
                false,
                false,
                1,
                length,
                0.0,
                length / thread.Lead,
                0.0,
                (QuarterTurn + thread.GetStartAngle(startIndex)) % FullTurn);
            // InsertHelix returns no feature, so the result is read as the last feature added. If
            // that is still the circle sketch, no helix was made.
            Feature helix = model.Extension.GetLastFeatureAdded();
            if (helix == null || helix.Name == sketchName)
                throw new InvalidOperationException(
                    "[SCREWTHREAD-005] Failed to create the thread helix.");

            SketchDefinitionTools.SetFeatureName(
                model,
                helix,
                GetStartName(circle.Part, startIndex, string.Empty));
            ScrewBuildTools.HideSketch(model, sketch);
            return helix;
        }

        /// <summary>
        /// Draws a circle at the sketch origin on the given plane and constrains it with the named
        /// diameter. The closed sketch feature is returned for CreateHelix to select.
        /// </summary>
        private static Feature SketchHelixCircle(
            SldWorks application,
            ModelDoc2 model,
            Feature plane,
            HelixCircle circle,
            int startIndex)
        {
            ScrewBuildTools.OpenSketch(model, plane);
            string sketchName = SketchDefinitionTools.SetActiveSketchName(
                model,
                GetStartName(circle.Part, startIndex, ProfileOperation));
            SketchSegment sketchCircle = SketchPrimitiveBuilder.CreateCircle(
                model.SketchManager,
                0.0,
                0.0,
                circle.Radius);

            ScrewThreadSketchConstraints.ConstrainHelixCircle(
                application,
                model,
                sketchCircle,
                circle.DiameterName);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            return ScrewBuildTools.CloseSketch(model);
        }

        /// <summary>
        /// Turns the zero-based loop index into the one-based number used in names; index 0 becomes
        /// 1.
        /// </summary>
        private static string GetStartName(string part, int startIndex, string operation)
        {
            return StandardFeatureNames.GetIndexedName(part, startIndex + 1, operation);
        }

        /// <summary>
        /// Every public entry calls this before touching the model, so a bad definition throws
        /// before any feature is added.
        /// </summary>
        private static void ValidateInput(ModelDoc2 model, ScrewThreadDefinition thread)
        {
            if (model == null)
                throw new ArgumentNullException(
                    "model",
                    "[SCREWTHREAD-006] Model is required to build a thread.");

            if (thread == null)
                throw new ArgumentNullException(
                    "thread",
                    "[SCREWTHREAD-007] Thread definition is required.");

            thread.Validate();
        }

        /// <summary>
        /// Bundles the name prefix, radius and diameter dimension name that tell the reference
        /// helix apart from the sweep path helix.
        /// </summary>
        private sealed class HelixCircle
        {
            public HelixCircle(string part, double radius, string diameterName)
            {
                Part = part;
                Radius = radius;
                DiameterName = diameterName;
            }

            public string Part { get; private set; }

            public double Radius { get; private set; }

            public string DiameterName { get; private set; }
        }
    }
}
