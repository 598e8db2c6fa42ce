/*
 * Draws, constrains and dimensions the half-section of a pan head screw on the front plane and
 * returns it as a PanHeadScrewRevolveProfile for revolving. Coordinates put x along the screw
 * axis, from the dome apex at the origin to the end face at TotalLength, and y as the radius. The
 * closed contour runs end face, shank, under-head fillet arc, under-head face, head band and dome,
 * then back along the axis on BaseLine. A centreline drawn left of the origin serves as the
 * revolve axis. CreateProfileSketch fixes the order: open the sketch, draw every segment, add the
 * coincident, orientation, tangent and origin relations, add the six named dimensions, then close
 * the sketch and capture its feature.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class PanHeadScrewProfileBuilder
    {
        /// <summary>
        /// Names in the order the dimension methods read them by index: 0 to 2 for the head (k, dk,
        /// rf) and 3 to 5 for the shank (l, d, r); reordering the array renames the dimensions.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "k",
            "dk",
            "rf",
            "l",
            "d",
            "r"
        };

        /// <summary>
        /// Index passed to ReferencePlaneSelector to pick the plane the profile is sketched on.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// CreateArc directions: 1 sweeps the dome counter-clockwise from the band start over to
        /// the apex, and -1 sweeps the under-head fillet clockwise through a quarter turn.
        /// </summary>
        private const int DomeArcDirection = 1;
        private const int UnderHeadArcDirection = -1;

        public static PanHeadScrewRevolveProfile CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            PanHeadScrewGeometry geometry)
        {
            OpenProfileSketch(model);
            // The returned name is the one later passed to TraceIncompleteDefinition.
            string sketchName = SketchDefinitionTools.SetActiveSketchName(
                model,
                "BodyProfile");

            SketchManager sketchManager = model.SketchManager;
            // Assigned inside the BuildGeometry callback; if the callback never runs it stays
            // null, which AddProfileRelations checks.
            PanHeadScrewRevolveProfile profile = null;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => profile = CreateProfileGeometry(sketchManager, geometry));
            AddProfileRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddProfileDimensions(model, profile, geometry));

            // Runs while the sketch is still open, before InsertSketch closes it.
            SketchDefinitionTools.TraceIncompleteDefinition(
                model,
                sketchName);
            // With a sketch active, InsertSketch(true) closes it; GetSketchFeature must follow at
            // once, since it takes the last feature added.
            sketchManager.InsertSketch(true);
            profile.SketchFeature = GetSketchFeature(model);

            return profile;
        }

        private static void OpenProfileSketch(ModelDoc2 model)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(
                model,
                FrontPlaneIndex);

            // Select2(false, 0) replaces the selection with the plane, so the InsertSketch call
            // below opens the sketch on that plane.
            model.ClearSelection2(true);
            if (frontPlane == null || !frontPlane.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[PANPROF-001] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-002] Failed to open the screw profile sketch.");
            }
        }

        private static Feature GetSketchFeature(ModelDoc2 model)
        {
            // Relies on the just-closed sketch being the newest feature; any feature added between
            // closing the sketch and this call would be returned instead.
            Feature feature = model.Extension.GetLastFeatureAdded();
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-003] Failed to resolve the screw profile " +
                    "sketch.");
            }

            return feature;
        }

        private static PanHeadScrewRevolveProfile CreateProfileGeometry(
            SketchManager sketchManager,
            PanHeadScrewGeometry geometry)
        {
            // Each segment is drawn so that its end point is the next segment's start. For
            // example, with TotalLength 13 and ShankRadius 2, EndFace runs from (13,0) to (13,2),
            // Shank starts at (13,2), and BaseLine returns from the origin to (13,0).
            double shankRadius = geometry.ShankRadius;
            double totalLength = geometry.TotalLength;

            return new PanHeadScrewRevolveProfile
            {
                EndFace = CreateLine(
                    sketchManager,
                    totalLength,
                    0,
                    totalLength,
                    shankRadius),
                Shank = CreateLine(
                    sketchManager,
                    totalLength,
                    shankRadius,
                    geometry.ShankStart,
                    shankRadius),
                UnderHeadArc = CreateUnderHeadArc(sketchManager, geometry),
                UnderHeadFace = CreateLine(
                    sketchManager,
                    geometry.HeadHeight,
                    shankRadius + geometry.UnderHeadRadius,
                    geometry.HeadHeight,
                    geometry.HeadRadius),
                HeadBand = CreateLine(
                    sketchManager,
                    geometry.HeadHeight,
                    geometry.HeadRadius,
                    geometry.HeadBandStart,
                    geometry.HeadRadius),
                HeadDome = CreateHeadDome(sketchManager, geometry),
                BaseLine = CreateLine(sketchManager, 0, 0, totalLength, 0),
                Axis = CreateRevolutionAxis(sketchManager, geometry)
            };
        }

        /// <summary>
        /// For a true circular arc the band start at (HeadBandStart, HeadRadius) must also lie at
        /// distance HeadTopRadius from the centre, the same as the origin does.
        /// </summary>
        private static SketchSegment CreateHeadDome(
            SketchManager sketchManager,
            PanHeadScrewGeometry geometry)
        {
            // Centre at (HeadTopRadius, 0), starting at the head band start and ending at the
            // origin (apex), so the dome meets the axis at x = 0.
            SketchSegment dome = sketchManager.CreateArc(
                geometry.HeadTopRadius,
                0,
                0,
                geometry.HeadBandStart,
                geometry.HeadRadius,
                0,
                0,
                0,
                0,
                DomeArcDirection);

            if (dome == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-004] Failed to create the screw head dome.");
            }

            return dome;
        }

        private static SketchSegment CreateUnderHeadArc(
            SketchManager sketchManager,
            PanHeadScrewGeometry geometry)
        {
            double underHeadRadius = geometry.UnderHeadRadius;
            double shankRadius = geometry.ShankRadius;

            // The centre sits at (ShankStart, ShankRadius + UnderHeadRadius), straight above the
            // shank's end, so the arc leaves the shank tangentially. The end point lies on the
            // same circle only when ShankStart = HeadHeight + UnderHeadRadius; for example,
            // HeadHeight 3 and UnderHeadRadius 0.4 need ShankStart 3.4.
            SketchSegment arc = sketchManager.CreateArc(
                geometry.ShankStart,
                shankRadius + underHeadRadius,
                0,
                geometry.ShankStart,
                shankRadius,
                0,
                geometry.HeadHeight,
                shankRadius + underHeadRadius,
                0,
                UnderHeadArcDirection);

            if (arc == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-005] Failed to create the radius under the " +
                    "screw head.");
            }

            return arc;
        }

        private static SketchSegment CreateRevolutionAxis(
            SketchManager sketchManager,
            PanHeadScrewGeometry geometry)
        {
            // The centreline runs from (-axisLength, 0) to the origin, outside the contour but
            // collinear with BaseLine; HeadHeight 3 and HeadRadius 4 give a line from x = -4 to 0.
            double axisLength = Math.Max(
                geometry.HeadHeight,
                geometry.HeadRadius);
            SketchSegment axis = sketchManager.CreateCenterLine(
                -axisLength,
                0,
                0,
                0,
                0,
                0);

            if (axis == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-006] Failed to create the screw revolution " +
                    "axis.");
            }

            return axis;
        }

        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            SketchSegment line = sketchManager.CreateLine(
                startX,
                startY,
                0,
                endX,
                endY,
                0);

            // Every line failure shares PANPROF-007, so the message does not say which segment
            // failed.
            if (line == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-007] Failed to create the screw profile.");
            }

            return line;
        }

        private static void AddProfileRelations(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile)
        {
            // Checks the callback result before any relation reads the segments.
            if (profile == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-008] Screw profile geometry was not created.");
            }

            ConnectProfileSegments(model, profile);
            AddOrientationRelations(model, profile);
            AddUnderHeadRelations(model, profile);
            AddDomeRelations(model, profile);
        }

        private static void ConnectProfileSegments(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile)
        {
            SketchSegment[] contour = profile.GetContour();

            for (int index = 0; index < contour.Length; index++)
            {
                SketchSegment current = contour[index];
                // The modulo wraps the last index to the first, so BaseLine's end is joined to
                // EndFace's start; the seven contour segments give seven coincidences that close
                // the loop, and the axis is not part of it.
                SketchSegment next = contour[(index + 1) % contour.Length];

                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(current, false),
                    SketchConstraintBuilder.GetSegmentPoint(next, true));
            }
        }

        private static void AddOrientationRelations(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile)
        {
            // Axis, base line, shank and head band are made horizontal, and the end face and
            // under-head face vertical; the two arcs are held by tangency and centre relations
            // instead.
            AddSegmentRelation(model, profile.Axis, true);
            AddSegmentRelation(model, profile.BaseLine, true);
            AddSegmentRelation(model, profile.Shank, true);
            AddSegmentRelation(model, profile.HeadBand, true);
            AddSegmentRelation(model, profile.EndFace, false);
            AddSegmentRelation(model, profile.UnderHeadFace, false);
        }

        private static void AddSegmentRelation(
            ModelDoc2 model,
            SketchSegment segment,
            bool isHorizontal)
        {
            string relationType = isHorizontal
                ? "sgHORIZONTAL2D"
                : "sgVERTICAL2D";

            SketchConstraintBuilder.AddSegmentRelation(
                model,
                segment,
                relationType);
        }

        private static void AddUnderHeadRelations(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile)
        {
            // Tangency on both sides makes the fillet blend smoothly from the shank into the
            // under-head face.
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                profile.Shank,
                profile.UnderHeadArc,
                "sgTANGENT");
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                profile.UnderHeadArc,
                profile.UnderHeadFace,
                "sgTANGENT");
        }

        private static void AddDomeRelations(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile)
        {
            // Keeping the dome centre on BaseLine puts it on the revolve axis, so the dome crosses
            // the axis square and revolves into a smooth top.
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                GetDomeCenter(profile.HeadDome),
                profile.BaseLine);

            // The apex is the dome's end point; tying the axis end to it and fixing it at the
            // origin anchors the sketch.
            SketchPoint apex = profile.GetApexPoint();
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
                apex);
            SketchConstraintBuilder.AddOriginRelation(model, apex);
        }

        private static SketchPoint GetDomeCenter(SketchSegment dome)
        {
            // A segment that is not an arc, or an arc with no centre point, ends in PANPROF-009
            // through the null-conditional cast.
            SketchArc arc = dome as SketchArc;
            SketchPoint center = arc?.GetCenterPoint2() as SketchPoint;
            if (center == null)
            {
                throw new InvalidOperationException(
                    "[PANPROF-009] Failed to resolve the screw head dome " +
                    "centre.");
            }

            return center;
        }

        private static void AddProfileDimensions(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile,
            PanHeadScrewGeometry geometry)
        {
            AddHeadDimensions(model, profile, geometry);
            AddShankDimensions(model, profile, geometry);
        }

        private static void AddHeadDimensions(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile,
            PanHeadScrewGeometry geometry)
        {
            SketchPoint apex = profile.GetApexPoint();
            SketchPoint underHeadLineStart =
                SketchConstraintBuilder.GetSegmentPoint(
                    profile.UnderHeadFace,
                    false);

            // k is the distance from the apex to an end of the under-head face, which lies at x =
            // HeadHeight. Its text sits below the axis at (HeadHeight/2, -0.45·HeadRadius), for
            // example (1.5, -1.8) for HeadHeight 3 and HeadRadius 4.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                apex,
                underHeadLineStart,
                true,
                geometry.HeadHeight / 2,
                -geometry.HeadRadius * 0.45,
                DimensionNames[0]);
            // dk is a diameter dimension of the head band measured about the axis; the array gives
            // the text position.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.HeadBand,
                profile.Axis,
                new[]
                {
                    -geometry.HeadRadius * 0.5,
                    geometry.HeadRadius / 2,
                    0
                },
                DimensionNames[1]);
            // rf dimensions the dome radius, with its text placed left of and above the head.
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.HeadDome,
                -geometry.HeadRadius * 0.3,
                geometry.HeadRadius * 1.3,
                DimensionNames[2]);
        }

        private static void AddShankDimensions(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile,
            PanHeadScrewGeometry geometry)
        {
            // l spans from the under-head face to the end face, so it measures the length under
            // the head (TotalLength - HeadHeight), not the overall length.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.UnderHeadFace,
                profile.EndFace,
                true,
                geometry.HeadHeight + geometry.ScrewLength / 2,
                geometry.HeadRadius * 1.5,
                DimensionNames[3]);
            // d is the shank diameter about the axis, labelled 65% of the screw length past the
            // head.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.Shank,
                profile.Axis,
                new[]
                {
                    geometry.HeadHeight + geometry.ScrewLength * 0.65,
                    geometry.ShankRadius / 2,
                    0
                },
                DimensionNames[4]);
            // r is the under-head fillet radius, its label offset by 1.8 fillet radii from the
            // shank start and from the shank surface.
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.UnderHeadArc,
                geometry.ShankStart + geometry.UnderHeadRadius * 1.8,
                geometry.ShankRadius + geometry.UnderHeadRadius * 1.8,
                DimensionNames[5]);
        }
    }
}
