/*
 * Turns spring pin parameters into a checked set of dimensions. The parameter overload reads and
 * unit-converts the required and optional lengths. The numeric overload averages the chamfer
 * limits, fills in a default slot width and runs Validate, which rejects combinations that cannot
 * form a slotted tube. The radii, inner diameter, chamfer depth, chamfer radius and slot height
 * are recomputed from the stored values on every read, so they stay consistent with them.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Calculates validated parameters for spring pin models.
    /// </summary>
    internal sealed class SpringPinGeometry
    {
        /// <summary>
        /// Parameter keys for the optional chamfer angle and slot width; when missing, the angle
        /// falls back to 15 degrees and the slot width to 0.1 of the diameter.
        /// </summary>
        public const string ChamferAngleKey = "point_chamfer_angle";
        public const string SlotWidthKey = "slot_width";
        public const double DefaultChamferAngleDegrees = 15.0;
        public const double DefaultSlotWidthRatio = 0.1;
        public double Diameter { get; private set; }
        public double Length { get; private set; }
        public double WallThickness { get; private set; }
        public double Chamfer { get; private set; }
        public double ChamferAngleDegrees { get; private set; }
        public double SlotWidth { get; private set; }
        public double Radius
        {
            get { return Diameter / 2.0; }
        }

        public double InnerRadius
        {
            get { return Radius - WallThickness; }
        }

        public double InnerDiameter
        {
            get { return Diameter - 2.0 * WallThickness; }
        }

        /// <summary>
        /// Radial depth of the point chamfer, obtained from the axial Chamfer length and
        /// ChamferAngleDegrees through PinChamferAngle.GetRadialLeg; ChamferRadius is the outer
        /// radius left after subtracting it.
        /// </summary>
        public double ChamferDepth
        {
            get
            {
                return PinChamferAngle.GetRadialLeg(
                    Chamfer,
                    ChamferAngleDegrees);
            }
        }

        public double ChamferRadius
        {
            get { return Radius - ChamferDepth; }
        }

        /// <summary>
        /// Outer radius plus wall thickness: a diameter of 4 with a 0.8 wall gives 2 + 0.8 = 2.8.
        /// </summary>
        public double SlotHeight
        {
            get { return Radius + WallThickness; }
        }

        /// <summary>
        /// The modeled chamfer is the midpoint of the allowed range, so min 0.4 and max 0.6 give
        /// 0.5. A missing slot width becomes 10% of the diameter, so a diameter of 4 gives 0.4. The
        /// min/max order is checked before the object is built; everything else is checked in
        /// Validate.
        /// </summary>
        public static SpringPinGeometry Create(
            double diameter,
            double length,
            double wallThickness,
            double chamferMin,
            double chamferMax,
            double chamferAngleDegrees,
            double? slotWidth)
        {
            if (chamferMin > chamferMax)
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-007] point_chamfer_min must not exceed " +
                    "point_chamfer_max.");
            }

            SpringPinGeometry geometry = new SpringPinGeometry
            {
                Diameter = diameter,
                Length = length,
                WallThickness = wallThickness,
                Chamfer = (chamferMin + chamferMax) / 2.0,
                ChamferAngleDegrees = chamferAngleDegrees,
                SlotWidth = slotWidth ?? diameter * DefaultSlotWidthRatio
            };
            geometry.Validate();
            return geometry;
        }

        public static SpringPinGeometry Create(
            StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(
                    "parameters",
                    "[SPRINGPINGEOM-001] Spring pin parameters are not " +
                    "provided.");
            }

            // A blank unit falls back to millimetres for every length read below.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit)
                ? "mm"
                : parameters.Unit;
            // Arguments are evaluated left to right, so when several required keys are missing the
            // error names the first one: pin_diameter, then pin_length, wall_thickness and the
            // chamfer limits.
            return Create(
                GetRequiredLength(parameters, "pin_diameter", unit, 2),
                GetRequiredLength(parameters, "pin_length", unit, 3),
                GetRequiredLength(parameters, "wall_thickness", unit, 4),
                GetRequiredLength(parameters, "point_chamfer_min", unit, 11),
                GetRequiredLength(parameters, "point_chamfer_max", unit, 12),
                PinChamferAngle.GetDegrees(
                    parameters,
                    ChamferAngleKey,
                    DefaultChamferAngleDegrees),
                GetOptionalLength(parameters, SlotWidthKey, unit));
        }

        /// <summary>
        /// Builds the message code from errorNumber padded to three digits, so 2 yields
        /// "[SPRINGPINGEOM-002] pin_diameter is required."
        /// </summary>
        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                "[SPRINGPINGEOM-" + errorNumber.ToString("000",
                    CultureInfo.InvariantCulture) + "] " + key +
                " is required.");
        }

        private static double? GetOptionalLength(
            StandardProductParameters parameters,
            string key,
            string unit)
        {
            // A missing or whitespace-only value yields null, and Create then applies the default
            // slot width ratio.
            string text = (parameters.GetValue(key) ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return null;
            }

            decimal value;
            // Parses with the invariant culture and no thousands separators, so "1,5" is rejected
            // instead of being read as 15; a non-numeric value throws SPRINGPINGEOM-013.
            if (!decimal.TryParse(
                    text,
                    NumberStyles.Any & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out value))
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-013] " + key + " must be a number.");
            }

            // Converted with the same unit that the required lengths use.
            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        private void Validate()
        {
            // An explicit slot width of zero or less is caught here as well, since only a missing
            // value gets the default.
            if (Diameter <= 0 || Length <= 0 || WallThickness <= 0 ||
                Chamfer <= 0 || SlotWidth <= 0)
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-005] Spring pin dimensions must be " +
                    "greater than zero.");
            }

            // The wall must be under half the diameter so that InnerRadius and InnerDiameter stay
            // positive. A diameter of 4 allows a wall below 2, and a 0.8 wall leaves an inner
            // diameter of 4 - 2*0.8 = 2.4.
            if (WallThickness * 2.0 >= Diameter)
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-006] Wall thickness must be smaller " +
                    "than half of the pin diameter.");
            }

            ValidateChamfer();
            // Runs after the wall test, so InnerDiameter is positive here; with an inner diameter
            // of 2.4, the slot must be narrower than 2.4.
            if (SlotWidth >= InnerDiameter)
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-010] Slot width must be smaller than " +
                    "the inner diameter.");
            }
        }

        private void ValidateChamfer()
        {
            // The chamfer's radial depth must stay inside the wall. Otherwise ChamferRadius would
            // fall to or below InnerRadius, leaving the end face between them with no length or
            // reversed.
            if (ChamferDepth >= WallThickness)
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-008] Point chamfer cuts through the " +
                    "pin wall.");
            }

            // Both ends carry a chamfer of axial length Chamfer, so twice that must be below
            // Length: a 0.5 chamfer needs a pin longer than 1.
            if (Chamfer * 2.0 >= Length)
            {
                throw new ArgumentException(
                    "[SPRINGPINGEOM-009] Point chamfers do not fit the pin " +
                    "length.");
            }
        }
    }
}
