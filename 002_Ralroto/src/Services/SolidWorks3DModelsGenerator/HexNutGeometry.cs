/*
 * Builds a validated set of hex nut dimensions from a row of named product parameters, and derives
 * the circles, cut heights and thread callout that the 3D model generator needs. Each public
 * factory first runs Create, which reads the shared lengths, builds the callout, and checks
 * positivity, corner width and core diameter. The chamfered and prevailing-torque factories then
 * read the face cells, which needs the radii derived from those lengths, and check that the face
 * cuts fit within the height. The prevailing-torque factory reads the steel body height last and
 * checks the collar against it. The row and standard checks classify input without building a
 * geometry.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Validates hex nut dimensions and chamfer heights.
    /// </summary>
    internal sealed class HexNutGeometry
    {
        /// <summary>
        /// The internal minor diameter is D minus this factor times P; for M10 x 1.5 that gives 10
        /// − 1.082532 × 1.5 = 8.376202.
        /// </summary>
        private const double InternalThreadDepthFactor = 1.082532;

        /// <summary>
        /// These are the cell names for the two nut faces. A cell holds an angle in degrees, is
        /// empty or zero for a flat face, or holds a code that HexNutSphericalFace recognises as a
        /// spherical face.
        /// </summary>
        private const string FirstChamferKey = "chamfer_1";
        private const string SecondChamferKey = "chamfer_2";

        /// <summary>
        /// This cell holds the steel body height below the insert collar; IsPrevailingTorqueRow
        /// tests that it is present and positive.
        /// </summary>
        private const string NutBodyHeightKey = "nut_body_height";

        /// <summary>
        /// Only the factories set these values. ThreadPitch is in metres when it is derived from
        /// threads per inch, and the other lengths go through ProductLengthUnits.
        /// </summary>
        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double WidthAcrossFlats { get; private set; }
        public double WidthAcrossCorners { get; private set; }
        public double Height { get; private set; }
        public double NutBodyHeight { get; private set; }
        /// <summary>
        /// Chamfer angles are stored in radians. They are 0 for a flat face and for a face that a
        /// spherical face replaces.
        /// </summary>
        public double FirstChamferAngle { get; private set; }
        public double SecondChamferAngle { get; private set; }
        /// <summary>
        /// Each stays null unless its face cell holds a spherical code, and only the chamfered
        /// factories set them.
        /// </summary>
        public HexNutSphericalFace FirstSphericalFace { get; private set; }
        public HexNutSphericalFace SecondSphericalFace { get; private set; }
        /// <summary>
        /// This is built from the raw cells rather than from the parsed lengths, as "M10 x 1.5", or
        /// as diameter-TPI followed by the thread standard for inch rows.
        /// </summary>
        public string ThreadCallout { get; private set; }

        /// <summary>
        /// The radius of the circle inscribed in the six hexagon flats.
        /// </summary>
        public double FlatRadius
        {
            get { return WidthAcrossFlats / 2.0; }
        }

        /// <summary>
        /// The radius of the circle through all six hexagon corners.
        /// </summary>
        public double CornerRadius
        {
            // The value comes from the flats, not from WidthAcrossCorners, so it is the
            // sharp-corner circle, (WAF/2)/cos 30° = WAF/√3; for WAF 13 it is 7.5056.
            get { return WidthAcrossFlats / Math.Sqrt(3.0); }
        }

        /// <summary>
        /// The metric-standard minor diameter for an internal thread.
        /// </summary>
        public double MinorDiameter
        {
            get { return ThreadDiameter - InternalThreadDepthFactor * ThreadPitch; }
        }

        /// <summary>
        /// The radius of the steel minor diameter around the thread axis.
        /// </summary>
        public double MinorRadius
        {
            get { return MinorDiameter / 2.0; }
        }

        public bool HasChamfers
        {
            get
            {
                // A spherical face counts as a chamfer even though its angle is stored as 0.
                return FirstChamferAngle > 0.0 || SecondChamferAngle > 0.0
                    || FirstSphericalFace != null || SecondSphericalFace != null;
            }
        }

        public bool HasInsertCollar
        {
            // Only CreatePrevailingTorque assigns NutBodyHeight, so this is false for nuts from
            // the other factories.
            get { return NutBodyHeight > 0.0; }
        }

        public double CollarHeight
        {
            // This is meaningful only with a collar; without one, NutBodyHeight is 0 and this
            // equals Height.
            get { return Height - NutBodyHeight; }
        }

        public double ThreadLength
        {
            // Without a collar this is the full Height; with one it is only the steel body height.
            get { return HasInsertCollar ? NutBodyHeight : Height; }
        }

        /// <summary>
        /// The radial distance between the flat and corner circles.
        /// </summary>
        public double ChamferDepth
        {
            // For WAF 13 this is 7.5056 − 6.5 = 1.0056, the radial band between the corner circle
            // and the flat circle.
            get { return CornerRadius - FlatRadius; }
        }

        public double GetChamferHeight(double angle)
        {
            // The angle is in radians, and the cut rises tan(angle) per unit of radial depth; WAF
            // 13 at 30° gives 1.0056 × 0.57735 ≈ 0.5806.
            return ChamferDepth * Math.Tan(angle);
        }

        /// <summary>
        /// Height cut on the flat circle by a face: chamfer band or spherical cap.
        /// </summary>
        public double GetFaceCutHeight(HexNutSphericalFace sphericalFace, double chamferAngle)
        {
            // A spherical face takes over from the angle, and its cut height is taken from the
            // face at the corner radius.
            return sphericalFace == null
                ? GetChamferHeight(chamferAngle)
                : sphericalFace.GetDepthAt(CornerRadius);
        }

        public static HexNutGeometry CreateChamfered(StandardProductParameters parameters)
        {
            // Create must run first, because SetFaces checks spherical faces against MinorRadius
            // and CornerRadius, which depend on the parsed dimensions.
            HexNutGeometry geometry = Create(parameters);
            geometry.SetFaces(parameters);
            if (!geometry.HasChamfers)
            {
                throw new ArgumentException(
                    GetErrorCode(19) +
                    " A chamfered nut needs a chamfer angle on at least one face; a nut with both faces flat is an unchamfered nut.");
            }
            // This runs only after HasChamfers passes, so at least one face contributes a cut
            // height.
            geometry.ValidateChamferHeights();
            return geometry;
        }

        public static HexNutGeometry CreateUnchamfered(StandardProductParameters parameters)
        {
            // Any chamfer cell that is not empty or zero after cleanup is refused here rather than
            // ignored.
            if (!IsUnchamferedRow(parameters))
            {
                throw new ArgumentException(
                    "[HEXNUTGEOM-013] An unchamfered nut row must not carry chamfer angles.");
            }
            return Create(parameters);
        }

        /// <summary>
        /// Prevailing-torque nut: a chamfered hex nut carrying a non-metallic
        /// insert collar above its steel body.
        /// </summary>
        public static HexNutGeometry CreatePrevailingTorque(StandardProductParameters parameters)
        {
            // The chamfered checks compare the cuts against the full Height, because the body
            // height is not known yet; the tighter body and collar checks follow in
            // ValidateInsertCollar.
            HexNutGeometry geometry = CreateChamfered(parameters);
            if (geometry.FirstSphericalFace != null || geometry.SecondSphericalFace != null)
            {
                throw new ArgumentException(
                    GetErrorCode(21) +
                    " A nut with a non-metallic insert cannot have a spherical face.");
            }
            if (geometry.FirstChamferAngle <= 0.0 || geometry.SecondChamferAngle <= 0.0)
            {
                throw new ArgumentException(
                    GetErrorCode(20) +
                    " A nut with a non-metallic insert needs a chamfer angle greater than 0 on both faces.");
            }
            // The body height is assigned after the chamfer checks, so HasInsertCollar,
            // CollarHeight and ThreadLength reflect the collar only from this point on.
            geometry.NutBodyHeight = GetRequiredLength(
                parameters,
                NutBodyHeightKey,
                GetUnit(parameters),
                14);
            geometry.ValidateInsertCollar();
            return geometry;
        }

        public static bool IsUnchamferedRow(StandardProductParameters parameters)
        {
            // A null row is not unchamfered. Any cell text that does not reduce to empty or zero
            // makes the row count as chamfered.
            return parameters != null
                && IsMissingChamfer(parameters.GetValue(FirstChamferKey))
                && IsMissingChamfer(parameters.GetValue(SecondChamferKey));
        }

        /// <summary>
        /// A prevailing-torque row carries a non-metallic insert, which exists
        /// exactly when nut_body_height is present and positive. No standard
        /// number is assumed to imply an insert.
        /// </summary>
        public static bool IsPrevailingTorqueRow(StandardProductParameters parameters)
        {
            decimal bodyHeight;
            // This uses NumberStyles.Any, so thousands separators are accepted here, although
            // GetChamferAngle and GetThreadPitch exclude them. A null, blank or unparsable cell
            // returns false.
            return parameters != null
                && decimal.TryParse(
                    parameters.GetValue(NutBodyHeightKey),
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out bodyHeight)
                && bodyHeight > 0m;
        }

        /// <summary>
        /// True for the prevailing-torque hex nut standard numbers
        /// (ISO 7040/7041, ISO 10511/10512, DIN 982/985).
        /// </summary>
        public static bool IsPrevailingTorqueStandard(string standardNumber)
        {
            // Null becomes empty and matches nothing. Matching is exact after trimming and ignores
            // case, so "iso 7040 " matches but "ISO7040" does not.
            string normalized = (standardNumber ?? "").Trim();
            foreach (string value in PrevailingTorqueStandardNumbers)
            {
                if (string.Equals(normalized, value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static readonly string[] PrevailingTorqueStandardNumbers =
        {
            "ISO 7040", "ISO 7041", "ISO 10511", "ISO 10512", "DIN 982", "DIN 985"
        };

        private static HexNutGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(
                    "parameters",
                    "[HEXNUTGEOM-001] Hex nut parameters are not provided.");
            }

            // A blank or missing unit defaults to millimetres for every length read below.
            string unit = GetUnit(parameters);
            // Error numbers 2, 4, 5 and 6 tag the lengths. The callout reads raw cells and is
            // built before Validate runs.
            var geometry = new HexNutGeometry
            {
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetThreadPitch(parameters, unit),
                WidthAcrossFlats = GetRequiredLength(parameters, "width_across_flats", unit, 4),
                Height = GetRequiredLength(parameters, "height", unit, 5),
                WidthAcrossCorners = GetRequiredLength(parameters, "width_across_corners", unit, 6),
                ThreadCallout = CreateThreadCallout(parameters, unit)
            };

            geometry.Validate();
            return geometry;
        }

        private static string GetUnit(StandardProductParameters parameters)
        {
            return parameters != null && !string.IsNullOrWhiteSpace(parameters.Unit)
                ? parameters.Unit
                : "mm";
        }

        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            // The message becomes, for example, "[HEXNUTGEOM-005] height is required.";
            // ProductLengthUnits handles parsing and unit conversion.
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                GetErrorCode(errorNumber) + " " + key + " is required.");
        }

        private static double GetThreadPitch(StandardProductParameters parameters, string unit)
        {
            decimal pitch;
            // thread_pitch wins when it parses. Thousands separators are excluded, so "1,5" fails
            // instead of reading as 15. A zero or negative pitch passes here and is rejected later
            // by ValidatePositiveDimensions.
            if (decimal.TryParse(
                parameters.GetValue("thread_pitch"),
                NumberStyles.Any & ~NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out pitch))
            {
                return ProductLengthUnits.GetLengthInMeters(pitch, unit);
            }

            decimal threadsPerInch;
            if (decimal.TryParse(
                parameters.GetValue("threads_per_inch"),
                NumberStyles.Any & ~NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out threadsPerInch) && threadsPerInch > 0m)
            {
                // An inch is 0.0254 m, so 13 threads per inch gives a pitch of 0.0254 / 13 ≈
                // 0.0019538 m.
                return 0.0254 / (double)threadsPerInch;
            }

            throw new ArgumentException("[HEXNUTGEOM-003] Thread pitch is required.");
        }

        private static string CreateThreadCallout(
            StandardProductParameters parameters,
            string unit)
        {
            decimal diameter;
            // The parse results are ignored; a cell that fails leaves 0, which then prints as 0 in
            // the callout.
            decimal.TryParse(
                parameters.GetValue("thread_diameter"),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out diameter);

            decimal threadsPerInch;
            // The inch form is used only when the unit is an inch unit and threads_per_inch
            // parses. The diameter prints as entered, so 0.5 and 13 give "0.5-13 " followed by the
            // thread_standard cell.
            if (ProductLengthUnits.IsInchUnit(unit)
                && decimal.TryParse(
                    parameters.GetValue("threads_per_inch"),
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out threadsPerInch))
            {
                return FormatNumber(diameter) + "-" + FormatNumber(threadsPerInch) + " "
                    + parameters.GetValue("thread_standard");
            }

            decimal pitch;
            decimal.TryParse(
                parameters.GetValue("thread_pitch"),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out pitch);

            // Otherwise the metric form is used, with diameter and pitch converted by
            // ProductLengthUnits.GetMillimeters, for example "M10 x 1.5".
            return "M" + FormatNumber(ProductLengthUnits.GetMillimeters(diameter, unit)) + " x "
                + FormatNumber(ProductLengthUnits.GetMillimeters(pitch, unit));
        }

        private static string FormatNumber(decimal value)
        {
            // This prints up to three decimals with a dot and no trailing zeros: 1.500 becomes
            // "1.5", 10.0 becomes "10" and 0.12345 becomes "0.123".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private void SetFaces(StandardProductParameters parameters)
        {
            string unit = GetUnit(parameters);
            // Spherical faces are read first. Where one exists, that face's angle is forced to 0
            // and its cell is never parsed as degrees.
            FirstSphericalFace = GetSphericalFace(parameters, FirstChamferKey, unit);
            SecondSphericalFace = GetSphericalFace(parameters, SecondChamferKey, unit);
            FirstChamferAngle = FirstSphericalFace == null
                ? GetChamferAngle(parameters, FirstChamferKey, 11)
                : 0.0;
            SecondChamferAngle = SecondSphericalFace == null
                ? GetChamferAngle(parameters, SecondChamferKey, 12)
                : 0.0;
        }

        private HexNutSphericalFace GetSphericalFace(
            StandardProductParameters parameters,
            string key,
            string unit)
        {
            string raw = parameters.GetValue(key);
            if (!HexNutSphericalFace.IsSphericalCode(raw))
            {
                return null;
            }

            var face = HexNutSphericalFace.Parse(raw, unit, key);
            // The face is checked against the thread hole and corner circle radii, so the base
            // dimensions must already be set.
            face.ValidateFit(MinorRadius, CornerRadius, key);
            return face;
        }

        private static double GetChamferAngle(
            StandardProductParameters parameters,
            string key,
            int errorNumber)
        {
            string raw = parameters.GetValue(key);
            if (IsMissingChamfer(raw))
            {
                // An empty or zero cell marks a flat face.
                return 0.0;
            }

            decimal degrees;
            // The range is open: 0 is handled above as a flat face, while 90 or more, a negative
            // value or unparsable text is an error tagged 11 or 12 depending on the face.
            if (!decimal.TryParse(
                    GetChamferText(raw),
                    NumberStyles.Any & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out degrees)
                || degrees <= 0m || degrees >= 90m)
            {
                throw new ArgumentException(
                    GetErrorCode(errorNumber)
                    + " Chamfer angle must be 0 for a flat face or between 0 and 90 degrees.");
            }

            // This converts degrees to radians, so 30° becomes about 0.5236.
            return (double)degrees * Math.PI / 180.0;
        }

        private static bool IsMissingChamfer(string value)
        {
            // Text that is empty after cleanup counts as missing. Otherwise only a value that
            // parses to exactly zero does, so "a0°" is missing but unparsable text is not.
            string text = GetChamferText(value);
            if (text.Length == 0)
            {
                return true;
            }

            decimal degrees;
            return decimal.TryParse(
                       text,
                       NumberStyles.Any,
                       CultureInfo.InvariantCulture,
                       out degrees)
                   && degrees == 0m;
        }

        private static string GetChamferText(string value)
        {
            // This strips leading a or A characters and all degree signs, so " A30° " becomes
            // "30".
            return (value ?? "")
                .Trim()
                .TrimStart('a', 'A')
                .Replace("°", "")
                .Trim();
        }

        private void Validate()
        {
            // Positivity is checked first, so the corner rule and the core diameter check work on
            // positive values.
            ValidatePositiveDimensions();
            ValidateCornerDimensions();
            ValidateMinorDiameter();
        }

        private void ValidatePositiveDimensions()
        {
            if (ThreadDiameter <= 0.0 || ThreadPitch <= 0.0 || WidthAcrossFlats <= 0.0
                || Height <= 0.0 || WidthAcrossCorners <= 0.0)
            {
                throw new ArgumentException(
                    "[HEXNUTGEOM-007] Hex nut dimensions must be greater than zero.");
            }
        }

        private void ValidateCornerDimensions()
        {
            if (!HexagonCornerRule.IsValid(WidthAcrossFlats, WidthAcrossCorners))
            {
                throw new ArgumentException(
                    GetErrorCode(8)
                    + " Width across corners must be greater than the width across flats and at most 0.05 mm above the sharp-corner diameter.");
            }
        }

        private void ValidateMinorDiameter()
        {
            if (MinorDiameter <= 0.0)
            {
                throw new ArgumentException(
                    "[HEXNUTGEOM-009] Thread diameter and pitch produce an invalid core diameter.");
            }
        }

        private void ValidateChamferHeights()
        {
            // Both faces' cut heights together must stay below the full height. WAF 13 with 30° on
            // each face uses about 1.161, so Height must exceed that.
            if (GetFaceCutHeight(FirstSphericalFace, FirstChamferAngle)
                + GetFaceCutHeight(SecondSphericalFace, SecondChamferAngle) >= Height)
            {
                throw new ArgumentException(
                    "[HEXNUTGEOM-010] Nut chamfers consume the full nut height.");
            }
        }

        private void ValidateInsertCollar()
        {
            // The body must lie strictly between 0 and the full height, so that a collar of
            // positive height remains above it.
            if (NutBodyHeight <= 0.0 || NutBodyHeight >= Height)
            {
                throw new ArgumentException(
                    GetErrorCode(15) + " Nut body height must be smaller than the overall nut height.");
            }

            // Only angle-based heights are used here. CreatePrevailingTorque has already excluded
            // spherical faces, so this matches GetFaceCutHeight for both faces.
            if (GetChamferHeight(FirstChamferAngle) + GetChamferHeight(SecondChamferAngle)
                >= NutBodyHeight)
            {
                throw new ArgumentException(
                    GetErrorCode(16) + " Nut chamfers consume the full steel body height.");
            }

            ValidateCollarChamfer();
        }

        private void ValidateCollarChamfer()
        {
            // The second face's chamfer is checked on its own against the collar height.
            if (GetChamferHeight(SecondChamferAngle) >= CollarHeight)
            {
                throw new ArgumentException(
                    GetErrorCode(17) + " The collar chamfer consumes the full collar height.");
            }

            // The flat radius minus the chamfer depth must still clear the thread hole. For WAF 13
            // and M10 x 1.5 that is 6.5 − 1.0056 = 5.4944, against a minor radius of 4.188.
            if (FlatRadius - ChamferDepth <= MinorRadius)
            {
                throw new ArgumentException(
                    GetErrorCode(18) + " The collar chamfer leaves no flat face around the thread hole.");
            }
        }

        private static string GetErrorCode(int errorNumber)
        {
            // The number is padded to three digits, so 8 gives "[HEXNUTGEOM-008]".
            return "[HEXNUTGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "]";
        }
    }
}
