/*
 * Derives every dimension of a plasterboard screw from a parameter set and checks that the
 * dimensions can form a valid solid. Create parses the head, point, thread starts and lengths,
 * then SetThread fills in the pitch and root defaults, then Validate rejects impossible
 * combinations. After that, the read-only properties compute axial positions and radii on demand.
 * Axial positions use x = 0 at the top of the head, rising toward the tip, with radii measured
 * from the axis. The outline, cut-profile and thread-definition code all read these values, so all
 * of them share the same coordinates.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class PlasterboardScrewGeometry
    {
        /// <summary>
        /// Default ratios scale ThreadDiameter; the root ratio and lead ratio apply only when
        /// thread_root_diameter or thread_pitch is absent or not positive.
        /// </summary>
        private const double RootDiameterRatio = 0.65, LeadRatio = 0.8;
        private const double RimRatio = 0.05, WaferHeightRatio = 0.18, WaferRimRatio = 0.45;
        private const double WaferTopRatio = 0.6, PanSideRatio = 0.4;
        private const double SharpPointAngle = 0.4363323129985824, DrillTipAngle = 2.0594885173533086;
        private const double TrumpetCurveRatio = 0.6, PanHeightRatio = 0.38;
        private const double PilotDiameterRatio = 0.8, PilotLengthRatio = 0.9;
        /// <summary>
        /// MaxRecessSpan caps the cross recess width whatever the head size, in the same length
        /// unit as the converted parameters.
        /// </summary>
        private const double RecessSpanRatio = 0.55, MaxRecessSpan = 0.005;
        private const double RecessWingWidthRatio = 0.2, RecessDepthRatio = 0.48;
        /// <summary>
        /// ValidateRecess enlarges the recess half-span by this margin and samples the recess depth
        /// at RecessFitSamples + 1 evenly spaced positions.
        /// </summary>
        private const double RecessFitMargin = 1.05;
        private const int RecessFitSamples = 8;

        // Thread profile: 30-degree flank angle, a flat crest that is a
        // fraction of the pitch, and a root embedded into the core cylinder.
        private const double ThreadFlankAngle = Math.PI / 6.0;
        /// <summary>
        /// Root embed is a fraction of the thread depth and pushes the thread profile into the
        /// core. Base width must stay below MaxThreadBaseRatio of the pitch so that adjacent turns
        /// keep a gap.
        /// </summary>
        private const double CrestFlatRatio = 0.08, RootEmbedRatio = 0.05;
        private const double MaxThreadBaseRatio = 0.95;

        /// <summary>
        /// All stored values are assigned once in Create and SetThread; everything below them is
        /// computed from these values on each read.
        /// </summary>
        public PlasterboardScrewHead Head { get; private set; }
        public PlasterboardScrewPoint Point { get; private set; }
        /// <summary>
        /// Only 1 or 2, as enforced by ParseThreadStarts.
        /// </summary>
        public int ThreadStarts { get; private set; }
        public double ThreadDiameter { get; private set; }
        public double ScrewLength { get; private set; }
        public double HeadDiameter { get; private set; }
        /// <summary>
        /// Zero means no thread_length was given, and the thread then runs from the underside of
        /// the head.
        /// </summary>
        public double CatalogueThreadLength { get; private set; }
        public double ThreadPitch { get; private set; }
        public double RootDiameter { get; private set; }
        public string ThreadCallout { get; private set; }
        public double MajorRadius { get { return ThreadDiameter / 2.0; } }
        public double RootRadius { get { return RootDiameter / 2.0; } }
        public double HeadRadius { get { return HeadDiameter / 2.0; } }
        /// <summary>
        /// With two starts and a pitch of 1.4, the lead is 2.8: each helix advances 2.8 per turn.
        /// </summary>
        public double ThreadLead { get { return ThreadPitch * ThreadStarts; } }
        public double ThreadDepth { get { return MajorRadius - RootRadius; } }
        /// <summary>
        /// For wafer and pan heads, ScrewLength is measured from the underside of the head; for
        /// trumpet and countersunk heads, it is measured from the top.
        /// </summary>
        public bool IsLengthUnderHead
        {
            get
            {
                return Head == PlasterboardScrewHead.Wafer ||
                       Head == PlasterboardScrewHead.Pan;
            }
        }
        public double ShankStartX { get { return HeadHeight; } }
        /// <summary>
        /// Example: a pan head of height 2.66 with ScrewLength 25 puts the tip at 27.66; a trumpet
        /// head with ScrewLength 25 puts the tip at 25.
        /// </summary>
        public double TipX { get { return IsLengthUnderHead ? HeadHeight + ScrewLength : ScrewLength; } }
        public double CylinderEndX { get { return TipX - PointLength; } }
        /// <summary>
        /// Example: with TipX 25 and thread_length 20, the thread starts at 5. If the head is
        /// taller than 5, the start is clamped to the underside of the head.
        /// </summary>
        public double ThreadStartX
        {
            get
            {
                return CatalogueThreadLength > 0.0
                    ? Math.Max(ShankStartX, TipX - CatalogueThreadLength)
                    : ShankStartX;
            }
        }
        /// <summary>
        /// Threaded length on the full-diameter cylinder, excluding the point; ValidateLength
        /// requires at least one pitch or two thread depths here.
        /// </summary>
        public double CylinderThreadLength { get { return CylinderEndX - ThreadStartX; } }
        /// <summary>
        /// A sharp point carries thread down to the tip, while a drill point stops the full thread
        /// where the cylinder ends.
        /// </summary>
        public double FullThreadEndX { get { return Point == PlasterboardScrewPoint.Sharp ? TipX : CylinderEndX; } }

        /// <summary>
        /// Throws ArgumentNullException or ArgumentException carrying a DRYWALLGEOM code; callers
        /// never receive a half-initialised geometry.
        /// </summary>
        public static PlasterboardScrewGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[DRYWALLGEOM-001] Drywall screw parameters are not provided.");
            }

            // A blank unit is treated as millimetres for every length read below.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = new PlasterboardScrewGeometry
            {
                Head = ParseHead(parameters.GetValue("head_type")),
                Point = ParsePoint(parameters.GetValue("point_type")),
                ThreadStarts = ParseThreadStarts(parameters.GetValue("thread_starts")),
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 5),
                ScrewLength = GetRequiredLength(parameters, "screw_length", unit, 6),
                HeadDiameter = GetRequiredLength(parameters, "head_diameter", unit, 7),
                CatalogueThreadLength = GetOptionalLength(parameters, "thread_length", unit)
            };
            // SetThread must follow the initializer because it reads ThreadDiameter and
            // ThreadStarts. Validate must come last because it reads the pitch and root that
            // SetThread derives.
            geometry.SetThread(parameters, unit);
            geometry.Validate();
            return geometry;
        }

        /// <summary>
        /// Example with thread diameter 3.5, two starts and no overrides: pitch is 3.5 × 0.8 / 2 =
        /// 1.4 and root diameter is 3.5 × 0.65 = 2.275.
        /// </summary>
        private void SetThread(StandardProductParameters parameters, string unit)
        {
            double configuredPitch = GetOptionalLength(parameters, "thread_pitch", unit);
            double configuredRoot = GetOptionalLength(parameters, "thread_root_diameter", unit);
            ThreadPitch = configuredPitch > 0.0 ? configuredPitch : ThreadDiameter * LeadRatio / ThreadStarts;
            RootDiameter = configuredRoot > 0.0 ? configuredRoot : ThreadDiameter * RootDiameterRatio;
            // Callout is the diameter symbol followed by the converted diameter with up to two
            // decimals, using invariant culture so the decimal mark never depends on the machine
            // locale.
            ThreadCallout = "Ø" + ProductLengthUnits.GetMillimetersFromMeters(ThreadDiameter).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static PlasterboardScrewHead ParseHead(string value)
        {
            // Matching ignores case and surrounding spaces; null and unknown values both throw.
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "trumpet": return PlasterboardScrewHead.Trumpet;
                case "countersunk": return PlasterboardScrewHead.Countersunk;
                case "wafer": return PlasterboardScrewHead.Wafer;
                case "pan": return PlasterboardScrewHead.Pan;
            }
            throw new ArgumentException("[DRYWALLGEOM-002] head_type must be trumpet, countersunk, wafer or pan.");
        }

        private static PlasterboardScrewPoint ParsePoint(string value)
        {
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "sharp": return PlasterboardScrewPoint.Sharp;
                case "drill": return PlasterboardScrewPoint.Drill;
            }
            throw new ArgumentException("[DRYWALLGEOM-003] point_type must be sharp or drill.");
        }

        private static int ParseThreadStarts(string value)
        {
            decimal number;
            // Any numeric form equal to 1 or 2 is accepted (for example "2.0"), and the value then
            // becomes an int.
            if (!decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number) ||
                (number != 1m && number != 2m))
            {
                throw new ArgumentException("[DRYWALLGEOM-004] thread_starts must be 1 or 2.");
            }
            return (int)number;
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
                "[DRYWALLGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        /// <summary>
        /// Returns 0 for missing, unparsable, zero or negative values, which callers treat as "use
        /// the default". Thousands separators are rejected so that a comma cannot silently change
        /// the magnitude.
        /// </summary>
        private static double GetOptionalLength(StandardProductParameters parameters, string key, string unit)
        {
            decimal value;
            return decimal.TryParse(parameters.GetValue(key), NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) && value > 0m
                ? ProductLengthUnits.GetLengthInMeters(value, unit) : 0.0;
        }

        /// <summary>
        /// Axial height of the head, which is also ShankStartX. Example: a trumpet head with head
        /// diameter 8, thread diameter 3.5 and rim 0.4 gives 0.4 + 0.6 × 4.5 = 3.1.
        /// </summary>
        public double HeadHeight
        {
            get
            {
                switch (Head)
                {
                    case PlasterboardScrewHead.Trumpet: return RimHeight + TrumpetCurveRatio * (HeadDiameter - ThreadDiameter);
                    // Radius drops by one for each unit of height, giving a 45-degree cone from
                    // the head radius down to the major radius.
                    case PlasterboardScrewHead.Countersunk: return RimHeight + HeadRadius - MajorRadius;
                    case PlasterboardScrewHead.Wafer: return HeadDiameter * 0.18;
                    default: return HeadDiameter * PanHeightRatio;
                }
            }
        }

        /// <summary>
        /// Cylindrical band at the edge of the head; wafer and pan rims are fractions of their own
        /// head heights.
        /// </summary>
        public double RimHeight
        {
            get
            {
                switch (Head)
                {
                    case PlasterboardScrewHead.Wafer: return HeadDiameter * 0.18 * 0.45;
                    case PlasterboardScrewHead.Pan: return HeadDiameter * PanHeightRatio * 0.4;
                    default: return HeadDiameter * 0.05;
                }
            }
        }

        public double WaferTopRadius { get { return HeadRadius * 0.6; } }

        /// <summary>
        /// Radius of the circle through (RimHeight, HeadRadius) and (HeadHeight, MajorRadius) whose
        /// centre sits directly above the underside point, so the curve meets the shank
        /// tangentially. Example: dx 2.7, dy 2.25 gives (7.29 + 5.0625) / 4.5 ≈ 2.745.
        /// </summary>
        public double TrumpetArcRadius
        {
            get
            {
                double dx = HeadHeight - RimHeight, dy = HeadRadius - MajorRadius;
                return (dx * dx + dy * dy) / (2.0 * dy);
            }
        }

        public double PanDomeHeight { get { return HeadHeight - RimHeight; } }

        /// <summary>
        /// Circle centred on the axis at x = radius and passing through the origin and
        /// (PanDomeHeight, HeadRadius). Solving (h − R)² + r² = R² gives this formula.
        /// </summary>
        public double PanDomeRadius
        {
            get
            {
                double height = PanDomeHeight;
                return (HeadRadius * HeadRadius + height * height) / (2.0 * height);
            }
        }

        /// <summary>
        /// Radius of the head surface at axial position x; from the underside onward it returns the
        /// major radius. ValidateRecess uses this value to check the recess walls.
        /// </summary>
        public double GetBodyRadiusAt(double x)
        {
            if (x >= HeadHeight) return MajorRadius;
            switch (Head)
            {
                case PlasterboardScrewHead.Trumpet: return GetTrumpetRadiusAt(x);
                case PlasterboardScrewHead.Countersunk: return x <= RimHeight ? HeadRadius : HeadRadius - (x - RimHeight);
                case PlasterboardScrewHead.Wafer: return GetWaferRadiusAt(x);
                default: return GetPanRadiusAt(x);
            }
        }

        /// <summary>
        /// At the rim height, the square root equals radius − dy, so the result is exactly
        /// HeadRadius; at the underside it is MajorRadius.
        /// </summary>
        private double GetTrumpetRadiusAt(double x)
        {
            if (x <= RimHeight) return HeadRadius;
            double radius = TrumpetArcRadius, height = HeadHeight - x;
            return MajorRadius + radius - Math.Sqrt(radius * radius - height * height);
        }

        /// <summary>
        /// Linear cone from WaferTopRadius at x = 0 to HeadRadius where the rim begins.
        /// </summary>
        private double GetWaferRadiusAt(double x)
        {
            double cone = HeadHeight - RimHeight;
            return x >= cone ? HeadRadius : WaferTopRadius + (HeadRadius - WaferTopRadius) * x / cone;
        }

        /// <summary>
        /// Beyond the dome the rim keeps the full head radius.
        /// </summary>
        private double GetPanRadiusAt(double x)
        {
            if (x >= PanDomeHeight) return HeadRadius;
            double radius = PanDomeRadius, y = radius - x;
            return Math.Sqrt(radius * radius - y * y);
        }
        public double PilotRadius { get { return ThreadDiameter * PilotDiameterRatio / 2.0; } }
        public double PilotLength { get { return ThreadDiameter * PilotLengthRatio; } }
        /// <summary>
        /// Axial length of a conical tip with a 118-degree included angle ending in the pilot
        /// radius.
        /// </summary>
        public double DrillTipLength { get { return PilotRadius / Math.Tan(118.0 / 2.0 * Math.PI / 180.0); } }
        public double PilotStartX { get { return TipX - DrillTipLength - PilotLength; } }
        /// <summary>
        /// A sharp point is a 25-degree included cone from the major radius. A drill point adds a
        /// 45-degree step from the major radius down to the pilot radius, the pilot cylinder, and
        /// the drill tip.
        /// </summary>
        public double PointLength { get { return Point == PlasterboardScrewPoint.Sharp ? MajorRadius / Math.Tan(25.0 / 2.0 * Math.PI / 180.0) : MajorRadius - PilotRadius + PilotLength + DrillTipLength; } }

        /// <summary>
        /// Example: head diameter 8 gives min(4.4, 0.005) = 0.005 when lengths are small decimal
        /// values; a head diameter of 0.006 gives 0.0033.
        /// </summary>
        public double RecessSpan { get { return Math.Min(HeadDiameter * RecessSpanRatio, MaxRecessSpan); } }
        public double RecessWingWidth { get { return RecessSpan * RecessWingWidthRatio; } }
        public double RecessDepth { get { return RecessSpan * RecessDepthRatio; } }
        public double RecessBottomHalfSpan { get { return RecessWingWidth / 2.0; } }

        /// <summary>
        /// Linear taper from RecessSpan/2 at the top face to RecessBottomHalfSpan at RecessDepth.
        /// Example: span 4 and depth 1.92 give 2.0 at x = 0, 1.2 at x = 0.96 and 0.4 at the bottom.
        /// A negative x extrapolates above the head.
        /// </summary>
        public double GetRecessHalfSpanAt(double x)
        {
            double topHalfSpan = RecessSpan / 2.0;
            return topHalfSpan - (topHalfSpan - RecessBottomHalfSpan) * x / RecessDepth;
        }

        public double ThreadCrestFlat { get { return ThreadPitch * CrestFlatRatio; } }
        public double ThreadRootEmbed { get { return ThreadDepth * RootEmbedRatio; } }
        /// <summary>
        /// Example with pitch 1.4 and depth 0.6125: 0.112 + 2 × (0.6125 + 0.0306) × tan 30° ≈
        /// 0.854, which is below 0.95 × 1.4 = 1.33.
        /// </summary>
        public double ThreadBaseWidth
        {
            get { return ThreadCrestFlat + 2.0 * (ThreadDepth + ThreadRootEmbed) * Math.Tan(ThreadFlankAngle); }
        }

        /// <summary>
        /// Copies the thread values into a standalone definition for the thread builders.
        /// </summary>
        public ScrewThreadDefinition CreateThreadDefinition()
        {
            return new ScrewThreadDefinition
            {
                MajorRadius = MajorRadius,
                RootRadius = RootRadius,
                Lead = ThreadLead,
                Starts = ThreadStarts,
                StartX = ThreadStartX,
                CylinderEndX = CylinderEndX,
                FullEndX = FullThreadEndX,
                CrestFlat = ThreadCrestFlat,
                BaseWidth = ThreadBaseWidth,
                RootEmbed = ThreadRootEmbed,
                Callout = ThreadCallout
            };
        }

        /// <summary>
        /// Checks run in this order and the first failure throws; later checks assume earlier ones
        /// passed, for example the trumpet arc needs HeadDiameter &gt; ThreadDiameter.
        /// </summary>
        private void Validate()
        {
            ValidatePositiveDimensions();
            ValidateHead();
            ValidateThread();
            ValidateLength();
            ValidateRecess();
        }

        private void ValidatePositiveDimensions()
        {
            if (ThreadDiameter <= 0.0 || ScrewLength <= 0.0 || HeadDiameter <= 0.0)
            {
                throw new ArgumentException("[DRYWALLGEOM-008] Drywall screw dimensions must be greater than zero.");
            }
        }

        private void ValidateHead()
        {
            if (HeadDiameter <= ThreadDiameter)
            {
                throw new ArgumentException("[DRYWALLGEOM-009] Head diameter must be greater than the thread diameter.");
            }
        }

        private void ValidateThread()
        {
            // A root diameter given explicitly can be wrong either way, so both bounds are
            // checked.
            if (RootDiameter <= 0.0 || RootDiameter >= ThreadDiameter)
            {
                throw new ArgumentException("[DRYWALLGEOM-010] Thread root diameter must be less than the thread diameter.");
            }
            if (ThreadBaseWidth >= ThreadPitch * MaxThreadBaseRatio)
            {
                throw new ArgumentException("[DRYWALLGEOM-011] Thread pitch is too small for the thread depth.");
            }
        }

        private void ValidateLength()
        {
            // Compared with TipX, not ScrewLength; for wafer and pan heads, TipX includes the head
            // height.
            if (CatalogueThreadLength > TipX)
            {
                throw new ArgumentException("[DRYWALLGEOM-012] Thread length is greater than the screw length.");
            }
            // Fails when the head and point consume so much length that less than one pitch (or
            // two thread depths) of cylinder is left for the thread.
            if (CylinderThreadLength < Math.Max(ThreadPitch, 2.0 * ThreadDepth))
            {
                throw new ArgumentException("[DRYWALLGEOM-013] Head and point do not leave a threaded shank.");
            }
        }

        private void ValidateRecess()
        {
            if (RecessSpan >= HeadDiameter)
            {
                throw new ArgumentException("[DRYWALLGEOM-014] Cross recess is wider than the screw head.");
            }
            // Sampling starts at the widest part of the head. On wafer and pan heads, the narrower
            // top above it cannot constrain the recess in the same way, and the start is clamped
            // so that it never passes the recess bottom.
            double topWidth = Math.Min(WidestHeadX, RecessDepth);
            for (int step = 0; step <= RecessFitSamples; step++)
            {
                // Example with eight samples from 0 to 1.92: the positions are 0, 0.24, 0.48 …
                // 1.92. Each position needs recess half-span × 1.05 below the body radius.
                double x = topWidth + (RecessDepth - topWidth) * step / RecessFitSamples;
                if (GetRecessHalfSpanAt(x) * RecessFitMargin >= GetBodyRadiusAt(x))
                {
                    throw new ArgumentException("[DRYWALLGEOM-015] Cross recess does not fit the screw head.");
                }
            }
        }

        /// <summary>
        /// Axial position where the head first reaches its full radius: the end of the wafer cone,
        /// the end of the pan dome, or the top face for the other heads.
        /// </summary>
        private double WidestHeadX
        {
            get
            {
                switch (Head)
                {
                    case PlasterboardScrewHead.Wafer: return HeadHeight - RimHeight;
                    case PlasterboardScrewHead.Pan: return PanDomeHeight;
                    default: return 0.0;
                }
            }
        }
    }
}
