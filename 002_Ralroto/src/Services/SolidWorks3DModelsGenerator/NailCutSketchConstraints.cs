/*
 * Adds relations and named driving dimensions to two cut sketches of a nail. One is a point facet
 * cut near the tip and the other is a head bevel cut. Each sketch's contour is passed in as
 * segments indexed 0 to 3. Each public method adds a construction line and joins the contour
 * corners through NailSketchConstraints.ConnectContour. It then sets horizontal, vertical and
 * coincidence relations. Last, it adds the dimensions inside SketchPrimitiveBuilder.AddDimensions.
 * Label positions come from NailGeometry, so each label sits near the geometry it measures. The
 * name lists are in the same order in which the dimensions are created.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    /// <summary>
    /// Constrains and dimensions the point facet and head bevel cut sketches of a nail.
    /// </summary>
    internal static class NailCutSketchConstraints {
        /// <summary>
        /// Same order as the dimensions created in AddHeadBevelDimensions.
        /// </summary>
        internal static readonly string[] HeadBevelDimensionNames = new[] { "BevelAngle", "BevelOffset", "CutOverrun", "CutWidth" };
        /// <summary>
        /// With the factor 2 applied below, the point angle label sits 1.2 circumscribed radii from
        /// the tip vertex.
        /// </summary>
        private const double LabelDistanceRatio = 0.6;

        internal static string[] GetPointFacetDimensionNames(NailGeometry geometry) {
            // Same order as the dimensions created in AddPointFacetDimensions; the first name
            // comes from NailSketchConstraints.GetTipName.
            return new[] { NailSketchConstraints.GetTipName(geometry), "PointAngle", "CutOverrun", "CutLength", "CutHeight" };
        }

        public static void ConstrainPointFacet(SldWorks application, ModelDoc2 model, SketchSegment[] contour, NailGeometry geometry) {
            double axialLimit = geometry.TipX;
            // The axis runs from the origin to TipX along x; its start is tied to the origin and
            // its end lies on contour[0].
            SketchSegment axis = SketchPrimitiveBuilder.CreateConstructionLine(model.SketchManager, 0d, 0d, axialLimit, 0d);
            NailSketchConstraints.ConnectContour(model, contour);
            // Segments 1 and 3 become vertical, and segment 2 stays parallel to the axis.
            NailSketchConstraints.AddSegmentRelations(model, "sgVERTICAL2D", new[] { contour[1], contour[3] });
            NailSketchConstraints.AddSegmentRelations(model, "sgHORIZONTAL2D", new[] { contour[2], axis });
            SketchConstraintBuilder.AddOriginRelation(model, GetStart(axis));
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, GetEnd(axis), contour[0]);
            SketchPrimitiveBuilder.AddDimensions(application, () => AddPointFacetDimensions(model, contour, axis, geometry));
        }

        private static void AddPointFacetDimensions(ModelDoc2 model, SketchSegment[] contour, SketchSegment axis, NailGeometry geometry) {
            double axialLimit = geometry.TipX;
            double shankRadius = geometry.CircumscribedRadius;
            // Dimensions the axis length to TipX, with the label halfway along the axis and one
            // radius below it.
            SketchConstraintBuilder.AddSegmentLengthDimension(model, axis, true, axialLimit / 2d, -shankRadius, NailSketchConstraints.GetTipName(geometry));
            // The angle label lies on the bisector at the tip, between contour[0] and the axis.
            double[] angleLabel = GetBisectorLabel(GetEnd(axis), GetStart(contour[0]), GetStart(axis), shankRadius * LabelDistanceRatio * 2d);
            SketchConstraintBuilder.AddAngleDimension(model, contour[0], axis, angleLabel[0], angleLabel[1], "PointAngle");
            // CutOverrun is the horizontal distance from the tip to the start of contour[1].
            SketchConstraintBuilder.AddPointDistanceDimension(model, GetEnd(axis), GetStart(contour[1]), true, axialLimit, -shankRadius * 2d, "CutOverrun");
            // CutLength spaces the two vertical segments, and CutHeight sets how far contour[2] is
            // from the axis.
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, contour[3], contour[1], true, axialLimit - geometry.PointLength / 2d,
                shankRadius * 3d, "CutLength");
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, axis, contour[2], false, axialLimit + shankRadius, shankRadius,
                "CutHeight");
        }

        public static void ConstrainHeadBevel(SldWorks application, ModelDoc2 model, SketchSegment[] contour, NailGeometry geometry) {
            double headRadius = geometry.HeadDiameterMajor;
            // The bevel point starts at (0, -ShankRadius). It is kept on contour[1] and vertically
            // aligned with the origin, so BevelOffset can place it on the y axis.
            SketchPoint bevelPoint = CreatePoint(model.SketchManager, 0d, -geometry.ShankRadius);
            // The construction line spans ±HeadDiameterMajor about the origin.
            SketchSegment center = SketchPrimitiveBuilder.CreateConstructionLine(model.SketchManager, 0d, -headRadius, 0d, headRadius);
            NailSketchConstraints.ConnectContour(model, contour);
            NailSketchConstraints.AddSegmentRelations(model, "sgHORIZONTAL2D", new[] { contour[0], contour[2] });
            NailSketchConstraints.AddSegmentRelations(model, "sgVERTICAL2D", new[] { contour[3], center });
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, bevelPoint, contour[1]);
            SketchConstraintBuilder.AddPointPairRelation(model, bevelPoint, NailSketchConstraints.GetOrigin(model), "sgVERTICAL2D");
            // With its ends on contour[0] and contour[2] and its midpoint at the origin, the
            // vertical center line keeps both horizontals at equal distances from the x axis;
            // CutWidth then sets that spacing.
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, GetStart(center), contour[0]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, GetEnd(center), contour[2]);
            SketchDefinitionTools.AddOriginMidpointRelation(model, center);
            SketchPrimitiveBuilder.AddDimensions(application, () => AddHeadBevelDimensions(model, contour, center, bevelPoint, geometry));
        }

        private static void AddHeadBevelDimensions(ModelDoc2 model, SketchSegment[] contour, SketchSegment center, SketchPoint bevelPoint, NailGeometry geometry) {
            double headRadius = geometry.HeadDiameterMajor;
            // The vertex is the bevel point, the arms run to the end of contour[1] and the end of
            // the center line, and the label sits two shank radii away.
            double[] angleLabel = GetBisectorLabel(bevelPoint, GetEnd(contour[1]), GetEnd(center), geometry.ShankRadius * 2d);
            // Selects contour[1] and then appends the center line, so the selection dimension
            // measures the angle between them.
            SketchConstraintBuilder.SelectSegment(contour[1], false);
            SketchConstraintBuilder.SelectSegment(center, true);
            SketchConstraintBuilder.AddSelectionDimension(model, new[] { angleLabel[0], 0d, -angleLabel[1] }, "BevelAngle");
            SketchPoint origin = NailSketchConstraints.GetOrigin(model);
            SketchConstraintBuilder.AddPointDistanceDimension(model, origin, bevelPoint, false, -headRadius / 2d, -geometry.ShankRadius / 2d, "BevelOffset");
            SketchConstraintBuilder.AddPointDistanceDimension(model, origin, GetStart(contour[3]), true, -headRadius / 2d, headRadius * 1.2d,
                "CutOverrun");
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, contour[0], contour[2], false, -headRadius * 1.2d, 0d, "CutWidth");
        }

        private static SketchPoint CreatePoint(SketchManager sketchManager, double x, double y) {
            SketchPoint point = null;
            // A null point from CreatePoint is turned into an exception below.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () => { point = sketchManager.CreatePoint(x, y, 0d); });
            if (point == null) {
                throw new InvalidOperationException("[NAILCUTSKETCH-001] Failed to create the nail head bevel point.");
            }
            
            return point;
        }

        /// <summary>
        /// Normalises both arms, adds them and normalises the sum. Example: vertex (0,0) with arms
        /// to (1,0) and (0,1) gives the bisector (0.707, 0.707), and a distance of 2 gives (1.414,
        /// 1.414). Arms pointing in opposite directions sum to zero and throw in GetUnitVector.
        /// </summary>
        private static double[] GetBisectorLabel(SketchPoint vertex, SketchPoint first, SketchPoint second, double distance) {
            double[] firstUnit = GetUnitVector(first.X - vertex.X, first.Y - vertex.Y);
            double[] secondUnit = GetUnitVector(second.X - vertex.X, second.Y - vertex.Y);
            double[] bisector = GetUnitVector(firstUnit[0] + secondUnit[0], firstUnit[1] + secondUnit[1]);
            return new[] { vertex.X + bisector[0] * distance, vertex.Y + bisector[1] * distance };
        }

        private static double[] GetUnitVector(double x, double y) {
            double length = Math.Sqrt(x * x + y * y);
            // Zero length means two coincident points, which have no direction.
            if (length <= 0d) {
                throw new InvalidOperationException("[NAILCUTSKETCH-002] A nail cut sketch angle has a zero-length side.");
            }

            return new[] { x / length, y / length };
        }

        private static SketchPoint GetStart(SketchSegment segment) {
            return SketchConstraintBuilder.GetSegmentPoint(segment, true);
        }

        private static SketchPoint GetEnd(SketchSegment segment) {
            return SketchConstraintBuilder.GetSegmentPoint(segment, false);
        }

    }
}
