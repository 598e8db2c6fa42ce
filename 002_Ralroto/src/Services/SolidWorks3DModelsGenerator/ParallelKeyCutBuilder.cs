/*
 * Adds secondary features to a key solid in SolidWorks: counterbores over the retaining holes,
 * cosmetic threads at the jacking positions, an exit taper and a spring pin hole. The three cut
 * methods follow the same steps. Each selects a sketch target, which is the top face found by
 * geometry or the top reference plane. It then draws a profile from ParallelKeyGeometry and adds
 * relations and named dimensions inside SketchPrimitiveBuilder.AddDimensions. Finally it closes
 * the sketch, reselects it as a feature, cuts and names the result. The model's selection set is
 * shared state between steps, so helpers clear it before and after use. Failures throw
 * InvalidOperationException tagged with a KEYCUT code, except a missing hole edge, which only
 * traces a warning.
 */
using System;
using System.Diagnostics;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ParallelKeyCutBuilder
    {
        /// <summary>
        /// Index handed to ReferencePlaneSelector.GetReferencePlane to fetch the plane that the
        /// exit taper and spring pin hole sketches are drawn on.
        /// </summary>
        private const int TopPlaneIndex = 1;
        /// <summary>
        /// Mark put on the centerline's selection so FeatureRevolveCut2 takes it as the revolve
        /// axis, while the sketch itself stays selected with mark 0.
        /// </summary>
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// Name of the blind cut's depth dimension as created, renamed afterwards so it can be
        /// addressed as t3.
        /// </summary>
        private const string CutDepthDimensionName = "D1";
        /// <summary>
        /// Absolute tolerance in model units used when matching faces and edges against expected
        /// heights, radii and centers.
        /// </summary>
        private const double Tolerance = 1e-7;

        /// <summary>
        /// Draws one circle per retaining center on the top face at Height, ties each to its hole
        /// edge and makes all of them equal to the first. Only the first gets the d4 diameter
        /// dimension, then the sketch is cut blind by CounterboreDepth.
        /// </summary>
        internal static void CutCounterbores(SldWorks application, ModelDoc2 model, ParallelKeyGeometry geometry)
        {
            // Besides skipping the feature, this guard is required because the later dimension
            // step indexes circles[0].
            if (geometry.RetainingCenters.Length == 0)
            {
                return;
            }

            // The face must be selected before the sketch is opened, because InsertSketch places
            // the new sketch on the current selection.
            SelectTopFace(model, geometry.Height);
            string profile = OpenSketchOnSelection(model, "CounterboreProfile");
            SketchSegment[] circles = new SketchSegment[geometry.RetainingCenters.Length];
            for (int i = 0; i < circles.Length; i++)
            {
                // The center is given in model coordinates as (center, 0, Height) and converted
                // into the face sketch's own coordinate system, so only the first two returned
                // values are used.
                double[] point = GetSketchPoint(
                    application,
                    model,
                    geometry.RetainingCenters[i],
                    0.0,
                    geometry.Height);
                circles[i] = SketchPrimitiveBuilder.CreateCircle(
                    model.SketchManager,
                    point[0],
                    point[1],
                    geometry.CounterboreDiameter / 2.0);
                // If the hole edge cannot be found this only warns, leaving that circle positioned
                // but not related to the hole.
                AddConcentricToHoleEdge(model, circles[i], geometry, geometry.RetainingCenters[i]);
                // Equal-length relations to circle 0 let the single d4 dimension drive every
                // counterbore; with three centers, circles 1 and 2 are both tied to circle 0.
                if (i > 0)
                {
                    SketchConstraintBuilder.AddSegmentPairRelation(model, circles[i], circles[0], "sgSAMELENGTH");
                }
            }
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                AddCounterboreDiameter(model, circles[0], geometry));

            Feature sketch = CloseSketch(model, profile);
            Feature cut = CutBlind(model, sketch, geometry.CounterboreDepth);
            SketchDefinitionTools.SetFeatureName(model, cut, "CounterboreCut");
            // Renames the cut's depth from the generic D1 to t3.
            SketchDefinitionTools.SetFeatureDimensionName(cut, CutDepthDimensionName, "t3");
        }

        /// <summary>
        /// Selects only the first circle and places its diameter dimension with the text at (first
        /// center + counterbore diameter, Width, Height), away from the circle. A null result
        /// throws instead of leaving an undimensioned sketch.
        /// </summary>
        private static void AddCounterboreDiameter(
            ModelDoc2 model,
            SketchSegment circle,
            ParallelKeyGeometry geometry)
        {
            SketchConstraintBuilder.SelectSegment(circle, false);
            object dimension = model.AddDiameterDimension2(
                geometry.RetainingCenters[0] + geometry.CounterboreDiameter,
                geometry.Width,
                geometry.Height);
            if (dimension == null)
            {
                throw new InvalidOperationException("[KEYCUT-013] Failed to add the counterbore diameter d4.");
            }
            SketchConstraintBuilder.SetDimensionName(dimension, "d4");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Clears the selection first so the face is the only selected entity; throws if no
        /// matching face exists or the selection is refused.
        /// </summary>
        private static void SelectTopFace(ModelDoc2 model, double height)
        {
            Face2 face = FindTopFace(model, height);
            model.ClearSelection2(true);
            if (face == null || !((Entity)face).Select4(false, null))
            {
                throw new InvalidOperationException("[KEYCUT-001] The top face of the key was not found.");
            }
        }

        /// <summary>
        /// Scans every face of the part's solid bodies for a planar face whose normal points along
        /// +Z and whose plane lies at the given height. PlaneParams holds the normal and then a
        /// root point, so index 5 is that point's Z. For height 0.008, a face with normal (0,0,1)
        /// and root Z 0.008 matches; the first match wins and null means none.
        /// </summary>
        private static Face2 FindTopFace(ModelDoc2 model, double height)
        {
            Body2[] bodies = GetSolidBodies(model);
            for (int i = 0; i < bodies.Length; i++)
            {
                // GetFaces can return something other than an array, treated here as a body with
                // no faces.
                object[] faces = bodies[i].GetFaces() as object[] ?? new object[0];
                for (int j = 0; j < faces.Length; j++)
                {
                    Face2 face = faces[j] as Face2;
                    Surface surface = face == null ? null : face.GetSurface() as Surface;
                    if (surface == null || !surface.IsPlane())
                    {
                        continue;
                    }
                    double[] normal = face.Normal as double[];
                    double[] parameters = surface.PlaneParams as double[];
                    if (normal != null
                        && parameters != null
                        && parameters.Length >= 6
                        && Math.Abs(normal[2] - 1.0) < Tolerance
                        && Math.Abs(parameters[5] - height) < Tolerance)
                    {
                        return face;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the retaining hole's circular edge at the top face, then selects the sketch circle
        /// first and appends the edge, the two-entity selection that the concentric relation needs.
        /// </summary>
        private static void AddConcentricToHoleEdge(
            ModelDoc2 model,
            SketchSegment circle,
            ParallelKeyGeometry geometry,
            double centerX)
        {
            Edge edge = FindCircularEdge(
                model,
                geometry.RetainingHoleDiameter / 2.0,
                centerX,
                geometry.Height);
            // Clears the selection left by the edge search before building the circle and edge
            // pair.
            model.ClearSelection2(true);

            SketchConstraintBuilder.SelectSegment(circle, false);
            if (edge == null || !((Entity)edge).Select4(true, null))
            {
                // Clears the half-built selection so the next sketch step does not inherit the
                // lone circle.
                model.ClearSelection2(true);
                Trace.TraceWarning(
                    "[KEYCUT-002] The retaining hole edge on the top face was not selected, " +
                    "so the counterbore circle is not tied to its hole.");
                return;
            }
            model.SketchAddConstraints("sgCONCENTRIC");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Returns the first circular edge matching radius and center (x, 0, z) within Tolerance.
        /// CircleParams holds the center in indices 0 to 2, the axis in 3 to 5 and the radius in 6,
        /// so the center Y must be 0.
        /// </summary>
        private static Edge FindCircularEdge(ModelDoc2 model, double radius, double x, double z)
        {
            Body2[] bodies = GetSolidBodies(model);
            for (int i = 0; i < bodies.Length; i++)
            {
                object[] edges = bodies[i].GetEdges() as object[] ?? new object[0];
                for (int j = 0; j < edges.Length; j++)
                {
                    Edge edge = edges[j] as Edge;
                    Curve curve = edge == null ? null : edge.GetCurve() as Curve;
                    double[] circle = curve != null && curve.IsCircle()
                        ? curve.CircleParams as double[]
                        : null;
                    if (circle != null
                        && circle.Length >= 7
                        && Math.Abs(circle[6] - radius) < Tolerance
                        && Math.Abs(circle[0] - x) < Tolerance
                        && Math.Abs(circle[1]) < Tolerance
                        && Math.Abs(circle[2] - z) < Tolerance)
                    {
                        return edge;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one cosmetic internal thread per jacking center at (center, 0), using the key
        /// height for both height arguments. An empty JackingCenters array adds nothing, and every
        /// thread feature is given the same base name.
        /// </summary>
        internal static void AddJackingThreads(ModelDoc2 model, ParallelKeyGeometry geometry)
        {
            for (int i = 0; i < geometry.JackingCenters.Length; i++)
            {
                Feature thread = MetricThreadBuilder.AddInternalThread(
                    model,
                    geometry.ThreadDiameter,
                    geometry.ThreadPitch,
                    geometry.Height,
                    geometry.Height,
                    geometry.JackingCenters[i],
                    0.0);
                SketchDefinitionTools.SetFeatureName(model, thread, "ThreadCosmetic");
            }
        }

        /// <summary>
        /// Cuts only when HasExitTaper is set. The profile is drawn on the top plane from the
        /// geometry's points with Y flipped. The first side is held horizontal and the second
        /// vertical, and a point of the first side is pierced to a body edge. The closed sketch is
        /// cut through all in both directions.
        /// </summary>
        internal static void CutExitTaper(SldWorks application, ModelDoc2 model, ParallelKeyGeometry geometry)
        {
            if (!geometry.HasExitTaper)
            {
                return;
            }

            string profile = OpenTopPlaneSketch(model, "ExitTaperProfile");
            // Model points are converted because the top plane sketch's Y axis runs opposite to
            // the model's second coordinate.
            double[][] points = GetTopPlaneSketchPoints(geometry.GetExitTaperProfile());
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(
                model.SketchManager,
                points);
            WasherSketchBuilder.ConnectClosedContour(model, sides);
            SketchConstraintBuilder.AddSegmentRelation(model, sides[0], "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[1], "sgVERTICAL2D");
            NutSketchTools.AddBodyEdgePierce(
                application,
                model,
                SketchConstraintBuilder.GetSegmentPoint(sides[0], false));
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                AddExitTaperDimensions(model, sides, points, geometry));

            Feature sketch = CloseSketch(model, profile);
            Feature cut = CutThroughBothSides(model, sketch);
            SketchDefinitionTools.SetFeatureName(model, cut, "ExitTaperCut");
        }

        /// <summary>
        /// Dimensions side 1 as "a" with its label placed labelOffset beyond that side, at half of
        /// point 2's Y. The angle between sides 2 and 0 becomes TaperAngle, with its label placed
        /// along a 7.5 degree ray from point 0 at half TaperRun. For TaperRun 0.02 the run is 0.01,
        /// so the label sits at x0 + 0.00991 and y -0.00131.
        /// </summary>
        private static void AddExitTaperDimensions(
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points,
            ParallelKeyGeometry geometry)
        {
            double labelOffset = SketchDefinitionTools.GetLabelOffset(geometry.Length, geometry.Height);

            double a = points[1][0] + labelOffset;
            double width = points[2][1] / 2.0;
            WasherSketchBuilder.AddTopPlaneDimension(model, sides[1], null, a, width, "a");

            double angle = 7.5 * Math.PI / 180.0;
            double run = geometry.TaperRun / 2.0;
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                sides[2],
                sides[0],
                points[0][0] + run * Math.Cos(angle),
                -run * Math.Sin(angle),
                "TaperAngle");
        }

        /// <summary>
        /// Cuts only when HasSpringPinHole is set. A half profile is drawn on the top plane with
        /// its first side starting at the origin. A vertical centerline of length
        /// SpringPinHoleDiameter is added, also from the origin, and the profile is revolved about
        /// that line for a full turn.
        /// </summary>
        internal static void CutSpringPinHole(SldWorks application, ModelDoc2 model, ParallelKeyGeometry geometry)
        {
            if (!geometry.HasSpringPinHole)
            {
                return;
            }

            string profile = OpenTopPlaneSketch(model, "SpringPinHoleProfile");
            double[][] points = GetTopPlaneSketchPoints(geometry.GetSpringPinHoleProfile());
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(model.SketchManager, points);
            double axisLength = geometry.SpringPinHoleDiameter;
            // The axis is drawn inside the same open sketch so that the revolve can select it
            // along with the sketch.
            SketchSegment axis = CreateRevolveAxis(model.SketchManager, axisLength);
            WasherSketchBuilder.ConnectClosedContour(model, sides);
            SketchConstraintBuilder.AddSegmentRelation(model, sides[0], "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[1], "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[3], "sgVERTICAL2D");
            // Anchoring the start of side 0 to the origin and making the axis start coincident
            // with it puts the profile edge on the revolve axis.
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(sides[0], true));
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgVERTICAL2D");
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, true),
                SketchConstraintBuilder.GetSegmentPoint(sides[0], true));
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                AddSpringPinHoleDimensions(model, sides, axis, points, axisLength));

            Feature sketch = CloseSketch(model, profile);
            Feature cut = RevolveCut(model, sketch, axis);
            SketchDefinitionTools.SetFeatureName(model, cut, "SpringPinHoleCut");
        }

        /// <summary>
        /// Adds d6 as the diameter of side 1 about the axis, t4 as the length of side 1 and
        /// DrillPointAngle between sides 2 and 3. It also adds AxisLength on the centerline. Labels
        /// are offset by half the axis length so they do not sit on the geometry.
        /// </summary>
        private static void AddSpringPinHoleDimensions(
            ModelDoc2 model,
            SketchSegment[] sides,
            SketchSegment axis,
            double[][] points,
            double axisLength)
        {
            double width = points[1][0];
            double labelOffset = axisLength / 2.0;
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sides[1],
                axis,
                WasherSketchBuilder.GetTopPlaneLocation(
                    width / 2.0,
                    axisLength + labelOffset),
                "d6");
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                sides[1],
                null,
                width + labelOffset,
                points[2][1] / 2.0,
                "t4");
            // Point 3 is taken as the drill tip, and the angle label is placed between the
            // vertical and side 2's direction. With the tip at (0, -0.01) and point 2 at (0.003,
            // -0.008), sideAngle is about 33.7 degrees, so the label sits at about 61.8 degrees.
            // The radius is half the span from the tip to point 2, using width for the horizontal
            // part.
            double[] tip = points[3];
            double sideAngle = Math.Atan2(points[2][1] - tip[1], points[2][0] - tip[0]);
            double angleLabelAngle = (Math.PI / 2.0 + sideAngle) / 2.0;
            double angleLabelRadius = Math.Sqrt(
                width * width + Math.Pow(points[2][1] - tip[1], 2)) / 2.0;
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                sides[2],
                sides[3],
                tip[0] + angleLabelRadius * Math.Cos(angleLabelAngle),
                tip[1] + angleLabelRadius * Math.Sin(angleLabelAngle),
                "DrillPointAngle");
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                axis,
                null,
                -labelOffset,
                axisLength / 2.0,
                "AxisLength");
        }

        /// <summary>
        /// Creates the centerline from the sketch origin straight up along sketch Y for the given
        /// length, through BuildGeometry. The null check throws if the line was not created.
        /// </summary>
        private static SketchSegment CreateRevolveAxis(SketchManager sketchManager, double length)
        {
            SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                axis = sketchManager.CreateCenterLine(0.0, 0.0, 0.0, 0.0, length, 0.0);
            });
            if (axis == null)
            {
                throw new InvalidOperationException("[KEYCUT-003] Failed to create the spring pin hole axis.");
            }
            return axis;
        }

        /// <summary>
        /// Selects the sketch with mark 0, then appends the axis with the revolve mark, and
        /// revolves a full 2π. Both selections must be present before FeatureRevolveCut2 is called,
        /// and a null feature throws.
        /// </summary>
        private static Feature RevolveCut(ModelDoc2 model, Feature sketch, SketchSegment axis)
        {
            SelectSketch(model, sketch);
            SelectData data = model.SelectionManager.CreateSelectData();
            data.Mark = RevolveAxisSelectionMark;
            if (!axis.Select4(true, data))
            {
                throw new InvalidOperationException("[KEYCUT-004] Failed to select the spring pin hole axis.");
            }
            Feature cut = model.FeatureManager.FeatureRevolveCut2(
                2.0 * Math.PI,
                false,
                0.0,
                0,
                0,
                true,
                true,
                false,
                false,
                false);
            if (cut == null)
            {
                throw new InvalidOperationException("[KEYCUT-005] Failed to cut the spring pin hole.");
            }
            model.ClearSelection2(true);
            return cut;
        }

        /// <summary>
        /// Clears the selection so the top plane is the only selected entity when the sketch is
        /// opened on it.
        /// </summary>
        private static string OpenTopPlaneSketch(ModelDoc2 model, string sketchBaseName)
        {
            Feature topPlane = ReferencePlaneSelector.GetReferencePlane(model, TopPlaneIndex);
            model.ClearSelection2(true);
            if (topPlane == null || !topPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[KEYCUT-006] The top reference plane was not found.");
            }
            return OpenSketchOnSelection(model, sketchBaseName);
        }

        /// <summary>
        /// InsertSketch(true) opens a sketch on whatever is selected, so callers select the face or
        /// plane first. The returned name is what SetActiveSketchName reports, and CloseSketch uses
        /// it in its messages.
        /// </summary>
        private static string OpenSketchOnSelection(ModelDoc2 model, string sketchBaseName)
        {
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[KEYCUT-007] Failed to open the " + sketchBaseName + " sketch.");
            }
            return SketchDefinitionTools.SetActiveSketchName(model, sketchBaseName);
        }

        /// <summary>
        /// Traces any incomplete definition while the sketch is still active. The second
        /// InsertSketch(true) then closes the sketch, and the last added feature is taken as the
        /// sketch feature.
        /// </summary>
        private static Feature CloseSketch(ModelDoc2 model, string sketchName)
        {
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[KEYCUT-008] Failed to close the " + sketchName + " sketch.");
            }
            return sketch;
        }

        /// <summary>
        /// Contour selection is turned off so the sketch is picked as a whole feature before a cut
        /// uses it.
        /// </summary>
        private static void SelectSketch(ModelDoc2 model, Feature sketch)
        {
            model.ClearSelection2(true);
            model.SelectionManager.EnableContourSelection = false;
            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[KEYCUT-009] Failed to select the " + sketch.Name + " sketch.");
            }
        }

        /// <summary>
        /// Single-direction blind cut of the selected sketch to the given depth; it is used only by
        /// the counterbores, hence the error text.
        /// </summary>
        private static Feature CutBlind(ModelDoc2 model, Feature sketch, double depth)
        {
            SelectSketch(model, sketch);
            Feature cut = model.FeatureManager.FeatureCut4(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                depth,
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
                0,
                0.0,
                false,
                false);
            if (cut == null)
            {
                throw new InvalidOperationException("[KEYCUT-010] Failed to cut the counterbores.");
            }
            model.ClearSelection2(true);
            return cut;
        }

        /// <summary>
        /// Cut through all at both ends with the first argument false, so the exit taper passes
        /// through the whole part regardless of its size.
        /// </summary>
        private static Feature CutThroughBothSides(ModelDoc2 model, Feature sketch)
        {
            SelectSketch(model, sketch);
            Feature cut = model.FeatureManager.FeatureCut4(
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondThroughAll,
                (int)swEndConditions_e.swEndCondThroughAll,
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
                0,
                0.0,
                false,
                false);
            if (cut == null)
            {
                throw new InvalidOperationException("[KEYCUT-011] Failed to cut the exit taper.");
            }
            model.ClearSelection2(true);
            return cut;
        }

        /// <summary>
        /// Copies X and negates Y for each point, dropping any further coordinates. For example
        /// (0.01, 0.004) becomes (0.01, -0.004). Each point needs at least two entries, and an
        /// empty input gives an empty result.
        /// </summary>
        internal static double[][] GetTopPlaneSketchPoints(double[][] modelPoints)
        {
            double[][] points = new double[modelPoints.Length][];
            for (int i = 0; i < modelPoints.Length; i++)
            {
                points[i] = new[] { modelPoints[i][0], -modelPoints[i][1] };
            }
            return points;
        }

        /// <summary>
        /// Maps a model point into the active sketch's coordinates through its
        /// ModelToSketchTransform, so a sketch must already be open. A null at any step throws
        /// rather than placing geometry at a wrong spot.
        /// </summary>
        private static double[] GetSketchPoint(
            SldWorks application,
            ModelDoc2 model,
            double x,
            double y,
            double z)
        {
            MathUtility math = application.GetMathUtility() as MathUtility;
            Sketch activeSketch = model.SketchManager.ActiveSketch;
            MathPoint modelPoint = math == null ? null : math.CreatePoint(new[] { x, y, z }) as MathPoint;
            MathPoint sketchPoint = modelPoint == null || activeSketch == null
                ? null
                : modelPoint.MultiplyTransform(activeSketch.ModelToSketchTransform) as MathPoint;
            double[] data = sketchPoint == null ? null : sketchPoint.ArrayData as double[];
            if (data == null || data.Length < 2)
            {
                throw new InvalidOperationException("[KEYCUT-012] The top face sketch coordinates are unavailable.");
            }
            return data;
        }

        /// <summary>
        /// Returns the visible solid bodies of a part, or an empty array when the model is not a
        /// part or reports no bodies. The cast throws if an element is not a Body2.
        /// </summary>
        private static Body2[] GetSolidBodies(ModelDoc2 model)
        {
            PartDoc part = model as PartDoc;
            object[] bodies = part == null ? null : part.GetBodies2(
                (int)swBodyType_e.swSolidBody,
                true) as object[];
            if (bodies == null)
            {
                bodies = new object[0];
            }
            return Array.ConvertAll(bodies, body => (Body2)body);
        }
    }
}
