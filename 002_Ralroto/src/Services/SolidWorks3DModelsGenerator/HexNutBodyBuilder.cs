/*
 * Builds the hexagonal body of a nut, and holds the sketch data and constraints for its face cuts.
 * A caller creates a part with CreatePartDocument, then calls SketchProfile, which leaves the
 * hexagon-and-hole sketch open, then Extrude, which consumes that open sketch, and then
 * AddCosmeticThread. HexNutChamferSketch and HexNutSeatSketch carry the segments of the revolved
 * cut profiles, and HexNutFaceSketchConstraints connects, orients and dimensions them.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The prismatic body shared by the nut generators: the hexagon with its hole at the thread
    /// minor diameter on the Front plane, extruded to both sides, then the cosmetic thread.
    /// </summary>
    internal static class HexNutBodyBuilder
    {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// The default name of the extrusion's depth dimension, renamed to "m" after extruding; the
        /// hole's "D1" belongs to the sketch, a different feature.
        /// </summary>
        private const string ExtrusionDepthDimensionName = "D1";

        /// <summary>Width across flats and hole diameter, in the order they are dimensioned.</summary>
        internal static readonly string[] ProfileDimensionNames = { "s", "D1" };

        public static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application), "[NUTBODY-001] SolidWorks application is not connected.");
            // A new part uses the user's default part template; when none is set, no document is
            // created.
            string template = application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
                throw new InvalidOperationException("[NUTBODY-002] Default SolidWorks part template is not configured.");
            // Paper size, width and height apply only to drawing templates and are passed as
            // placeholders for a part.
            var model = (ModelDoc2)application.NewDocument(template, (int)swDwgPaperSizes_e.swDwgPaperAsize, 0, 0);
            if (model == null)
                throw new InvalidOperationException("[NUTBODY-003] Failed to create a new SolidWorks part document.");
            return model;
        }

        /// <summary>Selects the Front (0), Top (1) or Right (2) reference plane alone.</summary>
        public static void SelectReferencePlane(ModelDoc2 model, int planeIndex)
        {
            // The selection is cleared first so the plane ends up as the only selected item; a
            // missing plane or a failed selection throws.
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
                throw new InvalidOperationException("[NUTBODY-004] Reference plane " + planeIndex + " was not found.");
        }

        /// <summary>Leaves the body sketch open, so Extrude acts on it.</summary>
        public static void SketchProfile(SldWorks application, ModelDoc2 model, HexNutGeometry geometry)
        {
            SelectReferencePlane(model, FrontPlaneIndex);
            SketchManager sketchManager = model.SketchManager;
            // InsertSketch(true) opens a sketch on the selected plane; ActiveSketch confirms it
            // actually opened.
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
                throw new InvalidOperationException("[NUTBODY-005] Failed to open the nut body sketch.");
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            SketchPrimitiveBuilder.CreateHexagon(application, model, sketchManager, geometry.WidthAcrossFlats, "s");
            SketchSegment hole = null;
            // The hole is a circle at the origin with the thread's minor radius, so the cosmetic
            // thread can be added to it later.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager,
                () => hole = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0.0, 0.0, geometry.MinorRadius));
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                // Making the circle's centre coincident with the origin keeps the hole concentric
                // with the hexagon.
                SketchConstraintBuilder.AddOriginRelation(model, SketchDefinitionTools.GetArcCenter(hole));
                // Text goes below and left of the hexagon; for s = 0.017 it sits at (−0.01275,
                // −0.00935).
                SketchConstraintBuilder.AddDiameterDimension(model, hole, -geometry.WidthAcrossFlats * 0.75,
                    -geometry.WidthAcrossFlats * 0.55, "D1");
            });
            // The sketch stays active with nothing selected, ready for Extrude.
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        /// <summary>Extrudes the open sketch to both sides of the Front plane, so the faces lie at ±height/2.</summary>
        public static void Extrude(ModelDoc2 model, double height)
        {
            // Mid-plane end condition with depth = height, starting at the sketch plane, so a
            // height of 0.008 gives faces at ±0.004.
            Feature feature = model.FeatureManager.FeatureExtrusion2(true, false, false,
                (int)swEndConditions_e.swEndCondMidPlane, (int)swEndConditions_e.swEndCondBlind,
                height, 0.0, false, false, false, false, 0.0, 0.0, false, false, false, false,
                true, true, true, (int)swStartConditions_e.swStartSketchPlane, 0.0, false);
            if (feature == null)
                throw new InvalidOperationException("[NUTBODY-006] Failed to extrude the nut body.");
            SketchDefinitionTools.SetFeatureName(model, feature, "BodyExtrusion");
            // The depth dimension is renamed "m" so it can be found by that name.
            SketchDefinitionTools.SetFeatureDimensionName(feature, ExtrusionDepthDimensionName, "m");
            model.ClearSelection2(true);
        }

        /// <summary>The thread runs through the threaded height (the steel body when a collar is fitted).</summary>
        public static void AddCosmeticThread(ModelDoc2 model, HexNutGeometry geometry)
        {
            // The thread runs along the threaded length, not the full nut height.
            InternalThreadBuilder.AddCosmeticThread(model, geometry.ThreadDiameter, geometry.ThreadLength, geometry.ThreadCallout);
        }
    }

    /// <summary>The triangle revolved to cut a face chamfer, drawn left of the nut axis.</summary>
    internal sealed class HexNutChamferSketch
    {
        public double FaceHeight { get; set; }
        public double InnerHeight { get; set; }
        public double FlatRadius { get; set; }
        public double ToolOuterRadius { get; set; }
        public SketchSegment FaceLine { get; set; }
        public SketchSegment Slope { get; set; }
        public SketchSegment ToolSide { get; set; }
        public SketchSegment Axis { get; set; }
    }

    /// <summary>The profile revolved to cut a spherical seat face.</summary>
    internal sealed class HexNutSeatSketch
    {
        public SketchSegment Arc { get; set; }
        public SketchSegment Side { get; set; }
        public SketchSegment FaceLine { get; set; }
        public HexNutSphericalSeatBuilder.SeatProfile Profile { get; set; }
        public SketchSegment Axis { get; set; }
        public double FlatRadius { get; set; }
    }

    /// <summary>Relations and dimensions of the face-cut profiles of a nut.</summary>
    internal static class HexNutFaceSketchConstraints
    {
        public static void ConstrainChamfer(SldWorks application, ModelDoc2 model, HexNutChamferSketch chamfer)
        {
            // The three segments form a closed triangle and are linked in this order.
            SketchSegment[] contour = { chamfer.FaceLine, chamfer.Slope, chamfer.ToolSide };
            InternalThreadPinSketchTools.ConnectContour(model, contour);
            SketchConstraintBuilder.AddSegmentRelation(model, chamfer.FaceLine, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, chamfer.ToolSide, "sgVERTICAL2D");
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                // The "dw" diameter is measured from a point of the slope across the axis, with
                // text half the flat radius left of the axis at face height.
                SketchConstraintBuilder.AddAxisDiameterDimension(model, SketchConstraintBuilder.GetSegmentPoint(chamfer.Slope, true),
                    chamfer.Axis, new[] { -chamfer.FlatRadius / 2.0, chamfer.FaceHeight, 0.0 }, "dw");
                // The chamfer angle is taken between the slope and the face line, with text at
                // (−FlatRadius, FaceHeight).
                InternalThreadPinSketchTools.AddAngleDimension(model, chamfer.Slope, chamfer.FaceLine,
                    -chamfer.FlatRadius, chamfer.FaceHeight, 180.0, chamfer.FlatRadius * 0.3, "ChamferAngle");
            });
        }

        public static void ConstrainSeat(SldWorks application, ModelDoc2 model, HexNutSeatSketch seat)
        {
            // Arc, side and face line close the seat profile and are linked in this order.
            SketchSegment[] contour = { seat.Arc, seat.Side, seat.FaceLine };
            InternalThreadPinSketchTools.ConnectContour(model, contour);
            SketchConstraintBuilder.AddSegmentRelation(model, seat.Side, "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, seat.FaceLine, "sgHORIZONTAL2D");
            // Placing the arc centre on the axis centres the revolved sphere on the nut axis.
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchDefinitionTools.GetArcCenter(seat.Arc), seat.Axis);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                // The spherical radius "SR" text sits at the arc's middle point from the seat
                // profile.
                SketchConstraintBuilder.AddRadialDimension(model, seat.Arc, seat.Profile.ArcMiddleX, seat.Profile.ArcMiddleHeight, "SR");
                // "dw" is the face diameter across the axis, with text at half the face circle's X
                // and face height.
                SketchConstraintBuilder.AddAxisDiameterDimension(model, SketchConstraintBuilder.GetSegmentPoint(seat.FaceLine, false),
                    seat.Axis, new[] { seat.Profile.FaceCircleX / 2.0, seat.Profile.FaceHeight, 0.0 }, "dw");
            });
        }
    }
}
