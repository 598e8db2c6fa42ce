/*
 * Draws a rolled steel section in the active SolidWorks sketch and constrains it. Create builds a
 * plan from the geometry and names the sketch. It then draws, for each corner, a construction
 * control line between vertices, a trimmed side between tangent points and, where the corner is
 * rounded, a fillet arc, plus construction axes and gauges. Sides and arcs are tied to the control
 * polygon by coincident, collinear and tangent relations before the plan's control relations and
 * dimensions are added, all reading segments stored in RolledSteelProfileSketch. Cold-formed
 * sections must end fully constrained; for the others, incomplete definition is only traced.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using System;
    using global::SolidWorks.Interop.sldworks;
    using global::SolidWorks.Interop.swconst;
    using System.Collections.Generic;

    internal static class RolledSteelProfileSketchBuilder
    {
        public static void Create(SldWorks application, ModelDoc2 model, RolledSteelProfileGeometry geometry)
        {
            var plan = RolledSteelProfileSketchPlan.Create(geometry);
            var sketchName = SetSketchName(model, geometry.Kind);
            var sketch = CreateGeometry(model.SketchManager, plan);
            AddConnections(model, sketch);
            AddContourRelations(model, sketch, plan);
            RolledSteelProfileSketchConstraints.AddControlRelations(model, sketch, plan);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                RolledSteelProfileSketchConstraints.AddDimensions(model, sketch, plan, sketchName));
            // Runs after all relations and dimensions, so the status reflects the finished sketch;
            // only cold-formed sections can fail here.
            ValidateColdFormedSketch(model, geometry);
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        /// <summary>
        /// Creates one stable profile label so COM sketch dimensions remain traceable.
        /// </summary>
        private static string SetSketchName(ModelDoc2 model, RolledSteelProfileKind kind)
        {
            return SketchDefinitionTools.SetActiveSketchName(model,
                kind == RolledSteelProfileKind.Channel ? "ChannelProfile" : "IBeamProfile");
        }

        private static RolledSteelProfileSketch CreateGeometry(SketchManager manager, RolledSteelProfileSketchPlan plan)
        {
            var contour = plan.Contour;
            var sketch = new RolledSteelProfileSketch(contour);
            SketchPrimitiveBuilder.BuildGeometry(manager, () =>
            {
                for (int i = 0; i < contour.Corners.Length; i++)
                {
                    var corner = contour.Corners[i];
                    var next = contour.Corners[(i + 1) % contour.Corners.Length];
                    // Index i covers the span from corner i to corner i + 1. Controls[i] joins the
                    // two vertices, and Sides[i] joins corner i's Outgoing to corner i + 1's
                    // Incoming. Arcs[i] rounds corner i itself, so it sits between Sides[i − 1]
                    // and Sides[i].
                    sketch.Controls[i] = CreateLine(manager, corner.Vertex.Point, next.Vertex.Point);
                    // As construction geometry, the control polygon guides the relations without
                    // forming part of the profile outline.
                    sketch.Controls[i].ConstructionGeometry = true;
                    sketch.Sides[i] = CreateLine(manager, corner.Outgoing, next.Incoming);
                    if (corner.HasArc) sketch.Arcs[i] = CreateArc(manager, corner);
                }
                CreateConstructionAxes(manager, sketch, plan);
            });
            return sketch;
        }

        private static void CreateConstructionAxes(
            SketchManager manager, RolledSteelProfileSketch sketch, RolledSteelProfileSketchPlan plan)
        {
            var geometry = plan.Geometry;
            double halfWidth = geometry.Width / 2.0, halfHeight = geometry.Height / 2.0;
            // A horizontal axis through the origin across the full width, drawn for every section.
            sketch.WidthAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                manager, -halfWidth, 0, halfWidth, 0);
            // This adds a vertical axis over the full height and a short horizontal WebGauge
            // exactly one web thickness wide, both centred on the origin.
            if (plan.Layout.HasCenterAxes)
            {
                sketch.HeightAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                    manager, 0, -halfHeight, 0, halfHeight);
                sketch.WebGauge = SketchPrimitiveBuilder.CreateConstructionLine(
                    manager, -geometry.WebThickness / 2.0, 0, geometry.WebThickness / 2.0, 0);
            }
            // A vertical gauge at plan.GaugeX that rises exactly FlangeThickness from the bottom
            // edge.
            if (plan.FlangeMode == RolledSteelFlangeMode.SlopeGauge)
                sketch.ThicknessGauge = SketchPrimitiveBuilder.CreateConstructionLine(
                    manager, plan.GaugeX, -halfHeight, plan.GaugeX,
                    -halfHeight + geometry.FlangeThickness);
        }

        private static SketchSegment CreateLine(SketchManager manager, ProfilePoint start, ProfilePoint end)
        {
            var line = manager.CreateLine(start.X, start.Y, 0, end.X, end.Y, 0);
            // A null return from CreateLine is turned into an exception, so later relation code
            // never receives a missing segment.
            if (line == null) throw new InvalidOperationException("[STEELSKETCH-002] Failed to create a profile line.");
            return line;
        }

        private static SketchSegment CreateArc(SketchManager manager, RolledSteelProfileCorner corner)
        {
            // The arc runs from Incoming to Outgoing around Center, using the direction sign
            // worked out for the corner in the contour.
            var arc = manager.CreateArc(corner.Center.X, corner.Center.Y, 0,
                corner.Incoming.X, corner.Incoming.Y, 0,
                corner.Outgoing.X, corner.Outgoing.Y, 0, corner.ArcDirection);
            if (arc == null) throw new InvalidOperationException("[STEELSKETCH-003] Failed to create a profile corner arc.");
            return arc;
        }

        private static void AddConnections(ModelDoc2 model, RolledSteelProfileSketch sketch)
        {
            for (int i = 0; i < sketch.Sides.Length; i++)
            {
                int next = (i + 1) % sketch.Sides.Length;
                // Chains the control lines end to start into a closed polygon; the modulo links
                // the last line back to the first.
                Connect(model, sketch.Controls[i], sketch.Controls[next]);
                // If the corner after side i is sharp, the two sides meet directly. Otherwise that
                // corner's arc is joined between them, end to start.
                if (sketch.Arcs[next] == null) Connect(model, sketch.Sides[i], sketch.Sides[next]);
                else
                {
                    Connect(model, sketch.Sides[i], sketch.Arcs[next]);
                    Connect(model, sketch.Arcs[next], sketch.Sides[next]);
                }
            }
        }

        private static void Connect(ModelDoc2 model, SketchSegment first, SketchSegment second)
        {
            SketchConstraintBuilder.AddCoincidentRelation(model,
                SketchConstraintBuilder.GetSegmentPoint(first, false),
                SketchConstraintBuilder.GetSegmentPoint(second, true));
        }

        private static void AddContourRelations(
            ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileSketchPlan plan)
        {
            AddColdFormedBendCenters(model, sketch, plan.Geometry);
            for (int i = 0; i < sketch.Sides.Length; i++)
            {
                // Each side is collinear with the control line of the same index, which keeps the
                // trimmed side on the line between its two vertices.
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model, sketch.Sides[i], sketch.Controls[i], "sgCOLINEAR");
                if (sketch.Arcs[i] == null) continue;
                // The arc at corner i is tangent to the side that ends there, Sides[previous], and
                // to the side that starts there, Sides[i].
                int previous = (i + sketch.Sides.Length - 1) % sketch.Sides.Length;
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model, sketch.Arcs[i], sketch.Sides[previous], "sgTANGENT");
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model, sketch.Arcs[i], sketch.Sides[i], "sgTANGENT");
            }
            // Every root arc, and every toe arc, gets the same relation to the first arc of its
            // role. With zero or one arc in a role, no relation is added.
            AddEqualRadiusRelations(model, sketch, plan.GetArcCorners(RolledSteelCornerRole.Root));
            AddEqualRadiusRelations(model, sketch, plan.GetArcCorners(RolledSteelCornerRole.Toe));
        }

        private static void AddEqualRadiusRelations(
            ModelDoc2 model, RolledSteelProfileSketch sketch, IList<int> corners)
        {
            for (int i = 1; i < corners.Count; i++)
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model, sketch.Arcs[corners[i]], sketch.Arcs[corners[0]], "sgSAMELENGTH");
        }

        private static void AddColdFormedBendCenters(
            ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileGeometry geometry)
        {
            if (geometry.Form != RolledSteelProfileForm.ColdFormed) return;
            // Pairs outer bend 0 with root corner 3, and outer bend 7 with root corner 4, which is
            // the inner corner of the same bend in the 8-vertex channel list. Example: with wall
            // 3, root radius 4 and the bottom-left corner at (0, 0), the outer arc of radius 7 and
            // the inner arc of radius 4 at (3, 3) both centre on (7, 7).
            AddBendCenterRelation(model, sketch, 0, 3);
            AddBendCenterRelation(model, sketch, 7, 4);
        }

        private static void AddBendCenterRelation(
            ModelDoc2 model, RolledSteelProfileSketch sketch, int outerIndex, int innerIndex)
        {
            var outer = GetArcCenter(sketch.Arcs[outerIndex]);
            // With no inner arc, the start of Sides[innerIndex] is that corner's vertex. That is
            // where the outer centre falls when the outer radius equals the wall thickness.
            var inner = sketch.Arcs[innerIndex] == null
                ? SketchConstraintBuilder.GetSegmentPoint(sketch.Sides[innerIndex], true)
                : GetArcCenter(sketch.Arcs[innerIndex]);
            SketchConstraintBuilder.AddCoincidentRelation(model, outer, inner);
        }

        private static SketchPoint GetArcCenter(SketchSegment segment)
        {
            var arc = segment as SketchArc;
            // Throws if the segment is not an arc or has no centre point.
            var center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (center == null) throw new InvalidOperationException("[STEELSKETCH-007] Profile bend center is unavailable.");
            return center;
        }

        private static void ValidateColdFormedSketch(ModelDoc2 model, RolledSteelProfileGeometry geometry)
        {
            if (geometry.Form != RolledSteelProfileForm.ColdFormed) return;
            // The sketch must still be active here; if there is none, that counts as a failure.
            var sketch = model.SketchManager.ActiveSketch;
            if (sketch == null || sketch.GetConstrainedStatus() !=
                (int)swConstrainedStatus_e.swFullyConstrained)
                throw new InvalidOperationException("[STEELSKETCH-009] The cold-formed profile sketch must be fully constrained.");
        }
    }

    internal sealed class RolledSteelProfileSketch
    {
        public RolledSteelProfileSketch(RolledSteelProfileContour contour)
        {
            Contour = contour;
            // Three arrays sized to the corner count and indexed by corner. Arcs entries stay null
            // for sharp corners, which callers test for.
            Controls = new SketchSegment[contour.Corners.Length];
            Sides = new SketchSegment[contour.Corners.Length];
            Arcs = new SketchSegment[contour.Corners.Length];
        }
        public RolledSteelProfileContour Contour { get; private set; }
        public SketchSegment[] Controls { get; private set; }
        public SketchSegment[] Sides { get; private set; }
        public SketchSegment[] Arcs { get; private set; }
        public SketchSegment WidthAxis { get; set; }
        public SketchSegment HeightAxis { get; set; }
        public SketchSegment WebGauge { get; set; }
        public SketchSegment ThicknessGauge { get; set; }
        /// <summary>
        /// Returns the control vertex at the start of the given control line.
        /// </summary>
        public SketchPoint GetVertex(int index)
        {
            // Control line i was drawn from vertex i, so its start point is that vertex.
            return SketchConstraintBuilder.GetSegmentPoint(Controls[index], true);
        }
    }
}
