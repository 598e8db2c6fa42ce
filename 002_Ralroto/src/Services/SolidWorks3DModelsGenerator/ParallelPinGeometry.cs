using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Half profile of a parallel pin along +X from the origin: both ends either chamfered, crowned
    /// with end_radius, or both (the crown then caps the chamfer); l is the overall length.
    /// </summary>
    internal sealed class ParallelPinGeometry
    {
        public const string ChamferAngleKey = "point_chamfer_angle";
        public const double DefaultChamferAngleDegrees = 15.0;

        public double Diameter { get; private set; }
        public double OverallLength { get; private set; }
        public double Chamfer { get; private set; }
        public double ChamferAngleDegrees { get; private set; }
        public double EndRadius { get; private set; }

        public double Radius
        {
            get { return Diameter / 2d; }
        }

        public bool HasChamfer
        {
            get { return Chamfer > 0d; }
        }

        /// <summary>Both ends are made alike, so the start end is chamfered whenever the pin is.</summary>
        public bool HasStartChamfer
        {
            get { return HasChamfer; }
        }

        public bool HasCrownedEnds
        {
            get { return EndRadius > 0d; }
        }

        /// <summary>The standards give l over the whole pin, ends included.</summary>
        public bool IsLengthOverCylinder
        {
            get { return false; }
        }

        public double ChamferDepth
        {
            get { return HasChamfer ? PinChamferAngle.GetRadialLeg(Chamfer, ChamferAngleDegrees) : 0d; }
        }

        /// <summary>The radius the end face or crown reaches: the cylinder, or the chamfer's small end.</summary>
        public double GetFaceRadius(bool chamfered)
        {
            return chamfered ? Radius - ChamferDepth : Radius;
        }

        /// <summary>
        /// Axial height of a crown of EndRadius centred on the axis that reaches the face radius, e.g.
        /// r = 5 and face radius 3 give 5 - 4 = 1; 0 without a crown.
        /// </summary>
        public double GetCrownHeight(bool chamfered)
        {
            if (!HasCrownedEnds)
                return 0d;
            double faceRadius = GetFaceRadius(chamfered);
            return EndRadius - Math.Sqrt(EndRadius * EndRadius - faceRadius * faceRadius);
        }

        public double CylinderStartX
        {
            get { return GetCrownHeight(HasStartChamfer) + (HasStartChamfer ? Chamfer : 0d); }
        }

        public double CylinderEndX
        {
            get { return OverallLength - GetCrownHeight(HasChamfer) - (HasChamfer ? Chamfer : 0d); }
        }

        public static ParallelPinGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[PARPINGEOM-001] Parallel pin parameters are not provided.");
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = new ParallelPinGeometry
            {
                Diameter = ProductLengthUnits.GetRequiredLength(parameters, "pin_diameter", unit, "[PARPINGEOM-002] pin_diameter is required."),
                OverallLength = ProductLengthUnits.GetRequiredLength(parameters, "pin_length", unit, "[PARPINGEOM-003] pin_length is required."),
                Chamfer = GetOptionalLength(parameters, "point_chamfer", unit),
                ChamferAngleDegrees = PinChamferAngle.GetDegrees(parameters, ChamferAngleKey, DefaultChamferAngleDegrees),
                EndRadius = GetOptionalLength(parameters, "end_radius", unit)
            };
            geometry.Validate();
            return geometry;
        }

        private static double GetOptionalLength(StandardProductParameters parameters, string key, string unit)
        {
            string raw = (parameters.GetValue(key) ?? "").Trim();
            if (raw.Length == 0)
                return 0d;
            decimal value;
            if (!decimal.TryParse(raw, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) || value < 0m)
                throw new ArgumentException("[PARPINGEOM-004] " + key + " must be a number that is not negative.");
            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        private void Validate()
        {
            if (Diameter <= 0d || OverallLength <= 0d)
                throw new ArgumentException("[PARPINGEOM-005] Pin diameter and length must be greater than zero.");
            if (ChamferDepth >= Radius)
                throw new ArgumentException("[PARPINGEOM-006] The chamfer is deeper than the pin radius.");
            // The crown must reach the face radius, or there is no arc to draw.
            if (HasCrownedEnds && EndRadius < GetFaceRadius(HasChamfer))
                throw new ArgumentException("[PARPINGEOM-007] end_radius must be at least the radius of the pin end.");
            if (CylinderEndX <= CylinderStartX)
                throw new ArgumentException("[PARPINGEOM-008] The pin ends leave no cylinder.");
        }
    }
}
