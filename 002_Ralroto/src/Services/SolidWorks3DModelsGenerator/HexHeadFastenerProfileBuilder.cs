/*
 * Draws the half cross-section of a hex head bolt or screw on the Front plane as a closed loop,
 * plus a separate axis to revolve it about. CreateProfileSketch opens the sketch, then draws
 * geometry, adds relations and adds dimensions, in that order, and closes the sketch with the
 * axis. The generic overload lets a profile subtype supply its own geometry and constraint steps
 * while keeping that sequence. Dimensions are named k, l, r and d or ds, matching
 * GetDimensionNames.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Revolve profile of a hex head bolt or screw: X along the axis from the head face at zero to
    /// the tip, Y the radius. The head is drawn out to the corner radius; the flats are cut later.
    /// </summary>
    internal class HexHeadFastenerRevolveProfile
    {
        /// <summary>
        /// Set only when the sketch is closed, after all segments exist.
        /// </summary>
        public Feature SketchFeature { get; set; }
        public SketchSegment EndFace { get; set; }
        public SketchSegment Shank { get; set; }
        public SketchSegment UnderHeadArc { get; set; }
        public SketchSegment UnderHeadFace { get; set; }
        public SketchSegment HeadOuter { get; set; }
        public SketchSegment HeadChamfer { get; set; }
        public SketchSegment HeadFace { get; set; }
        public SketchSegment BaseLine { get; set; }
        public SketchSegment Axis { get; set; }

        /// <summary>The closed loop from the tip to the head and back along the axis.</summary>
        public virtual SketchSegment[] GetContour()
        {
            // The order walks the loop: tip face up, shank toward the head, fillet, underside of
            // the head out to the corner radius, head side, chamfer, head face down to the axis,
            // and back along the axis; ConnectContour links the segments in this order.
            return new[] { EndFace, Shank, UnderHeadArc, UnderHeadFace, HeadOuter, HeadChamfer, HeadFace, BaseLine };
        }
    }

    internal static class HexHeadFastenerProfileBuilder
    {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// In the SolidWorks API a direction of -1 draws the arc clockwise from start to end.
        /// </summary>
        private const int UnderHeadArcDirection = -1;

        /// <summary>Head height, length under head, under-head radius and the shank diameter (ds beside a reduced shank's thread d).</summary>
        internal static string[] GetDimensionNames(bool reducedShank)
        {
            // The order matches the order AddProfileDimensions adds them.
            return new[] { "k", "l", "r", reducedShank ? "ds" : "d" };
        }

        public static HexHeadFastenerRevolveProfile CreateProfileSketch(SldWorks application, ModelDoc2 model, HexHeadFastenerGeometry geometry)
        {
            return CreateProfileSketch(application, model,
                sketchManager => CreateProfileGeometry(sketchManager, geometry),
                profile => AddProfileRelations(model, profile),
                profile => AddProfileDimensions(model, profile, geometry));
        }

        /// <summary>Opens the Front plane sketch, draws, relates, dimensions and closes it.</summary>
        public static T CreateProfileSketch<T>(SldWorks application, ModelDoc2 model, Func<SketchManager, T> createGeometry,
            Action<T> addRelations, Action<T> addDimensions) where T : HexHeadFastenerRevolveProfile
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, "BodyProfile");
            SketchManager sketchManager = model.SketchManager;
            T profile = null;
            // The geometry lambda assigns profile; if it never runs or returns null the check
            // below throws before any relation is added.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () => profile = createGeometry(sketchManager));
            if (profile == null)
                throw new InvalidOperationException("[HEXHEADPROF-001] Fastener profile geometry was not created.");
            // Relations come before dimensions, so the dimensions act on a sketch whose
            // orientations are already fixed.
            addRelations(profile);
            SketchPrimitiveBuilder.AddDimensions(application, () => addDimensions(profile));
            // The axis is passed when closing so it stays with the sketch as the revolve axis.
            profile.SketchFeature = InternalThreadPinSketchTools.CloseSketch(model, sketchName, profile.Axis).SketchFeature;
            return profile;
        }

        private static HexHeadFastenerRevolveProfile CreateProfileGeometry(SketchManager sketchManager, HexHeadFastenerGeometry geometry)
        {
            double totalLength = geometry.TotalLength;
            double shankRadius = geometry.ShankRadius;
            // The end face rises from the axis at X = TotalLength to the shank radius, and the
            // shank then runs back to ShankStart.
            var profile = new HexHeadFastenerRevolveProfile
            {
                EndFace = CreateLine(sketchManager, totalLength, 0, totalLength, shankRadius),
                Shank = CreateLine(sketchManager, totalLength, shankRadius, geometry.ShankStart, shankRadius)
            };
            SetHeadSegments(sketchManager, geometry, profile);
            // The base line runs along the axis from the head face at 0 to the tip, closing the
            // loop.
            profile.BaseLine = CreateLine(sketchManager, 0, 0, totalLength, 0);
            profile.Axis = CreateRevolutionAxis(sketchManager, geometry);
            return profile;
        }

        /// <summary>
        /// The under-head fillet leaves the shank tangentially; the head runs out to the corner radius
        /// and its 30° chamfer comes down to the flat radius on the head face.
        /// </summary>
        public static void SetHeadSegments(SketchManager sketchManager, HexHeadFastenerGeometry geometry, HexHeadFastenerRevolveProfile profile)
        {
            double shankRadius = geometry.ShankRadius;
            double filletRadius = geometry.UnderHeadRadius;
            // The centre is at (ShankStart, shank radius + fillet radius) and the arc starts on
            // the shank; its end at X = HeadHeight lies one fillet radius from the centre only
            // when ShankStart equals HeadHeight plus the fillet radius.
            profile.UnderHeadArc = sketchManager.CreateArc(geometry.ShankStart, shankRadius + filletRadius, 0,
                geometry.ShankStart, shankRadius, 0, geometry.HeadHeight, shankRadius + filletRadius, 0, UnderHeadArcDirection);
            if (profile.UnderHeadArc == null)
                throw new InvalidOperationException("[HEXHEADPROF-002] Failed to create the radius under the head.");
            // Vertical underside of the head from the top of the fillet out to the corner radius.
            profile.UnderHeadFace = CreateLine(sketchManager, geometry.HeadHeight, shankRadius + filletRadius, geometry.HeadHeight, geometry.HeadCornerRadius);
            profile.HeadOuter = CreateLine(sketchManager, geometry.HeadHeight, geometry.HeadCornerRadius, geometry.HeadChamferDepth, geometry.HeadCornerRadius);
            // The chamfer slopes from the corner radius at the chamfer depth down to the flat
            // radius at the head face (X = 0).
            profile.HeadChamfer = CreateLine(sketchManager, geometry.HeadChamferDepth, geometry.HeadCornerRadius, 0, geometry.HeadFlatRadius);
            // The head face ends at (0, 0) on the axis, where the loop meets the base line.
            profile.HeadFace = CreateLine(sketchManager, 0, geometry.HeadFlatRadius, 0, 0);
        }

        public static SketchSegment CreateRevolutionAxis(SketchManager sketchManager, HexHeadFastenerGeometry geometry)
        {
            // The axis length is the larger of head height and flat radius.
            return InternalThreadPinSketchTools.CreateRevolutionAxis(sketchManager, Math.Max(geometry.HeadHeight, geometry.HeadFlatRadius));
        }

        public static SketchSegment CreateLine(SketchManager sketchManager, double startX, double startY, double endX, double endY)
        {
            return InternalThreadPinSketchTools.CreateLine(sketchManager, startX, startY, endX, endY);
        }

        public static void AddSegmentRelation(ModelDoc2 model, SketchSegment segment, bool isHorizontal)
        {
            SketchConstraintBuilder.AddSegmentRelation(model, segment, isHorizontal ? "sgHORIZONTAL2D" : "sgVERTICAL2D");
        }

        public static void AddProfileRelations(ModelDoc2 model, HexHeadFastenerRevolveProfile profile)
        {
            // Only the straight axial and radial segments get horizontal or vertical relations;
            // the chamfer and fillet get none.
            InternalThreadPinSketchTools.ConnectContour(model, profile.GetContour());
            AddSegmentRelation(model, profile.EndFace, false);
            AddSegmentRelation(model, profile.Shank, true);
            AddSegmentRelation(model, profile.UnderHeadFace, false);
            AddSegmentRelation(model, profile.HeadOuter, true);
            AddSegmentRelation(model, profile.HeadFace, false);
            AddSegmentRelation(model, profile.BaseLine, true);
            // Tying a point of the head face to the origin through the axis fixes where the whole
            // profile sits.
            InternalThreadPinSketchTools.AnchorToOrigin(model, profile.Axis, SketchConstraintBuilder.GetSegmentPoint(profile.HeadFace, false));
        }

        public static void AddProfileDimensions(ModelDoc2 model, HexHeadFastenerRevolveProfile profile, HexHeadFastenerGeometry geometry)
        {
            double radius = geometry.HeadCornerRadius;
            // Text is placed at half the head height and 1.3 corner radii out; for a corner radius
            // of 0.009 that is 0.0117.
            SketchConstraintBuilder.AddSegmentLengthDimension(model, profile.HeadOuter, true, geometry.HeadHeight / 2.0, radius * 1.3, "k");
            // The length under the head is measured along X between a point of the head underside
            // and a point of the end face, with text below the axis at −0.6 corner radii.
            SketchConstraintBuilder.AddPointDistanceDimension(model,
                SketchConstraintBuilder.GetSegmentPoint(profile.UnderHeadFace, true),
                SketchConstraintBuilder.GetSegmentPoint(profile.EndFace, false), true,
                geometry.TotalLength / 2.0, -radius * 0.6, "l");
            // Text sits above the fillet centre's X, twice the fillet radius above the shank.
            SketchConstraintBuilder.AddRadialDimension(model, profile.UnderHeadArc,
                geometry.ShankStart + geometry.UnderHeadRadius, geometry.ShankRadius + geometry.UnderHeadRadius * 2.0, "r");
            // A diameter across the axis with text at mid-shank; a reduced-shank profile names it
            // ds instead of d.
            SketchConstraintBuilder.AddAxisDiameterDimension(model, profile.Shank, profile.Axis,
                new[] { (geometry.ShankStart + geometry.TotalLength) / 2.0, geometry.ShankRadius / 2.0, 0.0 },
                profile is ReducedShankRevolveProfile ? "ds" : "d");
        }
    }
}
