/*
 * Builds an O-ring part in SolidWorks. It first adds a hidden reference axis from two base planes,
 * then sketches a circular cross-section on the front plane with a vertical centerline and three
 * points on the circle. After constraining and dimensioning these it closes the sketch and
 * revolves the circle a full turn about the centerline. ORingSectionSketch carries the sketch
 * entities and the closed sketch feature from sketching to the revolve. Only d2 and d1 drive the
 * sketch; the centerline and outer diameters are driven reference dimensions.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ORingModelGenerator
    {
        private const int FrontPlaneIndex = 0;
        private const int RightPlaneIndex = 2;
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        private const double FullRevolution = 2 * Math.PI;

        /// <summary>
        /// Names of the four sketch dimensions in the order AddSectionDimensions creates them; the
        /// middle two are made driven.
        /// </summary>
        internal static readonly string[] ProfileDimensionNames = {
            "d2", "CenterlineDiameter", "OuterDiameter", "d1"
        };

        /// <summary>
        /// The reference axis is created before the sketch as a named, hidden feature; the revolve
        /// itself turns about the sketch centerline, not this axis.
        /// </summary>
        public ModelDoc2 Generate(SldWorks application, StandardProductParameters parameters)
        {
            var geometry = ORingGeometry.Create(parameters);
            var model = StandardPartCadBuilder.CreatePart(application);
            CreateRingAxis(model);
            var section = SketchSection(application, model, geometry);
            RevolveSection(model, section);
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// Builds the geometry, then the relations, then the dimensions, and traces the definition
        /// while the sketch is still open. InsertSketch(true) then closes the sketch, so it becomes
        /// the last feature added.
        /// </summary>
        private static ORingSectionSketch SketchSection(SldWorks application,
            ModelDoc2 model, ORingGeometry geometry)
        {
            StandardPartCadBuilder.OpenSketch(model, FrontPlaneIndex);
            var sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            SketchManager sketches = model.SketchManager;
            ORingSectionSketch sketch = CreateSectionGeometry(sketches, geometry);
            AddSectionRelations(model, sketch);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddSectionDimensions(model, sketch, geometry, sketchName);
            });
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            sketch.SketchFeature = model.Extension.GetLastFeatureAdded();
            if (sketch.SketchFeature == null)
            {
                const string message = "[ORINGGEN-001] Failed to resolve the O-ring section sketch.";
                throw new InvalidOperationException(message);
            }
            return sketch;
        }

        private static void CreateRingAxis(ModelDoc2 model)
        {
            // InsertAxis2 builds the axis from the two planes selected here, so the second plane
            // is appended rather than replacing the first.
            model.ClearSelection2(true);
            SelectBasePlane(model, FrontPlaneIndex, false);
            SelectBasePlane(model, RightPlaneIndex, true);
            if (!model.InsertAxis2(true))
            {
                const string message = "[ORINGGEN-006] Failed to create the O-ring axis.";
                throw new InvalidOperationException(message);
            }
            model.ClearSelection2(true);
            Feature axis = model.Extension.GetLastFeatureAdded();
            if (axis == null)
            {
                const string message = "[ORINGGEN-007] Failed to resolve the O-ring axis feature.";
                throw new InvalidOperationException(message);
            }
            SketchDefinitionTools.SetFeatureName(model, axis, "RingAxis");
            // BlankRefGeom hides the selected reference geometry, so the axis must be the only
            // selection when it runs.
            if (!axis.Select2(false, 0))
            {
                const string message = "[ORINGGEN-008] Failed to select the O-ring axis for hiding.";
                throw new InvalidOperationException(message);
            }
            model.BlankRefGeom();
            model.ClearSelection2(true);
        }

        private static void SelectBasePlane(ModelDoc2 model, int planeIndex, bool append)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);
            if (plane == null || !plane.Select2(append, 0))
            {
                const string message = "[ORINGGEN-009] A base reference plane was not found.";
                throw new InvalidOperationException(message);
            }
        }

        private static ORingSectionSketch CreateSectionGeometry(SketchManager sketchManager, ORingGeometry geometry)
        {
            // The circle has the cross-section radius and is centered on sketch X at the section
            // center radius. Example: inner diameter 0.02 and cross-section 0.003 give center
            // (0.0115, 0) and radius 0.0015.
            var sketch = new ORingSectionSketch
            {
                Section = SketchPrimitiveBuilder.CreateCircle(
                    sketchManager,
                    geometry.SectionCenterRadius,
                    0, geometry.SectionRadius)
            };
            // The centerline spans ±SectionRadius about the origin, so its length equals the
            // cross-section diameter and its upper end is level with the top point.
            double halfAxis = geometry.SectionRadius;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                sketch.Axis = sketchManager.CreateCenterLine(0, -halfAxis, 0, 0, halfAxis, 0);
                // The bore and outer points start at the circle's left and right extremes and the
                // top point at its highest point; the relations then hold them there.
                sketch.BorePoint = sketchManager.CreatePoint(geometry.BoreRadius, 0, 0);
                sketch.OuterPoint = sketchManager.CreatePoint(geometry.OuterRadius, 0, 0);
                sketch.TopPoint = sketchManager.CreatePoint(geometry.SectionCenterRadius, halfAxis, 0);
            });
            // Each creation call can return null, and the relations need all four entities, so any
            // null aborts.
            if (sketch.Axis == null || sketch.BorePoint == null || sketch.OuterPoint == null || sketch.TopPoint == null)
            {
                const string message = "[ORINGGEN-002] Failed to create the O-ring axis or section points.";
                throw new InvalidOperationException(message);
            }
            return sketch;
        }

        private static void AddSectionRelations(ModelDoc2 model, ORingSectionSketch sketch)
        {
            // Keeping the circle center level with the origin puts the section on the sketch X
            // axis; its distance from the axis is left to d1 and d2.
            SketchPoint center = SketchDefinitionTools.GetArcCenter(sketch.Section);
            SketchPoint origin = SketchOriginSelector.GetOriginPoint(model);
            SketchConstraintBuilder.AddPointPairRelation(model, center, origin, "sgHORIZONTAL2D");
            AddPointOnSection(model, sketch, sketch.BorePoint, "sgHORIZONTAL2D");
            AddPointOnSection(model, sketch, sketch.OuterPoint, "sgHORIZONTAL2D");
            AddPointOnSection(model, sketch, sketch.TopPoint, "sgVERTICAL2D");
            AddAxisRelations(model, sketch);
        }

        /// <summary>
        /// Being coincident with the circle and aligned with its center pins a point to one extreme
        /// of the circle: horizontal alignment gives a left or right point, vertical alignment a
        /// top or bottom point.
        /// </summary>
        private static void AddPointOnSection(ModelDoc2 model, ORingSectionSketch sketch, SketchPoint point, string alignmentToCenter)
        {
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, point, sketch.Section);
            SketchConstraintBuilder.AddPointPairRelation(model, point,
                SketchDefinitionTools.GetArcCenter(sketch.Section), alignmentToCenter);
        }

        private static void AddAxisRelations(ModelDoc2 model, ORingSectionSketch sketch)
        {
            // A vertical centerline with its midpoint at the origin is centered on the origin, and
            // tying an end point level with the top point makes its half length follow the section
            // radius.
            SketchConstraintBuilder.AddSegmentRelation(model, sketch.Axis, "sgVERTICAL2D");
            SketchDefinitionTools.AddOriginMidpointRelation(model, sketch.Axis);
            SketchConstraintBuilder.AddPointPairRelation(model,
                SketchConstraintBuilder.GetSegmentPoint(sketch.Axis, false),
                sketch.TopPoint, "sgHORIZONTAL2D");
        }

        private static void AddSectionDimensions(ModelDoc2 model, ORingSectionSketch sketch, ORingGeometry geometry, string sketchName)
        {
            double[] crossSectionLabel = geometry.GetCrossSectionLabel();
            // d2 is the circle's diameter, the cross-section size.
            SketchConstraintBuilder.AddDiameterDimension(
                model, sketch.Section,
                crossSectionLabel[0], crossSectionLabel[1], "d2");
            // Reference diameters measured across the axis to the circle center and to the outer
            // point; they are made driven so they report sizes without over-defining the sketch
            // alongside d2 and d1.
            AddReferenceDiameter(model, SketchDefinitionTools.GetArcCenter(sketch.Section), sketch,
                geometry.GetCenterlineDiameterLabel(), "CenterlineDiameter", sketchName);
            AddReferenceDiameter(model, sketch.OuterPoint, sketch,
                geometry.GetOuterDiameterLabel(), "OuterDiameter", sketchName);
            // d1 is the inner diameter, measured across the axis to the bore point; together with
            // d2 it sets the circle's position and size.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model, sketch.BorePoint, sketch.Axis, geometry.GetInnerDiameterLabel(), "d1");
        }

        private static void AddReferenceDiameter(ModelDoc2 model, SketchPoint point, ORingSectionSketch sketch, double[] label, string name, string sketchName)
        {
            SketchConstraintBuilder.AddAxisDiameterDimension(model, point, sketch.Axis, label, name);
            // SetDimensionDriven looks the dimension up by name in the sketch, so it must run
            // after the dimension is created.
            SketchDefinitionTools.SetDimensionDriven(model, sketchName, name);
        }

        private static void RevolveSection(ModelDoc2 model, ORingSectionSketch sketch)
        {
            // FeatureRevolve2 reads the profile and axis from the selection, so
            // SelectRevolveProfile must run immediately before it.
            SelectRevolveProfile(model, sketch);
            Feature revolution = model.FeatureManager.FeatureRevolve2(
                true, true, false, false, false, false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                FullRevolution, 0, false, false,
                0, 0, 0, 0, 0, true, true, true)
                as Feature;
            if (revolution == null)
            {
                const string message = "[ORINGGEN-003] Failed to revolve the O-ring section.";
                throw new InvalidOperationException(message);
            }
            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, revolution, "BodyRevolve");
        }

        private static void SelectRevolveProfile(ModelDoc2 model, ORingSectionSketch sketch)
        {
            model.ClearSelection2(true);
            SelectionMgr selection = model.SelectionManager;
            selection.EnableContourSelection = false;
            // Mark 0 tags the sketch as the profile; false replaces any earlier selection.
            if (!sketch.SketchFeature.Select2(false, RevolveProfileSelectionMark))
            {
                const string message = "[ORINGGEN-004] Failed to select the O-ring section sketch.";
                throw new InvalidOperationException(message);
            }
            SelectData axisData = selection.CreateSelectData();
            axisData.Mark = RevolveAxisSelectionMark;
            // Appended with mark 16 so the sketch stays selected and the revolve takes the
            // centerline as its axis.
            if (!sketch.Axis.Select4(true, axisData))
            {
                const string message = "[ORINGGEN-005] Failed to select the O-ring axis.";
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// SketchFeature is set only after the sketch closes, and SelectRevolveProfile needs it.
        /// </summary>
        private sealed class ORingSectionSketch
        {
            public Feature SketchFeature { get; set; }
            public SketchSegment Section { get; set; }
            public SketchSegment Axis { get; set; }
            public SketchPoint BorePoint { get; set; }
            public SketchPoint OuterPoint { get; set; }
            public SketchPoint TopPoint { get; set; }
        }
    }
}
