/*
 * Cuts a cross recess into a model. After checking its inputs, it creates a named screw axis, cuts
 * and circularly patterns ticks if the recess has them, revolves a cone cut around the axis, and
 * then cuts two wings. Every cut starts from a sketch opened on a plane chosen by index. The
 * outline is drawn from the recess geometry as a closed profile, constrained with positional
 * dimension names, and closed into a profile feature. Tick and wing cuts extrude the same distance
 * to both sides of the sketch plane. Each cut feature is named right after it is created, and the
 * selection is cleared between steps.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class CrossRecessBuilder
    {
        private const double FullRevolution = 2 * Math.PI;
        /// <summary>
        /// Marks the circular pattern uses to tell the axis (1) apart from the feature being
        /// patterned (4).
        /// </summary>
        private const int PatternAxisMark = 1;
        private const int PatternFeatureMark = 4;
        private const int TickPatternCount = 4;
        /// <summary>
        /// Four instances a quarter of pi apart place the tick cut at 0, 45, 90 and 135 degrees
        /// around the axis.
        /// </summary>
        private const double TickPatternSpacing = Math.PI / 4;
        /// <summary>
        /// Positional names: ConstrainTrapezoid applies index 0 to the inner-end distance, 1 to the
        /// outer-end distance, 2 to the length of side 1 and 3 to the span line. ConstrainCone uses
        /// three names in the same way.
        /// </summary>
        internal static readonly string[] WingDimensionNames = new[] { "RecessDepth", "CutOverrun", "BottomSpan", "m" };
        internal static readonly string[] TickDimensionNames = new[] { "TickDepth", "CutOverrun", "TickBottomSpan", "TickSpan" };
        internal static readonly string[] ConeDimensionNames = new[] { "RecessDepth", "CutOverrun", "ConeAngle" };
        private const string ProfileOperation = "Profile";
        private const string CutOperation = "Cut";

        public static void CutCrossRecess(SldWorks application, ModelDoc2 model, CrossRecessGeometry recess)
        {
            if (model == null || recess == null)
            {
                throw new ArgumentNullException(
                    model == null ? "model" : "recess",
                    "[XRECESS-001] Model and cross recess geometry are required.");
            }

            // The axis is created even when there are no ticks, because the cone revolve needs it
            // as well as the tick pattern.
            Feature axis = ScrewBuildTools.CreateAxis(model, "ScrewAxis");
            if (recess.HasTicks)
            {
                CutTicks(application, model, recess, axis);
            }

            CutCone(application, model, recess, axis);
            CutWings(application, model, recess);
        }

        private static void CutTicks(
            SldWorks application,
            ModelDoc2 model,
            CrossRecessGeometry recess,
            Feature axis)
        {
            Feature tickProfile = SketchTrapezoid(
                application,
                model,
                0,
                recess.GetTickOutline(),
                "RecessTickProfile",
                TickDimensionNames);
            // The tick is cut half its width to each side of the sketch plane, so the total width
            // equals TickWidth.
            Feature tickCut = CutAcrossPlane(model, tickProfile, recess.TickWidth / 2, "[XRECESS-002] Failed to cut the cross recess ticks.");
            SketchDefinitionTools.SetFeatureName(model, tickCut, "RecessTickCut");

            Feature pattern = PatternTicks(model, tickCut, axis);
            SketchDefinitionTools.SetFeatureName(model, pattern, "RecessTickPattern");
        }

        private static Feature PatternTicks(ModelDoc2 model, Feature tick, Feature axis)
        {
            // Only the axis and the tick cut may be selected when the circular pattern is created.
            model.ClearSelection2(true);
            ScrewBuildTools.AppendSelection(axis, PatternAxisMark);
            ScrewBuildTools.AppendSelection(tick, PatternFeatureMark);

            Feature pattern = model.FeatureManager.FeatureCircularPattern4(
                TickPatternCount,
                TickPatternSpacing,
                false,
                "NULL",
                false,
                false,
                false);

            if (pattern == null)
            {
                throw new InvalidOperationException("[XRECESS-003] Failed to pattern the cross recess ticks.");
            }

            model.ClearSelection2(true);
            return pattern;
        }

        private static void CutCone(
            SldWorks application,
            ModelDoc2 model,
            CrossRecessGeometry recess,
            Feature axis)
        {
            Feature profile = SketchCone(application, model, recess.GetConeOutline());
            // The revolve cut takes its profile and its axis from the current selection, so the
            // sketch and the axis are selected before the call.
            ScrewBuildTools.SelectSketch(model, profile, 0);
            ScrewBuildTools.AppendSelection(axis, 16);
            Feature cut = model.FeatureManager.FeatureRevolveCut2(
                FullRevolution,
                false,
                0,
                (int)swEndConditions_e.swEndCondBlind,
                0,
                true,
                true,
                false,
                false,
                false);

            if (cut == null)
            {
                throw new InvalidOperationException("[XRECESS-004] Failed to cut the cross recess cone.");
            }

            SketchDefinitionTools.SetFeatureName(model, cut, "RecessConeCut");

            model.ClearSelection2(true);
        }

        private static void CutWings(
            SldWorks application,
            ModelDoc2 model,
            CrossRecessGeometry recess)
        {
            // The two wings use the same outline but are sketched on planes 0 and 1. They are
            // named with numbers 1 and 2.
            int[] sideIndexes = new[] { 0, 1 };
            for (int index = 0; index < sideIndexes.Length; index++)
            {
                int wingNumber = index + 1;
                Feature profile = SketchTrapezoid(
                    application,
                    model,
                    sideIndexes[index],
                    recess.GetWingOutline(),
                    GetWingName(wingNumber, ProfileOperation),
                    WingDimensionNames);
                // Example: a WingWidth of 1.2 cuts 0.6 to each side of the plane.
                Feature cut = CutAcrossPlane(
                    model,
                    profile,
                    recess.WingWidth / 2,
                    "[XRECESS-005] Failed to cut the cross recess wings.");
                SketchDefinitionTools.SetFeatureName(model, cut, GetWingName(wingNumber, CutOperation));
            }
        }

        private static string GetWingName(int number, string operation)
        {
            return StandardFeatureNames.GetIndexedName("RecessWing", number, operation);
        }

        private static Feature CutAcrossPlane(
            ModelDoc2 model,
            Feature profile,
            double halfWidth,
            string errorMessage)
        {
            // The sketch must be the current selection, because FeatureCut4 reads its profile from
            // it.
            ScrewBuildTools.SelectSketch(model, profile, 0);
            // Both direction depths are halfWidth, with a blind end condition.
            Feature cut = model.FeatureManager.FeatureCut4(
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                0,
                halfWidth,
                halfWidth,
                false,
                false,
                false,
                false,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                0,
                0,
                false,
                false);

            if (cut == null)
            {
                throw new InvalidOperationException(errorMessage);
            }

            model.ClearSelection2(true);
            return cut;
        }

        private static Feature SketchTrapezoid(
            SldWorks application,
            ModelDoc2 model,
            int planeIndex,
            double[][] points,
            string sketchName,
            string[] dimensionNames)
        {
            ScrewBuildTools.OpenSketch(model, planeIndex);
            // The returned location is kept so that TraceIncompleteDefinition can report on this
            // sketch once all constraints are added.
            string incompleteDefinitionLocation = SketchDefinitionTools.SetActiveSketchName(model, sketchName);
            // The sides follow the order of the points; ConstrainTrapezoid relies on sides 1 and 3
            // being the two vertical sides.
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(model.SketchManager, points);
            CrossRecessSketchConstraints.ConstrainTrapezoid(
                application,
                model,
                sides,
                points,
                dimensionNames);

            SketchDefinitionTools.TraceIncompleteDefinition(model, incompleteDefinitionLocation);
            return ScrewBuildTools.CloseSketch(model);
        }

        private static Feature SketchCone(
            SldWorks application,
            ModelDoc2 model,
            double[][] points)
        {
            ScrewBuildTools.OpenSketch(model, 0);
            string incompleteDefinitionLocation = SketchDefinitionTools.SetActiveSketchName(
                model,
                "RecessConeProfile");
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(model.SketchManager, points);
            CrossRecessSketchConstraints.ConstrainCone(
                application,
                model,
                sides,
                points,
                ConeDimensionNames);
            SketchDefinitionTools.TraceIncompleteDefinition(model, incompleteDefinitionLocation);
            return ScrewBuildTools.CloseSketch(model);
        }
    }
}
