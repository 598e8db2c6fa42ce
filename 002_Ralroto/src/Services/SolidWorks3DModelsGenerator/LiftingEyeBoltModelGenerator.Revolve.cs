/*
 * Turns a closed sketch and a centerline into a revolved solid, and adds the threaded end.
 * SelectRevolveProfile must run just before FeatureRevolve2, because the revolve reads the current
 * selection: the sketch with mark 0, plus the axis with mark 16 added to it. The selection is
 * cleared before and after, so no stray picks reach the next feature.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed partial class LiftingEyeBoltModelGenerator
    {
        private static Feature CreateRevolvedFeature(
            ModelDoc2 model,
            Feature sketchFeature,
            SketchSegment axis,
            string featureName)
        {
            SelectRevolveProfile(model, sketchFeature, axis, featureName);

            // Revolves as a single-direction solid through FullRevolution, with merge, feature
            // scope and auto select on, so the new solid joins any body already in the part.
            Feature revolveFeature = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                0,
                0,
                FullRevolution,
                0d,
                false,
                false,
                0d,
                0d,
                0,
                0d,
                0d,
                true,
                true,
                true);

            if (revolveFeature == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-008] Failed to revolve the " + featureName + ".");
            }

            // Clears the used sketch and axis so they are not carried into the next feature
            // command.
            model.ClearSelection2(true);
            return revolveFeature;
        }

        private static void SelectRevolveProfile(
            ModelDoc2 model,
            Feature sketchFeature,
            SketchSegment axis,
            string featureName)
        {
            model.ClearSelection2(true);

            SelectionMgr selectionManager = (SelectionMgr)model.SelectionManager;
            // With contour selection off, selecting the sketch feature picks the whole sketch
            // rather than one closed region.
            selectionManager.EnableContourSelection = false;

            if (!sketchFeature.Select2(false, RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-009] Failed to select the " + featureName + " sketch.");
            }

            SelectData selectData = selectionManager.CreateSelectData();
            selectData.Mark = RevolveAxisSelectionMark;

            // Select4 with true appends to the selection. Passing false would drop the sketch
            // picked just before.
            if (!axis.Select4(true, selectData))
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-010] Failed to select the " + featureName + " axis.");
            }
        }

        private static void CreateThreadedEnd(
            ModelDoc2 model,
            LiftingEyeBoltGeometry geometry)
        {
            // The thread length comes from CosmeticThreadLength, and the shank radius and minor
            // diameter are passed together to the thread builder.
            ExternalThreadBuilder.CreateThreadedEnd(
                model,
                new ExternalThreadDefinition
                {
                    ShankRadius = geometry.ShankRadius,
                    MinorDiameter = geometry.MinorDiameter,
                    ThreadLength = geometry.CosmeticThreadLength,
                    EndChamfer = geometry.PointChamfer,
                    ThreadCallout = geometry.ThreadCallout,
                });
        }
    }
}
