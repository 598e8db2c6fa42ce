/*
 * Reads clevis pin dimensions from a StandardProductParameters set and checks that they form a pin
 * that can be built. Create reads seven required lengths and two chamfer angles (default 45°),
 * reads the three split pin hole lengths as an all-or-none group, and then runs Validate. The
 * checks run in a fixed order: positivity first, then the fit of the shank, chamfers and head,
 * then the hole when one is present. Properties have private setters, so an instance is only
 * filled by Create. Chamfer depths and the hole position are computed on each read from the stored
 * values.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ClevisPinGeometry
    {
        public const string PointChamferAngleKey = "point_chamfer_angle";
        public const string HeadChamferAngleKey = "head_chamfer_angle";
        public const double DefaultChamferAngleDegrees = 45.0;
        /// <summary>
        /// Hole distances are read in meters by GetOptionalLength, so this tolerance allows 0.01 mm
        /// of mismatch between the two hole distances and the pin length.
        /// </summary>
        private const double LengthConsistencyTolerance = 0.000010;
        public double PinDiameter { get; private set; }
        public double PinLength { get; private set; }
        public double HeadDiameter { get; private set; }
        public double HeadHeight { get; private set; }
        public double UnderHeadRadius { get; private set; }
        public double PointChamfer { get; private set; }
        public double HeadChamfer { get; private set; }
        public double PointChamferAngleDegrees { get; private set; }
        public double HeadChamferAngleDegrees { get; private set; }
        /// <summary>
        /// The radial depth comes from the chamfer length and its angle through PinChamferAngle;
        /// validation compares it with the pin radius and the head overhang.
        /// </summary>
        public double PointChamferDepth
        {
            get { return PinChamferAngle.GetRadialLeg(PointChamfer, PointChamferAngleDegrees); }
        }
        public double HeadChamferDepth
        {
            get { return PinChamferAngle.GetRadialLeg(HeadChamfer, HeadChamferAngleDegrees); }
        }
        public bool HasSplitPinHole { get; private set; }
        public double SplitPinHoleDiameter { get; private set; }
        public double HoleEndDistance { get; private set; }
        public double HoleHeadDistance { get; private set; }
        /// <summary>
        /// Adds the head height to the hole-to-head distance; for example, HeadHeight 3 and
        /// HoleHeadDistance 20 give 23.
        /// </summary>
        public double HolePosition { get { return HeadHeight + HoleHeadDistance; } }

        /// <summary>
        /// Reads the values, then validates, so any bad value throws an ArgumentException with a
        /// coded message and no partly checked object is returned.
        /// </summary>
        public static ClevisPinGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[CLEVISGEN-002] Clevis pin parameters are not provided.");
            // A missing or blank unit falls back to millimetres for every length read here.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = GetRequiredDimensions(parameters, unit);
            geometry.SetSplitPinHoleDimensions(parameters, unit);
            geometry.Validate();
            return geometry;
        }

        private static ClevisPinGeometry GetRequiredDimensions(StandardProductParameters parameters, string unit)
        {
            return new ClevisPinGeometry
            {
                PinDiameter = GetRequiredLength(parameters, "pin_diameter", unit, 3),
                PinLength = GetRequiredLength(parameters, "pin_length", unit, 4),
                HeadDiameter = GetRequiredLength(parameters, "head_diameter", unit, 5),
                HeadHeight = GetRequiredLength(parameters, "head_height", unit, 6),
                UnderHeadRadius = GetRequiredLength(parameters, "under_head_radius", unit, 7),
                PointChamfer = GetRequiredLength(parameters, "point_chamfer", unit, 8),
                HeadChamfer = GetRequiredLength(parameters, "head_chamfer", unit, 9),
                PointChamferAngleDegrees = PinChamferAngle.GetDegrees(parameters, PointChamferAngleKey, DefaultChamferAngleDegrees),
                HeadChamferAngleDegrees = PinChamferAngle.GetDegrees(parameters, HeadChamferAngleKey, DefaultChamferAngleDegrees)
            };
        }

        /// <summary>
        /// Builds a coded message from the error number padded to three digits; for example, key
        /// "pin_length" with number 4 gives "[CLEVISGEN-004] pin_length is required.".
        /// </summary>
        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                "[CLEVISGEN-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        /// <summary>
        /// The three hole lengths must come as a group. Giving one or two throws CLEVISGEN-015.
        /// Giving none leaves all three at zero with HasSplitPinHole false, so the hole checks are
        /// skipped.
        /// </summary>
        private void SetSplitPinHoleDimensions(StandardProductParameters parameters, string unit)
        {
            double? diameter = GetOptionalLength(parameters, "split_pin_hole_diameter", unit);
            double? endDistance = GetOptionalLength(parameters, "hole_end_distance", unit);
            double? headDistance = GetOptionalLength(parameters, "hole_head_distance", unit);
            int providedCount = (diameter.HasValue ? 1 : 0) + (endDistance.HasValue ? 1 : 0) + (headDistance.HasValue ? 1 : 0);
            if (providedCount != 0 && providedCount != 3)
                throw new ArgumentException("[CLEVISGEN-015] All split pin hole dimensions must be provided together.");
            HasSplitPinHole = providedCount == 3;
            SplitPinHoleDiameter = diameter ?? 0;
            HoleEndDistance = endDistance ?? 0;
            HoleHeadDistance = headDistance ?? 0;
        }

        private static double? GetOptionalLength(StandardProductParameters parameters, string key, string unit)
        {
            // An empty or whitespace-only value counts as "not provided" and returns null.
            string text = parameters.GetValue(key).Trim();
            if (text.Length == 0)
                return null;
            decimal value;
            // Parsing uses the invariant culture with thousands separators turned off, so "2.5"
            // and "1e-3" are accepted but "2,5" and "1,000" throw CLEVISGEN-034.
            if (!decimal.TryParse(text, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                throw new ArgumentException("[CLEVISGEN-034] " + key + " must be a number.");
            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        /// <summary>
        /// Positivity is checked first, so the later fit comparisons always work with values above
        /// zero.
        /// </summary>
        private void Validate()
        {
            ValidatePositiveDimensions();
            ValidateProfileDimensions();
            if (HasSplitPinHole) ValidateSplitPinHole();
        }

        private void ValidatePositiveDimensions()
        {
            if (PinDiameter <= 0 || PinLength <= 0 || HeadDiameter <= 0 || HeadHeight <= 0 ||
                UnderHeadRadius <= 0 || PointChamfer <= 0 || HeadChamfer <= 0)
                throw new ArgumentException("[CLEVISGEN-010] Clevis pin dimensions must be greater than zero.");
        }

        private void ValidateProfileDimensions()
        {
            double pinRadius = PinDiameter / 2.0;
            // Overhang is how far the head extends radially past the shank; with pin diameter 10
            // and head diameter 16 it is 8 − 5 = 3.
            double overhang = HeadDiameter / 2.0 - pinRadius;
            if (overhang <= 0)
                throw new ArgumentException("[CLEVISGEN-011] Head diameter must be greater than pin diameter.");
            // The point chamfer must stay inside the pin radius across and inside the pin length
            // along the axis.
            if (PointChamferDepth >= pinRadius || PointChamfer >= PinLength)
                throw new ArgumentException("[CLEVISGEN-012] Point chamfer does not fit the pin shank.");
            // The point chamfer and the under-head radius together must leave some straight shank;
            // with length 20, chamfer 1 and radius 0.5 the total of 1.5 passes.
            if (PointChamfer + UnderHeadRadius >= PinLength)
                throw new ArgumentException("[CLEVISGEN-035] End transitions consume the full pin shank.");
            ValidateHeadProfile(overhang);
        }

        private void ValidateHeadProfile(double radialOverhang)
        {
            // The head chamfer must be shorter than the head height and its radial depth must fit
            // within the overhang.
            if (HeadChamfer >= HeadHeight || HeadChamferDepth >= radialOverhang)
                throw new ArgumentException("[CLEVISGEN-013] Head chamfer does not fit the pin head.");
            // The fillet under the head must fit both in the overhang and along the shank.
            if (UnderHeadRadius >= radialOverhang || UnderHeadRadius >= PinLength)
                throw new ArgumentException("[CLEVISGEN-014] Radius under the head does not fit the pin profile.");
        }

        private void ValidateSplitPinHole()
        {
            if (SplitPinHoleDiameter <= 0 || HoleEndDistance <= 0 || HoleHeadDistance <= 0)
                throw new ArgumentException("[CLEVISGEN-016] Split pin hole dimensions must be greater than zero.");
            if (SplitPinHoleDiameter >= PinDiameter)
                throw new ArgumentException("[CLEVISGEN-017] Split pin hole diameter must be smaller than pin diameter.");
            ValidateHoleLocation();
        }

        private void ValidateHoleLocation()
        {
            // The two hole distances must add up to the pin length; for example, 15 + 5 passes
            // against a length of 20.
            if (Math.Abs(HoleEndDistance + HoleHeadDistance - PinLength) > LengthConsistencyTolerance)
                throw new ArgumentException("[CLEVISGEN-018] Split pin hole distances do not match pin length.");
            double radius = SplitPinHoleDiameter / 2.0;
            // Each distance must exceed the hole radius, so the hole lies fully between the two
            // pin ends.
            if (HoleEndDistance <= radius || HoleHeadDistance <= radius)
                throw new ArgumentException("[CLEVISGEN-019] Split pin hole does not fit between the pin ends.");
            // The hole edge must also clear the point chamfer on one side and the under-head
            // radius on the other; with radius 1, end distance 2 and point chamfer 1, the check 2
            // − 1 ≤ 1 fails.
            if (HoleEndDistance - radius <= PointChamfer || HoleHeadDistance - radius <= UnderHeadRadius)
                throw new ArgumentException("[CLEVISGEN-036] Split pin hole intersects a pin end transition.");
        }
    }
}
