using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds an editable wireframe profile for the revolved eye bolt body.
    /// </summary>
    internal static class LiftingEyeBoltProfileBuilder
    {
        /// <summary>
        /// Index passed to ReferencePlaneSelector; the profile is drawn on this plane with X along
        /// the bolt axis and Y as radius.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Direction flag for CreateArc; the undercut arc is drawn counter-clockwise from the
        /// seating face end to the neck end.
        /// </summary>
        private const int CounterClockwiseArc = 1;

        /// <summary>
        /// Creates the eye bolt profile sketch on the SolidWorks editing plane.
        /// </summary>
        /// <param name="application">SolidWorks application.</param>
        /// <param name="model">Model document.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        /// <returns>Metadata for the created profile.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the sketch cannot be created.</exception>
        public static LiftingEyeBoltRevolveProfile CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            LiftingEyeBoltGeometry geometry)
        {
            // The plane must be selected and the sketch opened before any geometry is created,
            // because CreateLine and CreateArc draw into the active sketch.
            OpenProfileSketch(model);

            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            SketchManager sketchManager = model.SketchManager;
            LiftingEyeBoltRevolveProfile profile = null;

            // The profile is assigned inside the delegate, so it stays null if the delegate never
            // runs; AddProfileRelations throws in that case.
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                delegate { profile = CreateProfileGeometry(sketchManager, geometry); });
            // Relations are added before dimensions so that each dimension drives an already
            // connected and oriented contour instead of moving loose segments.
            AddProfileRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                delegate { AddProfileDimensions(model, profile, geometry); });
            // Runs while the sketch is still open, so the definition state reported is the state
            // of this sketch.
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Calling InsertSketch again closes the sketch; only after that does the sketch exist
            // as the last added feature.
            sketchManager.InsertSketch(true);
            // Relies on no other feature being added between closing the sketch and this lookup.
            profile.SketchFeature = GetSketchFeature(model);
            return profile;
        }

        /// <summary>
        /// Opens the standard eye bolt profile sketch.
        /// </summary>
        /// <param name="model">Model document.</param>
        private static void OpenProfileSketch(ModelDoc2 model)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);

            model.ClearSelection2(true);

            // A null plane and a failed selection both mean the sketch cannot be placed, so they
            // raise the same error.
            if (frontPlane == null || !frontPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[EYEBOLTPROF-001] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);

            // InsertSketch does not return a status, so the active sketch is checked to confirm
            // the sketch actually opened.
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[EYEBOLTPROF-002] Failed to open the eye bolt profile sketch.");
            }
        }

        /// <summary>
        /// Resolves the created sketch feature.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <returns>Created sketch feature.</returns>
        private static Feature GetSketchFeature(ModelDoc2 model)
        {
            Feature feature = model.Extension.GetLastFeatureAdded() as Feature;

            if (feature == null)
            {
                throw new InvalidOperationException("[EYEBOLTPROF-003] Failed to resolve the eye bolt profile sketch.");
            }

            return feature;
        }

        /// <summary>
        /// Creates line segments for the revolved cross-section profile.
        /// </summary>
        /// <param name="sketchManager">Active sketch manager.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        /// <returns>Profile segment metadata.</returns>
        private static LiftingEyeBoltRevolveProfile CreateProfileGeometry(
            SketchManager sketchManager,
            LiftingEyeBoltGeometry geometry)
        {
            // X runs along the bolt axis and Y is the radius. The collar sits at negative X, from
            // -CollarHeight to 0, with the seating face at X = 0. For example, CollarHeight 0.01
            // puts the collar top at X = -0.01.
            double collarBottom = -geometry.CollarHeight;
            double collarRadius = geometry.CollarRadius;
            double neckRadius = geometry.NeckRadius;
            // Outer radius of the seating face where it meets the undercut arc: NeckRadius plus
            // the undercut radius. For example, 0.008 + 0.002 = 0.010.
            double underCollarRadius = geometry.NeckRadius + geometry.UnderCollarRadius;
            double threadStart = geometry.ThreadStartDistance;
            double totalLength = geometry.ShankLength;

            // Segments are created in contour order, and each start point equals the previous end
            // point, so ConnectProfileSegments only joins points that already coincide.
            return new LiftingEyeBoltRevolveProfile
            {
                CollarTopFace = CreateLine(
                    sketchManager,
                    collarBottom,
                    0,
                    collarBottom,
                    collarRadius),
                CollarOuter = CreateLine(
                    sketchManager,
                    collarBottom,
                    collarRadius,
                    0,
                    collarRadius),
                SeatingFace = CreateLine(
                    sketchManager,
                    0,
                    collarRadius,
                    0,
                    underCollarRadius),
                UndercutArc = CreateUndercutArc(sketchManager, geometry),
                Neck = CreateLine(
                    sketchManager,
                    geometry.UnderCollarRadius,
                    neckRadius,
                    threadStart,
                    neckRadius),
                ThreadShoulder = CreateLine(
                    sketchManager,
                    threadStart,
                    neckRadius,
                    threadStart,
                    geometry.ShankRadius),
                Shank = CreateLine(
                    sketchManager,
                    threadStart,
                    geometry.ShankRadius,
                    totalLength,
                    geometry.ShankRadius),
                EndFace = CreateLine(
                    sketchManager,
                    totalLength,
                    geometry.ShankRadius,
                    totalLength,
                    0),
                ShankBase = CreateLine(
                    sketchManager,
                    totalLength,
                    0,
                    0,
                    0),
                CollarBase = CreateLine(
                    sketchManager,
                    0,
                    0,
                    collarBottom,
                    0),
                Axis = CreateRevolutionAxis(sketchManager, geometry)
            };
        }

        /// <summary>
        /// Creates the undercut arc below the collar.
        /// </summary>
        /// <param name="sketchManager">Active sketch manager.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        /// <returns>Undercut arc segment.</returns>
        private static SketchSegment CreateUndercutArc(
            SketchManager sketchManager,
            LiftingEyeBoltGeometry geometry)
        {
            // Quarter arc centred at (r, NeckRadius + r), running from (0, NeckRadius + r) to (r,
            // NeckRadius). Its start is tangent to the vertical seating face and its end is
            // tangent to the horizontal neck.
            double underCollarRadius = geometry.UnderCollarRadius;
            double arcCenterY = geometry.NeckRadius + underCollarRadius;
            SketchSegment arc = sketchManager.CreateArc(
                underCollarRadius,
                arcCenterY,
                0,
                0,
                arcCenterY,
                0,
                underCollarRadius,
                geometry.NeckRadius,
                0,
                CounterClockwiseArc) as SketchSegment;

            if (arc == null)
            {
                throw new InvalidOperationException("[EYEBOLTPROF-004] Failed to create the undercut under the collar.");
            }

            return arc;
        }

        /// <summary>
        /// Creates the centerline used as the SolidWorks revolution axis.
        /// </summary>
        /// <param name="sketchManager">Active sketch manager.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        /// <returns>Revolution axis segment.</returns>
        private static SketchSegment CreateRevolutionAxis(
            SketchManager sketchManager,
            LiftingEyeBoltGeometry geometry)
        {
            // The centerline ends at the collar top on the axis and extends one collar radius
            // beyond it. For example, CollarHeight 0.01 and CollarRadius 0.02 give X from -0.03 to
            // -0.01.
            double axisStart = -geometry.CollarHeight - geometry.CollarRadius;
            SketchSegment axis = sketchManager.CreateCenterLine(
                axisStart,
                0,
                0,
                -geometry.CollarHeight,
                0,
                0) as SketchSegment;

            if (axis == null)
            {
                throw new InvalidOperationException("[EYEBOLTPROF-005] Failed to create the eye bolt revolution axis.");
            }

            return axis;
        }

        /// <summary>
        /// Creates one profile line through the active sketch manager.
        /// </summary>
        /// <param name="sketchManager">Active sketch manager.</param>
        /// <param name="startX">Start X coordinate.</param>
        /// <param name="startY">Start Y coordinate.</param>
        /// <param name="endX">End X coordinate.</param>
        /// <param name="endY">End Y coordinate.</param>
        /// <returns>Created line segment.</returns>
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
                0) as SketchSegment;

            // The SketchSegment cast returns null if the API did not create a line, so every line
            // goes through this single check.
            if (line == null)
            {
                throw new InvalidOperationException("[EYEBOLTPROF-006] Failed to create the eye bolt profile.");
            }

            return line;
        }

        /// <summary>
        /// Adds editable 2D constraints to the revolved profile.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        private static void AddProfileRelations(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile)
        {
            // Guards against BuildGeometry returning without running the geometry delegate.
            if (profile == null)
            {
                throw new InvalidOperationException("[EYEBOLTPROF-007] Eye bolt profile geometry was not created.");
            }

            ConnectProfileSegments(model, profile);
            AddOrientationRelations(model, profile);
            // The two tangent relations tie the undercut arc to the seating face and the neck, so
            // changing r keeps the transitions smooth.
            SketchConstraintBuilder.AddSegmentPairRelation(model, profile.SeatingFace, profile.UndercutArc, "sgTANGENT");
            SketchConstraintBuilder.AddSegmentPairRelation(model, profile.UndercutArc, profile.Neck, "sgTANGENT");

            // Start point of CollarTopFace, which lies on the axis at X = -CollarHeight, where the
            // centerline ends.
            SketchPoint collarTopRightCorner = SketchConstraintBuilder.GetSegmentPoint(profile.CollarTopFace, true);
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
                collarTopRightCorner);
            // Pins the contour to the sketch origin through the start of CollarBase at (0, 0),
            // which is the seating plane on the axis.
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.CollarBase, true));
            AddSeatingFaceOriginRelation(model, profile);
        }

        /// <summary>
        /// Aligns the start of the seating face vertically with the sketch origin.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        private static void AddSeatingFaceOriginRelation(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile)
        {
            // Keeps the seating face at X = 0 even while its lower end is driven by the r and dg
            // dimensions.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.SeatingFace, true),
                SketchOriginSelector.GetOriginPoint(model),
                "sgVERTICAL2D");
        }

        /// <summary>
        /// Makes adjacent profile segments share exact endpoints.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        private static void ConnectProfileSegments(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile)
        {
            SketchSegment[] contour = profile.GetContour();

            // The modulo wraps the last segment back to the first, so the loop also closes
            // CollarBase onto CollarTopFace.
            for (int index = 0; index < contour.Length; index++)
            {
                SketchSegment first = contour[index];
                SketchSegment second = contour[(index + 1) % contour.Length];
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(first, false),
                    SketchConstraintBuilder.GetSegmentPoint(second, true));
            }
        }

        /// <summary>
        /// Locks the horizontal and vertical orientation of profile segments.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        private static void AddOrientationRelations(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile)
        {
            // Every straight segment gets either horizontal or vertical here; only the undercut
            // arc is left to its tangent relations.
            AddSegmentRelation(model, profile.Axis, true);
            AddSegmentRelation(model, profile.CollarOuter, true);
            AddSegmentRelation(model, profile.Neck, true);
            AddSegmentRelation(model, profile.Shank, true);
            AddSegmentRelation(model, profile.ShankBase, true);
            AddSegmentRelation(model, profile.CollarBase, true);
            AddSegmentRelation(model, profile.CollarTopFace, false);
            AddSegmentRelation(model, profile.SeatingFace, false);
            AddSegmentRelation(model, profile.ThreadShoulder, false);
            AddSegmentRelation(model, profile.EndFace, false);
        }

        /// <summary>
        /// Applies one horizontal or vertical relation to a profile segment.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="segment">Profile segment.</param>
        /// <param name="isHorizontal">True for horizontal, false for vertical.</param>
        private static void AddSegmentRelation(
            ModelDoc2 model,
            SketchSegment segment,
            bool isHorizontal)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                segment,
                isHorizontal ? "sgHORIZONTAL2D" : "sgVERTICAL2D");
        }

        /// <summary>
        /// Adds editable profile dimensions.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        private static void AddProfileDimensions(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile,
            LiftingEyeBoltGeometry geometry)
        {
            AddLengthDimensions(model, profile, geometry);
            AddDiameterDimensions(model, profile, geometry);
        }

        /// <summary>
        /// Adds collar, thread start and shank length dimensions.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        private static void AddLengthDimensions(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile,
            LiftingEyeBoltGeometry geometry)
        {
            // The label positions (the two numeric arguments) only place the dimension text. They
            // are scaled by the geometry so labels stay clear of the profile at any bolt size.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.CollarTopFace,
                profile.SeatingFace,
                true,
                -geometry.CollarHeight / 2.0,
                -geometry.CollarRadius * 0.45,
                "e");
            // Measured from the seating face, so ThreadStartDistance is the neck length including
            // the undercut.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.SeatingFace,
                profile.ThreadShoulder,
                true,
                geometry.ThreadStartDistance / 2.0,
                -geometry.CollarRadius * 0.9,
                "ThreadStartDistance");
            // H spans from the seating face to the end face, so the collar is not included in the
            // shank length.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.SeatingFace,
                profile.EndFace,
                true,
                geometry.ShankLength / 2.0,
                geometry.CollarRadius * 1.5,
                "H");
        }

        /// <summary>
        /// Adds collar, neck and shank diameter dimensions.
        /// </summary>
        /// <param name="model">Model document.</param>
        /// <param name="profile">Profile segment metadata.</param>
        /// <param name="geometry">Eye bolt geometry parameters.</param>
        private static void AddDiameterDimensions(
            ModelDoc2 model,
            LiftingEyeBoltRevolveProfile profile,
            LiftingEyeBoltGeometry geometry)
        {
            // The distance from a segment to the centerline is shown as a diameter. For example, a
            // CollarRadius of 0.02 reads as B = 0.04.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.CollarOuter,
                profile.Axis,
                new[] { -geometry.CollarHeight * 0.5, geometry.CollarRadius / 2.0, 0 },
                "B");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.Neck,
                profile.Axis,
                new[] { geometry.ThreadStartDistance * 0.75, geometry.NeckRadius / 2.0, 0 },
                "dg");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.Shank,
                profile.Axis,
                new[] { geometry.ShankLength * 0.8, geometry.ShankRadius / 2.0, 0 },
                "d");
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.UndercutArc,
                geometry.UnderCollarRadius * 1.8,
                geometry.NeckRadius + geometry.UnderCollarRadius * 1.8,
                "r");
        }

        /// <summary>
        /// Lists dimension names added to the profile sketch.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "e",
            "ThreadStartDistance",
            "H",
            "B",
            "dg",
            "d",
            "r"
        };
    }

    /// <summary>
    /// Describes topology of the wireframe eye bolt profile.
    /// </summary>
    internal sealed class LiftingEyeBoltRevolveProfile
    {
        public Feature SketchFeature { get; set; }

        public SketchSegment CollarTopFace { get; set; }

        public SketchSegment CollarOuter { get; set; }

        public SketchSegment SeatingFace { get; set; }

        public SketchSegment UndercutArc { get; set; }

        public SketchSegment Neck { get; set; }

        public SketchSegment ThreadShoulder { get; set; }

        public SketchSegment Shank { get; set; }

        public SketchSegment EndFace { get; set; }

        public SketchSegment ShankBase { get; set; }

        public SketchSegment CollarBase { get; set; }

        public SketchSegment Axis { get; set; }

        /// <summary>
        /// Gets all profile contour segments in connection order.
        /// </summary>
        /// <returns>Ordered contour segments.</returns>
        public SketchSegment[] GetContour()
        {
            return new[]
            {
                CollarTopFace,
                CollarOuter,
                SeatingFace,
                UndercutArc,
                Neck,
                ThreadShoulder,
                Shank,
                EndFace,
                ShankBase,
                CollarBase
            };
        }
    }
}
