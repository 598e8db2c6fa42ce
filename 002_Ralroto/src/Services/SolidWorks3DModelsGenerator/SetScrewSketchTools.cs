/*
 * Builds the closed revolve sketch of a set screw on the front plane in a fixed order: open the
 * sketch, let one callback draw segments into a SetScrewProfile, tie the outline shut and to the
 * origin, let a second callback add dimensions, then close the sketch and keep its feature. The
 * callbacks draw with the socket end, line and axis helpers here. The dimension helpers give each
 * value its name and a label position worked out from the screw's radius and length. X runs along
 * the screw from the socket end at the origin, and Y is the radius.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Sketching shared by the set screw point builders: the socket end, lines, the revolve axis and
    /// the dimensions every point type carries.
    /// </summary>
    internal static class SetScrewSketchTools
    {
        /// <summary>
        /// Passed to ReferencePlaneSelector.GetReferencePlane to find the plane the profile is
        /// drawn on.
        /// </summary>
        private const int FrontPlaneIndex = 0;

        /// <summary>Screw length, thread diameter, root diameter at the socket end, socket chamfer and point cone angles.</summary>
        internal static readonly string[] CommonDimensionNames = { "l", "d", "df", "SocketChamferAngle", "PointAngle" };

        /// <summary>
        /// Draws the outline with createGeometry, ties consecutive segments together and to the
        /// origin, dimensions it with addDimensions and returns it with its closed sketch feature.
        /// </summary>
        public static SetScrewProfile CreateProfileSketch(SldWorks application, ModelDoc2 model,
            Func<SketchManager, SetScrewProfile> createGeometry, Action<SetScrewProfile> addDimensions)
        {
            OpenProfileSketch(model);
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            SketchManager sketchManager = model.SketchManager;
            SetScrewProfile profile = null;
            // profile is only set inside the callback, so the null check below catches a callback
            // that returned null or one that was never run.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () => profile = createGeometry(sketchManager));
            if (profile == null)
                throw new InvalidOperationException("[SSSKETCH-001] Set screw profile geometry was not created.");
            // Relations come before dimensions, so the dimensions are added to an outline already
            // closed and pinned to the origin.
            AddProfileRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(application, () => addDimensions(profile));
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // InsertSketch(true) on an open sketch closes it; only then is the sketch the last
            // feature added, which the next line reads.
            sketchManager.InsertSketch(true);
            profile.SketchFeature = model.Extension.GetLastFeatureAdded();
            if (profile.SketchFeature == null)
                throw new InvalidOperationException("[SSSKETCH-002] Failed to resolve the set screw profile sketch.");
            return profile;
        }

        private static void OpenProfileSketch(ModelDoc2 model)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            // Clearing first leaves the front plane as the only selection, since InsertSketch
            // opens the sketch on the selected plane.
            model.ClearSelection2(true);
            if (frontPlane == null || !frontPlane.Select2(false, 0))
                throw new InvalidOperationException("[SSSKETCH-003] Front reference plane was not found.");
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
                throw new InvalidOperationException("[SSSKETCH-004] Failed to open the set screw profile sketch.");
        }

        /// <summary>The end face on the axis, the socket chamfer up to the crest, and the crest out to the point.</summary>
        public static SetScrewProfile CreateSocketEnd(SketchManager sketchManager, SetScrewGeometry geometry)
        {
            // Only the three segments every point type shares; the point builder adds the rest.
            // With MinorRadius 3.2, Radius 4 and SocketChamferLength 0.8, the outline runs from
            // (0,0) up to (0,3.2), out to (0.8,4), then along y = 4 to (PointStartX,4).
            return new SetScrewProfile
            {
                EndFace = CreateLine(sketchManager, 0, 0, 0, geometry.MinorRadius),
                SocketChamfer = CreateLine(sketchManager, 0, geometry.MinorRadius, geometry.SocketChamferLength, geometry.Radius),
                Crest = CreateLine(sketchManager, geometry.SocketChamferLength, geometry.Radius, geometry.PointStartX, geometry.Radius)
            };
        }

        public static SketchSegment CreateLine(SketchManager sketchManager, double startX, double startY, double endX, double endY)
        {
            // Every point lies in the sketch plane, so Z is 0; a null segment becomes an exception
            // instead of a gap in the profile.
            SketchSegment line = sketchManager.CreateLine(startX, startY, 0, endX, endY, 0);
            if (line == null)
                throw new InvalidOperationException("[SSSKETCH-005] Failed to create the set screw profile.");
            return line;
        }

        /// <summary>Drawn behind the socket end so it does not overlap the base line.</summary>
        public static SketchSegment CreateRevolutionAxis(SketchManager sketchManager, SetScrewGeometry geometry)
        {
            // It ends at the origin, where AddProfileRelations anchors its end point.
            SketchSegment axis = sketchManager.CreateCenterLine(-geometry.Radius, 0, 0, 0, 0, 0);
            if (axis == null)
                throw new InvalidOperationException("[SSSKETCH-006] Failed to create the set screw revolution axis.");
            return axis;
        }

        public static SketchPoint GetSocketCenter(SetScrewProfile profile)
        {
            // The end face is drawn from (0,0), so its first point is the socket centre, the point
            // fixed to the origin and measured from for l.
            return SketchConstraintBuilder.GetSegmentPoint(profile.EndFace, true);
        }

        private static void AddProfileRelations(ModelDoc2 model, SetScrewProfile profile)
        {
            // GetContour drops the null point segments, so the loop closes whatever set of
            // segments the point type drew.
            SketchSegment[] contour = profile.GetContour();
            for (int index = 0; index < contour.Length; index++)
            {
                // Joins each segment's end to the next one's start; the modulo wraps the last
                // pair, so with 6 segments index 5 joins back to index 0, the end face.
                SketchConstraintBuilder.AddCoincidentRelation(model,
                    SketchConstraintBuilder.GetSegmentPoint(contour[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(contour[(index + 1) % contour.Length], true));
            }
            SketchConstraintBuilder.AddOriginRelation(model, GetSocketCenter(profile));
            SketchConstraintBuilder.AddSegmentRelation(model, profile.EndFace, "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, profile.Crest, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, profile.BaseLine, "sgHORIZONTAL2D");
            // The axis is not in the contour, so it gets its own horizontal relation and origin
            // anchor.
            SketchConstraintBuilder.AddSegmentRelation(model, profile.Axis, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false));
            if (profile.TipFace != null)
                SketchConstraintBuilder.AddSegmentRelation(model, profile.TipFace, "sgVERTICAL2D");
            if (profile.DogCylinder != null)
                SketchConstraintBuilder.AddSegmentRelation(model, profile.DogCylinder, "sgHORIZONTAL2D");
        }

        public static void AddScrewLengthDimension(ModelDoc2 model, SetScrewProfile profile, SetScrewGeometry geometry)
        {
            // Measures from the socket centre to the start of the base line; the label sits
            // halfway along, 0.6 radius below the axis.
            SketchConstraintBuilder.AddPointDistanceDimension(model, GetSocketCenter(profile),
                SketchConstraintBuilder.GetSegmentPoint(profile.BaseLine, true), true,
                geometry.ScrewLength / 2d, -geometry.Radius * 0.6, "l");
        }

        public static void AddSocketEndDimensions(ModelDoc2 model, SetScrewProfile profile, SetScrewGeometry geometry)
        {
            // Both diameters are measured against the axis: d from the crest, labelled above at
            // 1.6 radius, and df from the end face's outer point, labelled left of the end face.
            // The chamfer angle label sits 0.8 radius out at 45° from (0, MinorRadius).
            SketchConstraintBuilder.AddAxisDiameterDimension(model, profile.Crest, profile.Axis,
                new[] { geometry.ScrewLength / 2d, geometry.Radius * 1.6, 0 }, "d");
            SketchConstraintBuilder.AddAxisDiameterDimension(model, SketchConstraintBuilder.GetSegmentPoint(profile.EndFace, false),
                profile.Axis, new[] { -geometry.Radius * 0.6, geometry.MinorRadius / 2d, 0 }, "df");
            AddAngleDimension(model, profile.SocketChamfer, profile.EndFace, 0, geometry.MinorRadius, 45d,
                geometry.Radius * 0.8, "SocketChamferAngle");
        }

        /// <summary>The angle between the point cone and the crest; pointAngleDegrees places the label.</summary>
        public static void AddPointConeAngleDimension(ModelDoc2 model, SetScrewProfile profile, SetScrewGeometry geometry, double pointAngleDegrees)
        {
            // Labels at half the point angle from the crest's end, where the cone starts; a 90°
            // point puts the label at 45°.
            AddAngleDimension(model, profile.PointCone, profile.Crest, geometry.PointStartX, geometry.Radius,
                pointAngleDegrees / 2d, geometry.Radius * 0.8, "PointAngle");
        }

        public static void AddTipFaceDimension(ModelDoc2 model, SetScrewProfile profile, SetScrewGeometry geometry, double pointRadius)
        {
            // Labelled just past the screw end, 0.4 radius beyond ScrewLength and halfway up the
            // tip face.
            SketchConstraintBuilder.AddAxisDiameterDimension(model, profile.TipFace, profile.Axis,
                new[] { geometry.ScrewLength + geometry.Radius * 0.4, pointRadius / 2d, 0 }, "dp");
        }

        /// <summary>Places the label at distance from (x, y), in the direction labelAngleDegrees.</summary>
        public static void AddAngleDimension(ModelDoc2 model, SketchSegment first, SketchSegment second, double x, double y,
            double labelAngleDegrees, double distance, string name)
        {
            // Polar offset in radians: from (10, 5) with 90° and distance 4, the label lands at
            // about (10, 9).
            double angle = labelAngleDegrees * Math.PI / 180d;
            SketchConstraintBuilder.AddAngleDimension(model, first, second,
                x + distance * Math.Cos(angle), y + distance * Math.Sin(angle), name);
        }
    }
}
