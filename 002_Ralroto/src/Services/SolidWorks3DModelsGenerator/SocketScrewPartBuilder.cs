/*
 * Turns a SocketScrewGeometry into a part. The outline is drawn as one closed front-plane sketch
 * and revolved. The hexagon socket is then cut into the body, and the threaded end gets its
 * chamfer and cosmetic thread from the geometry's derived values. The socket cut and the threaded
 * end both come after the revolve because both work on the body it makes.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds a hexagon socket screw: the revolved body from its outline, the socket cut into the
    /// head at the origin, then the chamfered, cosmetically threaded end.
    /// </summary>
    internal static class SocketScrewPartBuilder
    {
        public static ModelDoc2 Build(SldWorks application, SocketScrewGeometry geometry)
        {
            ModelDoc2 model = InternalThreadPinSketchTools.CreatePartDocument(application);
            InternalThreadPinSketchTools.Revolve(model, CreateProfileSketch(model, geometry), false, "BodyRevolve");
            HexagonSocketBuilder.CutHexagonSocket(application, model, geometry.SocketSize, geometry.SocketDepth);
            // CosmeticThreadLength is capped at the shank below the head, and PointChamfer is half
            // the difference between thread and root diameters, both computed in
            // SocketScrewGeometry.
            ExternalThreadBuilder.CreateThreadedEnd(model, new ExternalThreadDefinition
            {
                ShankRadius = geometry.ShankRadius,
                MinorDiameter = geometry.MinorDiameter,
                ThreadLength = geometry.CosmeticThreadLength,
                EndChamfer = geometry.PointChamfer,
                ThreadCallout = geometry.ThreadCallout
            });
            model.ViewZoomtofit2();
            return model;
        }

        private static InternalThreadPinRevolveSketch CreateProfileSketch(ModelDoc2 model, SocketScrewGeometry geometry)
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, "BodyProfile");
            SketchManager sketchManager = model.SketchManager;
            IList<ScrewOutlineSegment> outline = geometry.GetOutline();
            // One slot per outline segment, filled in outline order so that contour[i] is the
            // segment drawn from outline[i].
            var contour = new SketchSegment[outline.Count];
            SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                for (int index = 0; index < outline.Count; index++)
                    contour[index] = CreateSegment(sketchManager, outline[index]);
                axis = InternalThreadPinSketchTools.CreateRevolutionAxis(sketchManager, geometry.HeadRadius);
            });
            InternalThreadPinSketchTools.ConnectContour(model, contour);
            // contour[0] is the Axis-role line starting at the head top (0,0), so its first point
            // is the one tied to the origin.
            InternalThreadPinSketchTools.AnchorToOrigin(model, axis, SketchConstraintBuilder.GetSegmentPoint(contour[0], true));
            return InternalThreadPinSketchTools.CloseSketch(model, sketchName, axis);
        }

        private static SketchSegment CreateSegment(SketchManager sketchManager, ScrewOutlineSegment segment)
        {
            // Only the Button head's dome is an arc; its direction value comes from the outline as
            // 1.
            if (!segment.IsArc)
                return InternalThreadPinSketchTools.CreateLine(sketchManager, segment.StartX, segment.StartY, segment.EndX, segment.EndY);
            SketchSegment arc = sketchManager.CreateArc(segment.CenterX, segment.CenterY, 0, segment.StartX, segment.StartY, 0,
                segment.EndX, segment.EndY, 0, segment.ArcDirection);
            if (arc == null)
                throw new InvalidOperationException("[SOCKETBUILD-001] Failed to create the screw head arc.");
            return arc;
        }
    }
}
