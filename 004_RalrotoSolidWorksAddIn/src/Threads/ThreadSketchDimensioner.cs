/*
 * Adds sketch relations and named dimensions to the sketches that build a thread in a SolidWorks
 * model: the thread axis, the helix circle and its start, the blank preparation cut, the undercut,
 * the start and end trim cuts, and the tooth profile. Each public Set method hands its work to
 * SetDimensions as a delegate. SetDimensions switches off InputDialogPreference and the sketch
 * manager's AddToDB, runs the delegate, warns if the active sketch is not fully constrained, and
 * then restores both settings. Relations and dimensions are built by clearing the selection,
 * selecting entities through SketchConstraintBuilder, and then adding a constraint or dimension to
 * that selection. Each step therefore depends on the selection that the step before it left
 * behind.
 */
using System;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Keeps no sketch state beyond the application and model. Every method works on the model's
    /// active sketch, so callers must have the intended sketch open before calling.
    /// </summary>
    internal sealed class ThreadSketchDimensioner
    {
        /// <summary>
        /// Public dimension names. ThreadLength goes on the axis line, HelixLeadIn on the lead-in
        /// segment, and UndercutWidthG2 on the undercut width.
        /// </summary>
        public const string ThreadLengthName = "ThreadLength";
        public const string HelixLeadInName = "HelixLeadIn";
        public const string UndercutWidthName = "UndercutWidthG2";
        private const string HelixDiameterName = "HelixDiameter";
        /// <summary>
        /// Relation codes passed to SketchAddConstraints. Each one applies to whatever entities are
        /// selected at the moment of that call.
        /// </summary>
        private const string ParallelRelation = "sgPARALLEL";
        private const string PerpendicularRelation = "sgPERPENDICULAR";
        private const string MidpointRelation = "sgATMIDDLE";
        private const string CollinearRelation = "sgCOLINEAR";
        private const string ConcentricRelation = "sgCONCENTRIC";
        private const string PierceRelation = "sgATPIERCE";
        private const string FixedRelation = "sgFIXED";
        /// <summary>
        /// The GetConstrainedStatus result that counts as fully defined. Any other status leads to
        /// a warning, or to the fallback in SetEndOnFace.
        /// </summary>
        private const int FullyConstrained = 3;
        /// <summary>
        /// DrivenState values. DrivenDimension leaves a dimension for relations to settle, and
        /// DrivingDimension makes it control the geometry again.
        /// </summary>
        private const int DrivenDimension = 1;
        private const int DrivingDimension = 2;
        /// <summary>
        /// Preference toggle that SetDimensions switches off while it works and sets back to its
        /// earlier value afterwards.
        /// </summary>
        private const int InputDialogPreference = 10;
        /// <summary>
        /// Fraction of the surface line's axial length that SetSurfacePosition uses to set the text
        /// position of the profile dimensions it places.
        /// </summary>
        private const double SurfaceTextOffset = 0.5;

        private readonly SldWorks _application;
        private readonly ModelDoc2 _model;

        public ThreadSketchDimensioner(SldWorks application, ModelDoc2 model)
        {
            _application = application;
            _model = model;
        }

        /// <summary>
        /// Copies the helper sketch's axis line into the active sketch and returns the copy. On a
        /// sketch failure it logs THREADDIM-001 and returns null, so callers must check for null
        /// before passing the result to the Set methods.
        /// </summary>
        public SketchSegment ConvertAxis(ThreadHelperSketch axisSketch)
        {
            try
            {
                SketchSegment converted = ConvertSegment(axisSketch.Line);
                // Marked as construction so the copied axis serves only as a reference line, not
                // as profile geometry.
                converted.ConstructionGeometry = true;
                return converted;
            }
            catch (Exception exception) when (IsSketchFailure(exception))
            {
                AddInDiagnosticsLog.WriteWarning(
                    "THREADDIM-001",
                    "The thread axis was not converted into the sketch: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Makes the lead-in collinear with the axis line and names both lengths. It then ties the
        /// axis to the model: against the cylinder and start face when they exist, otherwise by
        /// fixing the lead-in. The end of the line goes onto the end face only when one is given.
        /// </summary>
        public void SetAxisDimensions(SketchSegment leadIn, SketchSegment line, ThreadAxisAnchors anchors)
        {
            SetDimensions(
                "THREADDIM-010",
                "thread axis",
                delegate
                {
                    AddPair(leadIn, line, CollinearRelation);
                    Dimension leadInLength = AddLengthDimension(leadIn, HelixLeadInName);
                    // With axis faces, the line is made concentric with the cylinder and its start
                    // point coincident with the start face, which locates the thread in the part.
                    if (anchors.HasAxisFaces)
                    {
                        AddFaceRelation(line, anchors.Cylinder, ConcentricRelation);
                        AddFaceRelation(GetThreadStart(line), anchors.StartFace, "sgCOINCIDENT");
                    }
                    else
                    {
                        // Without faces nothing in the model locates the axis, so the lead-in is
                        // fixed in place instead.
                        SetAxisFixed(leadIn, leadInLength);
                    }

                    // The thread length dimension is added after the axis is anchored.
                    // SetEndOnFace may then switch it to driven.
                    Dimension length = AddLengthDimension(line, ThreadLengthName);
                    if (anchors.EndFace != null)
                    {
                        SetEndOnFace(line, length, anchors.EndFace);
                    }
                });
        }

        private void SetAxisFixed(SketchSegment leadIn, Dimension leadInLength)
        {
            // Fixing both endpoints already sets the lead-in length, so its dimension is made
            // driven first to avoid over-defining the sketch.
            leadInLength.DrivenState = DrivenDimension;
            SetPointFixed(SketchConstraintBuilder.GetSegmentPoint(leadIn, true));
            SetPointFixed(SketchConstraintBuilder.GetSegmentPoint(leadIn, false));
            AddInDiagnosticsLog.WriteWarning(
                "THREADDIM-012",
                "The thread start has no cylinder and flat face to attach to, so the thread axis stays fixed in place.");
        }

        /// <summary>
        /// Selects only the segment and adds a dimension named name, with its text at the segment
        /// midpoint. It returns the Dimension from GetDimension2(0) so callers can change its
        /// DrivenState.
        /// </summary>
        private Dimension AddLengthDimension(SketchSegment line, string name)
        {
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(line, false);
            DisplayDimension dimension = SketchConstraintBuilder.AddSelectionDimension(
                _model,
                GetMiddleLocation(line),
                name);
            return (Dimension)dimension.GetDimension2(0);
        }

        private void SetEndOnFace(SketchSegment line, Dimension length, Face2 endFace)
        {
            // The length is made driven before the coincident relation is tried, so the face
            // rather than the number can set it.
            length.DrivenState = DrivenDimension;
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(SketchConstraintBuilder.GetSegmentPoint(line, false), false);
            Entity faceEntity = endFace as Entity;
            // Select4 with true adds the face to the already selected end point. If the face is
            // not an Entity or cannot be selected, no relation is added and the status check below
            // decides the outcome.
            if (faceEntity != null && faceEntity.Select4(true, null))
            {
                _model.SketchAddConstraints("sgCOINCIDENT");
            }

            _model.ClearSelection2(true);
            // This checks the whole sketch, not just the line. Any other under-defined part also
            // sends the length back to driving.
            if (_model.SketchManager.ActiveSketch.GetConstrainedStatus() == FullyConstrained)
            {
                return;
            }

            // The relation did not fully define the sketch, so the length becomes driving again to
            // keep the thread length controlled.
            length.DrivenState = DrivingDimension;
            AddInDiagnosticsLog.WriteWarning(
                "THREADDIM-011",
                "The thread end was not attached to the end face of the cylinder, so the thread length stays a plain dimension.");
        }

        /// <summary>
        /// Selects only this point and fixes it, clearing the selection before and after so later
        /// steps start from nothing.
        /// </summary>
        private void SetPointFixed(SketchPoint point)
        {
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(point, false);
            _model.SketchAddConstraints(FixedRelation);
            _model.ClearSelection2(true);
        }

        private void AddFaceRelation(SketchSegment segment, Face2 face, string relation)
        {
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(segment, false);
            AddSelectionRelation(face as Entity, relation);
        }

        private void AddFaceRelation(SketchPoint point, Face2 face, string relation)
        {
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(point, false);
            AddSelectionRelation(face as Entity, relation);
        }

        /// <summary>
        /// Adds the model entity to the sketch selection the caller has already made and applies
        /// relation to both. It throws InvalidOperationException when the entity is null or cannot
        /// be selected; SetDimensions catches that and logs the sketch's error code.
        /// </summary>
        private void AddSelectionRelation(Entity modelEntity, string relation)
        {
            if (modelEntity == null || !modelEntity.Select4(true, null))
            {
                throw new InvalidOperationException(
                    "[THREADDIM-016] SOLIDWORKS could not select the model geometry the thread is attached to.");
            }

            _model.SketchAddConstraints(relation);
            _model.ClearSelection2(true);
        }

        /// <summary>
        /// Averages the two endpoints to place dimension text at the middle of the line. For
        /// example, start (0, 0, 0) and end (0.02, 0.01, 0) give (0.01, 0.005, 0).
        /// </summary>
        private static double[] GetMiddleLocation(SketchSegment line)
        {
            SketchPoint start = SketchConstraintBuilder.GetSegmentPoint(line, true);
            SketchPoint end = SketchConstraintBuilder.GetSegmentPoint(line, false);
            return new[]
            {
                (start.X + end.X) / 2,
                (start.Y + end.Y) / 2,
                (start.Z + end.Z) / 2
            };
        }

        /// <summary>
        /// Makes the circle's centre coincident with the axis start, then dimensions the circle as
        /// HelixDiameter with its text at location.
        /// </summary>
        public void SetHelixCircleDimensions(SketchSegment circle, SketchPoint axisStart, double[] location)
        {
            SetDimensions(
                "THREADDIM-013",
                "helix circle",
                delegate
                {
                    SketchConstraintBuilder.AddCoincidentRelation(_model, GetCircleCenter(circle), axisStart);
                    _model.ClearSelection2(true);
                    SketchConstraintBuilder.SelectSegment(circle, false);
                    SketchConstraintBuilder.AddSelectionDimension(_model, location, HelixDiameterName);
                });
        }

        /// <summary>
        /// Pins the radius line's start to the axis start, then makes its end point pierce the
        /// helix curve, so the line runs from the axis to where the helix meets the sketch.
        /// </summary>
        public void SetHelixStartRelations(SketchSegment radius, SketchPoint axisStart, Edge helixCurve)
        {
            SetDimensions(
                "THREADDIM-014",
                "helix start",
                delegate
                {
                    SketchConstraintBuilder.AddCoincidentRelation(
                        _model,
                        SketchConstraintBuilder.GetSegmentPoint(radius, true),
                        axisStart);
                    _model.ClearSelection2(true);
                    SketchConstraintBuilder.SelectPoint(
                        SketchConstraintBuilder.GetSegmentPoint(radius, false),
                        false);
                    // The end point selected above stays selected, and the helix edge is added to
                    // it for the pierce relation.
                    AddSelectionRelation(helixCurve as Entity, PierceRelation);
                });
        }

        /// <summary>
        /// Throws InvalidOperationException (THREADDIM-017) when the segment is not a SketchArc or
        /// has no centre point. SetDimensions catches and logs it.
        /// </summary>
        private static SketchPoint GetCircleCenter(SketchSegment circle)
        {
            SketchArc arc = circle as SketchArc;
            SketchPoint center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (center != null)
            {
                return center;
            }

            throw new InvalidOperationException("[THREADDIM-017] The helix circle has no center point.");
        }

        /// <summary>
        /// Makes contour sides 0 and 2 perpendicular to the axis and sides 1 and 3 parallel to it.
        /// The axis start lies on side 0 and the axis end on side 2, so the cut spans the thread
        /// length. The contour must have at least four sides in this order.
        /// </summary>
        public void SetBlankCutDimensions(SketchSegment axis, ThreadSketchContour contour, bool isInternal)
        {
            SetDimensions(
                "THREADDIM-002",
                "blank preparation",
                delegate
                {
                    AddPair(contour[0], axis, PerpendicularRelation);
                    AddPair(contour[2], axis, PerpendicularRelation);
                    AddPair(contour[1], axis, ParallelRelation);
                    AddPair(contour[3], axis, ParallelRelation);
                    SketchConstraintBuilder.AddPointOnSegmentRelation(_model, GetThreadStart(axis), contour[0]);
                    SketchConstraintBuilder.AddPointOnSegmentRelation(_model, GetThreadEnd(axis), contour[2]);
                    SetBlankCutDiameters(axis, contour, isInternal);
                });
        }

        private void SetBlankCutDiameters(SketchSegment axis, ThreadSketchContour contour, bool isInternal)
        {
            int preparedSide = ThreadBlankCutContour.GetPreparedSideIndex(isInternal);
            // The clearance side is the other parallel side. A prepared index of 3 gives clearance
            // 1; any other prepared index, for example 1, gives clearance 3.
            int clearanceSide = preparedSide == 3 ? 1 : 3;
            SketchConstraintBuilder.AddAxisDiameterDimension(
                _model, contour[preparedSide], axis, contour.GetMiddleLocation(preparedSide), "PreparedDiameter");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                _model, contour[clearanceSide], axis, contour.GetMiddleLocation(clearanceSide), "ClearanceDiameter");
        }

        /// <summary>
        /// Constrains a six-sided undercut contour. Sides 2 and 5 are parallel to the axis and side
        /// 4 is perpendicular to it. Sides 1 and 3 are held by tangency. The thread surface point
        /// lies on side 0 and the axis end on side 4, and diameters and lengths are added last.
        /// </summary>
        public void SetUndercutDimensions(
            SketchSegment axis,
            ThreadSketchContour contour,
            ThreadUndercutContour undercut,
            SketchPoint surfacePoint)
        {
            SetDimensions(
                "THREADDIM-003",
                "thread undercut",
                delegate
                {
                    AddPair(contour[5], axis, ParallelRelation);
                    AddPair(contour[2], axis, ParallelRelation);
                    AddPair(contour[4], axis, PerpendicularRelation);
                    SetUndercutFilletRelations(contour);
                    SketchConstraintBuilder.AddPointOnSegmentRelation(_model, surfacePoint, contour[0]);
                    SketchConstraintBuilder.AddPointOnSegmentRelation(_model, GetThreadEnd(axis), contour[4]);
                    SetUndercutDiameters(axis, contour, undercut, surfacePoint);
                    SetUndercutLengths(axis, contour, undercut, surfacePoint);
                });
        }

        /// <summary>
        /// Sides 1 and 3 are each made tangent to their neighbours and given an equal relation to
        /// each other. The UndercutRadius dimension later added on side 3 therefore also governs
        /// side 1.
        /// </summary>
        private void SetUndercutFilletRelations(ThreadSketchContour contour)
        {
            SketchSegment flank = contour[1];
            SketchSegment outer = contour[3];
            AddPair(flank, contour[0], "sgTANGENT");
            AddPair(flank, contour[2], "sgTANGENT");
            AddPair(outer, contour[2], "sgTANGENT");
            AddPair(outer, contour[4], "sgTANGENT");
            AddPair(flank, outer, "sgSAMELENGTH");
        }

        /// <summary>
        /// Measures each diameter against the axis. ThreadDiameter goes on the surface point, with
        /// its text at the undercut's surface point position.
        /// </summary>
        private void SetUndercutDiameters(
            SketchSegment axis,
            ThreadSketchContour contour,
            ThreadUndercutContour undercut,
            SketchPoint surfacePoint)
        {
            SketchConstraintBuilder.AddAxisDiameterDimension(
                _model, contour[2], axis, contour.GetMiddleLocation(2), "UndercutDiameter");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                _model, contour[5], axis, contour.GetMiddleLocation(5), "ClearanceDiameter");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                _model, surfacePoint, axis, contour.GetLocation(undercut.SurfacePoint), "ThreadDiameter");
        }

        private void SetUndercutLengths(
            SketchSegment axis,
            ThreadSketchContour contour,
            ThreadUndercutContour undercut,
            SketchPoint surfacePoint)
        {
            ThreadContourSegment flank = contour.Contour[2];
            // Places the angle text halfway in depth between the flank start and the undercut axis
            // depth. For example, a flank start depth of 0.5 and an AxisDepth of 1.5 give 1.0.
            double angleDepth = (flank.Start.Depth + undercut.AxisDepth) / 2;
            // The angle is measured between side 0 and the axis line.
            SelectPair(contour[0], axis);
            SketchConstraintBuilder.AddSelectionDimension(
                _model,
                contour.GetLocation(new ThreadProfilePoint(flank.Start.AlongAxis, angleDepth)),
                "UndercutAngle");
            SketchConstraintBuilder.AddRadialDimension(
                _model, contour[3], contour.GetMiddleLocation(3), "UndercutRadius");
            // The width runs from the thread surface point to side 4, with its text at the middle
            // of side 5.
            SelectPointAndSegment(surfacePoint, contour[4]);
            SketchConstraintBuilder.AddSelectionDimension(
                _model, contour.GetMiddleLocation(5), UndercutWidthName);
        }

        /// <summary>
        /// Start and end cuts differ only in which axis endpoint the trim face is tied to: the
        /// start here, the end in SetEndCutDimensions.
        /// </summary>
        public void SetStartCutDimensions(SketchSegment axis, ThreadSketchContour contour)
        {
            SetTrimDimensions("THREADDIM-008", "thread start cut", axis, contour, GetThreadStart);
        }

        public void SetEndCutDimensions(SketchSegment axis, ThreadSketchContour contour)
        {
            SetTrimDimensions("THREADDIM-015", "thread end cut", axis, contour, GetThreadEnd);
        }

        /// <summary>
        /// Finds the first radial side that passes through the origin and uses it as the trim face,
        /// then constrains every side relative to it. GetIndex throws THREADDIM-009 when no such
        /// side exists.
        /// </summary>
        private void SetTrimDimensions(
            string errorCode,
            string sketchName,
            SketchSegment axis,
            ThreadSketchContour contour,
            Func<SketchSegment, SketchPoint> getEdgePoint)
        {
            SetDimensions(
                errorCode,
                sketchName,
                delegate
                {
                    SketchPoint edgePoint = getEdgePoint(axis);
                    int faceIndex = GetIndex(contour, ThreadContourShape.IsRadialLineThroughOrigin);
                    for (int index = 0; index < contour.Contour.Count; index++)
                    {
                        SetTrimSide(axis, contour, index, faceIndex, edgePoint);
                    }
                });
        }

        /// <summary>
        /// Handles three kinds of side. Axial lines are made parallel to the axis and get a
        /// diameter. Radial lines go to SetTrimFace. Every other line is treated as a chamfer and
        /// gets an angle against the face side plus the diameter of its start point.
        /// </summary>
        private void SetTrimSide(
            SketchSegment axis,
            ThreadSketchContour contour,
            int index,
            int faceIndex,
            SketchPoint edgePoint)
        {
            ThreadContourSegment line = contour.Contour[index];
            if (ThreadContourShape.IsAxialLine(line))
            {
                AddPair(contour[index], axis, ParallelRelation);
                // The depth sign picks the name. For example, Depth 0.3 gives ClearanceDiameter,
                // while 0 or −0.3 gives TrimDiameter.
                string diameterName = line.Start.Depth > 0 ? "ClearanceDiameter" : "TrimDiameter";
                SketchConstraintBuilder.AddAxisDiameterDimension(
                    _model, contour[index], axis, contour.GetMiddleLocation(index), diameterName);
                return;
            }

            if (ThreadContourShape.IsRadialLine(line))
            {
                SetTrimFace(axis, contour, index, index == faceIndex, edgePoint);
                return;
            }

            SelectPair(contour[index], contour[faceIndex]);
            SketchConstraintBuilder.AddSelectionDimension(
                _model, contour.GetLocation(ThreadContourShape.GetAngleTextPoint(line)), "ChamferAngle");
            SketchPoint start = SketchConstraintBuilder.GetSegmentPoint(contour[index], true);
            SketchConstraintBuilder.AddAxisDiameterDimension(
                _model, start, axis, contour.GetLocation(line.Start), "ChamferDiameter");
        }

        /// <summary>
        /// Every radial side is made perpendicular to the axis. The face side is placed through the
        /// axis endpoint, and any other radial side is held by a TrimLength dimension from that
        /// point.
        /// </summary>
        private void SetTrimFace(
            SketchSegment axis,
            ThreadSketchContour contour,
            int index,
            bool isFace,
            SketchPoint edgePoint)
        {
            AddPair(contour[index], axis, PerpendicularRelation);
            if (isFace)
            {
                SketchConstraintBuilder.AddPointOnSegmentRelation(_model, edgePoint, contour[index]);
                return;
            }

            SelectPointAndSegment(edgePoint, contour[index]);
            SketchConstraintBuilder.AddSelectionDimension(
                _model, contour.GetMiddleLocation(index), "TrimLength");
        }

        private void SetDimensions(string errorCode, string sketchName, Action setDimensions)
        {
            SketchManager sketchManager = _model.SketchManager;
            // Both settings are read before they are changed, so the finally block can put back
            // the user's own values.
            bool previousInputDialog = _application.GetUserPreferenceToggle(InputDialogPreference);
            bool previousAddToDatabase = sketchManager.AddToDB;
            _application.SetUserPreferenceToggle(InputDialogPreference, false);
            sketchManager.AddToDB = false;
            try
            {
                setDimensions();
                // Runs only if the delegate finished. After a caught failure, only the error code
                // warning is logged and the status check is skipped.
                WarnIfUnderDefined(sketchManager.ActiveSketch, sketchName);
            }
            catch (Exception exception) when (IsSketchFailure(exception))
            {
                AddInDiagnosticsLog.WriteWarning(
                    errorCode,
                    "The " + sketchName + " sketch was left without some dimensions: " + exception.Message);
            }
            finally
            {
                // Clears any leftover selection and restores both settings even when the delegate
                // threw.
                _model.ClearSelection2(true);
                sketchManager.AddToDB = previousAddToDatabase;
                _application.SetUserPreferenceToggle(InputDialogPreference, previousInputDialog);
            }
        }

        private static void WarnIfUnderDefined(Sketch sketch, string sketchName)
        {
            // A missing sketch is reported as status 0 rather than throwing.
            int status = sketch == null ? 0 : sketch.GetConstrainedStatus();
            if (status == FullyConstrained)
            {
                return;
            }

            AddInDiagnosticsLog.WriteWarning(
                "THREADDIM-004",
                "The " + sketchName + " sketch is not fully defined, status " + status + ".");
        }

        /// <summary>
        /// Selects the source segment and uses SketchUseEdge3 to convert it into the active sketch.
        /// The new segment is taken to be the last one that GetSketchSegments returns. It throws
        /// THREADDIM-005 when the conversion reports false.
        /// </summary>
        private SketchSegment ConvertSegment(SketchSegment source)
        {
            // The active sketch is read before the conversion so that its segment list can be read
            // afterwards.
            Sketch activeSketch = _model.SketchManager.ActiveSketch;
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(source, false);
            if (!_model.SketchManager.SketchUseEdge3(false, false))
            {
                throw new InvalidOperationException(
                    "[THREADDIM-005] SOLIDWORKS did not convert a reference line of the thread.");
            }

            dynamic sketchSegments = activeSketch.GetSketchSegments();
            object[] allSegments = (object[])sketchSegments;
            return (SketchSegment)allSegments[allSegments.Length - 1];
        }

        /// <summary>
        /// Works like ConvertSegment but for a point, taking the last entry of GetSketchPoints2 as
        /// the copy. It throws THREADDIM-006 when the conversion fails.
        /// </summary>
        private SketchPoint ConvertPoint(SketchPoint source)
        {
            Sketch activeSketch = _model.SketchManager.ActiveSketch;
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(source, false);
            if (!_model.SketchManager.SketchUseEdge3(false, false))
            {
                throw new InvalidOperationException(
                    "[THREADDIM-006] SOLIDWORKS did not convert a reference point of the thread.");
            }

            dynamic sketchPoints = activeSketch.GetSketchPoints2();
            object[] allPoints = (object[])sketchPoints;
            return (SketchPoint)allPoints[allPoints.Length - 1];
        }

        /// <summary>
        /// The axis runs from its first point (thread start) to its second (thread end). The
        /// lead-in and cut methods rely on this direction.
        /// </summary>
        private static SketchPoint GetThreadStart(SketchSegment axis)
        {
            return SketchConstraintBuilder.GetSegmentPoint(axis, true);
        }

        private static SketchPoint GetThreadEnd(SketchSegment axis)
        {
            return SketchConstraintBuilder.GetSegmentPoint(axis, false);
        }

        /// <summary>
        /// Returns the first index whose segment matches. With several matches the others are
        /// ignored.
        /// </summary>
        private static int GetIndex(ThreadSketchContour contour, Func<ThreadContourSegment, bool> isMatch)
        {
            for (int index = 0; index < contour.Contour.Count; index++)
            {
                if (isMatch(contour.Contour[index]))
                {
                    return index;
                }
            }

            throw new InvalidOperationException("[THREADDIM-009] The sketch contour has no side to measure from.");
        }

        private void AddPair(SketchSegment first, SketchSegment second, string relation)
        {
            SketchConstraintBuilder.AddSegmentPairRelation(_model, first, second, relation);
        }

        /// <summary>
        /// The first selection replaces any existing one and the second is added to it, so a
        /// dimension between the two can follow.
        /// </summary>
        private void SelectPair(SketchSegment first, SketchSegment second)
        {
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(first, false);
            SketchConstraintBuilder.SelectSegment(second, true);
        }

        private void SelectPointAndSegment(SketchPoint point, SketchSegment segment)
        {
            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(point, false);
            SketchConstraintBuilder.SelectSegment(segment, true);
        }

        /// <summary>
        /// The failures treated as recoverable sketch problems: SOLIDWORKS COM errors, explicit
        /// InvalidOperationException throws in this class, and failed casts of returned objects.
        /// </summary>
        private static bool IsSketchFailure(Exception exception)
        {
            return exception is InvalidOperationException
                || exception is COMException
                || exception is InvalidCastException;
        }

        /// <summary>
        /// Converts the helper's start point and radius line into the profile sketch, then
        /// constrains the profile in order. First the surface line goes onto the flanks and into
        /// position. Then each straight side is handled, and arcs come last so their tangencies can
        /// use sides that are already constrained.
        /// </summary>
        public void SetProfileDimensions(
            ThreadHelperSketch startSketch,
            ThreadSketchContour contour,
            ThreadSketchContour surface,
            bool isCut)
        {
            SetDimensions(
                "THREADDIM-007",
                "thread profile",
                delegate
                {
                    SketchPoint start = ConvertPoint(startSketch.Point);
                    SketchSegment radius = ConvertSegment(startSketch.Line);
                    radius.ConstructionGeometry = true;
                    SetSurfaceOnFlanks(contour, surface);
                    SetSurfacePosition(start, radius, surface, isCut);
                    for (int index = 0; index < contour.Contour.Count; index++)
                    {
                        SetProfileLine(radius, contour, surface, index, isCut);
                    }

                    SetProfileArcs(contour, surface, isCut);
                });
        }

        private void SetSurfacePosition(
            SketchPoint start,
            SketchSegment radius,
            ThreadSketchContour surface,
            bool isCut)
        {
            ThreadContourSegment surfaceLine = surface.Contour[0];
            // Negative half of the surface line's axial length, used as the depth for the text
            // positions. For example, a line from −1 to 1 gives −1; the width text sits at depth
            // −1 and the offset text at −0.5.
            double surfaceRadius = -SurfaceTextOffset * (surfaceLine.End.AlongAxis - surfaceLine.Start.AlongAxis);
            AddPair(surface[0], radius, PerpendicularRelation);
            SelectPointAndSegment(start, surface[0]);
            // A surface line centred on the origin is tied at its midpoint to the start point and
            // needs no offset. Otherwise the start point only lies on the line, and ProfileOffset
            // fixes the distance to the line's start.
            if (ThreadContourShape.IsCenteredOnOrigin(surfaceLine))
            {
                _model.SketchAddConstraints(MidpointRelation);
            }
            else
            {
                _model.SketchAddConstraints("sgCOINCIDENT");
                _model.ClearSelection2(true);
                SketchConstraintBuilder.SelectPoint(start, false);
                SketchPoint surfaceStart = SketchConstraintBuilder.GetSegmentPoint(surface[0], true);
                SketchConstraintBuilder.SelectPoint(surfaceStart, true);
                SketchConstraintBuilder.AddSelectionDimension(
                    _model,
                    surface.GetLocation(new ThreadProfilePoint(
                        surfaceLine.Start.AlongAxis / 2,
                        surfaceRadius / 2)),
                    "ProfileOffset");
            }

            _model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(surface[0], false);
            SketchConstraintBuilder.AddSelectionDimension(
                _model,
                surface.GetLocation(new ThreadProfilePoint(
                    ThreadContourShape.GetMiddle(surfaceLine).AlongAxis,
                    surfaceRadius)),
                isCut ? "GrooveWidth" : "ToothBaseWidth");
        }

        /// <summary>
        /// For each side that crosses the surface, attaches the nearer end of the surface line to
        /// that side. For example, with a surface line from −1 to 1, a crossing at −0.9 uses the
        /// start point (0.1 away versus 1.9). A tie uses the end because the comparison is strict.
        /// </summary>
        private void SetSurfaceOnFlanks(ThreadSketchContour contour, ThreadSketchContour surface)
        {
            ThreadContourSegment surfaceLine = surface.Contour[0];
            for (int index = 0; index < contour.Contour.Count; index++)
            {
                if (!ThreadContourShape.IsCrossingSurface(contour.Contour[index]))
                {
                    continue;
                }

                double crossingZone = ThreadContourShape.GetSurfacePoint(contour.Contour[index]).Value;
                bool useStart = Math.Abs(crossingZone - surfaceLine.Start.AlongAxis)
                    < Math.Abs(crossingZone - surfaceLine.End.AlongAxis);
                SketchPoint endpoint = SketchConstraintBuilder.GetSegmentPoint(surface[0], useStart);
                SketchConstraintBuilder.AddPointOnSegmentRelation(_model, endpoint, contour[index]);
            }
        }

        /// <summary>
        /// Arcs are skipped here and handled in SetProfileArcs. Axial lines are made perpendicular
        /// to the radius and dimensioned to the surface line. Radial lines are made parallel to the
        /// radius, and any other line gets a flank angle against the radius.
        /// </summary>
        private void SetProfileLine(
            SketchSegment radius,
            ThreadSketchContour contour,
            ThreadSketchContour surface,
            int index,
            bool isCut)
        {
            ThreadContourSegment line = contour.Contour[index];
            if (line.IsArc)
            {
                return;
            }

            if (ThreadContourShape.IsAxialLine(line))
            {
                AddPair(contour[index], radius, PerpendicularRelation);
                SelectPair(contour[index], surface[0]);
                double depth = line.Start.Depth;
                // Positive start depth gives ThreadDepth, while zero or negative depth gives
                // Overshoot. The text sits at half that depth.
                string name = depth > 0 ? "ThreadDepth" : "Overshoot";
                SketchConstraintBuilder.AddSelectionDimension(
                    _model,
                    contour.GetLocation(new ThreadProfilePoint(
                        ThreadContourShape.GetMiddle(line).AlongAxis,
                        depth / 2)),
                    name);
                return;
            }

            if (ThreadContourShape.IsRadialLine(line))
            {
                AddPair(contour[index], radius, ParallelRelation);
                return;
            }

            SelectPair(contour[index], radius);
            SketchConstraintBuilder.AddSelectionDimension(
                _model,
                contour.GetLocation(ThreadContourShape.GetAngleTextPoint(line)),
                GetFlankAngleName(line, isCut));
        }

        /// <summary>
        /// The name depends on the flank's side of the origin and on isCut. For a middle below 0, a
        /// non-cut gives TrailFlankAngle and a cut gives LeadFlankAngle; for a middle at or above
        /// 0, the names swap.
        /// </summary>
        private static string GetFlankAngleName(ThreadContourSegment line, bool isCut)
        {
            bool onEntryFlank = ThreadContourShape.GetMiddle(line).AlongAxis < 0;
            return onEntryFlank != isCut ? "TrailFlankAngle" : "LeadFlankAngle";
        }

        /// <summary>
        /// Every arc gets its tangencies. The first arc touching the surface is dimensioned, and
        /// later surface arcs are made equal to it instead. Each arc off the surface gets its own
        /// radius dimension.
        /// </summary>
        private void SetProfileArcs(ThreadSketchContour contour, ThreadSketchContour surface, bool isCut)
        {
            int surfaceRadiusIndex = -1;
            for (int index = 0; index < contour.Contour.Count; index++)
            {
                if (!contour.Contour[index].IsArc)
                {
                    continue;
                }

                SetArcTangency(contour, surface, index);
                bool onSurface = ThreadContourShape.IsTouchingSurface(contour.Contour[index]);
                if (onSurface && surfaceRadiusIndex >= 0)
                {
                    AddPair(contour[index], contour[surfaceRadiusIndex], "sgSAMELENGTH");
                    continue;
                }

                if (onSurface)
                {
                    surfaceRadiusIndex = index;
                }

                // For example, without a cut a surface arc is named RootRadius and an off-surface
                // arc CrestRadius; with a cut the names swap.
                string name = onSurface == isCut ? "CrestRadius" : "RootRadius";
                SketchConstraintBuilder.AddRadialDimension(_model, contour[index], contour.GetMiddleLocation(index), name);
            }
        }

        private void SetArcTangency(ThreadSketchContour contour, ThreadSketchContour surface, int index)
        {
            int lineCount = contour.Contour.Count;
            ThreadContourSegment arc = contour.Contour[index];
            // Neighbours wrap around the closed contour. With five sides, arc 0 checks sides 4 and
            // 1, and arc 4 checks sides 3 and 0.
            AddTangencyIfSmooth(contour, index, contour, (index + lineCount - 1) % lineCount, arc.Start);
            AddTangencyIfSmooth(contour, index, contour, (index + 1) % lineCount, arc.End);
            // An arc endpoint on the surface is also checked for tangency against the surface
            // line.
            if (ThreadContourShape.IsOnSurface(arc.Start))
            {
                AddTangencyIfSmooth(contour, index, surface, 0, arc.Start);
            }

            if (ThreadContourShape.IsOnSurface(arc.End))
            {
                AddTangencyIfSmooth(contour, index, surface, 0, arc.End);
            }
        }

        private void AddTangencyIfSmooth(
            ThreadSketchContour contour,
            int arcIndex,
            ThreadSketchContour neighbours,
            int neighbourIndex,
            ThreadProfilePoint point)
        {
            // Tangency is added only when the stored geometry is already tangent at point, so a
            // sharp corner is never forced smooth.
            if (!ThreadContourShape.IsTangent(contour.Contour[arcIndex], neighbours.Contour[neighbourIndex], point))
            {
                return;
            }

            AddPair(contour[arcIndex], neighbours[neighbourIndex], "sgTANGENT");
        }
    }
}
