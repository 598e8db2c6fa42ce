/*
 * Reads, checks and derives the cross-section dimensions of channels and I-beams from product
 * parameters, then lists the corner vertices of the section. Create reads the unit and each
 * required length, resolves the optional flange-thickness reference offset, and validates the
 * dimensions and the form. It then builds a RolledSteelProfileContour so that corners and radii
 * that do not fit also throw here. The derived properties turn one flange thickness, measured at
 * ReferenceOffset, plus a slope into thicknesses at the web root and at the flange tip.
 * GetVertices places the vertices around the origin, and CreateVertex gives each one the radius of
 * its role.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using System;
    using System.Globalization;
    using Models.StandardProducts;

    internal sealed class RolledSteelProfileGeometry
    {
        public RolledSteelProfileKind Kind { get; private set; }
        public RolledSteelProfileForm Form { get; private set; }
        public double Height { get; private set; }
        public double Width { get; private set; }
        public double WebThickness { get; private set; }
        public double FlangeThickness { get; private set; }
        public double RootRadius { get; private set; }
        public double ToeRadius { get; private set; }
        public double SlopePercent { get; private set; }
        public double ReferenceOffset { get; private set; }
        /// <summary>
        /// Outside radius of a cold-formed bend: the inner root radius plus the wall, so the inner
        /// and outer arcs can share one centre.
        /// </summary>
        public double OuterBendRadius { get { return RootRadius + WebThickness; } }
        public double Slope { get { return SlopePercent / 100.0; } }
        /// <summary>
        /// Offsets run across the flange. A channel measures from the outer face of its web, so the
        /// root is a full web thickness in and the tip a full width away; an I-beam measures from
        /// its centre line, so both values are halved.
        /// </summary>
        public double RootOffset { get { return Kind == RolledSteelProfileKind.Channel ? WebThickness : WebThickness / 2.0; } }
        public double ToeOffset { get { return Kind == RolledSteelProfileKind.Channel ? Width : Width / 2.0; } }
        /// <summary>
        /// FlangeThickness applies at ReferenceOffset, and the flange grows thicker toward the root
        /// and thinner toward the tip. Example: an I-beam with width 100, web 6, flange 10 and 14 %
        /// slope at offset 25 has root offset 3 and tip offset 50. That gives a root thickness of
        /// 10 + 0.14 × 22 = 13.08 and a tip thickness of 10 − 0.14 × 25 = 6.5.
        /// </summary>
        public double RootThickness { get { return FlangeThickness + Slope * (ReferenceOffset - RootOffset); } }
        public double ToeThickness { get { return FlangeThickness - Slope * (ToeOffset - ReferenceOffset); } }

        public static RolledSteelProfileGeometry Create(
            StandardProductParameters parameters, RolledSteelProfileKind kind)
        {
            if (parameters == null) throw new ArgumentNullException("parameters", "[STEELPROF-001] Profile parameters are required.");
            var unit = GetValidatedUnit(parameters.Unit);
            RolledSteelProfileBuildParameters.ValidateRootRadius(parameters);
            // The code numbers become the error codes, so a missing section height reports
            // STEELPROF-002 and a missing toe radius STEELPROF-007. The slope is read as a plain
            // number with no unit conversion.
            var result = new RolledSteelProfileGeometry
            {
                Kind = kind,
                Form = GetProfileForm(parameters),
                Height = GetLength(parameters, "section_height", unit, 2),
                Width = GetLength(parameters, "section_width", unit, 3),
                WebThickness = GetLength(parameters, "web_thickness", unit, 4),
                FlangeThickness = GetLength(parameters, "flange_thickness", unit, 5),
                RootRadius = GetLength(parameters, "root_radius", unit, 6),
                ToeRadius = GetLength(parameters, "toe_radius", unit, 7),
                SlopePercent = GetNumber(parameters, "flange_slope_percent", 8)
            };
            // Read after the slope, because the slope decides whether the offset is required.
            result.ReferenceOffset = GetReferenceOffset(parameters, unit, result.Slope);
            result.ValidateDimensions();
            result.ValidateProfileForm();
            // The contour is built only for its checks on angles, zero-length sides and
            // overlapping radii; the returned contour is not kept.
            RolledSteelProfileContour.Create(result);
            return result;
        }

        private static double GetLength(
            StandardProductParameters parameters, string key, string unit, int code)
        {
            return ProductLengthUnits.GetRequiredLength(
                parameters, key, unit, GetRequiredMessage(key, code));
        }

        /// <summary>
        /// Gets flange technology. Absent hot_rolled value keeps older rolled inputs valid.
        /// </summary>
        public static RolledSteelProfileForm GetProfileForm(StandardProductParameters parameters)
        {
            // Null parameters or a blank value fall back to hot rolled. Both comparisons trim and
            // ignore case, so " Cold_Formed " is accepted.
            var value = parameters == null ? "" : parameters.GetValue("profile_form");
            if (string.IsNullOrWhiteSpace(value) ||
                string.Equals(value.Trim(), "hot_rolled", StringComparison.OrdinalIgnoreCase))
                return RolledSteelProfileForm.HotRolled;
            if (string.Equals(value.Trim(), "cold_formed", StringComparison.OrdinalIgnoreCase))
                return RolledSteelProfileForm.ColdFormed;
            throw new ArgumentException(
                "[STEELPROF-015] Profile form must be hot_rolled or cold_formed.");
        }

        private static double GetNumber(
            StandardProductParameters parameters, string key, int code)
        {
            decimal value;
            // The style is Number with thousands separators removed, in invariant culture. So
            // "12.5" parses, while "1,250" or an absent value fails and is reported as required
            // and numeric.
            if (!decimal.TryParse(parameters.GetValue(key), NumberStyles.Number & ~NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture, out value))
                throw new ArgumentException(GetRequiredMessage(key, code));
            return (double)value;
        }

        private static string GetRequiredMessage(string key, int code)
        {
            // Example: key "web_thickness" with code 4 gives "[STEELPROF-004] web thickness is
            // required and must be numeric.".
            return string.Format(CultureInfo.InvariantCulture,
                "[STEELPROF-{0:000}] {1} is required and must be numeric.",
                code, key.Replace('_', ' '));
        }

        private static double GetReferenceOffset(
            StandardProductParameters parameters, string unit, double slope)
        {
            // With zero slope and no value, the offset is 0. Any given value, or any non-zero
            // slope, makes it a required length under code 9.
            return slope == 0 && string.IsNullOrWhiteSpace(
                parameters.GetValue("flange_thickness_reference_offset")) ? 0 :
                GetLength(parameters, "flange_thickness_reference_offset", unit, 9);
        }

        private static string GetValidatedUnit(string value)
        {
            // A blank unit means millimetres; "inch" is accepted as well as "in".
            var unit = string.IsNullOrWhiteSpace(value) ? "mm" : value.Trim().ToLowerInvariant();
            if (unit == "mm" || unit == "cm" || unit == "m" || unit == "in" || unit == "inch")
                return unit;
            throw new ArgumentException("[STEELPROF-010] Profile unit must be mm, cm, m or in.");
        }

        private void ValidateDimensions()
        {
            if (Height <= 0 || Width <= 0 || WebThickness <= 0 || FlangeThickness <= 0)
                throw new ArgumentException("[STEELPROF-011] Profile dimensions must be positive.");
            // The web must be narrower than the full width, radii may be zero, and the slope
            // percent must lie in [0, 100).
            if (WebThickness >= Width || RootRadius < 0 || ToeRadius < 0 ||
                SlopePercent < 0 || SlopePercent >= 100)
                throw new ArgumentException("[STEELPROF-012] Profile thickness, radii or slope are invalid.");
            // Checked only for a sloped flange, where thickness depends on where it is measured.
            if (Slope > 0 && (ReferenceOffset < RootOffset || ReferenceOffset > ToeOffset))
                throw new ArgumentException("[STEELPROF-013] Flange thickness reference must lie between the web and flange tip.");
            // Twice the root thickness must stay below the height so the inner web edge between
            // the two root vertices keeps a positive length.
            if (ToeThickness <= 0 || RootThickness <= 0 || 2 * RootThickness >= Height)
                throw new ArgumentException("[STEELPROF-014] Flange thickness and slope must leave an open profile section.");
        }

        private void ValidateProfileForm()
        {
            if (Form != RolledSteelProfileForm.ColdFormed) return;
            if (Kind != RolledSteelProfileKind.Channel)
                throw new ArgumentException("[STEELPROF-016] Cold-formed geometry is supported only for channels.");
            // Web and flange thickness must match within 1e-10, while slope and toe radius must be
            // exactly zero.
            if (Math.Abs(WebThickness - FlangeThickness) > 1e-10 || SlopePercent != 0 || ToeRadius != 0)
                throw new ArgumentException("[STEELPROF-017] Cold-formed channels require equal wall thickness, zero flange slope and square tips.");
        }

        public RolledSteelProfileVertex[] GetVertices()
        {
            // Coordinates are centred on the origin, with x across the width and y along the
            // height.
            double left = -Width / 2.0, right = Width / 2.0;
            double bottom = -Height / 2.0, top = Height / 2.0;
            // For a channel, mid is the inner face of the web, whose outer face is the left edge.
            // For an I-beam, mid is the right-hand web face, and the left face is mirrored as
            // −mid.
            double mid = Kind == RolledSteelProfileKind.Channel
                ? left + WebThickness : WebThickness / 2.0;
            // These eight vertices run counter-clockwise from the bottom-left corner, along the
            // bottom flange, around the right half, and to the top-left corner. For a channel they
            // make up the whole outline.
            var vertices = CreateRightVertices(left, right, bottom, top, mid);
            // An I-beam appends four mirrored vertices down the left half, so its 12-vertex list
            // wraps back to the bottom-left flange tip.
            if (Kind == RolledSteelProfileKind.IBeam)
                AddLeftBeamVertices(vertices, left, mid, top, bottom);
            return vertices.ToArray();
        }

        private System.Collections.Generic.List<RolledSteelProfileVertex> CreateRightVertices(
            double left, double right, double bottom, double top, double root)
        {
            // Only cold-formed sections get bends at the two outer web corners, indices 0 and 7;
            // otherwise those corners are sharp.
            var formRole = Form == RolledSteelProfileForm.ColdFormed
                ? RolledSteelCornerRole.OuterBend : RolledSteelCornerRole.Sharp;
            return new System.Collections.Generic.List<RolledSteelProfileVertex>
            {
                CreateVertex(left, bottom, formRole), CreateVertex(right, bottom, RolledSteelCornerRole.Sharp),
                CreateVertex(right, bottom + ToeThickness, RolledSteelCornerRole.Toe),
                CreateVertex(root, bottom + RootThickness, RolledSteelCornerRole.Root),
                CreateVertex(root, top - RootThickness, RolledSteelCornerRole.Root),
                CreateVertex(right, top - ToeThickness, RolledSteelCornerRole.Toe),
                CreateVertex(right, top, RolledSteelCornerRole.Sharp), CreateVertex(left, top, formRole)
            };
        }

        private void AddLeftBeamVertices(System.Collections.Generic.ICollection<RolledSteelProfileVertex> vertices,
            double left, double root, double top, double bottom)
        {
            vertices.Add(CreateVertex(left, top - ToeThickness, RolledSteelCornerRole.Toe));
            vertices.Add(CreateVertex(-root, top - RootThickness, RolledSteelCornerRole.Root));
            vertices.Add(CreateVertex(-root, bottom + RootThickness, RolledSteelCornerRole.Root));
            vertices.Add(CreateVertex(left, bottom + ToeThickness, RolledSteelCornerRole.Toe));
        }

        private RolledSteelProfileVertex CreateVertex(double x, double y, RolledSteelCornerRole role)
        {
            // Sharp corners get radius 0, which makes HasArc false in the contour.
            double radius = role == RolledSteelCornerRole.OuterBend ? OuterBendRadius
                : role == RolledSteelCornerRole.Toe ? ToeRadius
                : role == RolledSteelCornerRole.Root ? RootRadius : 0.0;
            return new RolledSteelProfileVertex(new ProfilePoint(x, y), role, radius);
        }
    }
}
