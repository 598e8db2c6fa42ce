/*
 * Holds validated sizes for an elliptical hollow section: the major axis H is the height, the
 * minor axis B is the width, and T is the wall. It derives the outer and inner semi-axes and the
 * ring area, and lists H, B and T as driving sketch dimensions. Instances come only from Create,
 * which checks the inputs first.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class EllipticalHollowProfileGeometry
    {
        private EllipticalHollowProfileGeometry(
            double height,
            double width,
            double wallThickness)
        {
            Height = height;
            Width = width;
            WallThickness = wallThickness;
        }

        public double Height { get; private set; }

        public double Width { get; private set; }

        public double WallThickness { get; private set; }

        public double OuterMajorRadius
        {
            get { return Height / 2; }
        }

        public double OuterMinorRadius
        {
            get { return Width / 2; }
        }

        public double InnerMajorRadius
        {
            get { return (Height - 2 * WallThickness) / 2; }
        }

        public double InnerMinorRadius
        {
            get { return (Width - 2 * WallThickness) / 2; }
        }

        /// <summary>
        /// Difference of two ellipse areas, π·a·b; for H 40, B 20, T 2 the semi-axes are 20×10 and
        /// 18×8, so the area is π(200 − 144) ≈ 175.9.
        /// </summary>
        public double SectionArea
        {
            get
            {
                return System.Math.PI *
                    (OuterMajorRadius * OuterMinorRadius -
                        InnerMajorRadius * InnerMinorRadius);
            }
        }

        public IList<ProfileSketchDimension> GetSketchDimensions()
        {
            return new[]
            {
                ProfileSketchDimension.CreateDriving("H", Height),
                ProfileSketchDimension.CreateDriving("B", Width),
                ProfileSketchDimension.CreateDriving("T", WallThickness)
            };
        }

        public static EllipticalHollowProfileGeometry Create(
            double height,
            double width,
            double wallThickness)
        {
            if (height <= 0 || width <= 0 || wallThickness <= 0)
            {
                throw new ArgumentException(
                    "[ELLIPGEOM-001] Profile dimensions must be greater than zero.");
            }

            if (height <= width)
            {
                throw new ArgumentException(
                    "[ELLIPGEOM-002] section_height (major axis H) must be greater than section_width (minor axis B).");
            }

            // Because H must exceed B, checking 2T against B alone keeps both inner radii
            // positive; B 20 allows T up to just under 10.
            if (2 * wallThickness >= width)
            {
                throw new ArgumentException(
                    "[ELLIPGEOM-003] Wall thickness must leave a hollow profile section.");
            }

            return new EllipticalHollowProfileGeometry(height, width, wallThickness);
        }
    }
}
