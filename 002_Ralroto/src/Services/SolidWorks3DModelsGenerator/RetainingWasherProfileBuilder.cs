/*
 * Draws the closed retaining washer outline on the front plane from a RetainingWasherGeometry and
 * records each segment in a RetainingWasherProfile. The sketch is opened and named, segments are
 * created inside a SketchPrimitiveBuilder callback, and relations and dimensions are added before
 * the sketch is closed and its feature stored. The outline comes from three passes: prong flanks
 * and undercut steps at the top, seat arcs and opening edges below, then tip arcs and rim. Each
 * right-side piece mirrors its left partner by mapping angle θ to π − θ.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RetainingWasherProfileBuilder
    {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Direction flags for SketchManager.CreateArc: 1 draws counterclockwise from start to end,
        /// -1 clockwise.
        /// </summary>
        private const short CounterClockwiseArc = 1;
        private const short ClockwiseArc = -1;

        public static RetainingWasherProfile CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            RetainingWasherGeometry geometry)
        {
            OpenProfileSketch(model);
            string profileName = SketchDefinitionTools.SetActiveSketchName(
                model, "BodyProfile");
            var sketchManager = model.SketchManager;
            // Set inside the BuildGeometry callback; the relation, dimension and feature steps
            // below use the instance it assigns.
            RetainingWasherProfile profile = null;

            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
                profile = CreateProfileGeometry(sketchManager, geometry));
            RetainingWasherProfileConstraints.AddRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                RetainingWasherProfileConstraints.AddDimensions(model, profile, geometry));
            SketchDefinitionTools.TraceIncompleteDefinition(model, profileName);
            // Leaves sketch mode so the sketch becomes the last added feature, which
            // GetSketchFeature then reads.
            sketchManager.InsertSketch(true);
            profile.SketchFeature = GetSketchFeature(model);
            return profile;
        }

        private static void OpenProfileSketch(ModelDoc2 model)
        {
            // A missing plane or a failed selection stops with RETWASHPROF-001. InsertSketch(true)
            // then opens a sketch on the selected plane, and if no sketch is active afterwards it
            // stops with RETWASHPROF-002.
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-001] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-002] Failed to open the retaining washer sketch.");
            }
        }

        private static Feature GetSketchFeature(ModelDoc2 model)
        {
            Feature feature = model.Extension.GetLastFeatureAdded();
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-003] Failed to resolve the retaining washer sketch.");
            }

            return feature;
        }

        private static RetainingWasherProfile CreateProfileGeometry(
            SketchManager sketchManager,
            RetainingWasherGeometry geometry)
        {
            // The three outline passes read only geometry values, not each other's segments, and
            // each fills its own profile properties.
            var profile = new RetainingWasherProfile();
            SetConstructionGeometry(sketchManager, profile, geometry);
            SetProngAndUndercuts(sketchManager, profile, geometry);
            SetSeatAndOpening(sketchManager, profile, geometry);
            SetArmsAndRim(sketchManager, profile, geometry);
            return profile;
        }

        private static void SetConstructionGeometry(
            SketchManager sketchManager,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            // Seat and outer circles become construction geometry, so they are not part of the
            // extruded region. The centerline runs from the origin along +Y to OuterRadius.
            profile.SeatCircle = SketchPrimitiveBuilder.CreateCircle(
                sketchManager, 0.0, 0.0, geometry.SeatRadius);
            profile.SeatCircle.ConstructionGeometry = true;
            profile.OuterCircle = SketchPrimitiveBuilder.CreateCircle(
                sketchManager, 0.0, 0.0, geometry.OuterRadius);
            profile.OuterCircle.ConstructionGeometry = true;
            profile.Axis = sketchManager.CreateCenterLine(
                0.0, 0.0, 0.0, 0.0, geometry.OuterRadius, 0.0);
            if (profile.Axis == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-004] Failed to create the retaining washer symmetry axis.");
            }
        }

        private static void SetProngAndUndercuts(
            SketchManager sketchManager,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            // With the fixed constants, leftTopAngle is 120 degrees and rightBottomAngle 160
            // degrees; mirrored, they become 60 and 20 degrees on the right.
            double leftTopAngle = Math.PI / 2.0 + geometry.ProngHalfAngle;
            double rightBottomAngle = geometry.UndercutEndAngle;
            // Shared apex of both prong flanks at the top of the seat circle, where the outline
            // starts and closes.
            double[] seatBase = { 0.0, geometry.SeatRadius };

            profile.ProngLeftFlank = CreateLine(
                sketchManager, seatBase, Polar(geometry.UndercutRadius, leftTopAngle));
            profile.LeftUndercutArc = CreateArc(
                sketchManager, geometry.UndercutRadius, leftTopAngle,
                rightBottomAngle, CounterClockwiseArc);
            // Radial step at 160 degrees from the undercut radius down to the seat radius; in the
            // example it runs from about (−11.51, 4.19) to (−9.40, 3.42).
            profile.LeftStep = CreateLine(
                sketchManager,
                Polar(geometry.UndercutRadius, rightBottomAngle),
                Polar(geometry.SeatRadius, rightBottomAngle));
            profile.RightStep = CreateLine(
                sketchManager,
                Polar(geometry.SeatRadius,
                    Math.PI - rightBottomAngle),
                Polar(geometry.UndercutRadius,
                    Math.PI - rightBottomAngle));
            profile.RightUndercutArc = CreateArc(
                sketchManager, geometry.UndercutRadius,
                Math.PI - rightBottomAngle,
                Math.PI - leftTopAngle, CounterClockwiseArc);
            profile.ProngRightFlank = CreateLine(
                sketchManager,
                Polar(geometry.UndercutRadius,
                    Math.PI - leftTopAngle), seatBase);
        }

        private static void SetSeatAndOpening(
            SketchManager sketchManager,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            // seatAngle is negative, so π − seatAngle lands lower left. With −60 degrees the left
            // seat arc runs counterclockwise from 160 to 240 degrees and ends at (−5, −8.66),
            // where the left opening edge starts. The right seat arc runs from −60 to 20 degrees.
            double rightBottomAngle = geometry.UndercutEndAngle;
            double seatAngle = geometry.OpeningSeatAngle;
            double[] left = { -geometry.HalfOpening, geometry.OpeningSeatHeight };
            double[] right = { geometry.HalfOpening, geometry.OpeningSeatHeight };

            profile.LeftSeatArc = CreateArc(
                sketchManager, geometry.SeatRadius, rightBottomAngle,
                Math.PI - seatAngle, CounterClockwiseArc);
            // Opening edges are vertical lines at x = ±HalfOpening from the seat circle down to
            // the tip center height, for example from y = −8.66 to −10.
            profile.LeftOpeningEdge = CreateLine(
                sketchManager, left,
                new[] { -geometry.HalfOpening, geometry.TipCenterY });
            profile.RightOpeningEdge = CreateLine(
                sketchManager, new[] { geometry.HalfOpening, geometry.TipCenterY }, right);
            profile.RightSeatArc = CreateArc(
                sketchManager, geometry.SeatRadius, seatAngle,
                Math.PI - rightBottomAngle, CounterClockwiseArc);
        }

        private static void SetArmsAndRim(
            SketchManager sketchManager,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            // tangentAngle is negative, about −0.927 rad. Each tip arc ends on this ray or its
            // mirror, where the tip circle touches the outer circle, so tip and rim arcs share
            // endpoints.
            double tangentAngle = geometry.OuterTangentAngle;
            double[] leftCenter = { -geometry.TipCenterX, geometry.TipCenterY };
            double[] rightCenter = { geometry.TipCenterX, geometry.TipCenterY };

            // Runs clockwise from angle 0, at the left opening edge's end (−5, −10), to
            // −tangentAngle − π. That is the mirror angle π − tangentAngle less a full turn,
            // giving (−9, −12) in the example, where the rim begins.
            profile.LeftTipArc = CreateArcAt(sketchManager, leftCenter, geometry.TipRadius,
                0.0, -tangentAngle - Math.PI, ClockwiseArc);
            // Clockwise from the lower-left ray to the lower-right ray, so the rim passes over the
            // top of the washer, from (−9, −12) to (9, −12) in the example.
            profile.OuterArc = CreateArc(sketchManager, geometry.OuterRadius,
                Math.PI - tangentAngle, tangentAngle, ClockwiseArc);
            // Runs clockwise from the rim joint at (9, −12) to angle −π, ending at (5, −10) on the
            // right opening edge.
            profile.RightTipArc = CreateArcAt(sketchManager, rightCenter, geometry.TipRadius,
                tangentAngle, -Math.PI, ClockwiseArc);
        }

        private static double[] Polar(double radius, double angle)
        {
            return new[]
            {
                radius * Math.Cos(angle),
                radius * Math.Sin(angle)
            };
        }

        private static SketchSegment CreateArc(
            SketchManager sketchManager,
            double radius,
            double startAngle,
            double endAngle,
            short direction)
        {
            // A zeroed two-element array centers the arc on the sketch origin.
            return CreateArcAt(sketchManager, new double[2],
                radius, startAngle, endAngle, direction);
        }

        private static SketchSegment CreateArcAt(
            SketchManager sketchManager,
            double[] center,
            double radius,
            double startAngle,
            double endAngle,
            short direction)
        {
            // Start and end points are offsets from the center at the given angles, with every
            // point at z = 0. A null arc stops with RETWASHPROF-005.
            double[] start = Polar(radius, startAngle);
            double[] end = Polar(radius, endAngle);
            var arc = sketchManager.CreateArc(
                center[0], center[1], 0,
                center[0] + start[0], center[1] + start[1], 0,
                center[0] + end[0], center[1] + end[1], 0,
                direction);
            if (arc == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-005] Failed to create a retaining washer arc.");
            }

            return arc;
        }

        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            double[] start,
            double[] end)
        {
            var line = sketchManager.CreateLine(
                start[0], start[1], 0, end[0], end[1], 0);
            if (line == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-006] Failed to create a retaining washer profile edge.");
            }

            return line;
        }
    }
}
