/*
 * Builds the sketch relations and named dimensions for a wing nut's flat profile, using segments
 * held in a WingNutProfile. AddRelations joins the contour end to end, fixes horizontal and
 * vertical lines, makes the wings tangent to their tip arcs, pairs left and right segments by
 * equal length, and pins the profile to the sketch origin. AddDimensions places nine named
 * dimensions at text positions derived from WingNutGeometry, and DimensionNames lists those same
 * nine names. Every relation and dimension goes through SketchConstraintBuilder, with relations
 * chosen by string codes such as "sgTANGENT".
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Добавляет каноническую структуру, непрерывность и симметрию плоского профиля.
    /// </summary>
    internal static class WingNutProfileConstraints
    {
        /// <summary>
        /// A null profile throws before any relation is added, so the sketch never gets a partial
        /// set from this method. BaseRight's start point is put on the origin here, and the
        /// envelope step later puts SymmetryAxis's start point there too.
        /// </summary>
        public static void AddRelations(ModelDoc2 model, WingNutProfile profile)
        {
            if (profile == null)
            {
                throw new InvalidOperationException("[WINGNUTPROF-010] Wing nut profile geometry was not created.");
            }

            ConnectProfileSegments(model, profile);
            AddOrientationRelations(model, profile);
            AddWingTangencies(model, profile);
            AddSymmetryRelations(model, profile);
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(profile.BaseRight, true));
            AddEnvelopeRelations(model, profile);
        }

        private static void AddEnvelopeRelations(ModelDoc2 model, WingNutProfile profile)
        {
            // SymmetryAxis starts at the origin and is vertical. Its end point is the midpoint of
            // TopEnvelope, which centres the top line on the axis.
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(profile.SymmetryAxis, true));
            AddSegmentRelation(model, profile.SymmetryAxis, false);
            SketchDefinitionTools.AddMidpointRelation(model, SketchConstraintBuilder.GetSegmentPoint(profile.SymmetryAxis, false), profile.TopEnvelope);
            // Both pairs of matching ends of SpanLeft and SpanRight are aligned horizontally, so
            // the two span lines start and end at the same heights.
            AddAlignedEnds(model, profile.SpanLeft, profile.SpanRight, true);
            AddAlignedEnds(model, profile.SpanLeft, profile.SpanRight, false);
        }

        /// <summary>
        /// Puts a horizontal relation between matching end points of two segments, either both
        /// starts or both ends.
        /// </summary>
        private static void AddAlignedEnds(
            ModelDoc2 model,
            SketchSegment first,
            SketchSegment second,
            bool isStartPoint)
        {
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(first, isStartPoint),
                SketchConstraintBuilder.GetSegmentPoint(second, isStartPoint),
                "sgHORIZONTAL2D");
        }

        /// <summary>
        /// Joins each segment's end point to the next segment's start point. The modulo wraps the
        /// last segment back to the first, so n segments get n coincidences and a closed loop; with
        /// four segments, index 3 pairs with index 0. An empty contour adds nothing.
        /// </summary>
        private static void ConnectProfileSegments(ModelDoc2 model, WingNutProfile profile)
        {
            SketchSegment[] contour = profile.GetContour();
            for (int index = 0; index < contour.Length; index++)
            {
                SketchSegment segment = contour[index];
                SketchSegment nextSegment = contour[(index + 1) % contour.Length];
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(segment, false),
                    SketchConstraintBuilder.GetSegmentPoint(nextSegment, true));
            }
        }

        private static void AddOrientationRelations(ModelDoc2 model, WingNutProfile profile)
        {
            // Base, top and envelope lines are made horizontal and the span lines vertical. The
            // end of TopRight is then aligned vertically with the sketch origin point.
            AddSegmentRelation(model, profile.BaseRight, true);
            AddSegmentRelation(model, profile.BaseLeft, true);
            AddSegmentRelation(model, profile.TopRight, true);
            AddSegmentRelation(model, profile.TopLeft, true);
            AddSegmentRelation(model, profile.TopEnvelope, true);
            AddSegmentRelation(model, profile.SpanRight, false);
            AddSegmentRelation(model, profile.SpanLeft, false);
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                SketchOriginSelector.GetOriginPoint(model),
                SketchConstraintBuilder.GetSegmentPoint(profile.TopRight, false),
                "sgVERTICAL2D");
        }

        /// <summary>
        /// true maps to "sgHORIZONTAL2D" and false to "sgVERTICAL2D".
        /// </summary>
        private static void AddSegmentRelation(ModelDoc2 model, SketchSegment segment, bool isHorizontal)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                segment,
                isHorizontal ? "sgHORIZONTAL2D" : "sgVERTICAL2D");
        }

        /// <summary>
        /// Each tip arc is tangent to its outer and inner wing edges and to its span line. Both
        /// arcs are also tangent to the shared TopEnvelope line.
        /// </summary>
        private static void AddWingTangencies(ModelDoc2 model, WingNutProfile profile)
        {
            AddTangency(model, profile.RightOuterEdge, profile.RightTipArc);
            AddTangency(model, profile.RightInnerEdge, profile.RightTipArc);
            AddTangency(model, profile.LeftOuterEdge, profile.LeftTipArc);
            AddTangency(model, profile.LeftInnerEdge, profile.LeftTipArc);
            AddTangency(model, profile.SpanRight, profile.RightTipArc);
            AddTangency(model, profile.SpanLeft, profile.LeftTipArc);
            AddTangency(model, profile.TopEnvelope, profile.RightTipArc);
            AddTangency(model, profile.TopEnvelope, profile.LeftTipArc);
        }

        private static void AddTangency(ModelDoc2 model, SketchSegment first, SketchSegment second)
        {
            SketchConstraintBuilder.AddSegmentPairRelation(model, first, second, "sgTANGENT");
        }

        private static void AddSymmetryRelations(ModelDoc2 model, WingNutProfile profile)
        {
            // Left and right base lines, top lines, tip arcs and outer edges are given equal
            // lengths in pairs.
            AddSameLength(model, profile.BaseLeft, profile.BaseRight);
            AddSameLength(model, profile.TopLeft, profile.TopRight);
            AddSameLength(model, profile.LeftTipArc, profile.RightTipArc);
            AddSameLength(model, profile.LeftOuterEdge, profile.RightOuterEdge);
        }

        private static void AddSameLength(ModelDoc2 model, SketchSegment first, SketchSegment second)
        {
            SketchConstraintBuilder.AddSegmentPairRelation(model, first, second, "sgSAMELENGTH");
        }

        public static void AddDimensions(ModelDoc2 model, WingNutProfile profile, WingNutGeometry geometry)
        {
            AddEnvelopeDimensions(model, profile, geometry);
            AddBodyDimensions(model, profile, geometry);
            // The "R" text sits diagonally out from the tip centre by 1.4 radii on each axis. For
            // example, centre (20, 15) with radius 5 gives (27, 22).
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.RightTipArc,
                geometry.WingTipCenterX + geometry.WingTipRadius * 1.4,
                geometry.WingTipCenterY + geometry.WingTipRadius * 1.4,
                "R");
            AddEnvelopeLineDimensions(model, profile, geometry);
        }

        private static void AddEnvelopeDimensions(
            ModelDoc2 model,
            WingNutProfile profile,
            WingNutGeometry geometry)
        {
            // "e" measures between the two span lines, with its text centred on x = 0 at 1.35 ×
            // overall height. "h" measures from BaseRight to TopEnvelope, with its text to the
            // left at −0.7 × span and half height.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.SpanLeft,
                profile.SpanRight,
                true,
                0,
                geometry.OverallHeight * 1.35,
                "e");
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.BaseRight,
                profile.TopEnvelope,
                false,
                -geometry.WingSpan * 0.7,
                geometry.OverallHeight / 2,
                "h");
        }

        private static void AddBodyDimensions(ModelDoc2 model, WingNutProfile profile, WingNutGeometry geometry)
        {
            // "m" measures from BaseRight to TopRight. "d2" runs from BaseLeft's start to
            // BaseRight's end, and "d3" from TopLeft's end to TopRight's start; their texts sit
            // below the profile at −0.8 and −1.6 × body height, so they are at different depths.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.BaseRight,
                profile.TopRight,
                false,
                -geometry.WingSpan * 0.45,
                geometry.BodyHeight / 2,
                "m");
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.BaseLeft, true),
                SketchConstraintBuilder.GetSegmentPoint(profile.BaseRight, false),
                true,
                0,
                -geometry.BodyHeight * 0.8,
                "d2");
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.TopLeft, false),
                SketchConstraintBuilder.GetSegmentPoint(profile.TopRight, true),
                true,
                0,
                -geometry.BodyHeight * 1.6,
                "d3");
        }

        private static void AddEnvelopeLineDimensions(
            ModelDoc2 model,
            WingNutProfile profile,
            WingNutGeometry geometry)
        {
            // "SpanLineLength" dimensions SpanRight, with its text 0.6 radius to the right of the
            // half span, at the tip centre's height.
            double halfSpan = geometry.WingSpan / 2;
            double radius = geometry.WingTipRadius;
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.SpanRight,
                false,
                halfSpan + radius * 0.6,
                geometry.WingTipCenterY,
                "SpanLineLength");
            // The selection is cleared first so nothing left from earlier steps joins it. The end
            // point of SpanRight and then TopEnvelope are selected, and AddSelectionDimension
            // dimensions that pair as "SpanLineGap".
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(
                SketchConstraintBuilder.GetSegmentPoint(profile.SpanRight, false),
                false);
            SketchConstraintBuilder.SelectSegment(profile.TopEnvelope, true);
            SketchConstraintBuilder.AddSelectionDimension(
                model,
                new[] { halfSpan + radius * 0.6, geometry.OverallHeight - radius * 0.25, 0.0 },
                "SpanLineGap");
            // "HeightLineLength" dimensions TopEnvelope, with its text centred above the profile
            // at overall height plus 0.8 radius.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.TopEnvelope,
                true,
                0,
                geometry.OverallHeight + radius * 0.8,
                "HeightLineLength");
        }

        /// <summary>
        /// Each name here is one that AddDimensions or its helpers assign.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "e",
            "h",
            "m",
            "d2",
            "d3",
            "R",
            "SpanLineLength",
            "SpanLineGap",
            "HeightLineLength"
        };
    }
}
