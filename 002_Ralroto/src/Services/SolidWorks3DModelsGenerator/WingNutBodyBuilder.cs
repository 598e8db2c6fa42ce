using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The round body of a wing nut, revolved about its vertical axis on the Front plane from the
    /// base radius up to the top radius, and its threaded bore through the body height.
    /// </summary>
    internal static class WingNutBodyBuilder
    {
        public static void CreateBody(SldWorks application, ModelDoc2 model, WingNutGeometry geometry)
        {
            InternalThreadPinSketchTools.Revolve(model,
                SketchHalfSection(model, "BodyProfile", geometry.BaseRadius, geometry.TopRadius, geometry.BodyHeight),
                false, "BodyRevolve");
        }

        /// <summary>The bore at the minor diameter is cut through the body, then given its cosmetic thread.</summary>
        public static void CreateThreadedHole(SldWorks application, ModelDoc2 model, WingNutGeometry geometry)
        {
            InternalThreadPinSketchTools.Revolve(model,
                SketchHalfSection(model, "ThreadHoleProfile", geometry.MinorRadius, geometry.MinorRadius, geometry.OverallHeight),
                true, "ThreadHoleCut");
            InternalThreadBuilder.AddCosmeticThread(model, geometry.ThreadDiameter, geometry.BodyHeight, geometry.ThreadCallout);
        }

        /// <summary>The closed half section right of the axis: base, slanted side, top and the axis line.</summary>
        private static InternalThreadPinRevolveSketch SketchHalfSection(ModelDoc2 model, string name, double baseRadius, double topRadius, double height)
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, name);
            SketchManager sketchManager = model.SketchManager;
            SketchSegment[] contour = null;
            SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                contour = new[]
                {
                    InternalThreadPinSketchTools.CreateLine(sketchManager, 0, 0, baseRadius, 0),
                    InternalThreadPinSketchTools.CreateLine(sketchManager, baseRadius, 0, topRadius, height),
                    InternalThreadPinSketchTools.CreateLine(sketchManager, topRadius, height, 0, height),
                    InternalThreadPinSketchTools.CreateLine(sketchManager, 0, height, 0, 0)
                };
                axis = sketchManager.CreateCenterLine(0, -height * 0.2, 0, 0, height * 1.2, 0);
            });
            if (axis == null)
                throw new InvalidOperationException("[WINGNUTBODY-001] Failed to create the wing nut axis.");
            InternalThreadPinSketchTools.ConnectContour(model, contour);
            InternalThreadPinSketchTools.AddSegmentRelations(model, "sgHORIZONTAL2D", new[] { contour[0], contour[2] });
            InternalThreadPinSketchTools.AddSegmentRelations(model, "sgVERTICAL2D", new[] { contour[3], axis });
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(contour[0], true));
            return InternalThreadPinSketchTools.CloseSketch(model, sketchName, axis);
        }
    }
}
