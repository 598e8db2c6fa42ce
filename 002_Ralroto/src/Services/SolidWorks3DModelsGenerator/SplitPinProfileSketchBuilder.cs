using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The half-round wire section swept along the split pin path, sketched on the wire end plane
    /// at the short leg tip: the flat faces the pin axis, kept FlatOffset clear of it, and the
    /// round side of the shank radius faces outward.
    /// </summary>
    internal static class SplitPinProfileSketchBuilder
    {
        private const int ClockwiseArc = -1;

        public static Feature CreateProfile(SldWorks application, ModelDoc2 model, SplitPinGeometry geometry, Feature endPlane, SketchPoint shortLegTip)
        {
            model.ClearSelection2(true);
            if (endPlane == null || !endPlane.Select2(false, 0))
                throw new InvalidOperationException("[SPLITPINPROF-001] The wire end plane could not be selected.");
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
                throw new InvalidOperationException("[SPLITPINPROF-002] Failed to open the wire section sketch.");
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "WireProfile");

            SketchManager sketchManager = model.SketchManager;
            double radius = geometry.Radius;
            // The short leg runs at y = -radius (see SplitPinPathSketchBuilder), below the axis.
            double flatY = -geometry.FlatOffset;
            SketchSegment flat = null;
            SketchSegment round = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                flat = InternalThreadPinSketchTools.CreateLine(sketchManager, -radius, flatY, radius, flatY);
                round = sketchManager.CreateArc(0, flatY, 0, radius, flatY, 0, -radius, flatY, 0, ClockwiseArc);
            });
            if (round == null)
                throw new InvalidOperationException("[SPLITPINPROF-003] Failed to create the wire section.");
            InternalThreadPinSketchTools.ConnectContour(model, new[] { flat, round });
            SketchConstraintBuilder.AddSegmentRelation(model, flat, "sgHORIZONTAL2D");
            SketchDefinitionTools.AddMidpointRelation(model, SketchDefinitionTools.GetArcCenter(round), flat);
            SketchPrimitiveBuilder.AddDimensions(application,
                () => SketchConstraintBuilder.AddRadialDimension(model, round, radius * 1.2, flatY - radius * 1.2, "r"));
            return InternalThreadPinSketchTools.CloseSketch(model, sketchName, null).SketchFeature;
        }
    }
}
