/*
 * Turns a nail's standard-product parameters into lengths and form enums. Every further size the
 * modeling code needs is then derived as a computed property: head height, shank start, tip
 * position, and point, flute and twist sizes. Create is the only way to build an instance. It
 * reads the required sizes, the optional oval major sizes and the three forms, and checks their
 * values and combinations. It then computes HeadHeight, and only then checks the proportions that
 * depend on it. Many derived properties read HeadHeight directly or indirectly, so they hold final
 * values only after Create returns.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator {

    /// <summary>
    /// Describes the geometric parameters needed for one nail part.
    /// </summary>
    internal sealed class NailGeometry {
        private const double PointLengthRatio = 1.5d;
        private const double FlatHeadThicknessRatio = 0.4d;
        private const double WideHeadThicknessRatio = 0.3d;
        private const double WasherCapHeightRatio = 0.2d;
        private const double SpringHeadRiseRatio = 0.35d;
        private const double CupRecessDepthRatio = 0.35d;
        private const double CupRecessRadiusRatio = 0.45d;
        private const double FluteRadiusRatio = 0.12d;
        /// <summary>
        /// One full twist per six shank diameters of shank length.
        /// </summary>
        private const double TwistPitchRatio = 6d;
        private const int ShankFluteCount = 8;
        /// <summary>
        /// Countersunk angles are included angles in degrees; GetCountersunkHeight halves them
        /// through the π/360 factor.
        /// </summary>
        private const double FlatCountersunkAngle = 135d;
        private const double SharpCountersunkAngle = 32d;
        /// <summary>
        /// A head up to 1.6 times the shank diameter uses the sharp 32° angle, and a wider one uses
        /// 135°.
        /// </summary>
        private const double SharpCountersunkHeadRatio = 1.6d;
        private const double GroovedLostHeadAngle = 45d;

        public double ShankDiameter { get; private set; }
        public double ShankDiameterMajor { get; private set; }
        public double HeadDiameter { get; private set; }
        public double HeadDiameterMajor { get; private set; }
        public double CatalogueLength { get; private set; }
        public NailShankSection Section { get; private set; }
        public NailShankForm ShankForm { get; private set; }
        public NailHeadForm HeadForm { get; private set; }
        public double HeadHeight { get; private set; }

        public double ShankStart {
            // A spring head's shank begins after its plate thickness, while every other head's
            // shank begins after the full head height.
            get { return HeadForm == NailHeadForm.Spring ? SpringHeadThickness : HeadHeight; }
        }

        public double ShankLength {
            get { return TipX - ShankStart; }
        }

        public double ShankRadius {
            get { return ShankDiameter / 2d; }
        }

        public double HeadRadius {
            get { return HeadDiameter / 2d; }
        }

        public double SquareSide {
            // For spring heads the diameter is taken across corners, so the side is d/√2; for
            // example, d = 4 gives about 2.828.
            get { return IsSquareSizeDiagonal ? ShankDiameter / Math.Sqrt(2d) : ShankDiameter; }
        }

        public bool IsSquareSizeDiagonal {
            get { return HeadForm == NailHeadForm.Spring; }
        }

        public bool IsCircumscribedDiameterShankSize {
            // True when ShankDiameter already measures the widest extent of the section: round,
            // oval, or a square sized across corners.
            get { return Section != NailShankSection.Square || IsSquareSizeDiagonal; }
        }

        public double InscribedRadius {
            get { return Section == NailShankSection.Square ? SquareSide / 2d : ShankRadius; }
        }

        public double CircumscribedRadius {
            get {
                // For a square section this is half the diagonal; an oval uses half its major
                // diameter, and a round one uses the shank radius.
                if (Section == NailShankSection.Square) {
                    return SquareSide * Math.Sqrt(2d) / 2d;
                }

                return Section == NailShankSection.Oval ? ShankDiameterMajor / 2d : ShankRadius;
            }
        }

        public double TipX {
            // Example: a catalogue length of 50 puts the tip at 50, except for a spring head of
            // height 3, where the tip is at 53.
            get { return IsLengthFromHeadTop ? CatalogueLength : HeadHeight + CatalogueLength; }
        }

        public bool IsLengthFromHeadTop {
            get { return HeadForm != NailHeadForm.Spring; }
        }

        public double PointLength {
            // Example: d = 3 gives 4.5 for a shank length of 40, but 3 for a shank length of 6,
            // because of the cap at half the shank length.
            get { return Math.Min(ShankDiameter * PointLengthRatio, ShankLength / 2d); }
        }

        public bool IsGrooved {
            get { return ShankForm == NailShankForm.Grooved; }
        }

        public bool IsTwisted {
            get { return ShankForm == NailShankForm.SquareTwisted; }
        }

        public bool HasOvalHead {
            get { return HeadForm == NailHeadForm.LostOval || HeadForm == NailHeadForm.BradOval; }
        }

        public int FluteCount {
            get { return ShankFluteCount; }
        }

        public double FluteRadius {
            get { return ShankDiameter * FluteRadiusRatio; }
        }

        public double FluteLength {
            get { return ShankLength - PointLength; }
        }

        public double TwistAngle {
            // In radians; for example, a shank length of 36 with d = 3 gives 2π·36/18 = 4π, which
            // is two turns.
            get { return Math.PI * 2d * ShankLength / (ShankDiameter * TwistPitchRatio); }
        }

        public double BradBevelSlope {
            // Capped at tan 15°, about 0.268.
            get { return Math.Min(Math.Tan(Math.PI / 12d), HeadHeight * FlatHeadThicknessRatio / (HeadRadius + ShankRadius)); }
        }

        public double CupRecessDepth {
            get { return HeadHeight * CupRecessDepthRatio; }
        }

        public double CupRecessRadius {
            get { return HeadRadius * CupRecessRadiusRatio; }
        }

        public double SpringHeadRise {
            // 35% of how far the head reaches beyond the circumscribed shank radius.
            get { return (HeadRadius - CircumscribedRadius) * SpringHeadRiseRatio; }
        }

        public double SpringHeadThickness {
            get { return ShankDiameter * WideHeadThicknessRatio; }
        }

        public double WasherCapHeight {
            get { return ShankDiameter * WasherCapHeightRatio; }
        }

        public static NailGeometry Create(StandardProductParameters parameters) {
            if (parameters == null) {
                throw new ArgumentNullException("parameters", "[NAILGEOM-001] Nail parameters are not provided.");
            }

            // A blank unit is read as millimetres.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            // The numbers 2, 3 and 4 become the codes NAILGEOM-002 to NAILGEOM-004 in the
            // missing-value messages.
            NailGeometry geometry = new NailGeometry {
                ShankDiameter = GetRequiredLength(parameters, "shank_diameter", unit, 2),
                CatalogueLength = GetRequiredLength(parameters, "nail_length", unit, 3),
                HeadDiameter = GetRequiredLength(parameters, "nail_head_diameter", unit, 4),
                Section = GetShankSection(parameters),
                ShankForm = GetShankForm(parameters),
                HeadForm = GetHeadForm(parameters)
            };
            // The major sizes must be set before Validate, which compares them with the
            // across-section sizes.
            geometry.SetOvalSizes(parameters, unit);
            geometry.Validate();
            // HeadHeight is computed only after the sizes and forms pass Validate, and
            // ValidateProportions needs it through TipX.
            geometry.HeadHeight = geometry.GetHeadHeight();
            geometry.ValidateProportions();
            return geometry;
        }

        private void SetOvalSizes(StandardProductParameters parameters, string unit) {
            ShankDiameterMajor = GetOptionalLength(parameters, "shank_diameter_major", unit, ShankDiameter);
            HeadDiameterMajor = GetOptionalLength(parameters, "nail_head_diameter_major", unit, HeadDiameter);
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber) {
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, "[NAILGEOM-" +
                errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        private static double GetOptionalLength(StandardProductParameters parameters, string key, string unit, double fallback) {
            decimal value;
            // Thousands separators are refused so that "1,5" is not read as 15. A missing,
            // unparseable, zero or negative value falls back to the across-section size, so a part
            // without major sizes gets majors equal to its diameters.
            if (!decimal.TryParse(parameters.GetValue(key), NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) || value <= 0m) {
                return fallback;
            }

            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        private static NailShankSection GetShankSection(StandardProductParameters parameters) {
            string section = GetNormalizedText(parameters, "shank_section");
            switch (section) {
                case "round":
                    return NailShankSection.Round;
                case "square":
                    return NailShankSection.Square;
                case "oval":
                    return NailShankSection.Oval;
                default:
                    throw new ArgumentException("[NAILGEOM-005] Unsupported nail shank section \"" + section + "\".");
            }
        }

        private static NailShankForm GetShankForm(StandardProductParameters parameters) {
            string shank = GetNormalizedText(parameters, "shank_type");
            switch (shank) {
                case "plain":
                    return NailShankForm.Plain;
                case "grooved":
                    return NailShankForm.Grooved;
                case "square twisted":
                    return NailShankForm.SquareTwisted;
                default:
                    throw new ArgumentException("[NAILGEOM-006] Unsupported nail shank type \"" + shank + "\".");
            }
        }

        private static NailHeadForm GetHeadForm(StandardProductParameters parameters) {
            string head = GetNormalizedText(parameters, "head_type");
            switch (head) {
                case "circular flat":
                    return NailHeadForm.CircularFlat;
                case "countersunk":
                    return NailHeadForm.Countersunk;
                case "cup":
                    return NailHeadForm.Cup;
                case "lost round":
                    return NailHeadForm.LostRound;
                case "clout":
                    return NailHeadForm.Clout;
                case "extra large flat":
                    return NailHeadForm.ExtraLargeFlat;
                case "spring":
                    return NailHeadForm.Spring;
                case "washer":
                    return NailHeadForm.Washer;
                case "lost oval":
                    return NailHeadForm.LostOval;
                case "brad oval":
                    return NailHeadForm.BradOval;
                default:
                    throw new ArgumentException("[NAILGEOM-007] Unsupported nail head type \"" + head + "\".");
            }
        }

        private static string GetNormalizedText(StandardProductParameters parameters, string key) {
            // Lowercases and turns underscores and hyphens into spaces, so " Square_Twisted " and
            // "square-twisted" both become "square twisted". A null value becomes an empty string,
            // which hits the default case and throws.
            return (parameters.GetValue(key) ?? "").Trim().ToLowerInvariant().Replace('_', ' ').Replace('-', ' ');
        }

        private double GetHeadHeight() {
            // CircularFlat takes the default branch, whose height is 0.4 times the shank diameter.
            switch (HeadForm) {
                case NailHeadForm.Countersunk:
                case NailHeadForm.Cup:
                    return GetCountersunkHeight();
                case NailHeadForm.LostRound:
                    // The 45° angle is halved to 22.5°, so the height is about 2.414 times the
                    // head overhang beyond the circumscribed radius.
                    return IsGrooved ? (HeadRadius - CircumscribedRadius) / Math.Tan(GroovedLostHeadAngle * Math.PI / 360d) : GetRoundUpsetHeight();
                case NailHeadForm.LostOval:
                case NailHeadForm.BradOval:
                    return HeadDiameter * 0.9d;
                case NailHeadForm.Spring:
                    return SpringHeadRise + SpringHeadThickness;
                case NailHeadForm.Clout:
                case NailHeadForm.ExtraLargeFlat:
                    return ShankDiameter * WideHeadThicknessRatio;
                case NailHeadForm.Washer:
                    return ShankDiameter * WideHeadThicknessRatio + WasherCapHeight;
                default:
                    return ShankDiameter * FlatHeadThicknessRatio;
            }
        }

        private double GetCountersunkHeight() {
            // Example for a round shank with d = 4: a head of 6 (≤ 6.4) uses half of 32°, giving 1
            // / tan 16° ≈ 3.487; a head of 8 uses half of 135°, giving 2 / tan 67.5° ≈ 0.828.
            double angle = (HeadDiameter <= ShankDiameter * SharpCountersunkHeadRatio ? SharpCountersunkAngle : FlatCountersunkAngle) * Math.PI / 360d;
            return (HeadRadius - CircumscribedRadius) / Math.Tan(angle);
        }

        private double GetRoundUpsetHeight() {
            double shankRadius = CircumscribedRadius;
            // A square shank's circumscribed radius can reach or exceed the head radius; this
            // guard keeps the square root below from getting a zero or negative argument.
            if (HeadRadius <= shankRadius) {
                return HeadRadius;
            }

            // Example: head radius 3 and shank radius 2 give 2√5 ≈ 4.472.
            return 2d * Math.Sqrt(HeadRadius * HeadRadius - shankRadius * shankRadius);
        }

        private void Validate() {
            if (ShankDiameter <= 0d || CatalogueLength <= 0d || HeadDiameter <= 0d) {
                throw new ArgumentException("[NAILGEOM-008] Nail dimensions must be greater than zero.");
            }

            if (HeadDiameter <= ShankDiameter) {
                throw new ArgumentException("[NAILGEOM-009] Head diameter must be greater than the shank diameter.");
            }

            // Because the majors fall back to the across-section sizes, this only rejects a given
            // positive major that is smaller.
            if (ShankDiameterMajor < ShankDiameter || HeadDiameterMajor < HeadDiameter) {
                throw new ArgumentException("[NAILGEOM-010] Oval sizes must not be smaller than the across-section sizes.");
            }

            ValidateFormCombination();
        }

        private void ValidateFormCombination() {
            // A twisted shank needs a square section, and an oval head and an oval shank must come
            // together, checked in both directions.
            if (IsTwisted && Section != NailShankSection.Square) {
                throw new ArgumentException("[NAILGEOM-011] A twisted shank is only made from square wire.");
            }

            if (HasOvalHead != (Section == NailShankSection.Oval)) {
                throw new ArgumentException("[NAILGEOM-012] An oval head belongs to an oval shank only.");
            }
        }

        private void ValidateProportions() {
            // For a spring head TipX is HeadHeight plus a positive length, so this check passes;
            // other heads need a catalogue length longer than the head height.
            if (TipX <= HeadHeight) {
                throw new ArgumentException("[NAILGEOM-013] The head does not fit the nail length.");
            }

            if (!IsHeadCoveringShank()) {
                throw new ArgumentException("[NAILGEOM-014] The head does not cover the nail shank.");
            }
        }

        private bool IsHeadCoveringShank() {
            // Oval heads compare their major diameters; every other head compares the head radius
            // with the circumscribed shank radius.
            return HasOvalHead ? HeadDiameterMajor > ShankDiameterMajor : HeadRadius > CircumscribedRadius;
        }
    }
}
