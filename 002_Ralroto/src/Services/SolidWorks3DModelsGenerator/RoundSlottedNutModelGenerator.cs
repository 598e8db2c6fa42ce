/*
 * Builds a SolidWorks part for a round slotted nut in four feature steps: a revolved body, a slot
 * cut, a blind cosmetic thread and an entry cut. All of them are sized from one
 * RoundSlottedNutGeometry read from the product parameters. Each sketch runs the same sequence:
 * select a reference plane, open and name the sketch, draw a closed profile from the geometry's
 * point list, add relations and named dimensions, trace any incomplete definition, then close it
 * and recover it as the last feature added. Features are driven by the model's shared selection,
 * so the code clears it before building each selection. Failures to create a sketch, selection or
 * feature raise InvalidOperationException with a coded message.
 */
using System;
using SWConst = SolidWorks.Interop.swconst;
using SWSld = SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Creates the part document and runs the body, slot, thread and entry steps in order on that
    /// one model.
    /// </summary>
    internal sealed class RoundSlottedNutModelGenerator
    {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Marks let the revolve tell the profile sketch (mark 0) apart from the axis (mark 16)
        /// within one selection.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// Sweep angle in radians; 2π closes the body into a full solid of revolution.
        /// </summary>
        private const double FullRevolution = 2.0 * Math.PI;
        /// <summary>
        /// Fraction of the nut height by which the centre line extends past each end of the body.
        /// </summary>
        private const double AxisOverhangRatio = 0.3;

        /// <summary>
        /// Returns the finished model; any step that fails throws, so a returned model has passed
        /// every step.
        /// </summary>
        public SWSld.ModelDoc2 Generate(
            SWSld.SldWorks application,
            StandardProductParameters parameters)
        {
            RoundSlottedNutGeometry geometry = RoundSlottedNutGeometry.Read(parameters);
            SWSld.ModelDoc2 model = HexNutBodyBuilder.CreatePartDocument(application);

            // The revolve comes first because the slot cut, thread and entry cut are applied to
            // the solid it creates.
            RevolveBody(application, model, geometry);
            RoundSlottedNutSlotBuilder.CutSlot(application, model, geometry);
            InternalThreadBuilder.AddBlindCosmeticThread(
                model,
                geometry.ThreadDiameter,
                geometry.ThreadLength,
                geometry.ThreadCallout);
            RoundSlottedNutEntryBuilder.CutEntry(application, model, geometry);

            // Only changes the view so the new part fills the window.
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// Sketches the half-section on the front plane, constrains and dimensions it, and revolves
        /// it 360° about a centre line into the solid body named "BodyRevolve".
        /// </summary>
        private static void RevolveBody(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry)
        {
            // The returned signature is handed to TraceIncompleteDefinition so the trace can
            // identify this sketch.
            string signature = OpenBodySketch(model);
            SWSld.SketchManager sketchManager = model.SketchManager;
            SWSld.SketchSegment axis = CreateRevolutionAxis(sketchManager, geometry);

            // The sides come back in profile-point order; ConstrainBody indexes them by that
            // order, so the point list and the index constants must agree.
            SWSld.SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(
                sketchManager,
                geometry.GetBodyProfilePoints());

            RoundSlottedNutSketchConstraints.ConstrainBody(
                application,
                model,
                geometry,
                axis,
                sides);
            SketchDefinitionTools.TraceIncompleteDefinition(model, signature);
            // Closing the sketch is required before it can be selected as a whole feature for the
            // revolve.
            SWSld.Feature sketch = CloseBodySketch(model);
            SelectRevolveProfile(model, sketch, axis);

            // Single-direction, solid, non-thin, non-cut revolve with a blind end through
            // FullRevolution; the three trailing true values ask for merging, feature scope and
            // automatic body selection.
            SWSld.Feature revolve = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                (int)SWConst.swEndConditions_e.swEndCondBlind,
                (int)SWConst.swEndConditions_e.swEndCondBlind,
                FullRevolution,
                0.0,
                false,
                false,
                0.0,
                0.0,
                (int)SWConst.swThinWallType_e.swThinWallOneDirection,
                0.0,
                0.0,
                true,
                true,
                true);
            // Cleared before the null check so a failed revolve does not leave the profile and
            // axis selected for later steps.
            model.ClearSelection2(true);

            if (revolve == null)
            {
                throw new InvalidOperationException(
                    "[RNUTGEN-001] Failed to revolve the round slotted nut body.");
            }

            SketchDefinitionTools.SetFeatureName(model, revolve, "BodyRevolve");
        }

        /// <summary>
        /// Opens a sketch on reference plane 0 and names it "BodyProfile"; throws if SolidWorks
        /// reports no active sketch afterwards.
        /// </summary>
        private static string OpenBodySketch(SWSld.ModelDoc2 model)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, FrontPlaneIndex);
            model.SketchManager.InsertSketch(true);

            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[RNUTGEN-002] Failed to open the round slotted nut section sketch.");
            }

            return SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
        }

        /// <summary>
        /// InsertSketch(true) toggles sketch mode, so this second call exits the sketch that
        /// OpenBodySketch opened.
        /// </summary>
        private static SWSld.Feature CloseBodySketch(SWSld.ModelDoc2 model)
        {
            model.SketchManager.InsertSketch(true);
            // Exiting the sketch makes it the newest feature, which is how the method finds it
            // without a name lookup.
            SWSld.Feature sketch = model.Extension.GetLastFeatureAdded() as SWSld.Feature;

            if (sketch == null)
            {
                throw new InvalidOperationException(
                    "[RNUTGEN-003] Failed to resolve the round slotted nut section sketch.");
            }

            model.ClearSelection2(true);
            return sketch;
        }

        /// <summary>
        /// Draws the revolve centre line along the sketch X axis, overhanging the body at both
        /// ends. With Height 10 the overhang is 3, so the line runs from −3 to 13.
        /// </summary>
        private static SWSld.SketchSegment CreateRevolutionAxis(
            SWSld.SketchManager sketchManager,
            RoundSlottedNutGeometry geometry)
        {
            double overhang = geometry.Height * AxisOverhangRatio;
            SWSld.SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => axis = sketchManager.CreateCenterLine(
                    -overhang, 0.0, 0.0, geometry.Height + overhang, 0.0, 0.0));

            if (axis == null)
            {
                throw new InvalidOperationException(
                    "[RNUTGEN-004] Failed to create the round slotted nut revolution axis.");
            }

            return axis;
        }

        /// <summary>
        /// Builds the two-item selection the revolve reads: the whole sketch at mark 0, then the
        /// axis at mark 16.
        /// </summary>
        internal static void SelectRevolveProfile(
            SWSld.ModelDoc2 model,
            SWSld.Feature sketch,
            SWSld.SketchSegment axis)
        {
            model.ClearSelection2(true);
            SWSld.SelectionMgr selectionManager = model.SelectionManager;
            // Turned off so selecting the sketch picks the sketch feature rather than a single
            // contour inside it.
            selectionManager.EnableContourSelection = false;

            // Passing false replaces any existing selection, so the sketch must be selected before
            // the axis.
            if (!sketch.Select2(false, RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException(
                    "[RNUTGEN-005] Failed to select a round slotted nut revolve sketch.");
            }

            SWSld.SelectData data = selectionManager.CreateSelectData();
            data.Mark = RevolveAxisSelectionMark;

            // Passing true appends the axis to the sketch selection instead of replacing it.
            if (!axis.Select4(true, data))
            {
                throw new InvalidOperationException(
                    "[RNUTGEN-006] Failed to select a round slotted nut revolution axis.");
            }
        }
    }

    /// <summary>
    /// Fully defines the body half-section: orientation relations first, then named dimensions.
    /// </summary>
    internal static class RoundSlottedNutSketchConstraints
    {
        /// <summary>
        /// Names given to the body sketch dimensions below; this list must match the names passed
        /// to the dimension calls.
        /// </summary>
        internal static readonly string[] BodyDimensionNames =
        {
            "m",
            "dk",
            "D1",
            "OuterChamfer",
            "ChamferAngle",
            "AxisOffset",
            "AxisLength"
        };

        /// <summary>
        /// Positions of the sides in the closed profile returned for GetBodyProfilePoints.
        /// </summary>
        private const int BackFace = 0;
        private const int OuterCylinder = 1;
        private const int OuterChamfer = 2;
        private const int SlottedFace = 3;
        private const int Bore = 4;
        /// <summary>
        /// Text offsets scale with the outer radius; with OuterRadius 10 the offset is 3.
        /// </summary>
        private const double TextOffsetFactor = 0.3;

        /// <summary>
        /// Expects at least five sides in the order of the index constants; a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void ConstrainBody(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry,
            SWSld.SketchSegment axis,
            SWSld.SketchSegment[] sides)
        {
            ConstrainAxis(model, axis);
            AddVertical(model, sides[BackFace]);
            AddVertical(model, sides[SlottedFace]);
            AddHorizontal(model, sides[OuterCylinder]);
            AddHorizontal(model, sides[Bore]);
            // With the origin on both the axis and the back face, the back face sits at the origin
            // and the body extends along positive X.
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchOriginSelector.GetOriginPoint(model),
                sides[BackFace]);
            // All dimensions are added inside one AddDimensions callback after the relations, so
            // they apply to already-oriented segments.
            SketchPrimitiveBuilder.AddDimensions(application,
                () =>
                {
                    AddAxisDimensions(model, geometry, axis);
                    AddBodyDimensions(model, geometry, axis, sides);
                    PinChamferDimensions.AddChamferDimensions(
                        model,
                        sides[OuterChamfer],
                        sides[OuterCylinder],
                        "OuterChamfer",
                        "ChamferAngle");
                });
        }

        /// <summary>
        /// Adds the height m between the two end faces and the diameters dk and D1, each measured
        /// about the axis so they read as diameters, not radii.
        /// </summary>
        private static void AddBodyDimensions(
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry,
            SWSld.SketchSegment axis,
            SWSld.SketchSegment[] sides)
        {
            double offset = geometry.OuterRadius * TextOffsetFactor;
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                sides[BackFace],
                sides[SlottedFace],
                true,
                geometry.Height / 2.0,
                -offset,
                "m");
            // The dk text sits at 0.75 of the outer radius and the D1 text at half the minor
            // radius, keeping each label inside its own feature.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sides[OuterCylinder],
                axis,
                new[] { geometry.Height * 0.4, geometry.OuterRadius * 0.75, 0.0 },
                "dk");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sides[Bore],
                axis,
                new[] { geometry.Height / 2.0, geometry.MinorRadius / 2.0, 0.0 },
                "D1");
        }

        /// <summary>
        /// A horizontal axis through the origin fixes the revolve axis to the sketch X axis.
        /// </summary>
        private static void ConstrainAxis(
            SWSld.ModelDoc2 model,
            SWSld.SketchSegment axis)
        {
            AddHorizontal(model, axis);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchOriginSelector.GetOriginPoint(model),
                axis);
        }

        /// <summary>
        /// Fixes the centre line's overhang and length. With offset 3 the labels sit at Y −9 and
        /// −12, below the m label at −3, so they do not overlap.
        /// </summary>
        private static void AddAxisDimensions(
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry,
            SWSld.SketchSegment axis)
        {
            double offset = geometry.OuterRadius * TextOffsetFactor;
            // The start point lies at −overhang on the axis; its distance to the origin becomes
            // AxisOffset, with the text placed midway between them.
            SWSld.SketchPoint origin = SketchConstraintBuilder.GetSegmentPoint(axis, true);
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                origin,
                SketchOriginSelector.GetOriginPoint(model),
                true,
                origin.X / 2.0,
                -offset * 3.0,
                "AxisOffset");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                axis,
                true,
                geometry.Height / 2.0,
                -offset * 4.0,
                "AxisLength");
        }

        /// <summary>
        /// Applies a vertical relation to one segment; see AddHorizontal for the horizontal
        /// counterpart.
        /// </summary>
        private static void AddVertical(
            SWSld.ModelDoc2 model,
            SWSld.SketchSegment segment)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                segment,
                "sgVERTICAL2D");
        }

        private static void AddHorizontal(
            SWSld.ModelDoc2 model,
            SWSld.SketchSegment segment)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                segment,
                "sgHORIZONTAL2D");
        }
    }

    /// <summary>
    /// Cuts the slot across the nut from a rectangular sketch on plane 1, centred on the body axis
    /// and dimensioned from an anchor point on the body edge.
    /// </summary>
    internal static class RoundSlottedNutSlotBuilder
    {
        /// <summary>
        /// Dimension names used in the slot sketch; must match the names passed in
        /// AddSlotDimensions.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "n",
            "t",
            "CutOverrun"
        };

        /// <summary>
        /// Index passed to SelectReferencePlane for the slot sketch, unlike the body sketch's 0.
        /// </summary>
        private const int TopPlaneIndex = 1;
        /// <summary>
        /// Positions of the four slot sides in the order of the points from GetSlotProfilePoints.
        /// </summary>
        private const int FirstSide = 0;
        private const int OuterSide = 1;
        private const int SecondSide = 2;
        private const int FloorSide = 3;
        private const double TextOffsetFactor = 0.3;

        /// <summary>
        /// Produces the feature named "SlotCut"; needs the revolved body to already exist so the
        /// cut has material to remove.
        /// </summary>
        public static void CutSlot(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry)
        {
            SWSld.Feature sketch = SketchSlot(application, model, geometry);
            model.ClearSelection2(true);
            dynamic selectionManager = model.SelectionManager;
            // With contour selection off, Select2 on the sketch selects the whole sketch for the
            // cut.
            selectionManager.EnableContourSelection = false;

            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[RNUTSLOT-001] Failed to select the slot sketch of the round slotted nut.");
            }

            // First argument false makes the cut two-directional, and both end conditions are
            // through-all, so the slot passes through the whole body on both sides of the sketch
            // plane.
            SWSld.Feature cut = model.FeatureManager.FeatureCut4(
                false,
                false,
                false,
                (int)SWConst.swEndConditions_e.swEndCondThroughAll,
                (int)SWConst.swEndConditions_e.swEndCondThroughAll,
                0.0,
                0.0,
                false,
                false,
                false,
                false,
                0.0,
                0.0,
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
                (int)SWConst.swStartConditions_e.swStartSketchPlane,
                0.0,
                false,
                false);
            // Cleared before the null check so a failed cut leaves no selection behind.
            model.ClearSelection2(true);

            if (cut == null)
            {
                throw new InvalidOperationException(
                    "[RNUTSLOT-002] Failed to cut the slot of the round slotted nut.");
            }

            SketchDefinitionTools.SetFeatureName(model, cut, "SlotCut");
        }

        /// <summary>
        /// Draws, relates and dimensions the slot sketch, then closes it and returns it as the last
        /// feature added.
        /// </summary>
        private static SWSld.Feature SketchSlot(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry)
        {
            string signature = OpenSlotSketch(model);
            SWSld.SketchManager sketchManager = model.SketchManager;
            SWSld.SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(
                sketchManager,
                geometry.GetSlotProfilePoints());
            // Construction line from the origin to the slot floor's X position; the relations
            // below use it to centre the slot.
            SWSld.SketchSegment centerLine = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager,
                0.0,
                0.0,
                geometry.SlotFloor,
                0.0);
            // Reference point for the depth and overrun dimensions, placed from GetSlotFaceAnchor.
            SWSld.SketchPoint faceAnchor = CreateFaceAnchor(sketchManager, geometry);
            AddSlotRelations(application, model, sides, centerLine, faceAnchor);
            SketchPrimitiveBuilder.AddDimensions(application,
                () => AddSlotDimensions(application, model, geometry, sides, faceAnchor));
            SketchDefinitionTools.TraceIncompleteDefinition(model, signature);
            // Exits sketch mode; the sketch opened in OpenSlotSketch must be closed before it can
            // be picked as a feature.
            sketchManager.InsertSketch(true);

            SWSld.Feature sketch = model.Extension.GetLastFeatureAdded() as SWSld.Feature;
            if (sketch == null)
            {
                throw new InvalidOperationException(
                    "[RNUTSLOT-003] Failed to resolve the slot sketch of the round slotted nut.");
            }

            return sketch;
        }

        private static string OpenSlotSketch(SWSld.ModelDoc2 model)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, TopPlaneIndex);
            model.SketchManager.InsertSketch(true);

            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[RNUTSLOT-004] Failed to open the slot sketch of the round slotted nut.");
            }

            return SketchDefinitionTools.SetActiveSketchName(model, "SlotProfile");
        }

        /// <summary>
        /// Creates a sketch point at the anchor's X and Y; throws if SolidWorks returns none.
        /// </summary>
        private static SWSld.SketchPoint CreateFaceAnchor(
            SWSld.SketchManager sketchManager,
            RoundSlottedNutGeometry geometry)
        {
            double[] location = geometry.GetSlotFaceAnchor();
            SWSld.SketchPoint anchor = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => anchor = sketchManager.CreatePoint(location[0], location[1], 0.0));

            if (anchor == null)
            {
                throw new InvalidOperationException(
                    "[RNUTSLOT-005] Failed to create the slotted face anchor point.");
            }

            return anchor;
        }

        /// <summary>
        /// The first and second sides are horizontal and the outer and floor sides vertical, which
        /// keeps the slot rectangular.
        /// </summary>
        private static void AddSlotRelations(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            SWSld.SketchSegment[] sides,
            SWSld.SketchSegment centerLine,
            SWSld.SketchPoint faceAnchor)
        {
            AddRelation(model, sides[FirstSide], "sgHORIZONTAL2D");
            AddRelation(model, sides[SecondSide], "sgHORIZONTAL2D");
            AddRelation(model, sides[OuterSide], "sgVERTICAL2D");
            AddRelation(model, sides[FloorSide], "sgVERTICAL2D");
            // Start of the centre line on the origin, the line horizontal, and its end on the
            // floor side's midpoint: together these centre the slot on the axis.
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(centerLine, true));
            AddRelation(model, centerLine, "sgHORIZONTAL2D");
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(centerLine, false),
                sides[FloorSide]);
            // Ties the anchor point to the body edge so the t and CutOverrun dimensions measure
            // from the real face.
            NutSketchTools.AddBodyEdgePierce(application, model, faceAnchor);
        }

        /// <summary>
        /// Adds slot width n, depth t and the overrun past the face, placing each label outside the
        /// body.
        /// </summary>
        private static void AddSlotDimensions(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            RoundSlottedNutGeometry geometry,
            SWSld.SketchSegment[] sides,
            SWSld.SketchPoint faceAnchor)
        {
            double offset = geometry.OuterRadius * TextOffsetFactor;
            // With Height 8 and SlotOverrun 1, textY is 9 and the n label goes at X 9 + offset,
            // beyond the overrun.
            double textY = geometry.Height + geometry.SlotOverrun;
            double anchorY = geometry.FaceEdgeRadius + offset;
            NutSketchTools.AddSegmentsDimension(
                application,
                model,
                textY + offset,
                0.0,
                "n",
                new SWSld.SketchSegment[] { sides[FirstSide], sides[SecondSide] });
            // Label X is midway along the slot depth measured back from the face at Height; with
            // Height 8 and SlotDepth 2 it lands at 7.
            AddAnchorDistance(
                application,
                model,
                faceAnchor,
                sides[FloorSide],
                geometry.Height - geometry.SlotDepth / 2.0,
                anchorY,
                "t");
            // Label X is midway across the overrun beyond the face; with Height 8 and SlotOverrun
            // 1 it lands at 8.5.
            AddAnchorDistance(
                application,
                model,
                faceAnchor,
                sides[OuterSide],
                geometry.Height + geometry.SlotOverrun / 2.0,
                anchorY,
                "CutOverrun");
        }

        /// <summary>
        /// Dimensions the distance from the anchor point to one slot side, in that selection order.
        /// </summary>
        private static void AddAnchorDistance(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            SWSld.SketchPoint anchor,
            SWSld.SketchSegment side,
            double textX,
            double textY,
            string name)
        {
            // The text position is converted before the selection is cleared and rebuilt.
            double[] location = NutSketchTools.GetModelLocation(application, model, textX, textY);
            model.ClearSelection2(true);
            // The point is selected with false to start a fresh selection, then the side is
            // appended with true.
            SketchConstraintBuilder.SelectPoint(anchor, false);
            SketchConstraintBuilder.SelectSegment(side, true);
            SketchConstraintBuilder.AddSelectionDimension(model, location, name);
        }

        private static void AddRelation(
            SWSld.ModelDoc2 model,
            SWSld.SketchSegment segment,
            string relation)
        {
            SketchConstraintBuilder.AddSegmentRelation(model, segment, relation);
        }
    }
}
