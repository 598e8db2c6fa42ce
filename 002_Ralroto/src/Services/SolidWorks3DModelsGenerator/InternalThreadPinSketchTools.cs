using System;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>The closed sketch of a revolve and its axis.</summary>
    internal sealed class InternalThreadPinRevolveSketch
    {
        public Feature SketchFeature { get; set; }
        public SketchSegment Axis { get; set; }
    }

    /// <summary>
    /// Sketching shared by the pin profile builders: each profile lies on the Front plane with the
    /// pin axis on X and one end face at the origin.
    /// </summary>
    internal static class InternalThreadPinSketchTools
    {
        private const int FrontPlaneIndex = 0;
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;

        /// <summary>Opens a sketch on the Front plane and returns the name it was given.</summary>
        public static string OpenFrontSketch(ModelDoc2 model, string baseName)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            model.ClearSelection2(true);
            if (frontPlane == null || !frontPlane.Select2(false, 0))
                throw new InvalidOperationException("[ITPINSKETCH-001] Front reference plane was not found.");
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
                throw new InvalidOperationException("[ITPINSKETCH-002] Failed to open the pin sketch.");
            return SketchDefinitionTools.SetActiveSketchName(model, baseName);
        }

        /// <summary>Closes the sketch; only then is it the last feature added.</summary>
        public static InternalThreadPinRevolveSketch CloseSketch(ModelDoc2 model, string sketchName, SketchSegment axis)
        {
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            Feature feature = model.Extension.GetLastFeatureAdded();
            if (feature == null)
                throw new InvalidOperationException("[ITPINSKETCH-003] Failed to resolve the pin sketch '" + sketchName + "'.");
            return new InternalThreadPinRevolveSketch { SketchFeature = feature, Axis = axis };
        }

        public static SketchSegment CreateLine(SketchManager sketchManager, double startX, double startY, double endX, double endY)
        {
            SketchSegment line = sketchManager.CreateLine(startX, startY, 0, endX, endY, 0);
            if (line == null)
                throw new InvalidOperationException("[ITPINSKETCH-004] Failed to create the pin profile.");
            return line;
        }

        /// <summary>A centerline of the given length ending at the origin, behind the profile.</summary>
        public static SketchSegment CreateRevolutionAxis(SketchManager sketchManager, double length)
        {
            SketchSegment axis = sketchManager.CreateCenterLine(-length, 0, 0, 0, 0, 0);
            if (axis == null)
                throw new InvalidOperationException("[ITPINSKETCH-005] Failed to create the pin revolution axis.");
            return axis;
        }

        /// <summary>Joins each segment's end to the next one's start, the last back to the first.</summary>
        public static void ConnectContour(ModelDoc2 model, SketchSegment[] contour)
        {
            for (int index = 0; index < contour.Length; index++)
            {
                SketchConstraintBuilder.AddCoincidentRelation(model,
                    SketchConstraintBuilder.GetSegmentPoint(contour[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(contour[(index + 1) % contour.Length], true));
            }
        }

        public static void AddSegmentRelations(ModelDoc2 model, string relation, SketchSegment[] segments)
        {
            foreach (SketchSegment segment in segments)
            {
                if (segment != null)
                    SketchConstraintBuilder.AddSegmentRelation(model, segment, relation);
            }
        }

        /// <summary>Fixes the contour point and the axis end to the origin and keeps the axis horizontal.</summary>
        public static void AnchorToOrigin(ModelDoc2 model, SketchSegment axis, SketchPoint point)
        {
            SketchConstraintBuilder.AddOriginRelation(model, point);
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, false));
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgHORIZONTAL2D");
        }

        public static SketchPoint GetArcCenter(SketchSegment segment)
        {
            return SketchDefinitionTools.GetArcCenter(segment);
        }

        /// <summary>Places the label at distance from (x, y), in the direction labelAngleDegrees.</summary>
        public static void AddAngleDimension(ModelDoc2 model, SketchSegment first, SketchSegment second, double x, double y,
            double labelAngleDegrees, double distance, string name)
        {
            double angle = labelAngleDegrees * Math.PI / 180d;
            SketchConstraintBuilder.AddAngleDimension(model, first, second,
                x + distance * Math.Cos(angle), y + distance * Math.Sin(angle), name);
        }

        /// <summary>Revolves a closed pin sketch a full turn, as a boss or as a cut.</summary>
        public static Feature Revolve(ModelDoc2 model, InternalThreadPinRevolveSketch sketch, bool isCut, string featureName)
        {
            model.ClearSelection2(true);
            SelectionMgr selectionManager = (SelectionMgr)model.SelectionManager;
            selectionManager.EnableContourSelection = false;
            if (!sketch.SketchFeature.Select2(false, RevolveProfileSelectionMark))
                throw new InvalidOperationException("[ITPINSKETCH-006] Failed to select the pin sketch.");
            SelectData selectionData = (SelectData)selectionManager.CreateSelectData();
            selectionData.Mark = RevolveAxisSelectionMark;
            if (!sketch.Axis.Select4(true, selectionData))
                throw new InvalidOperationException("[ITPINSKETCH-007] Failed to select the pin revolution axis.");
            Feature feature = model.FeatureManager.FeatureRevolve2(true, true, false, isCut, false, false,
                (int)swEndConditions_e.swEndCondBlind, (int)swThinWallType_e.swThinWallOneDirection,
                Math.PI * 2, 0, false, false, 0, 0, (int)swStartConditions_e.swStartSketchPlane, 0, 0, true, true, true);
            if (feature == null)
                throw new InvalidOperationException("[ITPINSKETCH-008] Failed to revolve the pin sketch '" + featureName + "'.");
            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, feature, featureName);
            return feature;
        }

        /// <summary>Opens a new part from the default part template.</summary>
        public static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application), "[ITPINSKETCH-009] SolidWorks application is not connected.");
            string template = application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
                throw new InvalidOperationException("[ITPINSKETCH-010] Default SolidWorks part template is not configured.");
            var model = (ModelDoc2)application.NewDocument(template, (int)swDwgPaperSizes_e.swDwgPaperAsize, 0, 0);
            if (model == null)
                throw new InvalidOperationException("[ITPINSKETCH-011] Failed to create a new SolidWorks part document.");
            return model;
        }
    }

    /// <summary>Chamfer angles of pins, measured from the pin axis.</summary>
    internal static class PinChamferAngle
    {
        /// <summary>A blank value gives the default; a given angle must lie between 0 and 90 degrees.</summary>
        public static double GetDegrees(StandardProductParameters parameters, string key, double defaultDegrees)
        {
            string raw = (parameters.GetValue(key) ?? "").Trim();
            if (raw.Length == 0)
                return defaultDegrees;
            double value;
            if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new ArgumentException("[PINCHAMFER-001] " + key + " must be a number.");
            if (value <= 0d || value >= 90d)
                throw new ArgumentException("[PINCHAMFER-002] " + key + " must be between 0 and 90 degrees.");
            return value;
        }

        /// <summary>The radial depth of a chamfer of the given axial length, e.g. 1 at 45 degrees gives 1.</summary>
        public static double GetRadialLeg(double axialLength, double angleDegrees)
        {
            return axialLength * Math.Tan(angleDegrees * Math.PI / 180d);
        }
    }

    internal static class PinChamferDimensions
    {
        /// <summary>The axial length of the chamfer and its angle to the cylinder it leaves.</summary>
        public static void AddChamferDimensions(ModelDoc2 model, SketchSegment chamfer, SketchSegment cylinder, string lengthName, string angleName)
        {
            SketchPoint start = SketchConstraintBuilder.GetSegmentPoint(chamfer, true);
            SketchPoint end = SketchConstraintBuilder.GetSegmentPoint(chamfer, false);
            double top = Math.Max(start.Y, end.Y);
            double span = Math.Abs(end.X - start.X);
            SketchConstraintBuilder.AddPointDistanceDimension(model, start, end, true,
                (start.X + end.X) / 2d, top * 1.3, lengthName);
            SketchConstraintBuilder.AddAngleDimension(model, chamfer, cylinder,
                (start.X + end.X) / 2d, top + Math.Max(span, top * 0.2), angleName);
        }
    }
}
