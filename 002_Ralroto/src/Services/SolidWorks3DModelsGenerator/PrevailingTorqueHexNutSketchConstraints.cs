/*
 * Adds sketch relations and named dimensions to the two nut revolve sections. ConstrainBody and
 * ConstrainCollar receive the centerline and the profile sides in drawing order, addressed by the
 * index constants below. Each first makes the axis horizontal through the sketch origin, makes
 * faces vertical and cylinders horizontal, and anchors the section: the body to the origin, the
 * collar to the body edge. Only then does it add dimensions inside
 * SketchPrimitiveBuilder.AddDimensions. Text positions come from the nut radii and heights, with
 * axis dimensions stacked at growing multiples of the text offset to the left of the section.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class PrevailingTorqueHexNutSketchConstraints
    {
        /// <summary>
        /// Side indices of the body profile, in the point order of GetBodyProfilePoints. BodyBore
        /// is the side that closes back to the first point.
        /// </summary>
        private const int BottomFace = 0;
        private const int FirstChamfer = 1;
        private const int CornerCylinder = 2;
        private const int SecondChamfer = 3;
        private const int TopFace = 4;
        private const int BodyBore = 5;
        /// <summary>
        /// Side indices of the collar profile, in the point order of GetCollarProfilePoints.
        /// </summary>
        private const int CollarBottom = 0;
        private const int CollarCylinder = 1;
        private const int CollarChamfer = 2;
        private const int CollarTop = 3;
        private const int CollarBore = 4;
        /// <summary>
        /// Fraction of the flat radius used as the text spacing step. For example, a flat radius of
        /// 0.005 m gives 0.0015 m. Length dimensions then sit at 1× or 2× that step and axis
        /// dimensions at 3× and 4×, which keeps the stacked dimensions apart.
        /// </summary>
        private const double TextOffsetFactor = 0.3d;
        /// <summary>
        /// Every dimension name the body section assigns, including both axis dimensions. It must
        /// stay in step with the strings used in the methods below.
        /// </summary>
        internal static readonly string[] BodyDimensionNames = new[]
        {
            "m",
            "D1",
            "s",
            "CornerDiameter",
            "ChamferAngle",
            "ChamferAngle_2",
            "AxisOffset",
            "AxisLength"
        };
        /// <summary>
        /// Every dimension name the collar section assigns. D1, ChamferAngle, AxisOffset and
        /// AxisLength also appear in the body list, but belong to a different sketch.
        /// </summary>
        internal static readonly string[] CollarDimensionNames = new[]
        {
            "h",
            "D1",
            "ChamferAngle",
            "ChamferDepth",
            "AxisOffset",
            "AxisLength"
        };

        /// <summary>
        /// The origin-on-bottom-face relation pins the bottom face to x = 0. The horizontal
        /// relation between the end of the bottom face and the end of the second chamfer keeps both
        /// points at the same radius (the flat radius). This lets the single "s" dimension govern
        /// both chamfer starts.
        /// </summary>
        public static void ConstrainBody(
            SldWorks application,
            ModelDoc2 model,
            HexNutGeometry geometry,
            SketchSegment axis,
            SketchSegment[] sides)
        {
            ConstrainAxis(model, axis);
            AddVertical(model, sides[BottomFace]);
            AddVertical(model, sides[TopFace]);
            AddHorizontal(model, sides[CornerCylinder]);
            AddHorizontal(model, sides[BodyBore]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchOriginSelector.GetOriginPoint(model), sides[BottomFace]);
            SketchConstraintBuilder.AddPointPairRelation(model, GetEnd(sides[BottomFace]), GetEnd(sides[SecondChamfer]), "sgHORIZONTAL2D");
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                AddAxisDimensions(model, geometry, axis);
                AddBodyLengthDimensions(model, geometry, axis, sides);
                AddBodyChamferDimensions(model, geometry, sides);
            });
        }

        /// <summary>
        /// The "m" dimension measures between the bottom and top faces, with its text at
        /// mid-height. Each diameter dimension measures from a bore line, point or cylinder line to
        /// the axis, so it doubles the radius.
        /// </summary>
        private static void AddBodyLengthDimensions(
            ModelDoc2 model,
            HexNutGeometry geometry,
            SketchSegment axis,
            SketchSegment[] sides)
        {
            double height = geometry.NutBodyHeight;
            double xOffset = geometry.FlatRadius * TextOffsetFactor;
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                sides[BottomFace],
                sides[TopFace],
                true,
                height / 2d,
                -xOffset,
                "m");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sides[BodyBore],
                axis,
                new[] { height * 0.25d, geometry.MinorRadius / 2d, 0d },
                "D1");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                GetEnd(sides[BottomFace]),
                axis,
                new[] { -xOffset, geometry.FlatRadius / 2d, 0d },
                "s");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sides[CornerCylinder],
                axis,
                new[] { height * 0.5d, geometry.CornerRadius * 0.75d, 0d },
                "CornerDiameter");
        }

        /// <summary>
        /// Angle text anchors are computed from the chamfer corners at the flat radius. The second
        /// chamfer uses a negative height because it runs back down the axis from the body's top
        /// face.
        /// </summary>
        private static void AddBodyChamferDimensions(
            ModelDoc2 model,
            HexNutGeometry geometry,
            SketchSegment[] sides)
        {
            double firstHeight = geometry.GetChamferHeight(geometry.FirstChamferAngle);
            double textOffset = geometry.ChamferDepth;
            double[] firstText = NutSketchTools.GetAngleTextPoint(
                0d,
                geometry.FlatRadius,
                0d,
                1d,
                firstHeight,
                textOffset,
                textOffset);
            SketchConstraintBuilder.AddAngleDimension(
                model,
                sides[BottomFace],
                sides[FirstChamfer],
                firstText[0],
                firstText[1],
                "ChamferAngle");
            double secondHeight = geometry.GetChamferHeight(geometry.SecondChamferAngle);
            double[] secondText = NutSketchTools.GetAngleTextPoint(
                geometry.NutBodyHeight,
                geometry.FlatRadius,
                0d,
                1d,
                -secondHeight,
                textOffset,
                textOffset);
            SketchConstraintBuilder.AddAngleDimension(
                model,
                sides[TopFace],
                sides[SecondChamfer],
                secondText[0],
                secondText[1],
                "ChamferAngle_2");
        }

        /// <summary>
        /// Unlike the body, the collar is not tied to the origin. Instead, the end of its bottom
        /// side is pierced onto the existing body edge, and the horizontal, vertical and dimension
        /// constraints define the rest.
        /// </summary>
        public static void ConstrainCollar(
            SldWorks application,
            ModelDoc2 model,
            HexNutGeometry geometry,
            SketchSegment axis,
            SketchSegment[] sides)
        {
            ConstrainAxis(model, axis);
            AddVertical(model, sides[CollarBottom]);
            AddHorizontal(model, sides[CollarCylinder]);
            AddVertical(model, sides[CollarTop]);
            AddHorizontal(model, sides[CollarBore]);
            NutSketchTools.AddBodyEdgePierce(application, model, GetEnd(sides[CollarBottom]));
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                AddAxisDimensions(model, geometry, axis);
                AddCollarDimensions(model, geometry, axis, sides);
            });
        }

        /// <summary>
        /// "h" measures from the sketch origin to the end of the collar's top side, so it is the
        /// full nut height rather than the collar height. The "ChamferDepth" dimension spans the
        /// ends of the cylinder and chamfer sides.
        /// </summary>
        private static void AddCollarDimensions(
            ModelDoc2 model,
            HexNutGeometry geometry,
            SketchSegment axis,
            SketchSegment[] sides)
        {
            double height = geometry.Height;
            double xOffset = geometry.FlatRadius * TextOffsetFactor;
            double topDiagonal = geometry.ChamferDepth;
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchOriginSelector.GetOriginPoint(model),
                GetEnd(sides[CollarTop]),
                true,
                height / 2d,
                -xOffset * 2d,
                "h");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sides[CollarBore],
                axis,
                new[] { height - geometry.CollarHeight / 2d, geometry.MinorRadius / 2d, 0d },
                "D1");
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                GetEnd(sides[CollarCylinder]),
                GetEnd(sides[CollarChamfer]),
                false,
                height + xOffset,
                geometry.FlatRadius - topDiagonal / 2d,
                "ChamferDepth");
            double[] angleText = NutSketchTools.GetAngleTextPoint(
                height,
                geometry.FlatRadius - topDiagonal,
                0d,
                1d,
                -geometry.GetChamferHeight(geometry.SecondChamferAngle),
                topDiagonal,
                topDiagonal);
            SketchConstraintBuilder.AddAngleDimension(
                model,
                sides[CollarTop],
                sides[CollarChamfer],
                angleText[0],
                angleText[1],
                "ChamferAngle");
        }

        /// <summary>
        /// Making the axis horizontal with the origin on it puts the revolution axis on the x-axis
        /// through the origin in both sections.
        /// </summary>
        private static void ConstrainAxis(ModelDoc2 model, SketchSegment axis)
        {
            AddHorizontal(model, axis);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchOriginSelector.GetOriginPoint(model), axis);
        }

        /// <summary>
        /// "AxisOffset" spans from the axis start to the origin, and "AxisLength" measures the
        /// whole centerline. With an overhang of 0.003 m, axisStart.X is -0.003, so the offset text
        /// sits at x = -0.0015.
        /// </summary>
        private static void AddAxisDimensions(ModelDoc2 model, HexNutGeometry geometry, SketchSegment axis)
        {
            double xOffset = geometry.FlatRadius * TextOffsetFactor;
            SketchPoint axisStart = SketchConstraintBuilder.GetSegmentPoint(axis, true);
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                axisStart,
                SketchOriginSelector.GetOriginPoint(model),
                true,
                axisStart.X / 2d,
                -xOffset * 3d,
                "AxisOffset");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                axis,
                true,
                geometry.Height / 2d,
                -xOffset * 4d,
                "AxisLength");
        }

        private static void AddVertical(ModelDoc2 model, SketchSegment segment)
        {
            SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgVERTICAL2D");
        }

        private static void AddHorizontal(ModelDoc2 model, SketchSegment segment)
        {
            SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgHORIZONTAL2D");
        }

        /// <summary>
        /// Passing false selects the end point, while true, as used for axisStart, selects the
        /// start.
        /// </summary>
        private static SketchPoint GetEnd(SketchSegment segment)
        {
            return SketchConstraintBuilder.GetSegmentPoint(segment, false);
        }
    }
}
