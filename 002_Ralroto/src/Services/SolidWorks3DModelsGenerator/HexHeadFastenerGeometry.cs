/*
 * Turns standard product parameters into validated dimensions for a hex head bolt or screw, plus a
 * metric thread callout, reading every length in the product's unit through ProductLengthUnits.
 * CreateBolt and CreateScrew differ only in which length key they read and in whether a separate
 * unthreaded shank diameter is required; a screw reuses its thread diameter as the shank. Derived
 * values such as minor diameter, head corner radius and point chamfer are computed on demand from
 * the stored dimensions. Validate therefore runs once, after all of them are set, and rejects any
 * combination that would not give buildable geometry by throwing with a coded message.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class HexHeadFastenerGeometry
    {
        /// <summary>
        /// Minor diameter is ThreadDiameter minus this factor times the pitch; for a diameter of 10
        /// and a pitch of 1.5 that gives 10 - 1.8403 = 8.1597.
        /// </summary>
        private const double ExternalThreadRootFactor = 1.226869;
        private const string BoltLengthKey = "bolt_length";
        private const string ScrewLengthKey = "screw_length";

        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double LengthUnderHead { get; private set; }
        public double ThreadLength { get; private set; }
        public double ShankDiameter { get; private set; }
        public double WidthAcrossFlats { get; private set; }
        public double WidthAcrossCorners { get; private set; }
        public double HeadHeight { get; private set; }
        public double UnderHeadRadius { get; private set; }
        public string ThreadCallout { get; private set; }
        public bool HasPlainShank { get; private set; }
        public double ShankRadius { get { return ShankDiameter / 2.0; } }
        public double HeadFlatRadius { get { return WidthAcrossFlats / 2.0; } }
        /// <summary>
        /// Circumradius of a sharp-cornered hexagon, taken from its flats: for a width across flats
        /// of 16, 16 / √3 ≈ 9.2376. WidthAcrossCorners is only validated and is not used here.
        /// </summary>
        public double HeadCornerRadius { get { return WidthAcrossFlats / Math.Sqrt(3.0); } }
        /// <summary>
        /// With flats of 16, (9.2376 - 8) / √3 ≈ 0.7145; ValidateHeadDimensions requires this to
        /// stay below HeadHeight.
        /// </summary>
        public double HeadChamferDepth { get { return (HeadCornerRadius - HeadFlatRadius) / Math.Sqrt(3.0); } }
        public double MinorDiameter { get { return ThreadDiameter - ExternalThreadRootFactor * ThreadPitch; } }
        /// <summary>
        /// Radial step from the shank to the thread root; for a screw with a shank of 10 and a
        /// minor diameter of 8.1597 this is about 0.92.
        /// </summary>
        public double PointChamfer { get { return (ShankDiameter - MinorDiameter) / 2.0; } }
        public double TotalLength { get { return HeadHeight + LengthUnderHead; } }
        public double ShankStart { get { return HeadHeight + UnderHeadRadius; } }
        /// <summary>
        /// The thread can run no closer to the head than the under-head radius: with a length of
        /// 40, a radius of 0.6 and a thread length of 40, this gives 39.4.
        /// </summary>
        public double CosmeticThreadLength { get { return Math.Min(ThreadLength, LengthUnderHead - UnderHeadRadius); } }

        public static HexHeadFastenerGeometry CreateBolt(StandardProductParameters parameters)
        {
            return Create(parameters, BoltLengthKey, true);
        }

        public static HexHeadFastenerGeometry CreateScrew(StandardProductParameters parameters)
        {
            return Create(parameters, ScrewLengthKey, false);
        }

        private static HexHeadFastenerGeometry Create(StandardProductParameters parameters, string lengthKey, bool hasPlainShank)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[HEXFASTGEOM-001] Hex head fastener parameters are not provided.");
            }

            // A blank unit falls back to millimetres, and that one unit applies to every dimension
            // and to the callout.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            HexHeadFastenerGeometry geometry = new HexHeadFastenerGeometry
            {
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 3),
                LengthUnderHead = GetRequiredLength(parameters, lengthKey, unit, 4),
                ThreadLength = GetRequiredLength(parameters, "thread_length", unit, 5),
                WidthAcrossFlats = GetRequiredLength(parameters, "width_across_flats", unit, 7),
                WidthAcrossCorners = GetRequiredLength(parameters, "width_across_corners", unit, 8),
                HeadHeight = GetRequiredLength(parameters, "head_height", unit, 9),
                UnderHeadRadius = GetRequiredLength(parameters, "under_head_radius", unit, 10),
                ThreadCallout = CreateThreadCallout(parameters, unit),
                HasPlainShank = hasPlainShank
            };
            // Set after the initializer because a screw's shank diameter is its ThreadDiameter,
            // which must already have been read.
            geometry.ShankDiameter = GetShankDiameter(parameters, unit, hasPlainShank, geometry.ThreadDiameter);
            // Validation runs last so that every derived property sees the full set of dimensions;
            // if a check fails, the caller gets no geometry.
            geometry.Validate();
            return geometry;
        }

        private static double GetShankDiameter(
            StandardProductParameters parameters,
            string unit,
            bool hasPlainShank,
            double threadDiameter)
        {
            if (!hasPlainShank)
            {
                return threadDiameter;
            }

            return GetRequiredLength(parameters, "unthreaded_shank_diameter", unit, 6);
        }

        /// <summary>
        /// The error number becomes a three-digit code, so thread_diameter with 2 reports
        /// "[HEXFASTGEOM-002] thread_diameter is required."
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
                "[HEXFASTGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        /// <summary>
        /// Parses the raw parameter text again to build the callout in millimetres; a value that
        /// does not parse stays zero and appears as zero in the text rather than raising an
        /// exception.
        /// </summary>
        private static string CreateThreadCallout(StandardProductParameters parameters, string unit)
        {
            decimal diameter;
            decimal.TryParse(
                parameters.GetValue("thread_diameter"),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out diameter);
            decimal pitch;
            decimal.TryParse(
                parameters.GetValue("thread_pitch"),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out pitch);
            return "M" + FormatNumber(ProductLengthUnits.GetMillimeters(diameter, unit)) +
                " x " + FormatNumber(ProductLengthUnits.GetMillimeters(pitch, unit));
        }

        /// <summary>
        /// Up to three decimals with trailing zeros dropped, so 10 and 1.5 give "M10 x 1.5".
        /// </summary>
        private static string FormatNumber(decimal value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Order matters: the positivity check comes first so later checks compare real sizes, and
        /// the root check makes PointChamfer positive before ValidateShankDimensions uses it.
        /// </summary>
        private void Validate()
        {
            ValidatePositiveDimensions();
            ValidateThreadRootDiameter();
            ValidateCornerDimensions();
            ValidateHeadDimensions();
            ValidateShankDimensions();
            ValidateThreadLength();
        }

        private void ValidatePositiveDimensions()
        {
            if (ThreadDiameter <= 0.0 || ThreadPitch <= 0.0 || LengthUnderHead <= 0.0 || ThreadLength <= 0.0 ||
                ShankDiameter <= 0.0 || WidthAcrossFlats <= 0.0 ||
                WidthAcrossCorners <= 0.0 || HeadHeight <= 0.0 || UnderHeadRadius <= 0.0)
            {
                throw new ArgumentException("[HEXFASTGEOM-011] Hex head fastener dimensions must be greater than zero.");
            }
        }

        private void ValidateThreadRootDiameter()
        {
            if (MinorDiameter <= 0.0)
            {
                throw new ArgumentException("[HEXFASTGEOM-012] Thread diameter and pitch produce an invalid root diameter.");
            }

            // Keeping the root below the shank is what makes PointChamfer positive, so the end
            // chamfer has a real depth.
            if (MinorDiameter >= ShankDiameter)
            {
                throw new ArgumentException("[HEXFASTGEOM-013] Thread root diameter is not less than the shank diameter.");
            }
        }

        private void ValidateCornerDimensions()
        {
            if (!HexagonCornerRule.IsValid(WidthAcrossFlats, WidthAcrossCorners))
            {
                throw new ArgumentException(
                    "[HEXFASTGEOM-019] Width across corners must be greater than the width across flats and at most 0.05 mm above the sharp-corner diameter.");
            }
        }

        private void ValidateHeadDimensions()
        {
            if (HeadChamferDepth >= HeadHeight)
            {
                throw new ArgumentException("[HEXFASTGEOM-014] Head chamfer does not fit the head height.");
            }

            // The shank plus its under-head radius must end inside the bearing face: a shank of 10
            // gives 5, plus 0.6 makes 5.6, which is below a flat radius of 8.
            if ((ShankRadius + UnderHeadRadius) >= HeadFlatRadius)
            {
                throw new ArgumentException("[HEXFASTGEOM-015] Under-head radius does not fit the head bearing face.");
            }
        }

        private void ValidateShankDimensions()
        {
            // Both features take axial length out of LengthUnderHead, so together they must leave
            // some straight cylinder between them.
            if ((UnderHeadRadius + PointChamfer) >= LengthUnderHead)
            {
                throw new ArgumentException("[HEXFASTGEOM-016] Under-head radius and point chamfer do not fit the length.");
            }
        }

        private void ValidateThreadLength()
        {
            // Full-thread screws may have ThreadLength equal to LengthUnderHead;
            // CosmeticThreadLength then trims it by the under-head radius.
            if (ThreadLength > LengthUnderHead)
            {
                throw new ArgumentException("[HEXFASTGEOM-017] Thread length is greater than the length under the head.");
            }

            if (CosmeticThreadLength <= 0.0)
            {
                throw new ArgumentException("[HEXFASTGEOM-018] Thread length does not leave a threaded cylinder.");
            }
        }
    }
}
