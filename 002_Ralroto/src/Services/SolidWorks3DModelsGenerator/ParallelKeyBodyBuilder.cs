/*
 * Sketches and extrudes the body of a key whose outline may have straight or rounded ends and
 * which carries two sets of holes. CreateBody opens a sketch on the reference plane at index 0 and
 * draws the outline segments supplied by the geometry. It then adds two construction axes and the
 * circles for the retaining holes and the jacking holes. Next it adds relations, then dimensions
 * inside a callback, checks how fully the sketch is defined, and extrudes the body by Height.
 * HolePattern carries each hole set's circles, an optional spacing line and the diameter between
 * these steps. Each failed CAD call throws InvalidOperationException with a KEYBODY code.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    // Source: DZhK.323112.001 GOST-23462-79_Parallel_key.pdf.
    internal static class ParallelKeyBodyBuilder
    {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// These indices point into the sides array, which keeps the order of GetOutline's
        /// segments. They are only correct if the outline comes as bottom, right end, top, left
        /// end.
        /// </summary>
        private const int BottomSide = 0;
        private const int RightEnd = 1;
        private const int TopSide = 2;
        private const int LeftEnd = 3;

        internal static void CreateBody(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            ParallelKeyGeometry geometry)
        {
            string sketchName = OpenBodySketch(model);

            SolidWorks.Interop.sldworks.SketchManager sketchManager =
                model.SketchManager;
            // The outline must have at least four segments, because later code reads sides by the
            // four index constants.
            RoundedRectangleSegment[] outline = geometry.GetOutline();
            SolidWorks.Interop.sldworks.SketchSegment[] sides = CreateOutline(
                sketchManager,
                outline);
            // The length axis runs along y = 0 from -Length/2 to Length/2. For example, a Length
            // of 20 gives a line from -10 to 10.
            SolidWorks.Interop.sldworks.SketchSegment lengthAxis =
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    -geometry.Length / 2,
                    0,
                    geometry.Length / 2,
                    0);
            SolidWorks.Interop.sldworks.SketchSegment widthAxis =
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    0,
                    -geometry.Width / 2,
                    0,
                    geometry.Width / 2);
            // The retaining holes are drawn at the retaining-hole diameter, and the jacking holes
            // are drawn at the thread core diameter.
            HolePattern retaining = CreateHoles(
                sketchManager,
                geometry.RetainingCenters,
                geometry.RetainingHoleDiameter);
            HolePattern jacking = CreateHoles(
                sketchManager,
                geometry.JackingCenters,
                geometry.ThreadCoreDiameter);

            // Relations are added only after all the geometry exists, because they refer to
            // segments created above.
            AddOutlineRelations(model, sides, outline);
            WasherSketchBuilder.AddCenterAxisRelations(
                model,
                lengthAxis,
                "sgHORIZONTAL2D",
                sides[LeftEnd],
                sides[RightEnd]);
            WasherSketchBuilder.AddCenterAxisRelations(
                model,
                widthAxis,
                "sgVERTICAL2D",
                sides[BottomSide],
                sides[TopSide]);
            AddHoleRelations(model, retaining);
            AddHoleRelations(model, jacking);

            // Dimensions are added last, inside a callback that receives the application.
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () =>
                {
                    AddBodyDimensions(
                        model,
                        geometry,
                        lengthAxis,
                        widthAxis,
                        retaining,
                        jacking);
                });

            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(
                model,
                sketchName);
            // The depth of the extrusion is the key's Height.
            Extrude(model, geometry.Height);
        }

        private static string OpenBodySketch(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            // The plane is looked up again here instead of being taken from a shared helper. That
            // lets a missing plane and a failed selection both map to KEYBODY-001.
            SolidWorks.Interop.sldworks.Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(
                model,
                FrontPlaneIndex);

            // Clearing first makes the plane the only selected item, so InsertSketch opens the
            // sketch on it.
            model.ClearSelection2(true);
            if (frontPlane == null || !frontPlane.Select2(false, 0))
            {
                throw new System.InvalidOperationException(
                    "[KEYBODY-001] The front reference plane was not found.");
            }

            // A null ActiveSketch after InsertSketch means no sketch was opened, and later
            // geometry calls would have no sketch to draw into.
            model.SketchManager.InsertSketch(true);

            if (model.SketchManager.ActiveSketch == null)
            {
                throw new System.InvalidOperationException(
                    "[KEYBODY-002] Failed to open the key body sketch.");
            }

            return SketchDefinitionTools.SetActiveSketchName(
                model,
                "BodyProfile");
        }

        private static void Extrude(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            double height)
        {
            // A blind extrusion in one direction from the sketch plane, with a depth of height, no
            // draft, no second direction, and the result merged into the body.
            SolidWorks.Interop.sldworks.Feature extrusion = model.FeatureManager.FeatureExtrusion2(
                true,
                false,
                false,
                (int)
                    SolidWorks.Interop.swconst.swEndConditions_e.swEndCondBlind,
                0,
                height,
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
                true,
                true,
                true,
                (int)
                    SolidWorks.Interop.swconst.swStartConditions_e.swStartSketchPlane,
                0.0,
                false);

            // FeatureExtrusion2 returns null when the feature could not be built.
            if (extrusion == null)
            {
                throw new System.InvalidOperationException(
                    "[KEYBODY-003] Failed to extrude the key body.");
            }

            WasherSketchBuilder.SetBodyExtrusionNames(model, extrusion, "h");
        }

        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateOutline(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RoundedRectangleSegment[] outline)
        {
            var sides = new SolidWorks.Interop.sldworks.SketchSegment[outline.Length];
            // The loop runs inside BuildGeometry's callback and fills sides in place, so each
            // index matches the same index in outline.
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () =>
                {
                    for (var index = 0; index < outline.Length; index++)
                    {
                        sides[index] = CreateSide(
                            sketchManager,
                            outline[index]);
                    }
                });

            return sides;
        }

        private static SolidWorks.Interop.sldworks.SketchSegment CreateSide(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RoundedRectangleSegment side)
        {
            // Line segments connect their start and end points. Arc segments use their center, and
            // the direction value 1 draws them counterclockwise from start to end.
            SolidWorks.Interop.sldworks.SketchSegment result = side.Kind ==
                RoundedRectangleSegmentKind.Line
                    ? sketchManager.CreateLine(
                        side.StartX,
                        side.StartY,
                        0,
                        side.EndX,
                        side.EndY,
                        0)
                    : sketchManager.CreateArc(
                        side.CenterX,
                        side.CenterY,
                        0,
                        side.StartX,
                        side.StartY,
                        0,
                        side.EndX,
                        side.EndY,
                        0,
                        1);

            if (result == null)
            {
                throw new System.InvalidOperationException(
                    "[KEYBODY-004] Failed to create the key outline.");
            }

            return result;
        }

        private static void AddOutlineRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment[] sides,
            RoundedRectangleSegment[] outline)
        {
            // The contour is connected before the orientation relations. Only the top and bottom
            // sides are forced horizontal.
            WasherSketchBuilder.ConnectClosedContour(model, sides);
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                sides[BottomSide],
                "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                sides[TopSide],
                "sgHORIZONTAL2D");

            // A straight end is made vertical. A rounded end is made tangent to both the bottom
            // and the top, which keeps the semicircular shape once the sides are fixed.
            foreach (int index in
                new[] { RightEnd, LeftEnd })
            {
                if (outline[index].Kind == RoundedRectangleSegmentKind.Line)
                {
                    SketchConstraintBuilder.AddSegmentRelation(
                        model,
                        sides[index],
                        "sgVERTICAL2D");
                    continue;
                }

                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    sides[index],
                    sides[BottomSide],
                    "sgTANGENT");
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    sides[index],
                    sides[TopSide],
                    "sgTANGENT");
            }
        }

        private static HolePattern CreateHoles(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            double[] centers,
            double diameter)
        {
            var circles = new SolidWorks.Interop.sldworks.SketchSegment[centers.Length];

            for (var index = 0; index < centers.Length; index++)
            {
                circles[index] = SketchPrimitiveBuilder.CreateCircle(
                    sketchManager,
                    centers[index],
                    0,
                    diameter / 2);
            }

            // A spacing construction line is drawn only for exactly two holes, from the first
            // center to the second. One hole or none gives a null spacing.
            SolidWorks.Interop.sldworks.SketchSegment spacing = centers.Length == 2
                ? SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    centers[0],
                    0,
                    centers[1],
                    0)
                : null;

            return new HolePattern(circles, spacing, diameter);
        }

        private static void AddHoleRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            HolePattern holes)
        {
            // A single hole has its center pinned to the origin, which centers it on the key.
            if (holes.Circles.Length == 1)
            {
                SketchConstraintBuilder.AddOriginRelation(
                    model,
                    SketchDefinitionTools.GetArcCenter(holes.Circles[0]));
            }

            if (holes.Spacing == null)
            {
                return;
            }

            // Both ends of the spacing line are tied to the hole centers. The line is then made
            // horizontal with its midpoint on the origin, and the circles are given equal size, so
            // the pair sits symmetrically about the origin.
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(holes.Spacing, true),
                SketchDefinitionTools.GetArcCenter(holes.Circles[0]));
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(holes.Spacing, false),
                SketchDefinitionTools.GetArcCenter(holes.Circles[1]));
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                holes.Spacing,
                "sgHORIZONTAL2D");
            SketchDefinitionTools
                .AddOriginMidpointRelation(model, holes.Spacing);
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                holes.Circles[1],
                holes.Circles[0],
                "sgSAMELENGTH");
        }

        private static void AddBodyDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            ParallelKeyGeometry geometry,
            SolidWorks.Interop.sldworks.SketchSegment lengthAxis,
            SolidWorks.Interop.sldworks.SketchSegment widthAxis,
            HolePattern retaining,
            HolePattern jacking)
        {
            // The label offset scales the distance of every label from the outline.
            double labelOffset = SketchDefinitionTools.GetLabelOffset(
                geometry.Length,
                geometry.Width);
            double halfWidth = geometry.Width / 2;

            // The length label sits below the body at two offsets. For example, a Width of 8 and
            // an offset of 1 place it at y = -6, and the width label sits to the right at x =
            // Length/2 + 1.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                lengthAxis,
                true,
                0,
                -halfWidth - (2 * labelOffset),
                "l");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                widthAxis,
                false,
                (geometry.Length / 2) + labelOffset,
                0,
                "b");
            // The retaining-hole labels go above the body and the jacking-hole labels go below it,
            // each at one offset from the edge.
            AddHoleDimensions(
                model,
                retaining,
                halfWidth + labelOffset,
                "d3",
                "RetainingHoleSpacing");
            AddHoleDimensions(
                model,
                jacking,
                -halfWidth - labelOffset,
                "D1",
                "JackingThreadSpacing");
        }

        private static void AddHoleDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            HolePattern holes,
            double labelY,
            string diameterName,
            string spacingName)
        {
            // A hole set with no circles gets no dimensions.
            if (holes.Circles.Length == 0)
            {
                return;
            }

            double centerX =
                SketchDefinitionTools.GetArcCenter(holes.Circles[0]).X;
            // The diameter label is placed one diameter to the right of the first circle's center.
            SketchConstraintBuilder.AddDiameterDimension(
                model,
                holes.Circles[0],
                centerX + holes.Diameter,
                labelY,
                diameterName);

            if (holes.Spacing == null)
            {
                return;
            }

            // The spacing label is placed 1.5 times farther out on the same side. For jacking
            // holes with labelY -5 it lands at -7.5, beyond the length label at -6 in the example
            // above.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                holes.Spacing,
                true,
                0,
                labelY * 1.5,
                spacingName);
        }

        /// <summary>
        /// Groups a hole set's circles, its optional spacing line and its diameter, so that the
        /// relation and dimension steps work on the same segments.
        /// </summary>
        private sealed class HolePattern
        {
            internal HolePattern(
                SolidWorks.Interop.sldworks.SketchSegment[] circles,
                SolidWorks.Interop.sldworks.SketchSegment spacing,
                double diameter)
            {
                Circles = circles;
                Spacing = spacing;
                Diameter = diameter;
            }

            internal SolidWorks.Interop.sldworks.SketchSegment[] Circles
            {
                get;
                private set;
            }

            internal SolidWorks.Interop.sldworks.SketchSegment Spacing
            {
                get;
                private set;
            }

            internal double Diameter
            {
                get;
                private set;
            }
        }
    }
}
