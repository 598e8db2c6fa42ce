/*
 * Geometry for a socket set screw with a cup point. It needs a point diameter and uses a fixed
 * 120° cup cone. The outer edge is chamfered from Radius down to PointRadius using a 90° angle.
 * The cup is then cut inward from the tip rim to an apex on the axis at CupApexX.
 */
using System;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Half-profile dimensions for a cup point.
    /// </summary>
    internal sealed class CupPointSetScrewGeometry : SetScrewGeometry
    {
        public const double CupAngleDegrees = 120d;

        public double PointDiameter { get; private set; }

        public double PointRadius
        {
            get { return PointDiameter / 2d; }
        }

        public double PointChamferLength
        {
            get { return (Radius - PointRadius) / GetHalfAngleTangent(90d); }
        }

        /// <summary>
        /// Depth of the cup's apex below the screw end: PointRadius divided by
        /// GetHalfAngleTangent(120).
        /// </summary>
        public double CupDepth
        {
            get { return PointRadius / GetHalfAngleTangent(CupAngleDegrees); }
        }

        public double CupApexX
        {
            get { return ScrewLength - CupDepth; }
        }

        public override double PointStartX
        {
            get { return ScrewLength - PointChamferLength; }
        }

        /// <summary>
        /// Takes the smaller of the root chamfer start and the cup apex, so the root start is never
        /// past the apex.
        /// </summary>
        public override double RootPointStartX
        {
            get
            {
                return Math.Min(ScrewLength - (MinorRadius - PointRadius) / GetHalfAngleTangent(90d),
                    CupApexX);
            }
        }

        public static CupPointSetScrewGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[CUPSSGEOM-001] Set screw parameters are not provided.");

            string unit = GetUnit(parameters);
            var geometry = new CupPointSetScrewGeometry
            {
                PointDiameter = GetRequiredLength(parameters, "point_diameter", unit,
                    "[CUPSSGEOM-002] point_diameter is required for a cup point.")
            };
            geometry.SetCommonDimensions(parameters, unit, GetSocketChamferAngle(parameters));
            geometry.Validate();
            return geometry;
        }

        /// <summary>
        /// Zero is rejected here because a cup needs a rim diameter; the shared diameter check runs
        /// after that.
        /// </summary>
        protected override void ValidatePointDimensions()
        {
            if (PointDiameter <= 0d)
                throw new ArgumentException("[CUPSSGEOM-003] point_diameter must be greater than zero.");
            ValidatePointDiameter(PointDiameter);
        }
    }
}
