/*
 * Geometry for a socket set screw with a cone point. It adds an optional flat-tip diameter to the
 * shared SetScrewGeometry. Create reads point_diameter (blank means a sharp tip) and passes the
 * required point_angle as the angle argument of SetCommonDimensions, where the cup and dog kinds
 * pass the socket chamfer angle. The cone lengths come from the radial drop divided by
 * GetHalfAngleTangent of that angle. The drop is taken from Radius for the outer cone and from
 * MinorRadius for the root cone.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Dimensions of a cone point with an optional point diameter.
    /// </summary>
    internal sealed class ConePointSetScrewGeometry : SetScrewGeometry
    {
        public double PointDiameter { get; private set; }

        /// <summary>
        /// For a cone point, this angle comes from point_angle, because that is the value Create
        /// hands to SetCommonDimensions.
        /// </summary>
        public double PointAngleDegrees
        {
            get { return SocketChamferAngleDegrees; }
        }

        public double PointRadius
        {
            get { return PointDiameter / 2d; }
        }

        /// <summary>
        /// False when point_diameter was blank, which gives a sharp cone with no tip face.
        /// </summary>
        public bool HasPointFlat
        {
            get { return PointDiameter > 0d; }
        }

        /// <summary>
        /// Axial length of the cone from full radius down to the tip radius. For example, Radius 4,
        /// PointRadius 1 and a half-angle tangent of 1 give a length of 3.
        /// </summary>
        public double PointLength
        {
            get { return (Radius - PointRadius) / GetHalfAngleTangent(PointAngleDegrees); }
        }

        public double RootConeLength
        {
            get
            {
                return (MinorRadius - PointRadius) /
                    GetHalfAngleTangent(PointAngleDegrees);
            }
        }

        /// <summary>
        /// The cone starts PointLength before the screw end; the root version uses the shorter
        /// RootConeLength.
        /// </summary>
        public override double PointStartX
        {
            get { return ScrewLength - PointLength; }
        }

        public override double RootPointStartX
        {
            get { return ScrewLength - RootConeLength; }
        }

        public static ConePointSetScrewGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[CPSSGEOM-001] Set screw parameters are not provided.");

            string unit = GetUnit(parameters);
            var geometry = new ConePointSetScrewGeometry
            {
                PointDiameter = GetOptionalLength(parameters, "point_diameter", unit)
            };
            geometry.SetCommonDimensions(parameters, unit, GetPointAngle(parameters));
            geometry.Validate();
            return geometry;
        }

        /// <summary>
        /// A blank value returns 0 and means "not given". An explicit zero or a negative value is
        /// rejected. Accepted values are converted to meters in the product's unit.
        /// </summary>
        private static double GetOptionalLength(StandardProductParameters parameters, string key, string unit)
        {
            string raw = parameters.GetValue(key).Trim();
            if (raw.Length == 0)
                return 0d;

            decimal value;
            // With the invariant culture '.' is the decimal mark and signs are accepted; a decimal
            // comma is refused, not read as a thousands separator.
            if (!decimal.TryParse(raw, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                throw new ArgumentException("[CPSSGEOM-008] " + key + " must be a number.");
            if (value <= 0m)
                throw new ArgumentException("[CPSSGEOM-009] " + key + " must be greater than zero.");
            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        private static double GetPointAngle(StandardProductParameters parameters)
        {
            double? angle = GetOptionalAngle(parameters, "point_angle");
            if (!angle.HasValue)
                throw new ArgumentException("[CPSSGEOM-007] point_angle is required.");
            return angle.Value;
        }

        /// <summary>
        /// Only the shared diameter check runs here; PointDiameter 0 (sharp tip) is not rejected.
        /// </summary>
        protected override void ValidatePointDimensions()
        {
            ValidatePointDiameter(PointDiameter);
        }
    }
}
