/*
 * Turns a square-nut parameter row into checked geometry and then into a SolidWorks part.
 * SquareNutGeometry.Create reads the thread, width and height values, derives the core diameter
 * and an M-style callout, and reads an optional chamfer angle for each end face. It then checks
 * these against catalog limits and the remaining wrenching height, throwing ArgumentException with
 * a coded message on bad input. SquareNutModelGenerator sketches a constrained square with a
 * core-diameter hole, extrudes it to the nut height, cuts each end-face chamfer whose angle is
 * above zero, and adds a cosmetic thread along the full height.
 */
using System;
using System.Collections.Generic;
using SWConst = SolidWorks.Interop.swconst;
using SWSld = SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Immutable after Create; each angle is stored in radians.
    /// </summary>
    internal sealed class SquareNutGeometry
    {
        /// <summary>
        /// Default chamfer for a single-chamfer row when chamfer_2 is left empty or 0.
        /// </summary>
        private const double ConventionalChamferDegrees = 30.0;
        private const string FirstFaceKey = "chamfer_1";
        private const string SecondFaceKey = "chamfer_2";
        private const string SingleChamferType = "single";
        /// <summary>
        /// Slack in degrees for limit comparisons, so an angle converted to radians and back still
        /// matches a limit it equals exactly.
        /// </summary>
        private const double LimitTolerance = 1e-9;

        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double WidthAcrossFlats { get; private set; }
        public double Height { get; private set; }

        /// <summary>Radians between the first face and its end edge.</summary>
        public double FirstChamferAngle { get; private set; }

        /// <summary>Radians between the opposite face and its end edge.</summary>
        public double SecondChamferAngle { get; private set; }
        public string ThreadCallout { get; private set; }

        public double MinorDiameter { get; private set; }

        /// <summary>
        /// Half the square's diagonal, i.e. the distance from the centre to a corner. With s = 10
        /// it is about 7.071.
        /// </summary>
        public double CornerRadius
        {
            get { return WidthAcrossFlats / Math.Sqrt(2.0); }
        }

        /// <summary>
        /// Axial height a chamfer of the given angle removes at the corners. With s = 10 the radial
        /// step is 7.071 − 5 = 2.071; at 30° this gives 2.071 × 0.577 ≈ 1.196. A 0 angle gives 0.
        /// </summary>
        public double GetChamferHeight(double angle)
        {
            return (CornerRadius - WidthAcrossFlats / 2.0) * Math.Tan(angle);
        }

        /// <summary>
        /// Height left at the corners after both chamfers; with m = 8 and one 30° chamfer on s = 10
        /// that is about 6.804.
        /// </summary>
        public double WrenchingHeight
        {
            get { return Height - GetChamferHeight(FirstChamferAngle) - GetChamferHeight(SecondChamferAngle); }
        }

        /// <summary>
        /// Order matters: the callout and thread check use the read values, and ValidateHeights
        /// needs the angles SetFaces has just set.
        /// </summary>
        public static SquareNutGeometry Create(StandardProductParameters parameters)
        {
            Dictionary<string, double> values = StandardPartDimensions.Read(parameters, new[]
            {
                "thread_diameter",
                "thread_pitch",
                "width_across_flats",
                "height"
            });

            SquareNutGeometry geometry = new SquareNutGeometry
            {
                ThreadDiameter = values["thread_diameter"],
                ThreadPitch = values["thread_pitch"],
                WidthAcrossFlats = values["width_across_flats"],
                Height = values["height"],
                MinorDiameter = StandardPartDimensions.GetThreadCore(
                    values["thread_diameter"], values["thread_pitch"])
            };
            geometry.ThreadCallout = CreateThreadCallout(geometry);
            geometry.ValidateThread();
            geometry.SetFaces(parameters);
            geometry.ValidateHeights(parameters);

            return geometry;
        }

        /// <summary>
        /// Builds "M&lt;d&gt; x &lt;P&gt;" in millimetres; a 10 mm diameter with 1.5 mm pitch gives
        /// "M10 x 1.5".
        /// </summary>
        private static string CreateThreadCallout(SquareNutGeometry geometry)
        {
            return "M" + FormatMillimeters(geometry.ThreadDiameter) +
                " x " + FormatMillimeters(geometry.ThreadPitch);
        }

        private static string FormatMillimeters(double meters)
        {
            // Invariant culture and "0.###" keep the decimal point and drop trailing zeros, so
            // 1.50 prints as 1.5.
            return (ProductLengthUnits.GetMillimetersFromMeters(meters))
                .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Both faces may be chamfered freely unless chamfer_type is "single". In that case the
        /// first face must be flat and the second face's angle, given or defaulted, must fall
        /// inside the optional catalog limits.
        /// </summary>
        private void SetFaces(StandardProductParameters parameters)
        {
            FirstChamferAngle = GetFaceAngle(parameters, FirstFaceKey);
            SecondChamferAngle = GetFaceAngle(parameters, SecondFaceKey);

            if (!IsSingleChamferRow(parameters))
            {
                return;
            }

            if (FirstChamferAngle > 0.0)
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-003] A single-chamfer square nut keeps its bearing face flat, so chamfer_1 must be 0.");
            }

            double? minimum = GetOptionalDegrees(parameters, "chamfer_angle_min");
            double? maximum = GetOptionalDegrees(parameters, "chamfer_angle_max");
            ValidateAngleLimits(minimum, maximum);

            // An unset second face on a single-chamfer row gets the clamped 30° default instead of
            // staying flat.
            if (SecondChamferAngle == 0.0)
            {
                SecondChamferAngle = ToRadians(GetStandardChamferDegrees(minimum, maximum));
            }

            ValidateAngleWithinLimits(SecondChamferAngle, minimum, maximum);
        }

        /// <summary>
        /// A missing chamfer_type counts as not single; the match ignores case and surrounding
        /// spaces.
        /// </summary>
        private static bool IsSingleChamferRow(StandardProductParameters parameters)
        {
            return string.Equals(
                (parameters.GetValue("chamfer_type") ?? "").Trim(),
                SingleChamferType,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 30 degrees clamped into the catalog band.
        /// </summary>
        internal static double GetStandardChamferDegrees(
            double? minimum,
            double? maximum)
        {
            // Clamps to the maximum first, then to the minimum: min 35 gives 35, max 25 gives 25,
            // and no limits give 30.
            double degrees = ConventionalChamferDegrees;
            if (maximum.HasValue && degrees > maximum.Value)
            {
                degrees = maximum.Value;
            }
            if (minimum.HasValue && degrees < minimum.Value)
            {
                degrees = minimum.Value;
            }
            return degrees;
        }

        private static double GetFaceAngle(StandardProductParameters parameters, string key)
        {
            // Leading 'a' or 'A' characters and any degree sign are stripped, so "a30", "30°" and
            // "30" all read as 30 degrees.
            string declared = (parameters.GetValue(key) ?? "").Trim()
                .TrimStart('a', 'A').Replace("°", "").Trim();
            if (declared.Length == 0)
            {
                return 0.0;
            }

            double degrees;
            // Thousands separators are disallowed, so "1,5" fails instead of parsing as 15.
            if (!double.TryParse(declared, System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.CultureInfo.InvariantCulture, out degrees))
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-002] " + key + " must be 0 for a flat face or a chamfer angle to the end face below 90 degrees, for example a30.");
            }

            // 90° is excluded because the chamfer height uses tan(angle), which grows without
            // bound there.
            if (degrees < 0.0 || degrees >= 90.0)
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-002] " + key + " must be 0 for a flat face or a chamfer angle to the end face below 90 degrees, for example a30.");
            }

            return ToRadians(degrees);
        }

        /// <summary>
        /// Returns null for a missing value; range checks happen in ValidateAngleLimits.
        /// </summary>
        private static double? GetOptionalDegrees(StandardProductParameters parameters, string key)
        {
            string declared = (parameters.GetValue(key) ?? "").Trim();
            if (declared.Length == 0)
            {
                return null;
            }

            double degrees;
            if (!double.TryParse(declared, System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.CultureInfo.InvariantCulture, out degrees))
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-004] " + key + " must be an angle in degrees.");
            }

            return degrees;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// The thread must fit inside the square's flats.
        /// </summary>
        private void ValidateThread()
        {
            if (ThreadDiameter >= WidthAcrossFlats)
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-001] The thread diameter d must be smaller than the square width s.");
            }
        }

        /// <summary>
        /// Each given limit must lie strictly between 0 and 90°, and when both are given the
        /// minimum must not exceed the maximum.
        /// </summary>
        private static void ValidateAngleLimits(double? minimum, double? maximum)
        {
            if ((minimum.HasValue && (minimum.Value <= 0.0 || minimum.Value >= 90.0)) ||
                (maximum.HasValue && (maximum.Value <= 0.0 || maximum.Value >= 90.0)) ||
                (minimum.HasValue && maximum.HasValue && minimum.Value > maximum.Value))
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-005] chamfer_angle_min and chamfer_angle_max must lie between 0 and 90 degrees, and the minimum must not exceed the maximum.");
            }
        }

        private static void ValidateAngleWithinLimits(
            double angle,
            double? minimum,
            double? maximum)
        {
            // Converts back to degrees so the check uses the same units as the catalog limits.
            double degrees = angle * 180.0 / Math.PI;
            if ((minimum.HasValue && degrees < minimum.Value - LimitTolerance) ||
                (maximum.HasValue && degrees > maximum.Value + LimitTolerance))
            {
                throw new ArgumentException(string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "[SQNUTGEOM-006] The upper face chamfer of {0:0.###} degrees lies outside the catalog limits chamfer_angle_min and chamfer_angle_max.",
                    degrees));
            }
        }

        /// <summary>
        /// Runs after SetFaces because WrenchingHeight depends on both chamfer angles.
        /// </summary>
        private void ValidateHeights(StandardProductParameters parameters)
        {
            if (WrenchingHeight <= 0.0)
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-007] The face chamfers consume the full nut height m.");
            }

            double? minimumWrench = StandardPartDimensions.GetOptional(parameters,
                "wrenching_height_min");
            // Tolerance lets a wrenching height equal to the minimum pass despite floating-point
            // rounding.
            if (minimumWrench.HasValue && WrenchingHeight + LimitTolerance < minimumWrench.Value)
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-008] The face chamfers leave less than the minimum wrenching height mw at the square corners.");
            }

            double? minimumChamfer = StandardPartDimensions.GetOptional(parameters,
                "chamfer_diameter_min");
            // Rejects rows whose minimum chamfer circle diameter exceeds the square width s.
            if (minimumChamfer.HasValue &&
                WidthAcrossFlats + LimitTolerance < minimumChamfer.Value)
            {
                throw new ArgumentException(
                    "[SQNUTGEOM-009] The minimum chamfer circle diameter dw is larger than the square width s.");
            }
        }
    }

    /// <summary>
    /// Builds the square nut part from SquareNutGeometry: profile sketch, extrusion, face chamfers
    /// and cosmetic thread.
    /// </summary>
    internal sealed class SquareNutModelGenerator
    {
        private const int FrontPlaneIndex = 0;

        /// <summary>
        /// Shares the dimension name list of HexNutBodyBuilder.
        /// </summary>
        internal static readonly string[] ProfileDimensionNames =
            HexNutBodyBuilder.ProfileDimensionNames;

        public SWSld.ModelDoc2 Generate(
            SWSld.SldWorks application,
            StandardProductParameters parameters)
        {
            SquareNutGeometry geometry = SquareNutGeometry.Create(parameters);
            SWSld.ModelDoc2 model = HexNutBodyBuilder.CreatePartDocument(application);

            SketchProfile(application, model, geometry);
            HexNutBodyBuilder.Extrude(model, geometry.Height);
            CutFaceChamfers(application, model, geometry);
            // The thread spans the full nut height.
            InternalThreadBuilder.AddCosmeticThread(
                model,
                geometry.ThreadDiameter,
                geometry.Height,
                geometry.ThreadCallout);

            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// A flat face produces no cut.
        /// </summary>
        private static void CutFaceChamfers(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            SquareNutGeometry geometry)
        {
            // The first face is cut with the last argument false and the second face with true; a
            // 0 angle skips that face.
            if (geometry.FirstChamferAngle > 0.0)
            {
                HexNutModelGenerator.CutFaceChamfer(
                    application,
                    model,
                    geometry.Height,
                    geometry.WidthAcrossFlats,
                    geometry.FirstChamferAngle,
                    false);
            }
            if (geometry.SecondChamferAngle > 0.0)
            {
                HexNutModelGenerator.CutFaceChamfer(
                    application,
                    model,
                    geometry.Height,
                    geometry.WidthAcrossFlats,
                    geometry.SecondChamferAngle,
                    true);
            }
        }

        /// <summary>
        /// Sketches the square and core hole on plane 0, named "BodyProfile", fully relating and
        /// dimensioning them before the extrusion.
        /// </summary>
        private static void SketchProfile(
            SWSld.SldWorks application,
            SWSld.ModelDoc2 model,
            SquareNutGeometry geometry)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, FrontPlaneIndex);

            SWSld.SketchManager sketchManager = model.SketchManager;
            sketchManager.InsertSketch(true);
            string signature = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");

            double width = geometry.WidthAcrossFlats;
            RectangleSketch square = SketchPrimitiveBuilder.CreateRectangle(
                sketchManager,
                0.0,
                0.0,
                width,
                width);
            // The hole is drawn at the core diameter, centred at the origin.
            SWSld.SketchSegment hole = SketchPrimitiveBuilder.CreateCircle(
                sketchManager,
                0.0,
                0.0,
                geometry.MinorDiameter / 2.0);
            SquareWasherSketchConstraints.AddBodyRelations(
                model,
                square,
                hole,
                CreateBodyAxes(sketchManager, width));
            // Equal first horizontal and vertical sides keep the rectangle square, so the single s
            // dimension sizes both directions.
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                square.HorizontalSides[0],
                square.VerticalSides[0],
                "sgSAMELENGTH");
            SketchPrimitiveBuilder.AddDimensions(application,
                () => AddProfileDimensions(model, square, hole, width));
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, signature);
        }

        /// <summary>
        /// Two construction lines through the origin, horizontal then vertical, each spanning the
        /// full width; they are passed to AddBodyRelations.
        /// </summary>
        private static SWSld.SketchSegment[] CreateBodyAxes(
            SWSld.SketchManager sketchManager,
            double width)
        {
            double half = width / 2.0;
            return new SWSld.SketchSegment[]
            {
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager, -half, 0.0, half, 0.0),
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager, 0.0, -half, 0.0, half)
            };
        }

        /// <summary>
        /// Dimensions s as the distance between the vertical sides and D1 as the hole diameter,
        /// with their labels placed above the square and below-left of it.
        /// </summary>
        private static void AddProfileDimensions(
            SWSld.ModelDoc2 model,
            RectangleSketch square,
            SWSld.SketchSegment hole,
            double width)
        {
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                square.VerticalSides[0],
                square.VerticalSides[1],
                true,
                0.0,
                width * 0.75,
                "s");
            SketchConstraintBuilder.AddDiameterDimension(
                model,
                hole,
                -width * 0.75,
                -width * 0.55,
                "D1");
        }
    }
}
