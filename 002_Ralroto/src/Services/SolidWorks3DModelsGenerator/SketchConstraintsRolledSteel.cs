/*
 * Adds the relations and dimensions that define a rolled steel profile sketch, all driven by a
 * precomputed sketch plan. Edge numbers come from the plan's layout and index the sketch's control
 * segments. Layouts with a back edge dimension against it, while layouts without one use a height
 * axis and a web gauge centred on the origin. AddControlRelations orients edges, aligns vertex
 * pairs, centres the axes and, unless the profile is cold-formed, ties the flange edges together.
 * AddDimensions then places each planned dimension by name. RolledSteelDimensionContext
 * precomputes the half sizes, label offset and root X used to place labels.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RolledSteelProfileSketchConstraints
    {
        public static void AddControlRelations(ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileSketchPlan plan)
        {
            AddOrientationRelations(model, sketch, plan);

            // Each aligned pair gets a vertical relation, so both vertices share one X coordinate
            // (for example vertices 1 and 6 in every layout).
            foreach (var pair in plan.Layout.AlignedVertices)
                SketchConstraintBuilder.AddPointPairRelation(model, sketch.GetVertex(pair[0]), sketch.GetVertex(pair[1]), "sgVERTICAL2D");

            AddWidthAxisRelations(model, sketch, plan.Layout);

            if (plan.Layout.HasCenterAxes)
            {
                // The height axis runs vertically from the bottom edge (control 0) to the top edge
                // (control 6). Its length is what the "h" dimension controls in this layout.
                AddCenterAxisRelations(model, sketch.HeightAxis, sketch.Controls[0], sketch.Controls[6], "sgVERTICAL2D");
                // The web gauge runs horizontally between the two web faces, from the second web
                // edge to the first, giving the "tw" dimension a segment to measure.
                AddCenterAxisRelations(model, sketch.WebGauge, sketch.Controls[plan.Layout.WebEdges[1]], sketch.Controls[plan.Layout.WebEdges[0]], "sgHORIZONTAL2D");
            }

            // Cold-formed profiles get no flange relations, matching the plan, which gives them no
            // driving flange dimensions.
            if (!plan.IsColdFormed)
                AddFlangeRelations(model, sketch, plan);
        }

        /// <summary>
        /// Tip edges, web edges and the back edge are made vertical, and the bottom and top edges
        /// horizontal. Flange face edges become horizontal only for parallel flanges; sloped faces
        /// stay free so the "slope" angle dimension can set them.
        /// </summary>
        private static void AddOrientationRelations(ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileSketchPlan plan)
        {
            var layout = plan.Layout;
            for (var edge = 0; edge < sketch.Controls.Length; edge++)
            {
                if (layout.IsVerticalEdge(edge))
                {
                    SketchConstraintBuilder.AddSegmentRelation(model, sketch.Controls[edge], "sgVERTICAL2D");
                    continue;
                }

                if (edge == RolledSteelProfileLayout.BottomEdge ||
                    edge == RolledSteelProfileLayout.TopEdge ||
                    (plan.FlangeMode == RolledSteelFlangeMode.Parallel && layout.IsFlangeFaceEdge(edge)))
                {
                    SketchConstraintBuilder.AddSegmentRelation(model, sketch.Controls[edge], "sgHORIZONTAL2D");
                }
            }
        }

        /// <summary>
        /// The width axis is centred on the origin and horizontal. It starts at the midpoint of the
        /// back edge when one exists, otherwise on the left tip edge, and ends on the right tip
        /// edge. Its length is therefore the overall width that "b" dimensions.
        /// </summary>
        private static void AddWidthAxisRelations(ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileLayout layout)
        {
            var axis = sketch.WidthAxis;
            SketchDefinitionTools.AddOriginMidpointRelation(model, axis);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgHORIZONTAL2D");

            var startPoint = SketchConstraintBuilder.GetSegmentPoint(axis, true);
            if (layout.BackEdge >= 0)
                SketchDefinitionTools.AddMidpointRelation(model, startPoint, sketch.Controls[layout.BackEdge]);
            else
                SketchConstraintBuilder.AddPointOnSegmentRelation(model, startPoint, sketch.Controls[layout.LeftEdge]);

            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, false),
                sketch.Controls[RolledSteelProfileLayout.RightTipEdge]);
        }

        /// <summary>
        /// Both ends of the axis are pinned to the two given edges with its midpoint on the origin,
        /// so the profile stays symmetric about the origin along that axis.
        /// </summary>
        private static void AddCenterAxisRelations(ModelDoc2 model, SketchSegment axis, SketchSegment startSide, SketchSegment endSide, string orientation)
        {
            SketchDefinitionTools.AddOriginMidpointRelation(model, axis);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, orientation);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, true), startSide);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, false), endSide);
        }

        /// <summary>
        /// Tip edges are always made equal. Sloped flanges also get equal face edges. Only the
        /// SlopeGauge mode adds a vertical thickness gauge from the bottom edge to the first flange
        /// face, which the "tf" and "x" dimensions then use.
        /// </summary>
        private static void AddFlangeRelations(ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileSketchPlan plan)
        {
            AddEqualLengths(model, sketch, plan.Layout.TipEdges);
            if (plan.FlangeMode == RolledSteelFlangeMode.Parallel)
                return;

            AddEqualLengths(model, sketch, plan.Layout.FlangeFaceEdges);
            if (plan.FlangeMode != RolledSteelFlangeMode.SlopeGauge)
                return;

            var gauge = sketch.ThicknessGauge;
            SketchConstraintBuilder.AddSegmentRelation(model, gauge, "sgVERTICAL2D");
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchConstraintBuilder.GetSegmentPoint(gauge, true), sketch.Controls[0]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(gauge, false),
                sketch.Controls[plan.Layout.FlangeFaceEdges[0]]);
        }

        /// <summary>
        /// Every listed edge is tied to the first one, so a list of one edge adds nothing.
        /// </summary>
        private static void AddEqualLengths(ModelDoc2 model, RolledSteelProfileSketch sketch, int[] edges)
        {
            for (var index = 1; index < edges.Length; index++)
                SketchConstraintBuilder.AddSegmentPairRelation(model, sketch.Controls[edges[index]], sketch.Controls[edges[0]], "sgSAMELENGTH");
        }

        /// <summary>
        /// Dimensions are added in the plan's list order. A reference dimension is first created
        /// like any other, then switched to driven by its name in the named sketch, so it reports a
        /// value instead of constraining it.
        /// </summary>
        public static void AddDimensions(ModelDoc2 model, RolledSteelProfileSketch sketch, RolledSteelProfileSketchPlan plan, string sketchName)
        {
            foreach (var dimension in plan.Dimensions)
            {
                AddDimension(model, new RolledSteelDimensionContext(sketch, plan), dimension.Name);
                if (dimension.IsReference)
                    SketchDefinitionTools.SetDimensionDriven(model, sketchName, dimension.Name);
            }
        }

        /// <summary>
        /// Each name must match a case below. Any other name throws STEELDIMS-001, so new plan
        /// dimensions need a matching case here.
        /// </summary>
        private static void AddDimension(ModelDoc2 model, RolledSteelDimensionContext context, string name)
        {
            switch (name)
            {
                case "h":
                    AddHeightDimension(model, context, name);
                    return;
                case "b":
                    // The width label sits centred below the profile, one label offset under the
                    // bottom edge.
                    SketchConstraintBuilder.AddSegmentLengthDimension(model, context.Sketch.WidthAxis, true,
                        0, -context.HalfHeight - context.Offset, name);
                    return;
                case "tw":
                    AddWebDimension(model, context, name);
                    return;
                case "tf":
                    AddFlangeThicknessDimension(model, context, name);
                    return;
                case "slope":
                    AddSlopeDimension(model, context, name);
                    return;
                case "x":
                    AddOffsetDimension(model, context, name);
                    return;
                case "r1":
                    AddRadiusDimension(model, context, RolledSteelCornerRole.Root, name);
                    return;
                case "r2":
                    AddRadiusDimension(model, context, RolledSteelCornerRole.Toe, name);
                    return;
                default:
                    throw new InvalidOperationException(
                        "[STEELDIMS-001] Unknown open profile dimension " + name + ".");
            }
        }

        /// <summary>
        /// The height label is placed left of the profile. It measures the height axis in centred
        /// layouts, otherwise the distance between the bottom and top edges.
        /// </summary>
        private static void AddHeightDimension(ModelDoc2 model, RolledSteelDimensionContext context, string name)
        {
            var x = -context.HalfWidth - context.Offset;
            if (context.Plan.Layout.HasCenterAxes)
            {
                SketchConstraintBuilder.AddSegmentLengthDimension(model, context.Sketch.HeightAxis, false, x, 0, name);
                return;
            }

            SketchConstraintBuilder.AddSegmentDistanceDimension(model,
                context.GetControl(RolledSteelProfileLayout.BottomEdge),
                context.GetControl(RolledSteelProfileLayout.TopEdge), false, x, 0, name);
        }

        /// <summary>
        /// In centred layouts the web gauge length is dimensioned at a quarter of the height.
        /// Otherwise the distance from the back edge to the first web edge is measured at RootX.
        /// </summary>
        private static void AddWebDimension(ModelDoc2 model, RolledSteelDimensionContext context, string name)
        {
            var layout = context.Plan.Layout;
            if (layout.HasCenterAxes)
            {
                SketchConstraintBuilder.AddSegmentLengthDimension(model, context.Sketch.WebGauge, true,
                    0, context.HalfHeight / 2, name);
                return;
            }

            SketchConstraintBuilder.AddSegmentDistanceDimension(model,
                context.GetControl(layout.BackEdge), context.GetControl(layout.WebEdges[0]),
                true, context.RootX, context.HalfHeight / 2, name);
        }

        /// <summary>
        /// The flange thickness is measured where the plan's flange mode fixes it. SlopeGauge uses
        /// the vertical gauge at GaugeX, and SlopeAtRoot uses the vertical distance between
        /// vertices 0 and 3 at the root. SlopeAtToe uses the length of the right tip edge, and
        /// parallel flanges use the distance from the bottom edge to the first flange face.
        /// </summary>
        private static void AddFlangeThicknessDimension(ModelDoc2 model, RolledSteelDimensionContext context, string name)
        {
            var y = -context.HalfHeight;
            switch (context.Plan.FlangeMode)
            {
                case RolledSteelFlangeMode.SlopeGauge:
                    SketchConstraintBuilder.AddSegmentLengthDimension(model, context.Sketch.ThicknessGauge, false,
                        context.Plan.GaugeX + context.Offset * 0.3, y - context.Offset * 0.5, name);
                    break;
                case RolledSteelFlangeMode.SlopeAtRoot:
                    SketchConstraintBuilder.AddPointDistanceDimension(model,
                        context.Sketch.GetVertex(0), context.Sketch.GetVertex(3), false,
                        context.RootX, y - context.Offset * 0.5, name);
                    break;
                case RolledSteelFlangeMode.SlopeAtToe:
                    SketchConstraintBuilder.AddSegmentLengthDimension(model,
                        context.GetControl(RolledSteelProfileLayout.RightTipEdge), false,
                        context.HalfWidth + context.Offset * 0.5, y, name);
                    break;
                default:
                    SketchConstraintBuilder.AddSegmentDistanceDimension(model,
                        context.GetControl(RolledSteelProfileLayout.BottomEdge),
                        context.GetControl(context.Plan.Layout.FlangeFaceEdges[0]),
                        false, context.HalfWidth + context.Offset * 0.5, y, name);
                    break;
            }
        }

        /// <summary>
        /// The angle label is placed 30 % of the way in from the outer edge toward the root,
        /// slightly above the bottom. Example: HalfWidth 50 and RootX 3 give x = 50 − 0.3 × 47 =
        /// 35.9.
        /// </summary>
        private static void AddSlopeDimension(ModelDoc2 model, RolledSteelDimensionContext context, string name)
        {
            var x = context.HalfWidth -
                    0.3 * (context.HalfWidth - context.RootX);
            var y = -context.HalfHeight + 0.4 * context.Plan.Geometry.ToeThickness;
            SketchConstraintBuilder.AddAngleDimension(model,
                context.GetControl(RolledSteelProfileLayout.BottomEdge),
                context.GetControl(context.Plan.Layout.FlangeFaceEdges[0]), x, y, name);
        }

        /// <summary>
        /// The "x" dimension measures from the centre axis, or the back edge, to the thickness
        /// gauge. Its label sits 1.6 offsets below the profile, clear of the other lower labels.
        /// </summary>
        private static void AddOffsetDimension(ModelDoc2 model, RolledSteelDimensionContext context, string name)
        {
            var layout = context.Plan.Layout;
            var vertical = layout.HasCenterAxes ? context.Sketch.HeightAxis : context.GetControl(layout.BackEdge);
            var y = -context.HalfHeight - context.Offset * 1.6;
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, vertical,
                context.Sketch.ThicknessGauge, true, context.Plan.GaugeX, y, name);
        }

        /// <summary>
        /// Only the first arc with the given role is dimensioned. The label is pushed diagonally
        /// from the arc centre by 0.7 r plus 0.3 offsets, so r = 10 with offset 20 gives 13 in x
        /// and y. STEELDIMS-002 is raised when the plan lists the dimension but no such arc exists.
        /// </summary>
        private static void AddRadiusDimension(ModelDoc2 model, RolledSteelDimensionContext context,
            RolledSteelCornerRole role, string name)
        {
            var corners = context.Plan.GetArcCorners(role);
            if (corners.Count == 0)
                throw new InvalidOperationException(
                    "[STEELDIMS-002] The profile arc for " + name + " was not found.");

            var index = corners[0];
            var corner = context.Plan.Contour.Corners[index];
            var offset = corner.Vertex.Radius * 0.7 + context.Offset * 0.3;
            SketchConstraintBuilder.AddRadialDimension(model, context.Sketch.Arcs[index],
                corner.Center.X + offset, corner.Center.Y + offset, name);
        }
    }

    /// <summary>
    /// Holds the values shared by every dimension placement for one sketch and plan. Sizes are
    /// derived once from the geometry so label positions scale with the profile.
    /// </summary>
    internal sealed class RolledSteelDimensionContext
    {
        public RolledSteelDimensionContext(RolledSteelProfileSketch sketch,
            RolledSteelProfileSketchPlan plan)
        {
            Sketch = sketch;
            Plan = plan;
            HalfWidth = plan.Geometry.Width / 2.0;
            HalfHeight = plan.Geometry.Height / 2.0;
            Offset = SketchDefinitionTools.GetLabelOffset(plan.Geometry.Width, plan.Geometry.Height);
            // RootX is the inner web face in sketch X. Example: an angle with width 100 and web 8
            // gives −50 + 8 = −42, while other kinds with web 8 give 4, the right web face about
            // the centre.
            RootX = plan.Geometry.Kind == RolledSteelProfileKind.Angle
                ? -HalfWidth + plan.Geometry.WebThickness
                : plan.Geometry.WebThickness / 2.0;
        }

        public RolledSteelProfileSketch Sketch { get; private set; }
        public RolledSteelProfileSketchPlan Plan { get; private set; }
        public double HalfWidth { get; private set; }
        public double HalfHeight { get; private set; }
        public double Offset { get; private set; }
        public double RootX { get; private set; }

        public SketchSegment GetControl(int edge) => Sketch.Controls[edge];
    }
}
