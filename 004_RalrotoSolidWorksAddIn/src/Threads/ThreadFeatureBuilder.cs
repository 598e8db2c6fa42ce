/*
 * Builds a complete thread in the open SOLIDWORKS part and records it as one undo step. Build
 * first refuses to run while a sketch is open or the request is invalid. It then creates, in
 * order, a cosmetic thread, an optional edge chamfer, an axis sketch, a helix, a profile plane,
 * the swept thread and optional revolve cuts. Every created feature goes into a ThreadFeatureSet,
 * which later drives equations, hiding, foldering and configurations. Sketches are opened by
 * OpenSketch and closed by CloseSketch, which reads back the newest feature in the tree. Most
 * feature calls act on the current selection, so each clears and rebuilds it first.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using Ralroto.SolidWorksAddIn.Threads;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Drives the SOLIDWORKS feature tree to create a complete thread.
    /// </summary>
    internal sealed class ThreadFeatureBuilder
    {
        /// <summary>
        /// Passed to InsertHelix as the helix definition mode; it is followed by plan.Height and
        /// plan.Pitch as the two defining values.
        /// </summary>
        private const int HeightAndPitch = 2;
        /// <summary>
        /// Passed to InsertFeatureTreeFolder2 so that the new folder takes in the features selected
        /// just before the call.
        /// </summary>
        private const int ContainingFolder = 2;
        /// <summary>
        /// Chamfer type passed to InsertFeatureChamfer, together with one distance (ChamferSize)
        /// and one angle (ChamferAngle).
        /// </summary>
        private const int AngleAndDistanceChamfer = 1;
        /// <summary>
        /// Used for both end conditions of CreateRevolveCut, so the extent comes from FullTurnAngle
        /// alone.
        /// </summary>
        private const int BlindRevolve = 0;
        /// <summary>
        /// Axis index passed to GetSketchDirection to read the in-plane y direction of the helix
        /// circle sketch.
        /// </summary>
        private const int SketchYAxis = 1;
        /// <summary>
        /// Axis index passed to GetSketchDirection to read the normal of the helix circle sketch,
        /// which InsertHelixFeature compares with the thread direction.
        /// </summary>
        private const int SketchNormalAxis = 2;
        /// <summary>
        /// Selection mark given to the profile sketch in CreateSweep; the sweep uses the mark to
        /// tell the profile apart from the path.
        /// </summary>
        private const int ProfileMark = 1;
        /// <summary>
        /// Selection mark given to the helix in CreateSweep so that the sweep takes it as the path.
        /// </summary>
        private const int PathMark = 4;
        /// <summary>
        /// Upper bound for the numbering loop in SetFeatureName: the base name plus suffixes (2) to
        /// (20).
        /// </summary>
        private const int MaximumNameAttempts = 20;
        /// <summary>
        /// ChamferSize is in millimetres and the SOLIDWORKS API takes metres, so a size of 1.5
        /// becomes 0.0015.
        /// </summary>
        private const double MillimetresPerMetre = 1000d;
        /// <summary>
        /// 45 degrees in radians, the chamfer angle used by SetEdgeChamfer.
        /// </summary>
        private const double ChamferAngle = Math.PI / 4d;
        /// <summary>
        /// 360 degrees in radians, so every revolve cut goes all the way round the axis.
        /// </summary>
        private const double FullTurnAngle = 2d * Math.PI;

        /// <summary>
        /// Distance of the diameter text from the axis, in thread radii.
        /// </summary>
        private const double DiameterTextDistance = 1.3;

        /// <summary>
        /// Name shown for the single undo entry that groups every feature made by Build.
        /// </summary>
        private const string UndoObjectName = "RALROTO Thread";
        /// <summary>
        /// Compared with GetTypeName2 of the newest feature to confirm that InsertHelix really
        /// produced a helix.
        /// </summary>
        private const string HelixFeatureTypeName = "Helix";
        /// <summary>
        /// Joined with the thread designation to name the feature tree folder.
        /// </summary>
        private const string FolderNamePrefix = "Thread ";

        /// <summary>
        /// The part that receives every feature; the helper writers below are bound to this same
        /// model.
        /// </summary>
        private readonly ModelDoc2 _model;
        private readonly ThreadSketchWriter _sketchWriter;
        private readonly ThreadReferenceWriter _referenceWriter;
        private readonly ThreadSketchDimensioner _dimensioner;
        private readonly ThreadEquationWriter _equationWriter;

        /// <summary>
        /// Only wires up the helpers and does no work on the model yet; the point transformer takes
        /// the application, while the other helpers take the model.
        /// </summary>
        public ThreadFeatureBuilder(SldWorks application, ModelDoc2 model)
        {
            _model = model;
            _sketchWriter = new ThreadSketchWriter(new ThreadPointTransformer(application));
            _referenceWriter = new ThreadReferenceWriter(model);
            _dimensioner = new ThreadSketchDimensioner(application, model);
            _equationWriter = new ThreadEquationWriter(model);
        }

        /// <summary>
        /// Creates the helical sweep and its profile.
        /// </summary>
        public bool Build(
            ThreadStartGeometry start,
            ThreadParameters parameters,
            out string error)
        {
            // Both checks run before undo recording starts, so a refused request returns without
            // opening an undo record.
            if (!IsSketchEnvironmentReady(out error))
            {
                return false;
            }

            if (!IsBuildRequestValid(start, parameters, out error))
            {
                return false;
            }

            // Every feature created below lands in one undo entry. The finally block closes that
            // entry whether BuildFeatures returns true, returns false or throws, for example
            // through the InvalidOperationException raised by OpenSketch. Any exception still
            // propagates to the caller.
            _model.Extension.StartRecordingUndoObject();
            try
            {
                return BuildFeatures(start, parameters, out error);
            }
            finally
            {
                _model.Extension.FinishRecordingUndoObject2(
                    UndoObjectName,
                    false);
            }
        }

        /// <summary>
        /// Checks for null inputs before calling IsValid, so IsValid always has an instance to run
        /// on. A failed check yields a message of the form "[THREADBUILD-021] Invalid thread
        /// parameters: &lt;validation error&gt;."
        /// </summary>
        private static bool IsBuildRequestValid(
            ThreadStartGeometry start, ThreadParameters parameters, out string error)
        {
            error = null;
            if (start == null || parameters == null)
            {
                error = GetStepError("THREADBUILD-020", "Thread start and parameters are required.");
                return false;
            }

            if (parameters.IsValid(out ThreadValidationError validationError))
            {
                return true;
            }

            error = GetStepError("THREADBUILD-021",
                "Invalid thread parameters: " + validationError + ".");
            return false;
        }

        private bool BuildFeatures(
            ThreadStartGeometry start, ThreadParameters parameters, out string error)
        {
            // The plan and the feature set are shared by every later step: the plan supplies the
            // geometry and the set collects each created feature.
            ThreadBuildPlan plan = new ThreadBuildPlan(start, parameters);
            ThreadFeatureSet features = new ThreadFeatureSet();
            // The anchors are read from the selected edge before SetEdgeChamfer inserts a chamfer
            // on that same edge.
            ThreadAxisAnchors anchors = GetAxisAnchors(start, plan);
            // The cosmetic thread result is added without a check; Add receives whatever
            // CosmeticThreadWriter.Create returns.
            SetCosmeticThread(start, parameters, features);
            if (!SetEdgeChamfer(start, parameters, features, out error))
            {
                return false;
            }

            // Each step below reports failure through a null or false result with error set.
            // BuildFeatures then returns at once, and no feature created so far is removed here.
            ThreadHelperSketch axisSketch = CreateAxisSketch(plan, anchors, features, out error);
            if (axisSketch == null)
            {
                return false;
            }

            HelixResult helix = CreateHelix(plan, axisSketch, features, out error);
            if (helix == null)
            {
                return false;
            }

            // Runs before CreateProfilePlane reads the helix start, so that start point comes from
            // the helix after any hand correction.
            SetHandedness(helix.Feature, plan);
            SketchReferences references = CreateProfilePlane(plan, helix, axisSketch, features, out error);
            if (references == null)
            {
                return false;
            }

            // A start cut is computed from the parameters and the edge. An end cut depends on the
            // anchors, so it is never made when no edge was selected.
            if (!SetThreadBody(plan, references, features, HasStartCut(start, parameters), HasEndCut(plan, anchors), out error))
            {
                return false;
            }

            // Finishing steps run only after every solid exists: equations, hiding the helpers,
            // the folder, the configurations, then a rebuild. The final ClearSelection2 drops the
            // selection that SetFolder and HideHelpers leave behind.
            _equationWriter.SetLengthEquations(features, plan);
            HideHelpers(features);
            SetFolder(features, parameters.Designation);
            ThreadConfigurationWriter.SetThreadRepresentations(_model, features);
            _model.EditRebuild3();
            _model.ClearSelection2(true);
            error = null;
            return true;
        }

        /// <summary>
        /// The reference writer hands the callback the lead-in and line it drew, and the callback
        /// ties them to the stock anchors. The feature is recorded both as a sketch, to be hidden
        /// and foldered, and as AxisSketch.
        /// </summary>
        private ThreadHelperSketch CreateAxisSketch(
            ThreadBuildPlan plan, ThreadAxisAnchors anchors, ThreadFeatureSet features, out string error)
        {
            ThreadHelperSketch axis = _referenceWriter.CreateAxisSketch(plan,
                (leadIn, line) => _dimensioner.SetAxisDimensions(leadIn, line, anchors));
            if (!axis.IsComplete())
            {
                error = GetStepError("THREADBUILD-013",
                    "The reference sketch of the thread axis was not created.");
                return null;
            }
            SetFeatureName(axis.Feature, "Thread axis");
            features.Add(features.Sketches, axis.Feature);
            features.AxisSketch = axis.Feature;
            error = null;
            return axis;
        }

        /// <summary>
        /// Collects the analytic faces and flat end face that can anchor the thread axis to the stock.
        /// </summary>
        private static ThreadAxisAnchors GetAxisAnchors(
            ThreadStartGeometry start, ThreadBuildPlan plan)
        {
            if (!start.HasEdge)
            {
                return new ThreadAxisAnchors(null, null, null, false);
            }

            Face2 endFace = GetEndFace(start, plan);
            return new ThreadAxisAnchors(
                ThreadFaceGeometry.GetSafeFace(ThreadFaceGeometry.GetCylindricalFace(start.Edge)),
                ThreadFaceGeometry.GetPlanarFace(start.Edge),
                endFace,
                ThreadFaceGeometry.IsOpenEnd(endFace, plan.GetThreadEndCenter(), start.Radius, plan.Parameters.IsInternal));
        }

        /// <summary>
        /// Looks for an end face only for full-length threads; for other lengths it returns null
        /// without a warning.
        /// </summary>
        private static Face2 GetEndFace(ThreadStartGeometry start, ThreadBuildPlan plan)
        {
            if (!plan.Parameters.IsFullLength)
            {
                return null;
            }

            Face2 endFace = ThreadFaceGeometry.GetEndFace(start.Edge, plan.GetThreadEndCenter());
            if (endFace != null)
            {
                return endFace;
            }

            // A missing end face is logged but does not stop the build; null is passed on to the
            // anchors and to IsOpenEnd.
            AddInDiagnosticsLog.WriteWarning(
                "THREADBUILD-024",
                "The flat end face of the cylinder was not found, so the thread length stays a plain dimension.");
            return null;
        }

        /// <summary>
        /// Prepares the stock and builds the swept thread. Returns false on a SOLIDWORKS failure.
        /// </summary>
        private bool SetThreadBody(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features,
            bool hasStartCut, bool hasEndCut, out string error)
        {
            if (!SetBlankCut(plan, references, features, out error))
            {
                return false;
            }

            if (!SetProfileAndSweep(plan, references, features, out error))
            {
                return false;
            }

            if (!SetUndercut(plan, references, features, out error))
            {
                return false;
            }

            if (!SetEndCut(plan, references, features, hasEndCut, out error))
            {
                return false;
            }

            return SetStartCut(plan, references, features, hasStartCut, out error);
        }

        private SketchReferences CreateProfilePlane(
            ThreadBuildPlan plan, HelixResult helix, ThreadHelperSketch axisSketch,
            ThreadFeatureSet features, out string error)
        {
            // Uses the start point read from the helix curve when available, otherwise the
            // calculated one (see GetHelixStart).
            Vector3 helixStart = GetHelixStart(helix, plan);
            ThreadHelperSketch startSketch = CreateHelixStartSketch(plan, helix, helixStart, axisSketch);
            // The start sketch is recorded even when plane creation then fails.
            features.Add(features.Sketches, startSketch.Feature);

            // The plane is built from the axis sketch and the start line, so it contains the axis
            // and passes through the helix start.
            Feature plane = _referenceWriter.CreateProfilePlane(axisSketch, startSketch);
            if (plane == null)
            {
                error = GetStepError("THREADBUILD-010",
                    "SOLIDWORKS did not create the axial reference plane of the thread profile.");
                return null;
            }

            features.Add(features.ReferenceGeometry, plane);
            error = null;
            return new SketchReferences(plane, helixStart, axisSketch, startSketch);
        }

        /// <summary>
        /// Draws the line that joins the thread axis to the helix start point. The axial
        /// reference plane of the profile is derived from this line.
        /// </summary>
        private ThreadHelperSketch CreateHelixStartSketch(
            ThreadBuildPlan plan, HelixResult helix, Vector3 helixStart, ThreadHelperSketch axisSketch)
        {
            SketchManager manager = OpenSketch(helix.Plane);
            SketchSegment startLine = _sketchWriter.WriteLine(
                manager, manager.ActiveSketch, plan.StartCenter, helixStart);
            _dimensioner.SetHelixStartRelations(
                startLine, axisSketch.Point, ThreadHelixReader.GetSegment(helix.Feature));
            Feature feature = CloseSketch(manager);
            SketchPoint point = startLine is SketchLine line ? line.GetEndPoint2() as SketchPoint : null;
            return new ThreadHelperSketch(feature, startLine, point, null);
        }

        private bool SetProfileAndSweep(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features, out string error)
        {
            // Uses features.Helix, set by CreateHelix, as the sweep path.
            Feature profileSketch = CreateProfileSketch(plan, references, features);
            if (profileSketch == null)
            {
                error = GetStepError("THREADBUILD-006", "The thread profile sketch was not created.");
                return false;
            }

            Feature sweep = CreateSweep(profileSketch, features.Helix, plan.Parameters.IsCut);
            if (sweep == null)
            {
                error = GetStepError("THREADBUILD-007",
                    "SOLIDWORKS rejected the swept thread feature. Check that the profile fits the selected blank diameter.");
                return false;
            }

            features.Add(features.Solids, sweep);
            features.ThreadSweep = sweep;
            error = null;
            return true;
        }

        /// <summary>
        /// Adds the cosmetic thread annotation.
        /// </summary>
        private void SetCosmeticThread(
            ThreadStartGeometry start, ThreadParameters parameters, ThreadFeatureSet features)
        {
            features.Add(features.Annotations, CosmeticThreadWriter.Create(_model, start, parameters));
        }

        /// <summary>
        /// Subtracts the thread allowance from the stock when a blank cut is requested.
        /// </summary>
        private bool SetBlankCut(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features, out string error)
        {
            // Returns true without touching the model when no blank cut is asked for; that is a
            // valid outcome, not a failure.
            error = null;
            if (!plan.Parameters.HasBlankCut)
            {
                return true;
            }

            Feature sketch = CreateBlankCutSketch(plan, references, features);
            if (sketch == null)
            {
                error = GetStepError("THREADBUILD-018",
                    "The thread blank preparation sketch was not created.");
                return false;
            }

            Feature cut = CreateRevolveCut(sketch);
            if (cut == null)
            {
                error = GetStepError("THREADBUILD-019",
                    "SOLIDWORKS did not prepare the cylinder for the thread allowance.");
                return false;
            }

            SetFeatureName(cut, "Thread blank preparation");
            features.Add(features.Solids, cut);
            return true;
        }

        private Feature CreateBlankCutSketch(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features)
        {
            // The frame sits at the start-cut origin and always treats material as lying outward,
            // whatever the thread type.
            ThreadProfileFrame frame = new ThreadProfileFrame(
                plan.GetStartCutOrigin(references.HelixStart),
                plan.Direction,
                plan.GetRadialDirection(references.HelixStart),
                isMaterialOutward: true);
            SketchManager manager = OpenSketch(references.Plane);
            Sketch sketch = manager.ActiveSketch;
            List<ThreadContourSegment> contour = ThreadBlankCutContour.Create(plan.Parameters);
            ThreadSketchContour profile = new ThreadSketchContour(
                _sketchWriter.WriteContour(manager, sketch, contour, frame), contour, frame);
            // Blank-cut dimensions are applied only when the helper axis converts; the fallback
            // centre line gets none.
            SetDimensionedAxis(manager, sketch, plan, references.AxisSketch,
                axis => _dimensioner.SetBlankCutDimensions(axis, profile, plan.Parameters.IsInternal));
            Feature feature = CloseSketch(manager);
            features.Add(features.Sketches, feature);
            return feature;
        }

        /// <summary>
        /// Converts the helper axis into the sketch, or draws a full-length centre line when it
        /// cannot be converted.
        /// </summary>
        private void SetDimensionedAxis(
            SketchManager manager, Sketch sketch, ThreadBuildPlan plan,
            ThreadHelperSketch axisSketch, Action<SketchSegment> setDimensions)
        {
            manager.AddToDB = false;
            SketchSegment axis = _dimensioner.ConvertAxis(axisSketch);
            if (axis != null)
            {
                setDimensions(axis);
                return;
            }

            manager.AddToDB = true;
            _sketchWriter.WriteCenterLine(manager, sketch,
                plan.GetThreadStartCenter(), plan.GetThreadEndCenter());
        }

        private bool SetUndercut(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features, out string error)
        {
            // Returns true at once when no undercut is requested.
            error = null;
            if (!plan.Parameters.HasUndercut)
            {
                return true;
            }

            Feature sketch = CreateUndercutSketch(plan, references, features);
            if (sketch == null)
            {
                error = GetStepError("THREADBUILD-022",
                    "The thread undercut sketch was not created.");
                return false;
            }

            Feature cut = CreateRevolveCut(sketch);
            if (cut == null)
            {
                error = GetStepError("THREADBUILD-023",
                    "SOLIDWORKS did not cut the thread undercut. Check that it fits the blank.");
                return false;
            }

            SetFeatureName(cut, "Thread undercut DIN 76");
            features.Add(features.Solids, cut);
            return true;
        }

        /// <summary>
        /// Draws the undercut profile and its surface point.
        /// </summary>
        private Feature CreateUndercutSketch(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features)
        {
            // The frame origin is the surface start at the helix start, and the material side
            // follows IsInternal rather than IsMaterialOutward.
            ThreadUndercutContour undercut = ThreadUndercutContour.Create(plan.Parameters);
            ThreadProfileFrame frame = new ThreadProfileFrame(
                plan.GetSurfaceStart(references.HelixStart),
                plan.Direction,
                plan.GetRadialDirection(references.HelixStart),
                plan.Parameters.IsInternal);
            SketchManager manager = OpenSketch(references.Plane);
            Sketch sketch = manager.ActiveSketch;
            ThreadSketchContour profile = new ThreadSketchContour(
                _sketchWriter.WriteContour(manager, sketch, undercut.Segments, frame),
                undercut.Segments,
                frame);
            // The surface point goes in with the same frame as the contour, so the undercut
            // dimensions can measure from it.
            SketchPoint surfacePoint = _sketchWriter.WritePoint(manager, sketch, undercut.SurfacePoint, frame);
            SetDimensionedAxis(manager, sketch, plan, references.AxisSketch,
                axis => _dimensioner.SetUndercutDimensions(
                    axis, profile, undercut, surfacePoint));
            Feature feature = CloseSketch(manager);
            features.Add(features.Sketches, feature);
            // The undercut sketch is also kept on its own in the feature set, besides the general
            // sketch list.
            features.UndercutSketch = feature;
            return feature;
        }

        /// <summary>
        /// Chamfers the selected edge before sweeping the thread.
        /// Does nothing when no edge chamfer is requested or no edge is selected.
        /// </summary>
        private bool SetEdgeChamfer(
            ThreadStartGeometry start, ThreadParameters parameters, ThreadFeatureSet features, out string error)
        {
            // Succeeds without change unless a chamfer is requested and an edge exists;
            // HasStartCut covers the chamfer when there is no edge.
            error = null;
            if (!HasEdgeChamfer(start, parameters))
            {
                return true;
            }

            Entity edge = start.Edge as Entity;
            _model.ClearSelection2(true);
            // Fails when the edge is not an Entity, cannot be selected, or the chamfer comes back
            // null; all three give THREADBUILD-008.
            if (edge != null && edge.Select2(false, 0))
            {
                Feature chamfer = _model.FeatureManager.InsertFeatureChamfer(
                    0, AngleAndDistanceChamfer,
                    parameters.ChamferSize / MillimetresPerMetre, ChamferAngle,
                    0d, 0d, 0d, 0d);
                if (chamfer != null)
                {
                    features.Add(features.Solids, chamfer);
                    return true;
                }
            }

            error = GetStepError("THREADBUILD-008",
                "SOLIDWORKS did not create the chamfer on the selected edge. The chamfer may be larger than the neighbouring faces allow.");
            return false;
        }

        private static bool HasEdgeChamfer(ThreadStartGeometry start, ThreadParameters parameters)
        {
            return parameters.HasEdgeChamfer && start.HasEdge;
        }

        /// <summary>
        /// The &amp;&amp; binds before ||, so a start cut is made when one is requested, or when a
        /// chamfer is requested but there is no edge to chamfer directly.
        /// </summary>
        private static bool HasStartCut(ThreadStartGeometry start, ThreadParameters parameters)
        {
            return parameters.HasStartCut || !start.HasEdge && parameters.HasChamfer;
        }

        /// <summary>
        /// Inserts the helix on the thread axis. The handedness is verified afterwards
        /// (see <see cref="SetHandedness"/>).
        /// </summary>
        private HelixResult CreateHelix(
            ThreadBuildPlan plan, ThreadHelperSketch axisSketch, ThreadFeatureSet features, out string error)
        {
            Feature plane = _referenceWriter.CreateHelixPlane(axisSketch);
            if (plane == null)
            {
                error = GetStepError("THREADBUILD-003",
                    "SOLIDWORKS did not create the reference plane of the helix.");
                return null;
            }

            features.Add(features.ReferenceGeometry, plane);
            Feature circle = CreateCircleSketch(plane, plan, axisSketch, out Vector3 normal, out Vector3 yAxis);
            if (circle == null)
            {
                error = GetStepError("THREADBUILD-004", "The circle sketch of the helix was not created.");
                return null;
            }

            features.Add(features.Sketches, circle);
            Feature helix = InsertHelixFeature(circle, plan, normal);
            if (helix == null)
            {
                error = GetStepError("THREADBUILD-005",
                    "SOLIDWORKS did not build the helix from the circle sketch. The pitch may be too small for the selected diameter.");
                return null;
            }

            error = null;
            features.Add(features.ReferenceGeometry, helix);
            features.Helix = helix;
            return new HelixResult(helix, plane, GetAnalyticStart(plan, yAxis));
        }

        /// <summary>
        /// Reverses the helix when the sketch normal points away from the thread direction
        /// (see <see cref="ThreadBuildPlan.Direction"/>).
        /// </summary>
        private Feature InsertHelixFeature(Feature circleSketch, ThreadBuildPlan plan, Vector3 normal)
        {
            bool reverseDirection = Vector3.GetDotProduct(normal, plan.Direction) < 0d;
            _model.ClearSelection2(true);
            circleSketch.Select2(false, 0);
            // The result is not taken from this call; the helix is found afterwards as the newest
            // feature in the tree.
            _model.InsertHelix(
                reverseDirection,
                plan.Parameters.IsLeftHand,
                false,
                false,
                HeightAndPitch,
                plan.Height,
                plan.Pitch,
                0d,
                0d,
                0d);
            Feature helix = GetHelixFeature();
            if (helix != null)
            {
                SetFeatureName(helix, "Thread helix");
            }
            return helix;
        }

        /// <summary>
        /// Reads the last feature in the tree and accepts it only if its type is Helix. A failed
        /// insert that leaves an older feature last therefore yields null rather than a wrong
        /// feature.
        /// </summary>
        private Feature GetHelixFeature()
        {
            if (!(_model.FeatureByPositionReverse(0) is Feature helix))
            {
                return null;
            }

            return helix.GetTypeName2() == HelixFeatureTypeName ? helix : null;
        }

        private Feature CreateCircleSketch(
            Feature plane, ThreadBuildPlan plan, ThreadHelperSketch axisSketch,
            out Vector3 normal, out Vector3 yAxis)
        {
            SketchManager manager = OpenSketch(plane);
            Sketch sketch = manager.ActiveSketch;
            // The normal and y axis are read before drawing, and both are handed back to the
            // caller through the out parameters.
            normal = _sketchWriter.GetSketchDirection(sketch, SketchNormalAxis);
            yAxis = _sketchWriter.GetSketchDirection(sketch, SketchYAxis);
            SketchSegment circle = _sketchWriter.WriteCircle(
                manager, sketch, plan.StartCenter, plan.Radius);
            // Places the diameter text on the side opposite the y axis, at 1.3 radii from the
            // centre; with a radius of 0.005 it sits 0.0065 from the start centre.
            Vector3 textLocation = Vector3.GetSum(
                plan.StartCenter,
                Vector3.GetScaled(yAxis, -plan.Radius * DiameterTextDistance));
            _dimensioner.SetHelixCircleDimensions(
                circle, axisSketch.Point, new[] { textLocation.X, textLocation.Y, textLocation.Z });
            return CloseSketch(manager);
        }

        /// <summary>
        /// The fallback start point, StartCenter + yAxis × Radius; with the centre at the origin,
        /// yAxis (0,1,0) and radius 0.004, it is (0,0.004,0).
        /// </summary>
        private static Vector3 GetAnalyticStart(ThreadBuildPlan plan, Vector3 yAxis)
        {
            return Vector3.GetSum(plan.StartCenter, Vector3.GetScaled(yAxis, plan.Radius));
        }

        private Vector3 GetHelixStart(HelixResult helix, ThreadBuildPlan plan)
        {
            Vector3? startPoint = ThreadHelixReader.GetStartPoint(helix.Feature, plan.Direction);
            if (startPoint != null)
            {
                return startPoint.Value;
            }

            // Falling back to the calculated point is logged but is not a failure.
            AddInDiagnosticsLog.WriteWarning("THREADBUILD-001",
                "The helix curve was not read, so the profile is placed at the calculated start point.");
            return helix.AnalyticStart;
        }

        /// <summary>
        /// A null result means the hand could not be read, and the helix is left as created. When
        /// wantsLeftHand differs from isRightHanded the hand already matches: left wanted with a
        /// left helix, or right wanted with a right one. Only when they are equal, for example left
        /// wanted but a right helix found, is the hand flipped. A failed flip is logged and the
        /// build continues.
        /// </summary>
        private void SetHandedness(Feature helix, ThreadBuildPlan plan)
        {
            bool? isRightHanded = ThreadHelixReader.GetIsRightHanded(
                helix, plan.StartCenter, plan.Direction);
            if (isRightHanded == null)
            {
                return;
            }

            bool wantsLeftHand = plan.Parameters.IsLeftHand;
            if (wantsLeftHand != isRightHanded.Value)
            {
                return;
            }

            if (ThreadHelixReader.SetOppositeHand(helix, _model))
            {
                return;
            }

            AddInDiagnosticsLog.WriteWarning("THREADBUILD-002",
                "The helix hand was not corrected, so the thread keeps the hand SOLIDWORKS created.");
        }

        private Feature CreateProfileSketch(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features)
        {
            // The profile is framed at the helix start, so the swept section begins exactly on the
            // path. The material side comes from the parameters.
            ThreadProfileFrame frame = new ThreadProfileFrame(
                references.HelixStart,
                plan.Direction,
                plan.GetRadialDirection(references.HelixStart),
                isMaterialOutward: plan.Parameters.IsMaterialOutward());
            SketchManager manager = OpenSketch(references.Plane);
            Sketch sketch = manager.ActiveSketch;
            List<ThreadContourSegment> contour = plan.Parameters.CreateSweptContour();
            ThreadSketchContour profile = new ThreadSketchContour(
                _sketchWriter.WriteContour(manager, sketch, contour, frame), contour, frame);
            ThreadSketchContour surface = WriteProfileSurface(manager, sketch, profile);
            // Dimensions tie the profile to the start line sketch and to the surface reference
            // line, depending on whether the thread is cut or added.
            _dimensioner.SetProfileDimensions(
                references.StartSketch, profile, surface, plan.Parameters.IsCut);
            Feature feature = CloseSketch(manager);
            features.Add(features.Sketches, feature);
            return feature;
        }

        /// <summary>
        /// Writes one extra line built from the profile contour. It turns the first written segment
        /// into construction geometry when it exists, so the line can carry dimensions without
        /// joining the swept region.
        /// </summary>
        private ThreadSketchContour WriteProfileSurface(
            SketchManager manager, Sketch sketch, ThreadSketchContour contour)
        {
            List<ThreadContourSegment> surface = new List<ThreadContourSegment>
            {
                ThreadContourShape.CreateSurfaceLine(contour.Contour)
            };
            List<SketchSegment> segments = _sketchWriter.WriteContour(
                manager, sketch, surface, contour.Frame);
            if (segments[0] != null)
            {
                segments[0].ConstructionGeometry = true;
            }

            return new ThreadSketchContour(segments, surface, contour.Frame);
        }

        /// <summary>
        /// Sweeps the profile along the helix: profile as sketch, helix as path. Cuts or adds
        /// material depending on the thread type.
        /// </summary>
        private Feature CreateSweep(Feature profileSketch, Feature helix, bool isCut)
        {
            _model.ClearSelection2(true);
            profileSketch.Select2(false, ProfileMark);
            helix.Select2(true, PathMark);

            FeatureManager manager = _model.FeatureManager;
            if (isCut)
            {
                return manager.InsertCutSwept5(false, false, 0, false, false, 0, 0, false,
                    0d, 0d, 0, 0, false, true, 0d, true, false, false,
                    false, false, 0d, 0);
            }

            return manager.InsertProtrusionSwept4(false, false, 0, false, false, 0, 0, false,
                0d, 0d, 0, 0, true, false, true, 0d, true, false, 0d, 0);
        }

        /// <summary>
        /// Fails by throwing rather than returning false; the exception leaves Build after the undo
        /// record is closed. It checks again that no sketch is open, selects the plane, opens a
        /// sketch and verifies it is active. AddToDB is then set so that entities are written
        /// directly, without snapping or inference.
        /// </summary>
        private SketchManager OpenSketch(Feature plane)
        {
            if (!IsSketchEnvironmentReady(out string sketchError))
            {
                throw new InvalidOperationException(sketchError);
            }

            SketchManager manager = _model.SketchManager;
            _model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException(GetStepError("THREADBUILD-016",
                    "SOLIDWORKS could not select the reference plane for the thread sketch."));
            }

            manager.InsertSketch(true);
            if (manager.ActiveSketch == null)
            {
                throw new InvalidOperationException(GetStepError("THREADBUILD-017",
                    "SOLIDWORKS did not open a sketch on the selected reference plane."));
            }

            manager.AddToDB = true;
            return manager;
        }

        /// <summary>
        /// Fails when there is no sketch manager or when a sketch is already active; Build and
        /// OpenSketch both rely on it.
        /// </summary>
        private bool IsSketchEnvironmentReady(out string error)
        {
            error = null;
            SketchManager manager = _model.SketchManager;
            if (manager == null)
            {
                error = GetStepError("THREADBUILD-014",
                    "SOLIDWORKS did not provide the sketch manager.");
                return false;
            }

            if (manager.ActiveSketch != null)
            {
                error = GetStepError("THREADBUILD-015",
                    "Finish editing the current sketch before creating a thread.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// InsertSketch(true) closes the active sketch. The newest feature is returned as the
        /// sketch without checking its type.
        /// </summary>
        private Feature CloseSketch(SketchManager sketchManager)
        {
            sketchManager.AddToDB = false;
            sketchManager.InsertSketch(true);
            return _model.FeatureByPositionReverse(0) as Feature;
        }

        /// <summary>
        /// Logs the warning and returns the same text with its code prefixed, for example
        /// "[THREADBUILD-006] The thread profile sketch was not created."
        /// </summary>
        private static string GetStepError(string errorCode, string message)
        {
            AddInDiagnosticsLog.WriteWarning(errorCode, message);
            return "[" + errorCode + "] " + message;
        }

        /// <summary>
        /// Each group is selected as a whole and hidden in one call; a group with no non-null
        /// feature is skipped.
        /// </summary>
        private void HideHelpers(ThreadFeatureSet features)
        {
            if (SelectFeatures(features.ReferenceGeometry))
            {
                _model.BlankRefGeom();
            }

            if (SelectFeatures(features.Sketches))
            {
                _model.BlankSketch();
            }
        }

        /// <summary>
        /// When nothing can be selected no folder is made; a failed folder insert is logged but
        /// does not fail the build.
        /// </summary>
        private void SetFolder(ThreadFeatureSet features, string designation)
        {
            if (!SelectFeatures(features.GetFoldableFeatures()))
            {
                return;
            }

            Feature folder = _model.FeatureManager.InsertFeatureTreeFolder2(ContainingFolder);
            if (folder == null)
            {
                AddInDiagnosticsLog.WriteWarning("THREADBUILD-009",
                    "The thread features were not moved into a folder.");
                return;
            }

            SetFolderName(folder, designation);
        }

        private static void SetFolderName(Feature folder, string designation)
        {
            SetFeatureName(folder, FolderNamePrefix + designation);
        }

        /// <remarks>
        /// A requested feature name that is already used is not applied, so the name is read back
        /// and numbered until it is accepted.
        /// </remarks>
        private static void SetFeatureName(Feature feature, string baseName)
        {
            for (int attempt = 1; attempt <= MaximumNameAttempts; attempt++)
            {
                string candidate = attempt == 1
                    ? baseName
                    : baseName + " (" + attempt.ToString() + ")";
                feature.Name = candidate;
                if (feature.Name == candidate)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The first non-null feature replaces the selection and later ones are appended. The
        /// result is true only if at least one feature was selected, and null entries are skipped.
        /// </summary>
        private bool SelectFeatures(List<Feature> features)
        {
            _model.ClearSelection2(true);
            bool append = false;
            foreach (Feature feature in features)
            {
                if (feature == null)
                {
                    continue;
                }

                feature.Select2(append, 0);
                append = true;
            }

            return append;
        }

        /// <summary>
        /// Revolves the start trim and chamfer away from the thread start.
        /// </summary>
        private bool SetStartCut(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features,
            bool hasStartCut, out string error)
        {
            // Returns true at once when HasStartCut found no start cut to make.
            error = null;
            if (!hasStartCut)
            {
                return true;
            }

            Feature sketch = CreateTrimSketch(plan, references, features,
                plan.GetStartCutOrigin(references.HelixStart),
                ThreadStartCutContour.Create(plan.Parameters),
                _dimensioner.SetStartCutDimensions);
            if (sketch == null)
            {
                error = GetStepError("THREADBUILD-011",
                    "The sketch of the thread start cut was not created.");
                return false;
            }

            // The cut is added to Solids before it is renamed, unlike the blank cut, which is
            // renamed first; the result is the same.
            Feature cut = CreateRevolveCut(sketch);
            if (cut == null)
            {
                error = GetStepError("THREADBUILD-012",
                    "SOLIDWORKS did not revolve the thread start cut. The chamfer may be larger than the blank allows.");
                return false;
            }

            features.Add(features.Solids, cut);
            SetFeatureName(cut, "Thread start trim and chamfer");
            return true;
        }

        /// <summary>
        /// Revolves the end trim away when the thread ends at an open end.
        /// </summary>
        private bool SetEndCut(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features,
            bool hasEndCut, out string error)
        {
            // Returns true at once when HasEndCut ruled out an end trim.
            error = null;
            if (!hasEndCut)
            {
                return true;
            }

            Feature sketch = CreateTrimSketch(plan, references, features,
                plan.GetEndCutOrigin(references.HelixStart),
                ThreadEndCutContour.Create(plan.Parameters),
                _dimensioner.SetEndCutDimensions);
            if (sketch == null)
            {
                error = GetStepError("THREADBUILD-025",
                    "The sketch of the thread end trim was not created.");
                return false;
            }

            Feature cut = CreateRevolveCut(sketch);
            if (cut == null)
            {
                error = GetStepError("THREADBUILD-026",
                    "SOLIDWORKS did not revolve the thread end trim.");
                return false;
            }

            features.Add(features.Solids, cut);
            SetFeatureName(cut, "Thread end trim");
            return true;
        }

        /// <summary>
        /// An end trim is made only for threads that add material, have no undercut, and end at an
        /// open end; without a selected edge IsEndOpen is false.
        /// </summary>
        private static bool HasEndCut(ThreadBuildPlan plan, ThreadAxisAnchors anchors)
        {
            return !plan.Parameters.IsCut &&
                !plan.Parameters.HasUndercut &&
                anchors.IsEndOpen;
        }

        /// <summary>
        /// Shared by the start and end trims; only the origin, contour and dimension callback
        /// differ. Both trims take their material side from IsStartCutOutward.
        /// </summary>
        private Feature CreateTrimSketch(
            ThreadBuildPlan plan, SketchReferences references, ThreadFeatureSet features,
            Vector3 origin, List<ThreadContourSegment> contour,
            Action<SketchSegment, ThreadSketchContour> setDimensions)
        {
            ThreadProfileFrame frame = new ThreadProfileFrame(
                origin,
                plan.Direction,
                plan.GetRadialDirection(references.HelixStart),
                isMaterialOutward: plan.Parameters.IsStartCutOutward());
            SketchManager manager = OpenSketch(references.Plane);
            Sketch sketch = manager.ActiveSketch;
            ThreadSketchContour profile = new ThreadSketchContour(
                _sketchWriter.WriteContour(manager, sketch, contour, frame), contour, frame);
            SetDimensionedAxis(manager, sketch, plan, references.AxisSketch,
                axis => setDimensions(axis, profile));
            Feature feature = CloseSketch(manager);
            features.Add(features.Sketches, feature);
            return feature;
        }

        /// <summary>
        /// Revolves the selected sketch a full 360 degrees as a cut, with blind end conditions on
        /// both sides. It returns null when SOLIDWORKS rejects the revolve, and callers turn that
        /// into a step error.
        /// </summary>
        private Feature CreateRevolveCut(Feature sketch)
        {
            _model.ClearSelection2(true);
            sketch.Select2(false, 0);
            return _model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                true,
                false,
                false,
                BlindRevolve,
                BlindRevolve,
                FullTurnAngle,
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
        }

        /// <summary>
        /// Carries the helix and the plane its circle was sketched on, which CreateHelixStartSketch
        /// reuses. It also carries the calculated start point, used when the helix curve cannot be
        /// read.
        /// </summary>
        private sealed class HelixResult
        {
            public HelixResult(Feature feature, Feature plane, Vector3 analyticStart)
            {
                Feature = feature;
                Plane = plane;
                AnalyticStart = analyticStart;
            }

            public Feature Feature { get; }
            public Feature Plane { get; }
            public Vector3 AnalyticStart { get; }
        }

        /// <summary>
        /// Bundles what every later sketch needs: the profile plane it opens on, the helix start
        /// that sets the frames, and the two helper sketches used for dimensions and axes.
        /// </summary>
        private sealed class SketchReferences
        {
            public SketchReferences(
                Feature plane, Vector3 helixStart,
                ThreadHelperSketch axisSketch, ThreadHelperSketch startSketch)
            {
                Plane = plane;
                HelixStart = helixStart;
                AxisSketch = axisSketch;
                StartSketch = startSketch;
            }

            public Feature Plane { get; }
            public Vector3 HelixStart { get; }
            public ThreadHelperSketch AxisSketch { get; }
            public ThreadHelperSketch StartSketch { get; }
        }
    }
}
