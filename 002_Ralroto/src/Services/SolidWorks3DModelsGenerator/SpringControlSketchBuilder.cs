/*
 * Builds the driving control sketch for a SolidWorks spring model and the reference geometry
 * around it: an axis where the Front and Top planes meet, a construction-only profile on the Front
 * plane, and offset planes for the segments. BuildControlSketch runs a fixed pipeline: it opens
 * the sketch, draws construction lines, adds relations, adds named dimensions and closes the
 * sketch. It then names the sketch ControlProfile and links the derived diameters and station
 * positions through equations that refer back to that name. Segment planes are offset from the
 * Right plane, and their offset is linked to the matching station dimension, so they move when the
 * sketch changes. The two instance fields cache which normal direction puts the offset at the
 * expected x. BuildControlSketch resets them, and the first CreateSegmentPlane afterwards probes
 * the direction again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class SpringControlSketchBuilder
    {
        /// <summary>
        /// Plane indices passed to ReferencePlaneSelector: 0 carries the control sketch, 0 and 1
        /// together define the axis, and 2 is the base for segment offset planes.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        private const int TopPlaneIndex = 1;
        private const int RightPlaneIndex = 2;
        /// <summary>
        /// Coordinates closer than this count as the same point; it is used both to verify a
        /// plane's position and as the search radius in GetControlPoint.
        /// </summary>
        private const double PointTolerance = 1e-6;
        /// <summary>
        /// Becomes true once the first segment plane after a BuildControlSketch has been checked;
        /// later planes skip the check and reuse isOffsetFlipped.
        /// </summary>
        private bool isOffsetDirectionKnown;
        /// <summary>
        /// True when the Right-plane offset must be created with the flip option to land at the
        /// requested positive x.
        /// </summary>
        private bool isOffsetFlipped;

        /// <summary>
        /// Creates a reference axis along the intersection of the Front and Top planes, which is
        /// the x line the control sketch's axis line lies on, and names it SpringAxis. The Top
        /// plane is appended to the selection so that both planes feed InsertAxis2.
        /// </summary>
        public Feature CreateAxis(ModelDoc2 model)
        {
            model.ClearSelection2(true);
            SelectReferencePlane(model, FrontPlaneIndex, false);
            SelectReferencePlane(model, TopPlaneIndex, true);

            if (!model.InsertAxis2(true))
            {
                throw new InvalidOperationException("[SPRINGCTRL-001] Failed to create the spring axis.");
            }

            model.ClearSelection2(true);
            // The axis is read back as the most recently added feature, so nothing may add a
            // feature between InsertAxis2 and this call.
            Feature axis = model.Extension.GetLastFeatureAdded();
            if (axis == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-002] Failed to resolve the spring axis feature.");
            }

            SpringEquationLinker.SetFeatureName(model, axis, "SpringAxis");

            return axis;
        }

        public Feature BuildControlSketch(
            SldWorks application,
            ModelDoc2 model,
            SpringGeometry geometry)
        {
            // Resets the cached offset direction so that the next CreateSegmentPlane call checks
            // it again for this model.
            isOffsetDirectionKnown = false;
            isOffsetFlipped = false;
            OpenSketchOnAxisPlane(model);
            ControlSketchGeometry sketch = CreateControlGeometry(model, geometry);
            ConstrainControlSketch(model, sketch);
            AddControlDimensions(application, model, geometry, sketch);
            // Logs any under-defined state while the sketch is still open, before it is closed
            // below.
            SketchDefinitionTools.TraceIncompleteDefinition(model, "ControlProfile");
            // InsertSketch(true) on an active sketch closes it, which makes the sketch the last
            // added feature read below.
            model.SketchManager.InsertSketch(true);
            model.ClearSelection2(true);

            Feature controlSketch = model.Extension.GetLastFeatureAdded();
            if (controlSketch == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-020] Failed to resolve the spring control sketch.");
            }

            // Naming must come before linking, because the equations written below refer to
            // dimensions through the ControlProfile feature name.
            SpringEquationLinker.SetFeatureName(model, controlSketch, "ControlProfile");
            LinkDerivedDiameters(model, geometry, sketch);
            LinkStations(model, geometry, sketch);

            return controlSketch;
        }

        /// <summary>
        /// Replaces each station position dimension with an equation. The order comes from
        /// GetStationLinkOrder, so the end stations are linked before the intermediate ones whose
        /// expressions refer to them.
        /// </summary>
        private static void LinkStations(
            ModelDoc2 model,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            int lastIndex = sketch.StationDimensions.Count - 1;
            foreach (int index in GetStationLinkOrder(lastIndex))
            {
                SpringEquationLinker.LinkDimension(
                    model,
                    SpringEquationLinker.GetDimension(sketch.StationDimensions[index]),
                    SpringFeatureNames.GetStation(index),
                    "ControlProfile",
                    GetStationExpression(geometry, index, lastIndex));
            }
        }

        /// <summary>
        /// Returns the first and last station indices first, then the rest in ascending order. For
        /// lastIndex 3 this gives 0, 3, 1, 2; for lastIndex 0 it gives just 0, with no duplicate.
        /// </summary>
        private static IList<int> GetStationLinkOrder(int lastIndex)
        {
            List<int> order = new List<int> { 0 };
            if (lastIndex > 0)
            {
                order.Add(lastIndex);
            }

            for (int index = 1; index < lastIndex; index++)
            {
                order.Add(index);
            }

            return order;
        }

        /// <summary>
        /// Builds the equation text for one station, expressed through the wire's axial size so
        /// that stations scale with it. Station 0 is the start offset as a multiple of axial size,
        /// and the last station is L0 minus the end offset. Intermediate stations sit one closed
        /// pitch from an end station. Example: StartOffset 2 and AxialSize 4 give the axial size
        /// reference followed by " * 0.5".
        /// </summary>
        private static string GetStationExpression(SpringGeometry geometry, int index, int lastIndex)
        {
            string axialSize = SpringFeatureNames.GetAxialSizeReference(geometry);
            if (index == 0)
            {
                return axialSize + GetFactor(geometry.StartOffset / geometry.AxialSize);
            }

            if (index == lastIndex)
            {
                return SpringFeatureNames.GetReference(
                    "L0",
                    "ControlProfile")
                    + " - " + axialSize
                    + GetFactor(geometry.EndOffset / geometry.AxialSize);
            }

            // Expresses the closed pitch as a multiple of axial size; ClosedPitch 5 with AxialSize
            // 4 gives " * 1.25".
            string transition = axialSize + GetFactor(
                geometry.ClosedPitch / geometry.AxialSize);
            // With a closed start end, station 1 is placed one transition after station 0. Every
            // other intermediate station, including station 1 when the start is not closed, is
            // placed one transition before the last station.
            if (SpringEndForms.IsClosed(geometry.StartEnd) && index == 1)
            {
                return SpringFeatureNames.GetStationReference(0) + " + " + transition;
            }

            return SpringFeatureNames.GetStationReference(lastIndex) + " - " + transition;
        }

        /// <summary>
        /// Formats with at most six decimals in invariant culture, so the equation always uses a
        /// dot separator; 1/3 becomes "0.333333" and 2.0 becomes "2".
        /// </summary>
        private static string GetFactor(double value)
        {
            return " * " + value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drives the outer and inner span dimensions from the mean diameter: D_e = D_m + radial
        /// size and D_i = D_m - radial size. For example, a mean diameter of 20 and a radial size
        /// of 2 give an outer span of 22 and an inner span of 18.
        /// </summary>
        private static void LinkDerivedDiameters(
            ModelDoc2 model,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            string mean = SpringFeatureNames.GetReference(
                "D_m",
                "ControlProfile");
            string radialSize = SpringFeatureNames.GetRadialSizeReference(geometry);
            SpringEquationLinker.LinkDimension(
                model,
                SpringEquationLinker.GetDimension(sketch.OuterDimension),
                "D_e",
                "ControlProfile",
                mean + " + " + radialSize);
            SpringEquationLinker.LinkDimension(
                model,
                SpringEquationLinker.GetDimension(sketch.InnerDimension),
                "D_i",
                "ControlProfile",
                mean + " - " + radialSize);
        }

        /// <summary>
        /// Draws every control sketch line inside SketchPrimitiveBuilder.BuildGeometry and records
        /// each one in a ControlSketchGeometry, so the constraint and dimension steps can address
        /// lines by role.
        /// </summary>
        private static ControlSketchGeometry CreateControlGeometry(ModelDoc2 model, SpringGeometry geometry)
        {
            ControlSketchGeometry sketch = new ControlSketchGeometry();
            SketchManager sketchManager = model.SketchManager;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                sketch.AxisLine = CreateAxisLine(sketchManager, geometry.FreeLength);
                // Each station gets a line from the axis up to the mean radius and a mirrored line
                // down to minus the mean radius; the end points of such a pair span the mean
                // diameter.
                foreach (double startX in geometry.GetStationPositions())
                {
                    sketch.Stations.Add(
                        CreateStationLine(sketchManager, startX, geometry.MeanRadius));
                    sketch.MirroredStations.Add(
                        CreateStationLine(sketchManager, startX, -geometry.MeanRadius));
                }

                CreateSectionGeometry(sketchManager, geometry, sketch);
                CreateDerivedDiameterLines(sketchManager, geometry, sketch);
                sketch.CoilCountLine = CreateCoilCountLine(sketchManager, model, geometry);
            });

            return sketch;
        }

        /// <summary>
        /// Draws a horizontal centerline from the first segment's start at mean-radius height. Its
        /// length encodes the total coil count, so the count can be carried as a sketch dimension
        /// named n_t.
        /// </summary>
        private static SketchSegment CreateCoilCountLine(
            SketchManager sketchManager,
            ModelDoc2 model,
            SpringGeometry geometry)
        {
            double startX = geometry.Segments[0].StartX;
            double length = GetCoilCountLength(model, geometry);
            SketchSegment line = sketchManager.CreateCenterLine(
                startX,
                geometry.MeanRadius,
                0.0,
                startX + length,
                geometry.MeanRadius,
                0.0);
            if (line == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-033] Failed to create the spring coil count line.");
            }

            return line;
        }

        /// <summary>
        /// Turns the coil count into a length of that many document units. If one document unit is
        /// 0.001 m, 7.5 coils give a 0.0075 m line whose dimension reads 7.5.
        /// </summary>
        private static double GetCoilCountLength(ModelDoc2 model, SpringGeometry geometry)
        {
            return geometry.TotalCoils * ProductLengthUnits.GetDocumentUnitInMeters(model);
        }

        /// <summary>
        /// Places the wire section at the first segment's start on the mean radius. Round wire gets
        /// a construction circle whose diameter is AxialSize. Other sections get two centerlines
        /// from the same point: a horizontal width line of length AxialSize and a vertical
        /// thickness line of length RadialSize.
        /// </summary>
        private static void CreateSectionGeometry(
            SketchManager sketchManager,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            double startX = geometry.Segments[0].StartX;
            double meanRadius = geometry.MeanRadius;

            if (geometry.Section == SpringSectionShape.Round)
            {
                sketch.SectionCircle = SketchPrimitiveBuilder.CreateCircle(
                    sketchManager,
                    startX,
                    meanRadius,
                    geometry.AxialSize / 2.0);
                // Marks the circle as construction so that, like the centerlines, it stays
                // reference-only geometry.
                sketch.SectionCircle.ConstructionGeometry = true;
                return;
            }

            sketch.SectionWidthLine = sketchManager.CreateCenterLine(
                startX,
                meanRadius,
                0.0,
                startX + geometry.AxialSize,
                meanRadius,
                0.0);
            sketch.SectionThicknessLine = sketchManager.CreateCenterLine(
                startX,
                meanRadius,
                0.0,
                startX,
                meanRadius + geometry.RadialSize,
                0.0);
            if (sketch.SectionWidthLine == null || sketch.SectionThicknessLine == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-025] Failed to create the wire section lines.");
            }
        }

        /// <summary>
        /// The axis line runs along x from the sketch origin to the free length. Its start is later
        /// made coincident with the origin, and every station position is measured from that start.
        /// </summary>
        private static SketchSegment CreateAxisLine(SketchManager sketchManager, double freeLength)
        {
            SketchSegment line = sketchManager.CreateCenterLine(0.0, 0.0, 0.0, freeLength, 0.0, 0.0);
            if (line == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-004] Failed to create the spring axis line.");
            }

            return line;
        }

        /// <summary>
        /// Draws a vertical centerline from the axis (y = 0) to the given signed height; it is also
        /// reused for the outer and inner diameter lines. The start point always lies on the axis,
        /// which the anchoring relations rely on.
        /// </summary>
        private static SketchSegment CreateStationLine(
            SketchManager sketchManager,
            double startX,
            double meanRadius)
        {
            SketchSegment line = sketchManager.CreateCenterLine(startX, 0.0, 0.0, startX, meanRadius, 0.0);
            if (line == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-005] Failed to create a spring segment boundary line.");
            }

            return line;
        }

        /// <summary>
        /// Adds all relations in a fixed order. The axis comes first because stations are anchored
        /// to it; the stations come next because the section, diameter and coil lines are anchored
        /// to station 0.
        /// </summary>
        private static void ConstrainControlSketch(ModelDoc2 model, ControlSketchGeometry sketch)
        {
            AddSegmentConstraint(model, sketch.AxisLine, "sgHORIZONTAL2D");
            AnchorLineStartToOrigin(model, sketch.AxisLine);
            ConstrainStations(model, sketch);
            ConstrainSectionGeometry(model, sketch);
            ConstrainDerivedDiameterLines(model, sketch);
            ConstrainCoilCountLine(model, sketch);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Keeps the coil count line horizontal and starts it at the top end of station 0, so only
        /// its length is left free for the n_t dimension.
        /// </summary>
        private static void ConstrainCoilCountLine(ModelDoc2 model, ControlSketchGeometry sketch)
        {
            AddSegmentConstraint(model, sketch.CoilCountLine, "sgHORIZONTAL2D");
            AnchorLineStartToStation(model, sketch.CoilCountLine, sketch.Stations[0]);
        }

        /// <summary>
        /// Creates four vertical lines at the first segment's start reaching plus and minus the
        /// outer and inner radii; their end points carry the D_e and D_i span dimensions.
        /// </summary>
        private static void CreateDerivedDiameterLines(
            SketchManager sketchManager,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            double startX = geometry.Segments[0].StartX;
            sketch.OuterLine = CreateStationLine(sketchManager, startX, geometry.OuterRadius);
            sketch.OuterMirrorLine = CreateStationLine(sketchManager, startX, -geometry.OuterRadius);
            sketch.InnerLine = CreateStationLine(sketchManager, startX, geometry.InnerRadius);
            sketch.InnerMirrorLine = CreateStationLine(sketchManager, startX, -geometry.InnerRadius);
        }

        /// <summary>
        /// Makes each derived diameter line vertical and ties its start to station 0's start on the
        /// axis. Each pair from GetDiameterLinePairs then gets an equal-length relation, with the
        /// second element matched to the first.
        /// </summary>
        private static void ConstrainDerivedDiameterLines(ModelDoc2 model, ControlSketchGeometry sketch)
        {
            foreach (SketchSegment line in sketch.GetDerivedDiameterLines())
            {
                AddSegmentConstraint(model, line, "sgVERTICAL2D");
                AnchorStartToStart(model, line, sketch.Stations[0]);
            }

            foreach (SketchSegment[] pair in sketch.GetDiameterLinePairs())
            {
                AddEqualLength(model, pair[1], pair[0]);
            }
        }

        /// <summary>
        /// For each index the primary station is constrained before its mirror, because the mirror
        /// is anchored to the primary's start point.
        /// </summary>
        private static void ConstrainStations(ModelDoc2 model, ControlSketchGeometry sketch)
        {
            for (int index = 0; index < sketch.Stations.Count; index++)
            {
                ConstrainStationLine(model, sketch, sketch.Stations[index], null);
                ConstrainStationLine(
                    model,
                    sketch,
                    sketch.MirroredStations[index],
                    sketch.Stations[index]);
            }
        }

        /// <summary>
        /// Makes a station line vertical and anchors its start: on the axis line when partner is
        /// null, or on the partner's start for a mirror. Every station except station 0 is then
        /// given station 0's length, so the single D_m dimension on station 0 sizes them all.
        /// </summary>
        private static void ConstrainStationLine(
            ModelDoc2 model,
            ControlSketchGeometry sketch,
            SketchSegment line,
            SketchSegment partner)
        {
            AddSegmentConstraint(model, line, "sgVERTICAL2D");
            if (partner == null)
            {
                AnchorStationToAxisLine(model, line, sketch.AxisLine);
            }
            else
            {
                AnchorStartToStart(model, line, partner);
            }

            if (line != sketch.Stations[0])
            {
                AddEqualLength(model, line, sketch.Stations[0]);
            }
        }

        /// <summary>
        /// Adds a coincident relation between the start points of two lines; the first is selected
        /// on its own and the second is appended.
        /// </summary>
        private static void AnchorStartToStart(
            ModelDoc2 model,
            SketchSegment line,
            SketchSegment partner)
        {
            model.ClearSelection2(true);
            SelectLineStartPoint(model, line);
            SelectLineStartPointAppended(model, partner);
            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// A non-null SectionCircle means round wire and skips the rectangular branch. Otherwise
        /// the width and thickness lines are oriented, and both are started at station 0's end
        /// point on the mean radius.
        /// </summary>
        private static void ConstrainSectionGeometry(
            ModelDoc2 model,
            ControlSketchGeometry sketch)
        {
            if (sketch.SectionCircle != null)
            {
                AnchorSectionCircle(model, sketch.SectionCircle, sketch.Stations[0]);
                return;
            }

            AddSegmentConstraint(model, sketch.SectionWidthLine, "sgHORIZONTAL2D");
            AddSegmentConstraint(model, sketch.SectionThicknessLine, "sgVERTICAL2D");
            AnchorLineStartToStation(model, sketch.SectionWidthLine, sketch.Stations[0]);
            AnchorLineStartToStation(model, sketch.SectionThicknessLine, sketch.Stations[0]);
        }

        /// <summary>
        /// Makes the section circle's center coincident with the end point of the given station
        /// line, which puts the wire center on the mean radius. Throws if the segment is not an arc
        /// or its center cannot be read or selected.
        /// </summary>
        private static void AnchorSectionCircle(
            ModelDoc2 model,
            SketchSegment circle,
            SketchSegment station)
        {
            SketchArc arc = circle as SketchArc;
            SketchPoint center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (center == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-026] Failed to resolve the wire section circle center.");
            }

            model.ClearSelection2(true);
            if (!center.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-027] Failed to select the wire section circle center.");
            }

            SelectLineEndPointAppended(model, station);
            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Joins the start of a line to the end point of a station line. It is used for the section
        /// lines and the coil count line, all of which start at the top of station 0.
        /// </summary>
        private static void AnchorLineStartToStation(
            ModelDoc2 model,
            SketchSegment line,
            SketchSegment station)
        {
            model.ClearSelection2(true);
            SelectLineStartPoint(model, line);
            SelectLineEndPointAppended(model, station);
            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Selects one segment on its own and applies the named relation, such as sgHORIZONTAL2D or
        /// sgVERTICAL2D. The selection is cleared before and after so no other entity takes part.
        /// </summary>
        private static void AddSegmentConstraint(
            ModelDoc2 model,
            SketchSegment segment,
            string constraintId)
        {
            model.ClearSelection2(true);
            if (!segment.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-006] Failed to select a control sketch line.");
            }

            model.SketchAddConstraints(constraintId);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Ties the axis line's start to the model origin, which fixes the whole sketch in place.
        /// </summary>
        private static void AnchorLineStartToOrigin(ModelDoc2 model, SketchSegment line)
        {
            model.ClearSelection2(true);
            SelectLineStartPoint(model, line);
            SelectOrigin(model, true);
            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Selecting a point and then a line before adding sgCOINCIDENT puts the station's start on
        /// the axis line but leaves it free to slide along it; the station position dimension then
        /// fixes its x.
        /// </summary>
        private static void AnchorStationToAxisLine(
            ModelDoc2 model,
            SketchSegment station,
            SketchSegment axisLine)
        {
            model.ClearSelection2(true);
            SelectLineStartPoint(model, station);
            if (!axisLine.Select4(true, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-007] Failed to select the spring axis line.");
            }

            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Selects the segment as a new selection and appends the reference; a failure on either
        /// selection throws.
        /// </summary>
        private static void AddEqualLength(
            ModelDoc2 model,
            SketchSegment segment,
            SketchSegment reference)
        {
            model.ClearSelection2(true);
            if (!segment.Select4(false, null) || !reference.Select4(true, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-008] Failed to select boundary lines for the equal-length relation.");
            }

            model.SketchAddConstraints("sgSAMELENGTH");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Selects a line's start point as a new selection; throws if the segment is not a
        /// SketchLine.
        /// </summary>
        private static void SelectLineStartPoint(ModelDoc2 model, SketchSegment segment)
        {
            SketchLine line = segment as SketchLine;
            SketchPoint point = line == null ? null : line.GetStartPoint2() as SketchPoint;
            if (point == null || !point.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-009] Failed to select a control sketch line start point.");
            }
        }

        private static void SelectLineEndPointAppended(ModelDoc2 model, SketchSegment segment)
        {
            SelectLineEndPoint(model, segment, true);
        }

        /// <summary>
        /// Selects a line's end point, either replacing or adding to the current selection
        /// depending on append.
        /// </summary>
        private static void SelectLineEndPoint(
            ModelDoc2 model,
            SketchSegment segment,
            bool append)
        {
            SketchLine line = segment as SketchLine;
            SketchPoint point = line == null ? null : line.GetEndPoint2() as SketchPoint;
            if (point == null || !point.Select4(append, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-028] Failed to select a control sketch line end point.");
            }
        }

        /// <summary>
        /// Creates an offset plane from the Right plane at startX and names it after the segment
        /// index. Its single offset dimension is linked to that segment's station dimension, so the
        /// plane follows the station when the equations change. The station references point into
        /// ControlProfile, so BuildControlSketch must run first.
        /// </summary>
        public Feature CreateSegmentPlane(
            ModelDoc2 model,
            double startX,
            int segmentIndex)
        {
            Feature plane = CreateOffsetPlaneInCorrectDirection(model, startX);

            SpringEquationLinker.SetFeatureName(
                model,
                plane,
                SpringFeatureNames.GetPlane(segmentIndex));
            SpringEquationLinker.LinkDimension(
                model,
                SpringEquationLinker.GetOnlyDimension(plane),
                "Offset",
                SpringFeatureNames.GetPlane(segmentIndex),
                SpringFeatureNames.GetStationReference(segmentIndex));

            return plane;
        }

        /// <summary>
        /// On the first call after BuildControlSketch, inserts the plane unflipped and checks where
        /// it landed. If it is not at startX, the plane is deleted, the flip is recorded and the
        /// plane is recreated flipped, throwing if that also misses. Later calls trust the cached
        /// flag. Example: startX 0.01 with the unflipped plane found at -0.01 sets isOffsetFlipped,
        /// and the retry must land at 0.01.
        /// </summary>
        private Feature CreateOffsetPlaneInCorrectDirection(ModelDoc2 model, double startX)
        {
            Feature plane = InsertOffsetPlane(model, startX, isOffsetFlipped);
            if (isOffsetDirectionKnown)
            {
                return plane;
            }

            // Marked as known before the check, so later calls skip the check whichever branch
            // follows.
            isOffsetDirectionKnown = true;
            if (IsPlaneAt(plane, startX))
            {
                return plane;
            }

            isOffsetFlipped = true;
            DeleteFeature(model, plane);
            plane = InsertOffsetPlane(model, startX, true);
            if (!IsPlaneAt(plane, startX))
            {
                throw new InvalidOperationException("[SPRINGCTRL-024] Segment plane was created on the wrong side of the origin.");
            }

            return plane;
        }

        /// <summary>
        /// Inserts a distance-type reference plane offset from the Right plane, adding the flip
        /// option when asked. The returned object only confirms success; the Feature itself is read
        /// back as the last added feature.
        /// </summary>
        private static Feature InsertOffsetPlane(
            ModelDoc2 model,
            double distance,
            bool isFlipped)
        {
            const int useDistance = 8;
            const int flippedNormal = 256;
            const int noOptions = 0;

            int options = useDistance;
            if (isFlipped)
            {
                options |= flippedNormal;
            }

            model.ClearSelection2(true);
            SelectReferencePlane(model, RightPlaneIndex, false);
            object plane = model.FeatureManager.InsertRefPlane(
                options,
                distance,
                noOptions,
                0.0,
                noOptions,
                0.0);
            model.ClearSelection2(true);

            if (plane == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-014] Failed to create a spring segment plane.");
            }

            Feature feature = model.Extension.GetLastFeatureAdded();
            if (feature == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-019] Failed to resolve the created spring segment plane.");
            }

            return feature;
        }

        /// <summary>
        /// Reads the plane's transform; in MathTransform array data, index 9 is the x component of
        /// the translation. If the transform cannot be read, the plane is treated as correctly
        /// placed.
        /// </summary>
        private static bool IsPlaneAt(Feature plane, double x)
        {
            RefPlane reference = plane.GetSpecificFeature2() as RefPlane;
            MathTransform transform = reference == null ? null : reference.Transform;
            double[] data = transform == null ? null : transform.ArrayData as double[];
            if (data == null || data.Length < 12)
            {
                return true;
            }

            return Math.Abs(data[9] - x) < PointTolerance;
        }

        /// <summary>
        /// Deletes the feature only if it can be selected; when selection fails nothing is deleted
        /// and no error is raised.
        /// </summary>
        private static void DeleteFeature(ModelDoc2 model, Feature feature)
        {
            model.ClearSelection2(true);
            if (feature.Select2(false, 0))
            {
                model.EditDelete();
            }

            model.ClearSelection2(true);
        }

        /// <summary>
        /// Selects the sketch origin point, either replacing or adding to the selection; throws if
        /// the point is not found or cannot be selected.
        /// </summary>
        public static void SelectOrigin(ModelDoc2 model, bool append)
        {
            SketchPoint origin = SketchOriginSelector.GetOriginPoint(model);

            if (origin == null || !origin.Select4(append, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-015] Failed to select the model origin.");
            }
        }

        /// <summary>
        /// Walks the sides in the order first horizontal, first vertical, second horizontal, second
        /// vertical. It joins a point of each side, taken with false, to a point of the next side,
        /// taken with true. The walk wraps from the last side back to the first, so four coincident
        /// relations are added.
        /// </summary>
        public static void ConnectRectangleCorners(ModelDoc2 model, RectangleSketch rectangle)
        {
            SketchSegment[] corners =
            {
                rectangle.HorizontalSides[0],
                rectangle.VerticalSides[0],
                rectangle.HorizontalSides[1],
                rectangle.VerticalSides[1]
            };

            for (int index = 0; index < corners.Length; index++)
            {
                SketchSegment start = corners[index];
                SketchSegment end = corners[(index + 1) % corners.Length];
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(start, false),
                    SketchConstraintBuilder.GetSegmentPoint(end, true));
            }
        }

        /// <summary>
        /// Finds the control sketch point lying within PointTolerance of (x, y); throws if the
        /// sketch or its points cannot be read, or if no point is close enough.
        /// </summary>
        public static SketchPoint GetControlPoint(Feature controlSketch, double x, double y)
        {
            Sketch sketch = controlSketch == null
                ? null
                : controlSketch.GetSpecificFeature2() as Sketch;
            object[] points = sketch == null ? null : sketch.GetSketchPoints2() as object[];
            if (points == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-021] Failed to read the control sketch points.");
            }

            SketchPoint target = GetNearestPoint(points, x, y);
            if (target == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-022] Control sketch point was not found.");
            }

            return target;
        }

        public static void SelectControlPoint(Feature controlSketch, double x, double y, bool append)
        {
            SelectPoint(GetControlPoint(controlSketch, x, y), append);
        }

        /// <summary>
        /// The search radius starts at PointTolerance, so farther points are never returned. Among
        /// the points within it the closest wins, and on an exact tie the later one in the array
        /// wins because of &lt;=.
        /// </summary>
        private static SketchPoint GetNearestPoint(object[] points, double x, double y)
        {
            SketchPoint nearest = null;
            double nearestDistance = PointTolerance;
            foreach (object point in points)
            {
                SketchPoint sketchPoint = point as SketchPoint;
                if (sketchPoint == null)
                {
                    continue;
                }

                double dx = sketchPoint.X - x;
                double dy = sketchPoint.Y - y;
                double distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance <= nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = sketchPoint;
                }
            }

            return nearest;
        }

        private static void SelectPoint(SketchPoint point, bool append)
        {
            if (!point.Select4(append, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-023] Failed to select a control sketch point.");
            }
        }

        /// <summary>
        /// Resolves a standard plane by index and selects it; throws if the plane is missing or the
        /// selection fails.
        /// </summary>
        public static void SelectReferencePlane(ModelDoc2 model, int planeIndex, bool append)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);

            if (plane == null || !plane.Select2(append, 0))
            {
                throw new InvalidOperationException("[SPRINGCTRL-016] Required reference plane was not found.");
            }
        }

        /// <summary>
        /// Opens a sketch on a standard plane chosen by index, starting from an empty selection.
        /// </summary>
        public static void OpenSketchOnPlane(ModelDoc2 model, int planeIndex)
        {
            model.ClearSelection2(true);
            SelectReferencePlane(model, planeIndex, false);
            OpenSketch(model);
        }

        /// <summary>
        /// Opens a sketch on a given plane feature, such as a segment plane from
        /// CreateSegmentPlane.
        /// </summary>
        public static void OpenSketchOnPlane(ModelDoc2 model, Feature plane)
        {
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException("[SPRINGCTRL-017] Failed to select a spring segment plane.");
            }

            OpenSketch(model);
        }

        public static void OpenSketchOnAxisPlane(ModelDoc2 model)
        {
            OpenSketchOnPlane(model, FrontPlaneIndex);
        }

        /// <summary>
        /// With a plane selected, InsertSketch(true) opens a sketch on it; a null ActiveSketch
        /// means no sketch was opened.
        /// </summary>
        private static void OpenSketch(ModelDoc2 model)
        {
            model.SketchManager.InsertSketch(true);

            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-018] Failed to open a spring sketch.");
            }
        }

        /// <summary>
        /// Adds every driving dimension inside SketchPrimitiveBuilder.AddDimensions and names each
        /// one so equations can refer to it. Text positions are multiples of OuterRadius or
        /// FreeLength, so they scale with the spring; L0, for example, sits at half the free length
        /// and 1.4 outer radii below the axis.
        /// </summary>
        private static void AddControlDimensions(
            SldWorks application,
            ModelDoc2 model,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                SpringEquationLinker.SetDimensionName(
                    AddLengthDimension(
                        model,
                        sketch.AxisLine,
                        geometry.FreeLength / 2.0,
                        -geometry.OuterRadius * 1.4),
                    "L0");
                SpringEquationLinker.SetDimensionName(
                    AddDiameterSpanDimension(
                        model,
                        geometry,
                        sketch.Stations[0],
                        sketch.MirroredStations[0],
                        0.8),
                    "D_m");
                // The outer and inner dimensions are kept on the sketch object because
                // LinkDerivedDiameters later replaces their values with equations. Factors 1.3 and
                // 0.35 place their text at different distances left of the origin from the 0.8
                // used for D_m.
                sketch.OuterDimension = AddDiameterSpanDimension(
                    model,
                    geometry,
                    sketch.OuterLine,
                    sketch.OuterMirrorLine,
                    1.3);
                sketch.InnerDimension = AddDiameterSpanDimension(
                    model,
                    geometry,
                    sketch.InnerLine,
                    sketch.InnerMirrorLine,
                    0.35);
                AddStationDimensions(model, geometry, sketch);
                AddSectionDimensions(model, geometry, sketch);
                AddCoilCountDimension(model, geometry, sketch);
            });
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Dimensions the coil count line with the text at its midpoint, half an outer radius above
        /// the mean radius, and names it n_t.
        /// </summary>
        private static void AddCoilCountDimension(
            ModelDoc2 model,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            double length = GetCoilCountLength(model, geometry);
            double startX = geometry.Segments[0].StartX;
            SpringEquationLinker.SetDimensionName(
                AddLengthDimension(
                    model,
                    sketch.CoilCountLine,
                    startX + length / 2.0,
                    geometry.MeanRadius + geometry.OuterRadius * 0.5),
                "n_t");
        }

        /// <summary>
        /// Adds one horizontal position dimension per station, names it after the station index and
        /// stores it in StationDimensions. The list order matches the station indices, which
        /// LinkStations depends on.
        /// </summary>
        private static void AddStationDimensions(
            ModelDoc2 model,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            for (int index = 0; index < sketch.Stations.Count; index++)
            {
                object dimension = AddStationPositionDimension(
                    model,
                    sketch.AxisLine,
                    sketch.Stations[index],
                    geometry,
                    index);
                SpringEquationLinker.SetDimensionName(
                    dimension,
                    SpringFeatureNames.GetStation(index));
                sketch.StationDimensions.Add(dimension);
            }
        }

        /// <summary>
        /// Places the section dimensions at 1.9 outer radii above the axis. Round wire gets d;
        /// otherwise the width and thickness lines get b and h, with text at one third and one half
        /// of the free length.
        /// </summary>
        private static void AddSectionDimensions(
            ModelDoc2 model,
            SpringGeometry geometry,
            ControlSketchGeometry sketch)
        {
            double y = geometry.OuterRadius * 1.9;
            if (sketch.SectionCircle != null)
            {
                SpringEquationLinker.SetDimensionName(
                    AddDiameterDimension(model, sketch.SectionCircle, geometry.FreeLength / 3.0, y),
                    "d");
                return;
            }

            SpringEquationLinker.SetDimensionName(
                AddLengthDimension(model, sketch.SectionWidthLine, geometry.FreeLength / 3.0, y),
                "b");
            SpringEquationLinker.SetDimensionName(
                AddLengthDimension(model, sketch.SectionThicknessLine, geometry.FreeLength / 2.0, y),
                "h");
        }

        /// <summary>
        /// Dimensions the vertical distance between the end points of an upper line and its mirror,
        /// which is a full diameter. placementFactor sets how far left of the origin the text sits,
        /// measured in outer radii.
        /// </summary>
        private static object AddDiameterSpanDimension(
            ModelDoc2 model,
            SpringGeometry geometry,
            SketchSegment upper,
            SketchSegment lower,
            double placementFactor)
        {
            model.ClearSelection2(true);
            SelectLineEndPoint(model, upper, false);
            SelectLineEndPoint(model, lower, true);
            object dimension = model.AddVerticalDimension2(
                -geometry.OuterRadius * placementFactor,
                0.0,
                0.0);
            if (dimension == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-032] Failed to add a spring diameter dimension.");
            }

            model.ClearSelection2(true);

            return dimension;
        }

        /// <summary>
        /// Dimensions the length of a single selected line, with the text placed at (x, y).
        /// </summary>
        private static object AddLengthDimension(
            ModelDoc2 model,
            SketchSegment segment,
            double x,
            double y)
        {
            model.ClearSelection2(true);
            if (!segment.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-010] Failed to select a control sketch line for dimensioning.");
            }

            object dimension = model.AddDimension2(x, y, 0.0);
            if (dimension == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-011] Failed to add a control sketch length dimension.");
            }

            model.ClearSelection2(true);
            return dimension;
        }

        private static object AddDiameterDimension(
            ModelDoc2 model,
            SketchSegment circle,
            double x,
            double y)
        {
            model.ClearSelection2(true);
            if (!circle.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-029] Failed to select the wire section circle.");
            }

            object dimension = model.AddDiameterDimension2(x, y, 0.0);
            if (dimension == null)
            {
                throw new InvalidOperationException("[SPRINGCTRL-030] Failed to add the wire diameter dimension.");
            }

            model.ClearSelection2(true);
            return dimension;
        }

        /// <summary>
        /// Measures the horizontal distance from the axis line's start, which is the origin, to the
        /// station's start. Texts are staggered by index to avoid overlap: station 0 sits at -0.25
        /// outer radii and station 2 at -0.75. The error message numbers stations from 1.
        /// </summary>
        private static object AddStationPositionDimension(
            ModelDoc2 model,
            SketchSegment axisLine,
            SketchSegment station,
            SpringGeometry geometry,
            int index)
        {
            model.ClearSelection2(true);
            SelectLineStartPoint(model, axisLine);
            SelectLineStartPointAppended(model, station);
            double y = -geometry.OuterRadius * (0.25 + 0.25 * index);
            object dimension = model.AddHorizontalDimension2(geometry.FreeLength / 2.0, y, 0.0);
            if (dimension == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGCTRL-012] Failed to add position dimension for spring station "
                    + (index + 1).ToString(CultureInfo.InvariantCulture) + ".");
            }

            model.ClearSelection2(true);

            return dimension;
        }

        /// <summary>
        /// Appending counterpart of SelectLineStartPoint, with its own error code.
        /// </summary>
        private static void SelectLineStartPointAppended(ModelDoc2 model, SketchSegment segment)
        {
            SketchLine line = segment as SketchLine;
            SketchPoint point = line == null ? null : line.GetStartPoint2() as SketchPoint;
            if (point == null || !point.Select4(true, null))
            {
                throw new InvalidOperationException("[SPRINGCTRL-013] Failed to select a boundary point for dimensioning.");
            }
        }
    }
}
