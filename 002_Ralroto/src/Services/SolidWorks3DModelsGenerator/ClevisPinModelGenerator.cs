/*
 * Builds a clevis pin part in SolidWorks from product parameters. ClevisPinGeometry turns the
 * parameters into lengths, and a new part is made from the default part template. One closed
 * half-profile is drawn on the front plane, fully constrained and dimensioned, then revolved about
 * a centerline into the solid. When the geometry asks for it, SplitPinHoleCutter then cuts the
 * cross hole. The steps share the model's selection and "last feature added" state, so their order
 * matters: sketch, close the sketch, read the sketch feature, select the sketch and axis, then
 * revolve.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Creates an ISO 2341 Type A clevis pin by revolving a 2D profile 360 deg.
    /// </summary>
    internal sealed class ClevisPinModelGenerator
    {
        /// <summary>
        /// Sketch dimension names, in the order they are created. Each name here is given to
        /// exactly one dimension in AddBodyLengthDimensions, AddBodyDiameterDimensions or the two
        /// PinChamferDimensions calls, so this list and those calls must be changed together.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "l", "k", "d", "dk", "r", "c", "ChamferAngle", "e", "HeadChamferAngle"
        };

        /// <summary>
        /// Name list passed to SplitPinHoleCutter along with the single hole position, one name per
        /// entry of that positions array.
        /// </summary>
        internal static readonly string[] HolePositionNames = { "HolePosition" };
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Selection marks that FeatureRevolve2 reads from the current selection: the profile
        /// sketch is selected with mark 0 and the axis with mark 16.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// Direction argument for CreateArc; CreateUnderHeadArc uses it to turn from the shank end
        /// up to the under-head face.
        /// </summary>
        private const int ClockwiseArcDirection = -1;
        /// <summary>
        /// Revolve angle in radians: 2π gives the full 360° body.
        /// </summary>
        private const double FullRevolution = 2d * Math.PI;

        /// <summary>
        /// Validates the application, computes the geometry, creates the document, then revolves
        /// the body. The hole cut runs only after the revolve, because it needs the solid to cut
        /// into. Any failed SolidWorks call throws InvalidOperationException, and the part document
        /// may already be open when that happens.
        /// </summary>
        public ModelDoc2 GenerateClevisPin(SldWorks application, StandardProductParameters parameters)
        {
            ValidateApplication(application);

            ClevisPinGeometry geometry = ClevisPinGeometry.Create(parameters);
            ModelDoc2 model = CreatePartDocument(application);
            CreateRevolvedBody(application, model, geometry);
            if (geometry.HasSplitPinHole)
            {
                SplitPinHoleCutter.CutCrossHoles(application, model,
                    new[] { geometry.HolePosition }, geometry.SplitPinHoleDiameter,
                    geometry.PinDiameter, HolePositionNames);
            }
            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application), "[CLEVISGEN-001] SolidWorks application is not connected.");
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // An empty template preference is rejected here, before NewDocument is ever called
            // with an empty path.
            string template = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
                throw new InvalidOperationException("[CLEVISGEN-020] Default SolidWorks part template is not configured.");

            // The zero arguments are the paper size and width/height values, which a part template
            // ignores.
            var model = (ModelDoc2)application.NewDocument(template, 0, 0, 0);
            if (model == null)
                throw new InvalidOperationException("[CLEVISGEN-021] Failed to create a new SolidWorks part document.");
            return model;
        }

        /// <summary>
        /// SketchBodyProfile leaves the closed sketch as the model's newest feature.
        /// SelectRevolveProfile then puts exactly the sketch and the axis into the selection for
        /// FeatureRevolve2. Nothing may change the selection between those two calls.
        /// </summary>
        private static void CreateRevolvedBody(SldWorks application, ModelDoc2 model, ClevisPinGeometry geometry)
        {
            PinRevolveProfile profile = SketchBodyProfile(application, model, geometry);
            SelectRevolveProfile(model, profile);
            // One-direction solid revolve, blind, through FullRevolution, starting on the sketch
            // plane. A null return means SolidWorks rejected the profile or the axis.
            Feature feature = model.FeatureManager.FeatureRevolve2(
                true, true, false, false, false, false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                FullRevolution, 0,
                false, false, 0, 0,
                (int)swStartConditions_e.swStartSketchPlane,
                0, 0, true, true, true);
            if (feature == null)
                throw new InvalidOperationException("[CLEVISGEN-029] Failed to revolve the clevis pin body.");
            SketchDefinitionTools.SetFeatureName(model, feature, "BodyRevolve");
        }

        /// <summary>
        /// Runs the sketch steps in a fixed order: select the plane, open the sketch, draw, relate,
        /// dimension, report any under-definition, then close the sketch. Relations go in before
        /// dimensions so that the dimensions only drive sizes and not the shape's topology.
        /// </summary>
        private static PinRevolveProfile SketchBodyProfile(
            SldWorks application, ModelDoc2 model, ClevisPinGeometry geometry)
        {
            SelectFrontPlane(model);
            SketchManager sketchManager = model.SketchManager;
            // InsertSketch(true) toggles sketch mode. This call opens the sketch on the selected
            // plane, and the second call further down closes it.
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
                throw new InvalidOperationException("[CLEVISGEN-023] Failed to open the clevis pin profile sketch.");

            string targetSketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            // Stays null unless BuildGeometry runs the callback; AddBodyProfileRelations then
            // throws CLEVISGEN-037.
            PinRevolveProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                profile = CreateBodyProfile(sketchManager, geometry);
            });
            AddBodyProfileRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddBodyProfileDimensions(model, profile, geometry);
            });
            SketchDefinitionTools.TraceIncompleteDefinition(model, targetSketchName);
            sketchManager.InsertSketch(true);
            // Must run right after the sketch is closed, because CompleteRevolveProfile takes the
            // model's last added feature to be this sketch.
            return CompleteRevolveProfile(model, profile);
        }

        private static void SelectFrontPlane(ModelDoc2 model)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            // The selection is cleared first, so the plane ends up as the only selected entity
            // when InsertSketch runs.
            model.ClearSelection2(true);
            if (frontPlane == null || !frontPlane.Select2(false, 0))
                throw new InvalidOperationException("[CLEVISGEN-022] Front reference plane was not found.");
        }

        /// <summary>
        /// Sketch coordinates: x runs along the pin axis, from the head face at x = 0 to the point
        /// end at HeadHeight + PinLength, and y is the radius. The nine contour segments form a
        /// closed loop whose bottom edge, BaseLine, lies on the axis. Revolving it gives a solid
        /// pin with no hole along its center.
        /// </summary>
        private static PinRevolveProfile CreateBodyProfile(SketchManager sketchManager, ClevisPinGeometry geometry)
        {
            double shankRadius = geometry.PinDiameter / 2d;
            double headRadius = geometry.HeadDiameter / 2d;
            var profile = new PinRevolveProfile();

            CreateShankProfile(sketchManager, geometry, shankRadius, profile);
            CreateHeadProfile(sketchManager, geometry, shankRadius, headRadius, profile);

            profile.BaseLine = CreateProfileLine(
                sketchManager, 0, 0, geometry.HeadHeight + geometry.PinLength, 0);

            // The centerline runs from x = -max(HeadHeight, headRadius) to the origin, so it never
            // overlaps BaseLine. With HeadHeight 3 and head radius 7, for example, it spans x = -7
            // to 0.
            double axisStartX = -Math.Max(geometry.HeadHeight, headRadius);
            profile.Axis = sketchManager.CreateCenterLine(axisStartX, 0, 0, 0, 0, 0);
            if (profile.Axis == null)
                throw new InvalidOperationException("[CLEVISGEN-049] Failed to create the clevis pin revolution axis.");

            return profile;
        }

        private static void CreateShankProfile(
            SketchManager sketchManager, ClevisPinGeometry geometry,
            double shankRadius, PinRevolveProfile profile)
        {
            // Example: HeadHeight 3, PinLength 20, shank radius 5, and point chamfer 1 × 1. Then
            // pinEndX is 23, EndFace runs from (23, 0) to (23, 4), PointChamfer runs from (23, 4)
            // to (22, 5), and Shank runs from (22, 5) back to (3 + UnderHeadRadius, 5).
            double pinEndX = geometry.HeadHeight + geometry.PinLength;
            double chamfer = geometry.PointChamfer;
            double chamferDepth = geometry.PointChamferDepth;

            profile.EndFace = CreateProfileLine(
                sketchManager, pinEndX, 0,
                pinEndX, shankRadius - chamferDepth);
            profile.PointChamfer = CreateProfileLine(
                sketchManager, pinEndX, shankRadius - chamferDepth,
                pinEndX - chamfer, shankRadius);
            profile.Shank = CreateProfileLine(
                sketchManager, pinEndX - chamfer, shankRadius,
                geometry.HeadHeight + geometry.UnderHeadRadius, shankRadius);
            profile.UnderHeadArc = CreateUnderHeadArc(
                sketchManager, geometry, shankRadius, geometry.HeadHeight);
        }

        private static SketchSegment CreateUnderHeadArc(
            SketchManager sketchManager, ClevisPinGeometry geometry,
            double shankRadius, double underHeadFaceX)
        {
            double underRadius = geometry.UnderHeadRadius;
            // The arc is centered at (HeadHeight + R, shankRadius + R) and turns a quarter circle
            // from the shank end to the foot of the under-head face. With HeadHeight 3, R 0.6 and
            // shank radius 5, it goes from (3.6, 5) to (3, 5.6) about (3.6, 5.6).
            SketchSegment arc = sketchManager.CreateArc(
                underHeadFaceX + underRadius, shankRadius + underRadius, 0,
                underHeadFaceX + underRadius, shankRadius, 0,
                underHeadFaceX, shankRadius + underRadius, 0,
                ClockwiseArcDirection);
            if (arc == null)
                throw new InvalidOperationException("[CLEVISGEN-025] Failed to create the radius under the pin head.");
            return arc;
        }

        private static void CreateHeadProfile(
            SketchManager sketchManager, ClevisPinGeometry geometry,
            double shankRadius, double headRadius, PinRevolveProfile profile)
        {
            double headHeight = geometry.HeadHeight;
            double headChamfer = geometry.HeadChamfer;
            double headChamferDepth = geometry.HeadChamferDepth;

            // Starts where the under-head arc ends. It then goes up the under-head face, back
            // along the head's outer edge to the head chamfer, and down the head face to the
            // origin.
            profile.UnderHeadFace = CreateProfileLine(
                sketchManager, headHeight, shankRadius + geometry.UnderHeadRadius,
                headHeight, headRadius);
            profile.HeadOuter = CreateProfileLine(
                sketchManager, headHeight, headRadius,
                headChamfer, headRadius);
            profile.HeadChamfer = CreateProfileLine(
                sketchManager, headChamfer, headRadius,
                0, headRadius - headChamferDepth);
            profile.HeadFace = CreateProfileLine(
                sketchManager, 0, headRadius - headChamferDepth,
                0, 0);
        }

        private static SketchSegment CreateProfileLine(
            SketchManager sketchManager, double startX, double startY,
            double endX, double endY)
        {
            SketchSegment line = sketchManager.CreateLine(
                startX, startY, 0, endX, endY, 0);
            if (line == null)
                throw new InvalidOperationException("[CLEVISGEN-024] Failed to create the clevis pin profile.");
            return line;
        }

        /// <summary>
        /// Ties the loop together, fixes the orientation of the straight segments, and makes the
        /// fillet tangent on both sides. It then pins the head-face end and the axis end to the
        /// sketch origin. Together with the dimensions, this anchors the whole profile.
        /// </summary>
        private static void AddBodyProfileRelations(ModelDoc2 model, PinRevolveProfile profile)
        {
            if (profile == null)
                throw new InvalidOperationException("[CLEVISGEN-037] Clevis pin profile geometry was not created.");

            ConnectProfileSegments(model, profile);
            AddProfileOrientationRelations(model, profile);
            SketchConstraintBuilder.AddSegmentPairRelation(
                model, profile.Shank, profile.UnderHeadArc,
                "sgTANGENT");
            SketchConstraintBuilder.AddSegmentPairRelation(
                model, profile.UnderHeadArc, profile.UnderHeadFace,
                "sgTANGENT");

            // This HeadFace point is the one drawn at (0, 0); the axis end is made coincident with
            // it, and it is fixed to the origin.
            SketchPoint headRotationPoint = SketchConstraintBuilder.GetSegmentPoint(
                profile.HeadFace, false);
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
                headRotationPoint);
            SketchConstraintBuilder.AddOriginRelation(model, headRotationPoint);
        }

        private static void ConnectProfileSegments(
            ModelDoc2 model, PinRevolveProfile profile)
        {
            // Pairs each segment with the next one in GetContour order. The modulo wraps the last
            // segment (BaseLine) back to the first (EndFace), so the nine pairs close the loop.
            SketchSegment[] contour = profile.GetContour();
            for (int i = 0; i < contour.Length; i++)
            {
                SketchSegment current = contour[i];
                SketchSegment next = contour[(i + 1) % contour.Length];
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(current, false),
                    SketchConstraintBuilder.GetSegmentPoint(next, true));
            }
        }

        private static void AddProfileOrientationRelations(
            ModelDoc2 model, PinRevolveProfile profile)
        {
            // Only these segments get orientation relations. The point and head chamfers are set
            // by their dimensions, and the under-head arc is placed by its tangencies.
            foreach (SketchSegment horizontal in new[]
            {
                profile.Axis, profile.BaseLine, profile.Shank, profile.HeadOuter
            })
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model, horizontal,
                    "sgHORIZONTAL2D");
            }
            foreach (SketchSegment vertical in new[]
            {
                profile.EndFace, profile.UnderHeadFace, profile.HeadFace
            })
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model, vertical,
                    "sgVERTICAL2D");
            }
        }

        /// <summary>
        /// These dimensions use exactly the names in DimensionNames: l and k for lengths, d and dk
        /// for diameters, r for the fillet, and two chamfer pairs.
        /// </summary>
        private static void AddBodyProfileDimensions(
            ModelDoc2 model, PinRevolveProfile profile, ClevisPinGeometry geometry)
        {
            AddBodyLengthDimensions(model, profile, geometry);
            AddBodyDiameterDimensions(model, profile, geometry);
            PinChamferDimensions.AddChamferDimensions(
                model, profile.PointChamfer, profile.Shank,
                "c", "ChamferAngle");
            PinChamferDimensions.AddChamferDimensions(
                model, profile.HeadChamfer, profile.HeadOuter,
                "e", "HeadChamferAngle");
        }

        private static void AddBodyLengthDimensions(ModelDoc2 model, PinRevolveProfile profile,
            ClevisPinGeometry geometry)
        {
            double headRadius = geometry.HeadDiameter / 2d;
            // l is measured from the under-head face to the end face, so it equals PinLength. Its
            // text sits at mid-shank, at 1.5 head radii above the axis.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model, profile.UnderHeadFace, profile.EndFace, true,
                geometry.HeadHeight + geometry.PinLength / 2d, headRadius * 1.5,
                "l");
            // k is the head-face-to-under-head-face distance, which equals HeadHeight. Its text is
            // placed below the axis.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model, profile.HeadFace, profile.UnderHeadFace, true,
                geometry.HeadHeight / 2d, -headRadius * 0.45,
                "k");
        }

        private static void AddBodyDiameterDimensions(ModelDoc2 model, PinRevolveProfile profile,
            ClevisPinGeometry geometry)
        {
            double shankRadius = geometry.PinDiameter / 2d;
            double headRadius = geometry.HeadDiameter / 2d;
            // Shank and head diameters are measured against the centerline as diameters about the
            // axis. The arrays are the text positions (x, y, z).
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model, profile.Shank, profile.Axis,
                new[] { geometry.HeadHeight + geometry.PinLength * 0.65,
                        shankRadius / 2d, 0 },
                "d");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model, profile.HeadOuter, profile.Axis,
                new[] { geometry.HeadHeight * 0.5, headRadius / 2d, 0 },
                "dk");
            // r sizes the under-head fillet. Its text sits 1.8 radii out from the arc's start
            // corner.
            SketchConstraintBuilder.AddRadialDimension(
                model, profile.UnderHeadArc,
                geometry.HeadHeight + geometry.UnderHeadRadius * 1.8,
                shankRadius + geometry.UnderHeadRadius * 1.8,
                "r");
        }

        private static PinRevolveProfile CompleteRevolveProfile(ModelDoc2 model, PinRevolveProfile profile)
        {
            // Depends on the sketch having just been closed; see SketchBodyProfile.
            Feature sketchFeature = model.Extension.GetLastFeatureAdded() as Feature;
            if (sketchFeature == null || profile == null || profile.Axis == null)
                throw new InvalidOperationException("[CLEVISGEN-026] Failed to resolve the clevis pin profile sketch.");

            profile.SketchFeature = sketchFeature;
            return profile;
        }

        private static void SelectRevolveProfile(ModelDoc2 model, PinRevolveProfile profile)
        {
            model.ClearSelection2(true);
            SelectionMgr selectionManager = model.SelectionManager;
            // Contour selection is turned off so that selecting the sketch feature picks the whole
            // sketch instead of one region of it.
            selectionManager.EnableContourSelection = false;
            if (!profile.SketchFeature.Select2(false, RevolveProfileSelectionMark))
                throw new InvalidOperationException("[CLEVISGEN-027] Failed to select the clevis pin profile sketch.");

            // Select4 with append true adds the axis to the sketch already selected, carrying the
            // axis mark FeatureRevolve2 looks for.
            SelectData data = selectionManager.CreateSelectData();
            data.Mark = RevolveAxisSelectionMark;
            if (!profile.Axis.Select4(true, data))
                throw new InvalidOperationException("[CLEVISGEN-028] Failed to select the clevis pin revolution axis.");
        }

        /// <summary>
        /// Holds the sketch segments of one body profile, plus the closed sketch feature once
        /// CompleteRevolveProfile has filled it in.
        /// </summary>
        private sealed class PinRevolveProfile
        {
            public Feature SketchFeature { get; set; }
            public SketchSegment EndFace { get; set; }
            public SketchSegment PointChamfer { get; set; }
            public SketchSegment Shank { get; set; }
            public SketchSegment UnderHeadArc { get; set; }
            public SketchSegment UnderHeadFace { get; set; }
            public SketchSegment HeadOuter { get; set; }
            public SketchSegment HeadChamfer { get; set; }
            public SketchSegment HeadFace { get; set; }
            public SketchSegment BaseLine { get; set; }
            public SketchSegment Axis { get; set; }

            /// <summary>
            /// Lists the nine segments in the loop order used to draw them. Axis is left out
            /// because it is a centerline and not an edge of the region.
            /// </summary>
            public SketchSegment[] GetContour()
            {
                return new[]
                {
                    EndFace, PointChamfer, Shank, UnderHeadArc, UnderHeadFace,
                    HeadOuter, HeadChamfer, HeadFace, BaseLine
                };
            }
        }
    }
}
