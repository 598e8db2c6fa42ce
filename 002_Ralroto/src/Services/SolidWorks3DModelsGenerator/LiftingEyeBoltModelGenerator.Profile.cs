/*
 * Holds the helpers SketchEyeSection uses to open a sketch on the front plane, draw the centerline
 * the eye revolves about and fetch the closed sketch as a feature. Each failure throws an
 * InvalidOperationException with its own code instead of returning null.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed partial class LiftingEyeBoltModelGenerator
    {
        private static void OpenEyeSketch(ModelDoc2 model)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(
                model,
                FrontPlaneIndex);
            // The selection is cleared so that only the front plane is selected when the sketch is
            // inserted.
            model.ClearSelection2(true);

            if (frontPlane == null || !frontPlane.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-004] Front reference plane was not found.");
            }

            // With no sketch active, InsertSketch(true) opens a new one on the selected plane. A
            // null ActiveSketch shows that this failed.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-005] Failed to open the eye section sketch.");
            }
        }

        private static SketchSegment CreateEyeAxis(
            SketchManager sketchManager,
            LiftingEyeBoltGeometry geometry)
        {
            // Vertical centerline at x = -EyeCenterHeight, from y = 0 up to y = EyeSectionRadius.
            // For example, EyeCenterHeight 30 and radius 5 give (-30, 0) to (-30, 5).
            double centerX = -geometry.EyeCenterHeight;
            double axisLength = geometry.EyeSectionRadius;
            SketchSegment axis = null;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => axis = sketchManager.CreateCenterLine(
                    centerX,
                    0d,
                    0d,
                    centerX,
                    axisLength,
                    0d));

            if (axis == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-006] Failed to create the eye revolution axis.");
            }

            return axis;
        }

        private static Feature GetLastSketchFeature(ModelDoc2 model)
        {
            // Takes the newest feature, so it must be called right after the sketch is closed,
            // before any other feature is added.
            Feature sketchFeature = model.Extension.GetLastFeatureAdded();
            if (sketchFeature == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-007] Failed to resolve the eye section sketch.");
            }

            return sketchFeature;
        }
    }
}
