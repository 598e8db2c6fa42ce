/*
 * Reads and checks the dimensions of a pan head screw and derives radii, lengths and recess values
 * from them. Create converts each required parameter to a length in the given unit, defaulting to
 * mm when the unit is blank. It also parses the recess type and builds the thread callout, then
 * runs Validate, so any instance it returns has passed every check. Setters are private, so only
 * Create fills the values, and the computed properties recalculate from them on each read.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class PanHeadScrewGeometry
    {
        private const string RecessTypeParameter = "recess_type";

        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double ScrewLength { get; private set; }
        public double ThreadLength { get; private set; }
        public double HeadDiameter { get; private set; }
        public double HeadHeight { get; private set; }
        public double HeadTopRadius { get; private set; }
        public double UnderHeadRadius { get; private set; }
        public CrossRecessType RecessType { get; private set; }
        public double RecessDiameter { get; private set; }
        public double RecessPenetrationMin { get; private set; }
        public double RecessPenetrationMax { get; private set; }
        public string ThreadCallout { get; private set; }

        public double ShankRadius
        {
            get { return ThreadDiameter / 2; }
        }

        public double HeadRadius
        {
            get { return HeadDiameter / 2; }
        }

        public double HeadBandStart
        {
            get
            {
                // Height of the spherical dome cap of radius HeadTopRadius down to where it
                // reaches HeadRadius: R - sqrt(R² - r²). Example: HeadTopRadius 8 and HeadDiameter
                // 10 give 8 - sqrt(39), about 1.76. Max clamps a negative value to zero, giving R
                // when the top radius is smaller than the head radius; ValidateHead rejects that
                // case before it uses this value.
                var contactDistance = HeadRadius;
                var dome = HeadTopRadius * HeadTopRadius - contactDistance * contactDistance;
                return HeadTopRadius - System.Math.Sqrt(System.Math.Max(dome, 0));
            }
        }

        public double RecessDepth
        {
            // Mean of the two penetration limits, for example 2.0 and 2.4 give 2.2.
            get { return (RecessPenetrationMin + RecessPenetrationMax) / 2; }
        }

        public CrossRecessGeometry Recess
        {
            // A new CrossRecessGeometry is built on every read.
            get { return new CrossRecessGeometry(RecessType, RecessDiameter, RecessDepth); }
        }

        public double MinorDiameter
        {
            get
            {
                return MetricThread.GetRootDiameter(ThreadDiameter, ThreadPitch);
            }
        }

        public double PointChamfer
        {
            // Radial depth between thread crest and root: a diameter of 4 with a root diameter of
            // 3.2 gives 0.4.
            get { return (ThreadDiameter - MinorDiameter) / 2; }
        }

        public double TotalLength
        {
            get { return HeadHeight + ScrewLength; }
        }

        public double ShankStart
        {
            get { return HeadHeight + UnderHeadRadius; }
        }

        public double CosmeticThreadLength
        {
            // Caps the thread at the length left below the under-head radius: ScrewLength 20,
            // ThreadLength 20 and UnderHeadRadius 0.5 give 19.5.
            get { return System.Math.Min(ThreadLength, ScrewLength - UnderHeadRadius); }
        }

        public static PanHeadScrewGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[PANGEOM-001] Pan head screw parameters are not provided.");
            var unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = new PanHeadScrewGeometry
            {
                RecessType = CrossRecessTypes.Parse(parameters.GetValue(RecessTypeParameter)),
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 3),
                ScrewLength = GetRequiredLength(parameters, "screw_length", unit, 4),
                ThreadLength = GetRequiredLength(parameters, "thread_length", unit, 5),
                HeadDiameter = GetRequiredLength(parameters, "head_diameter", unit, 6),
                HeadHeight = GetRequiredLength(parameters, "head_height", unit, 7),
                HeadTopRadius = GetRequiredLength(parameters, "head_top_radius", unit, 8),
                UnderHeadRadius = GetRequiredLength(parameters, "under_head_radius", unit, 9),
                RecessDiameter = GetRequiredLength(parameters, "recess_diameter", unit, 10),
                RecessPenetrationMin = GetRequiredLength(parameters, "recess_penetration_min", unit, 11),
                RecessPenetrationMax = GetRequiredLength(parameters, "recess_penetration_max", unit, 12),
                ThreadCallout = MetricThread.GetCalloutText(parameters, unit)
            };
            geometry.Validate();
            return geometry;
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            // The number is padded to three digits with invariant culture, so 2 yields the prefix
            // [PANGEOM-002].
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
                "[PANGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        private void Validate()
        {
            // Order matters. Dimensions are proven positive before the root diameter is checked,
            // and a HeadTopRadius below HeadRadius is rejected before HeadBandStart is compared.
            // The profile and thread checks then use values already checked above.
            ValidatePositiveDimensions();
            ValidateThreadRootDiameter();
            ValidateHead();
            ValidateProfileDimensions();
            ValidateThreadLength();
            ValidateRecess();
        }

        private void ValidatePositiveDimensions()
        {
            if (ThreadDiameter <= 0 || ThreadPitch <= 0 || ScrewLength <= 0 || ThreadLength <= 0 ||
                HeadDiameter <= 0 || HeadHeight <= 0 || HeadTopRadius <= 0 || UnderHeadRadius <= 0 ||
                RecessDiameter <= 0 || RecessPenetrationMin <= 0 || RecessPenetrationMax <= 0)
                throw new ArgumentException("[PANGEOM-013] Pan head screw dimensions must be greater than zero.");
        }

        private void ValidateThreadRootDiameter()
        {
            if (MinorDiameter <= 0)
                throw new ArgumentException("[PANGEOM-014] Thread diameter and pitch produce an invalid root diameter.");
        }

        private void ValidateHead()
        {
            if (HeadRadius <= ShankRadius)
                throw new ArgumentException("[PANGEOM-015] Head diameter must be greater than the thread diameter.");
            if (HeadTopRadius < HeadRadius)
                throw new ArgumentException("[PANGEOM-016] Head top radius must be at least half of the head diameter.");
            if (HeadBandStart >= HeadHeight)
                throw new ArgumentException("[PANGEOM-017] Head dome does not reach the head diameter above the bearing face.");
        }

        private void ValidateProfileDimensions()
        {
            // The fillet beside the shank must end inside the head radius, and the fillet and
            // point chamfer together must fit within ScrewLength.
            if (ShankRadius + UnderHeadRadius >= HeadRadius)
                throw new ArgumentException("[PANGEOM-018] Under-head radius does not fit the head bearing face.");
            if (UnderHeadRadius + PointChamfer >= ScrewLength)
                throw new ArgumentException("[PANGEOM-019] Under-head radius and point chamfer do not fit the screw length.");
        }

        private void ValidateThreadLength()
        {
            // A thread equal to the screw length is allowed; CosmeticThreadLength then trims it by
            // the under-head radius.
            if (ThreadLength > ScrewLength)
                throw new ArgumentException("[PANGEOM-020] Thread length is greater than the screw length.");
            if (CosmeticThreadLength <= 0)
                throw new ArgumentException("[PANGEOM-021] Thread length does not leave a threaded cylinder.");
        }

        private void ValidateRecess()
        {
            // Equal minimum and maximum penetration are allowed. The recess must be narrower than
            // the head, and its deepest penetration must stop short of the head height.
            if (RecessPenetrationMin > RecessPenetrationMax)
                throw new ArgumentException("[PANGEOM-022] Recess penetration minimum is greater than its maximum.");
            if (RecessDiameter >= HeadDiameter)
                throw new ArgumentException("[PANGEOM-023] Cross recess is wider than the screw head.");
            if (RecessPenetrationMax >= HeadHeight)
                throw new ArgumentException("[PANGEOM-024] Cross recess reaches through the screw head.");
        }
    }
}
