/*
 * Holds a headless clevis pin's dimensions in meters, derives the profile values the model
 * generator draws, and rejects combinations that cannot be built. The parameter-based Create reads
 * lengths from StandardProductParameters in the given unit (millimetres when none is given) and
 * converts them through ProductLengthUnits. It then calls the explicit Create, which checks that
 * both split pin hole values are given or neither, fills an instance and runs Validate. Only the
 * parameter-based path then compares the optional clevis_pin_type with whether holes are present.
 * Every rejection is an ArgumentException carrying a HEADLESSPINGEOM code.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class HeadlessClevisPinGeometry
    {
        /// <summary>
        /// Parameter key for the chamfer angle, read through PinChamferAngle.GetDegrees with
        /// DefaultChamferAngleDegrees as its fallback argument.
        /// </summary>
        public const string ChamferAngleKey = "point_chamfer_angle";
        public const double DefaultChamferAngleDegrees = 30.0; // deg
        /// <summary>
        /// Type A means no split pin holes, type B means both hole dimensions are present;
        /// ValidateType enforces this pairing.
        /// </summary>
        public const string TypeWithoutHoles = "A";
        public const string TypeWithHoles = "B";

        public double Diameter { get; private set; } // m (SolidWorks internal units)
        public double Length { get; private set; } // m (SolidWorks internal units)
        /// <summary>
        /// Axial length of each point chamfer; the profile uses it as the x extent of the chamfer
        /// line, while ChamferDepth is its radial extent.
        /// </summary>
        public double Chamfer { get; private set; } // m (SolidWorks internal units)
        public double ChamferAngleDegrees { get; private set; } // deg
        public bool HasSplitPinHoles { get; private set; }
        public double SplitPinHoleDiameter { get; private set; } // m (SolidWorks internal units)
        public double HoleEndDistance { get; private set; } // m (SolidWorks internal units)

        public double Radius { get { return this.Diameter / 2.0; } }
        /// <summary>
        /// Radial leg computed by PinChamferAngle from the axial chamfer and the angle;
        /// ChamferRadius is the radius left on each end face.
        /// </summary>
        public double ChamferDepth { get { return PinChamferAngle.GetRadialLeg(this.Chamfer, this.ChamferAngleDegrees); } }
        public double ChamferRadius { get { return this.Radius - this.ChamferDepth; } }
        /// <summary>
        /// Axial hole centers measured from the pin start, symmetric about mid-length: Length 0.04
        /// and HoleEndDistance 0.005 give {0.005, 0.035}. Empty when there are no holes.
        /// </summary>
        public double[] HoleCenters
        {
            get
            {
                return this.HasSplitPinHoles
                    ? new[] { this.HoleEndDistance, this.Length - this.HoleEndDistance }
                    : new double[0];
            }
        }

        public static HeadlessClevisPinGeometry Create(
            double diameter,
            double length,
            double chamfer,
            double? splitPinHoleDiameter,
            double? holeEndDistance)
        {
            // Delegates with DefaultChamferAngleDegrees, so all checks are those of the full
            // overload.
            return Create(
                diameter,
                length,
                chamfer,
                DefaultChamferAngleDegrees,
                splitPinHoleDiameter,
                holeEndDistance);
        }

        public static HeadlessClevisPinGeometry Create(
            double diameter,
            double length,
            double chamfer,
            double chamferAngleDegrees,
            double? splitPinHoleDiameter,
            double? holeEndDistance)
        {
            const string message = "[HEADLESSPINGEOM-008] split_pin_hole_diameter and hole_end_distance must be provided together.";
            // Exactly one of the two values given is rejected before any dimension check; neither
            // given means a pin without holes.
            if (splitPinHoleDiameter.HasValue != holeEndDistance.HasValue)
            {
                throw new ArgumentException(message);
            }

            // Without holes SplitPinHoleDiameter and HoleEndDistance stay 0 and
            // ValidateSplitPinHoles is skipped.
            var geometry = new HeadlessClevisPinGeometry
            {
                Diameter = diameter,
                Length = length,
                Chamfer = chamfer,
                ChamferAngleDegrees = chamferAngleDegrees,
                HasSplitPinHoles = splitPinHoleDiameter.HasValue,
                SplitPinHoleDiameter = splitPinHoleDiameter.GetValueOrDefault(),
                HoleEndDistance = holeEndDistance.GetValueOrDefault()
            };
            geometry.Validate();
            return geometry;
        }

        public static HeadlessClevisPinGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[HEADLESSPINGEOM-001] Clevis pin parameters are not provided.");
            }

            // A blank unit means millimetres. The error numbers 2 to 4 become the codes 002 to 004
            // in the messages.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = Create(
                GetRequiredLength(parameters, "pin_diameter", unit, 2),
                GetRequiredLength(parameters, "pin_length", unit, 3),
                GetRequiredLength(parameters, "point_chamfer", unit, 4),
                PinChamferAngle.GetDegrees(
                    parameters,
                    ChamferAngleKey,
                    DefaultChamferAngleDegrees),
                GetOptionalLength(parameters, "split_pin_hole_diameter", unit),
                GetOptionalLength(parameters, "hole_end_distance", unit));
            // Runs after dimension validation, so a dimension error is reported before a type
            // mismatch.
            geometry.ValidateType(parameters.GetValue("clevis_pin_type"));
            return geometry;
        }

        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            // For example errorNumber 3 and "pin_length" give "[HEADLESSPINGEOM-003] pin_length is
            // required."
            string error = "[HEADLESSPINGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " +
                key + " is required.";
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, error);
        }

        private static double? GetOptionalLength(StandardProductParameters parameters, string key, string unit)
        {
            // A missing, empty or whitespace-only value means the optional dimension is absent and
            // null is returned.
            string inputValue = (parameters.GetValue(key) ?? "").Trim();
            if (inputValue.Length == 0)
            {
                return null;
            }

            decimal value;
            // With the invariant culture this accepts a decimal point and signs; a decimal comma
            // is refused. A negative value is rejected later in ValidateSplitPinHoles.
            if (!decimal.TryParse(inputValue, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException("[HEADLESSPINGEOM-009] " + key + " must be a number.");
            }

            // Converted to meters with the same unit as the required lengths.
            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        private void Validate()
        {
            // The checks run in order, so the first rule that fails decides the error code.
            if (this.Diameter <= 0.0 || this.Length <= 0.0 || this.Chamfer <= 0.0)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-005] Clevis pin dimensions must be greater than zero.");
            }

            // Keeps ChamferRadius, the radius of each end face, above zero.
            if (this.ChamferDepth >= this.Radius)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-006] Point chamfer does not fit the pin diameter.");
            }

            // Both end chamfers must leave a cylinder between them: Length 0.01 with Chamfer 0.005
            // fails, since 0.01 >= 0.01.
            if ((this.Chamfer * 2.0) >= this.Length)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-007] Point chamfers do not fit the pin length.");
            }

            if (this.HasSplitPinHoles)
            {
                this.ValidateSplitPinHoles();
            }
        }

        private void ValidateSplitPinHoles()
        {
            double holeRadius = this.SplitPinHoleDiameter / 2.0;

            if (this.SplitPinHoleDiameter <= 0.0 || this.HoleEndDistance <= 0.0)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-010] Split pin hole dimensions must be greater than zero.");
            }

            if (this.SplitPinHoleDiameter >= this.Diameter)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-011] Split pin hole diameter must be smaller than pin diameter.");
            }

            // The hole's near edge must lie beyond the chamfer: with hole diameter 0.004 (radius
            // 0.002) and Chamfer 0.001, HoleEndDistance 0.003 fails (0.001 <= 0.001) and 0.0035
            // passes.
            if ((this.HoleEndDistance - holeRadius) <= this.Chamfer)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-012] Split pin hole intersects the point chamfer.");
            }

            // The far edge must stay short of mid-length so the two symmetric holes never meet:
            // Length 0.04 with hole radius 0.002 needs HoleEndDistance below 0.018.
            if ((this.HoleEndDistance + holeRadius) >= (this.Length / 2.0))
            {
                throw new ArgumentException("[HEADLESSPINGEOM-013] Split pin holes do not fit between the pin ends.");
            }
        }

        private void ValidateType(string type)
        {
            // Case-insensitive; a blank type means none was given, and the holes then decide the
            // pin form alone.
            string normalizedType = (type ?? "").Trim().ToUpperInvariant();
            if (normalizedType.Length == 0)
            {
                return;
            }

            if (normalizedType != TypeWithoutHoles && normalizedType != TypeWithHoles)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-014] clevis_pin_type must be A or B.");
            }

            bool typeHasHoles = normalizedType == TypeWithHoles;
            // For example type "b" with no hole dimensions fails here, as does "A" with both
            // given.
            if (typeHasHoles != this.HasSplitPinHoles)
            {
                throw new ArgumentException("[HEADLESSPINGEOM-015] clevis_pin_type does not match the split pin hole dimensions: type A has no holes, type B needs both hole dimensions.");
            }
        }
    }
}
