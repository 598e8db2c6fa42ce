/*
 * Adds the sketch relations and named driving dimensions that tie each nail sketch to the part
 * origin. Each Constrain method adds its relations first and then adds its dimensions inside a
 * callback passed to SketchPrimitiveBuilder.AddDimensions. Dimension names are shared with the
 * name lists in this class, GetSectionDimensionNames, GetSweepPathDimensionNames and
 * FluteDimensionNames, so a renamed dimension must be renamed in both places. Label positions are
 * sizes scaled by LabelOffsetRatio, which puts the text outside the geometry it measures.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class NailSketchConstraints
    {
        private const double LabelOffsetRatio = 1.3;
        /// <summary>
        /// Returns names in the order ConstrainOvalSection receives them: major then minor for
        /// Oval, otherwise the single d used by the round and square sections.
        /// </summary>
        internal static string[] GetSectionDimensionNames(NailGeometry geometry)
        {
            return geometry.Section == NailShankSection.Oval ? new[] { "D_max", "d" } : new[] { "d" };
        }
        /// <summary>
        /// Matches the names ConstrainSweepPath gives its start and end dimensions, with the tip
        /// name taken from GetTipName.
        /// </summary>
        internal static string[] GetSweepPathDimensionNames(NailGeometry geometry)
        {
            return new[] { "ShankStart", GetTipName(geometry) };
        }
        public static SolidWorks.Interop.sldworks.SketchPoint GetOrigin(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            var origin = SketchOriginSelector.GetOriginPoint(model);
            if (origin == null)
                throw new System.InvalidOperationException("[NAILSKETCH-001] The part origin is unavailable for a nail sketch.");
            return origin;
        }

        public static void ConnectContour(SolidWorks.Interop.sldworks.ModelDoc2 model, SolidWorks.Interop.sldworks.SketchSegment[] contour)
        {
            // Ties the end of each segment to the start of the next, and the modulo wraps the last
            // segment back to the first. With four segments the joins are 0-1, 1-2, 2-3 and 3-0;
            // an empty array adds nothing.
            for (var index = 0; index < contour.Length; index++)
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(contour[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(contour[(index + 1) % contour.Length], true));
        }

        public static void AddSegmentRelations(SolidWorks.Interop.sldworks.ModelDoc2 model, string relation, params SolidWorks.Interop.sldworks.SketchSegment[] segments)
        {
            foreach (var segment in segments)
                SketchConstraintBuilder.AddSegmentRelation(model, segment, relation);
        }
        public static void ConstrainRoundSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment circle,
            NailGeometry geometry)
        {
            // Centre on the origin plus the d diameter is all the circle needs; its label sits at
            // 1.3 times ShankRadius.
            SketchConstraintBuilder.AddOriginRelation(model, SketchDefinitionTools.GetArcCenter(circle));
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                SketchConstraintBuilder.AddDiameterDimension(
                    model,
                    circle,
                    geometry.ShankStart,
                    geometry.ShankRadius * LabelOffsetRatio,
                    "d"));
        }

        public static void ConstrainSquareSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RectangleSketch square,
            NailGeometry geometry)
        {
            var bottom = square.HorizontalSides[0];
            var top = square.HorizontalSides[1];
            var right = square.VerticalSides[0];
            var left = square.VerticalSides[1];
            // A construction circle of CircumscribedRadius centred on the origin carries the
            // corners. Start points of bottom, right and top lie on it, and the fourth corner
            // follows from the closed contour and the horizontal and vertical sides, so it gets no
            // relation of its own.
            var circle = SketchPrimitiveBuilder.CreateCircle(model.SketchManager, 0, 0, geometry.CircumscribedRadius);
            circle.ConstructionGeometry = true;
            ConnectContour(model, new[] { bottom, right, top, left });
            AddSegmentRelations(model, "sgHORIZONTAL2D", bottom, top);
            AddSegmentRelations(model, "sgVERTICAL2D", right, left);
            SketchConstraintBuilder.AddOriginRelation(model, SketchDefinitionTools.GetArcCenter(circle));

            foreach (var segment in new[] { bottom, right, top })
                SketchConstraintBuilder.AddPointOnSegmentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(segment, true),
                    circle);

            // Equal right and bottom lengths make the rectangle a square, so a single dimension
            // sizes it.
            SketchConstraintBuilder.AddSegmentPairRelation(model, right, bottom, "sgSAMELENGTH");
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                AddSquareSizeDimension(model, left, right, circle, geometry));
        }

        private static void AddSquareSizeDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment left,
            SolidWorks.Interop.sldworks.SketchSegment right,
            SolidWorks.Interop.sldworks.SketchSegment circle,
            NailGeometry geometry)
        {
            var position = geometry.CircumscribedRadius * LabelOffsetRatio;
            // When the size is the diagonal, d is the diameter of the circumscribed circle;
            // otherwise d is the distance across the flats between left and right. Both labels sit
            // at 1.3 times CircumscribedRadius, for example 3.25 for a radius of 2.5.
            if (geometry.IsSquareSizeDiagonal)
            {
                SketchConstraintBuilder.AddDiameterDimension(
                    model,
                    circle,
                    geometry.ShankStart,
                    position,
                    "d");
                return;
            }

            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                left,
                right,
                true,
                geometry.ShankStart,
                position,
                "d");
        }

        public static void ConstrainOvalSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment ellipse,
            double position,
            string majorName,
            string minorName)
        {
            var sketchEllipse = ellipse as SolidWorks.Interop.sldworks.SketchEllipse;
            var center = sketchEllipse?.GetCenterPoint2() as SolidWorks.Interop.sldworks.SketchPoint;
            var majorPoint = sketchEllipse?.GetMajorPoint2() as SolidWorks.Interop.sldworks.SketchPoint;
            var minorPoint = sketchEllipse?.GetMinorPoint2() as SolidWorks.Interop.sldworks.SketchPoint;
            // A segment that is not an ellipse, or any of the three points missing, stops with
            // NAILSKETCH-002 before any relation is added.
            if (center == null || majorPoint == null || minorPoint == null)
                throw new System.InvalidOperationException("[NAILSKETCH-002] Failed to read the axis points of a nail oval section.");

            // Each axis runs from an ellipse axis point to its mirror through the origin, so its
            // length is a full diameter. With ShankDiameterMajor 3, the major axis is 3 long and
            // D_max reads 3.
            var majorAxis = CreateAxisThroughCenter(model.SketchManager, majorPoint);
            var minorAxis = CreateAxisThroughCenter(model.SketchManager, minorPoint);
            SketchConstraintBuilder.AddOriginRelation(model, center);
            AddAxisRelations(model, majorAxis, majorPoint);
            // Only the major axis gets a vertical relation; the minor axis is held by its
            // coincident point and its midpoint on the origin.
            SketchConstraintBuilder.AddSegmentRelation(model, majorAxis, "sgVERTICAL2D");
            AddAxisRelations(model, minorAxis, minorPoint);
            // The major label goes above and the minor label below by the same offset, 1.3 times
            // the major point's distance from the horizontal axis.
            var labelY = System.Math.Abs(majorPoint.Y) * LabelOffsetRatio;
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                SketchConstraintBuilder.AddSegmentLengthDimension(model, majorAxis, false, position, labelY, majorName);
                SketchConstraintBuilder.AddSegmentLengthDimension(model, minorAxis, true, position, -labelY, minorName);
            });
        }

        private static SolidWorks.Interop.sldworks.SketchSegment CreateAxisThroughCenter(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            SolidWorks.Interop.sldworks.SketchPoint axisPoint)
        {
            // The endpoints are symmetric about the sketch origin, so the line passes through the
            // ellipse centre only while that centre is at the origin, which is where
            // CreateSectionProfile draws it.
            return SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager,
                axisPoint.X,
                axisPoint.Y,
                -axisPoint.X,
                -axisPoint.Y);
        }

        private static void AddAxisRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment axis,
            SolidWorks.Interop.sldworks.SketchPoint axisPoint)
        {
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, true),
                axisPoint);
            // Coincidence at one end and the origin at the midpoint tie the axis to the ellipse,
            // so the axis length dimension drives the ellipse size.
            SketchDefinitionTools.AddOriginMidpointRelation(model, axis);
        }

        public static void ConstrainFlute(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment circle,
            NailGeometry geometry)
        {
            var center = SketchDefinitionTools.GetArcCenter(circle);
            var origin = GetOrigin(model);
            // A vertical relation between centre and origin keeps the flute centre on the line x =
            // 0, where CreateFlute draws it.
            SketchConstraintBuilder.AddPointPairRelation(model, center, origin, "sgVERTICAL2D");
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                // FluteOffset is the centre's distance from the origin, labelled halfway out.
                // FluteDiameter is labelled beyond the flute: InscribedRadius 1.5 and FluteRadius
                // 0.3 put that label at 2.1.
                SketchConstraintBuilder.AddPointDistanceDimension(
                    model,
                    origin,
                    center,
                    false,
                    geometry.ShankStart,
                    geometry.InscribedRadius / 2,
                    "FluteOffset");
                SketchConstraintBuilder.AddDiameterDimension(
                    model,
                    circle,
                    geometry.ShankStart,
                    geometry.InscribedRadius + geometry.FluteRadius * 2,
                    "FluteDiameter");
            });
        }

        /// <summary>
        /// Same names, in the same order, as the dimensions added in ConstrainFlute.
        /// </summary>
        internal static readonly string[] FluteDimensionNames = { "FluteOffset", "FluteDiameter" };

        public static void ConstrainSweepPath(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment path,
            NailGeometry geometry)
        {
            var origin = GetOrigin(model);
            var start = SketchConstraintBuilder.GetSegmentPoint(path, true);
            var end = SketchConstraintBuilder.GetSegmentPoint(path, false);
            // A horizontal line plus a start point horizontal with the origin keeps the path on
            // the origin's horizontal line; the two distance dimensions then set its start and end
            // along it.
            SketchConstraintBuilder.AddSegmentRelation(model, path, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddPointPairRelation(model, start, origin, "sgHORIZONTAL2D");
            // Labels sit below the path, with the tip label twice as far down so the two stack.
            // ShankDiameter 3 puts them at -3.9 and -7.8, each centred over half of its measured
            // distance.
            var labelPosition = geometry.ShankDiameter * LabelOffsetRatio;
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                SketchConstraintBuilder.AddPointDistanceDimension(
                    model,
                    origin,
                    start,
                    true,
                    geometry.ShankStart / 2,
                    -labelPosition,
                    "ShankStart");
                SketchConstraintBuilder.AddPointDistanceDimension(
                    model,
                    origin,
                    end,
                    true,
                    geometry.TipX / 2,
                    -labelPosition * 2,
                    GetTipName(geometry));
            });
        }

        public static string GetTipName(NailGeometry geometry)
        {
            // The same name serves as the tip dimension name and is returned by
            // GetSweepPathDimensionNames, so the two stay in step.
            return geometry.IsLengthFromHeadTop ? "l" : "TipPosition";
        }
    }
}
