/*
 * Reads and checks the dimensions of a T-slot nut with a square base, then turns them into the
 * sketch profile used to model it. Create resolves the unit and reads each required length under
 * its own error code. It then runs ValidateLength and Validate, so each instance it returns
 * already meets the shape rules. Length, MinorDiameter, MinorRadius and BaseChamferWidth are
 * recomputed on every read. GetProfilePoints gives the ten corners in the order that
 * TSlotNutSketchConstraints uses for its side indices.
 */
using ralroto.Models.StandardProducts;
using System;
using System.Globalization;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class TSlotNutGeometry
    {
        // Basic-profile internal thread minor diameter: D1 = d - (5*sqrt(3)/8) * P.
        private const double InternalThreadDepthFactor = 1.082532;

        /// <summary>
        /// Absolute tolerance for accepting a supplied length as equal to base_width.
        /// </summary>
        private const double LengthTolerance = 0.000000001;

        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double BaseWidth { get; private set; }
        public double NeckWidth { get; private set; }
        public double BaseHeight { get; private set; }
        public double OverallHeight { get; private set; }
        public double BaseChamfer { get; private set; }
        public string ThreadCallout { get; private set; }

        /// <summary>
        /// The extrusion depth equals the base width because the base is square.
        /// </summary>
        public double Length { get { return BaseWidth; } }
        /// <summary>
        /// For d = 8 and P = 1.25 this gives 8 - 1.353165 = 6.646835, and the hole is cut at half
        /// of that.
        /// </summary>
        public double MinorDiameter { get { return ThreadDiameter - InternalThreadDepthFactor * ThreadPitch; } }
        public double MinorRadius { get { return MinorDiameter / 2.0; } }

        public const double BaseChamferAngle = Math.PI / 4.0;

        /// <summary>
        /// At 45 degrees the tangent is 1, so the chamfer width equals the chamfer depth up to
        /// rounding.
        /// </summary>
        public double BaseChamferWidth { get { return BaseChamfer / Math.Tan(BaseChamferAngle); } }

        /// <summary>
        /// The origin sits on the centre line at shoulder level: the neck rises to h - k and the
        /// base drops to -k. For e = 20, a = 12, k = 8, h = 14 and f = 1, the points run clockwise
        /// from the top left: (-6,6), (6,6), (6,0), (10,0), (10,-7), (9,-8), (-9,-8), (-10,-7),
        /// (-10,0), (-6,0).
        /// </summary>
        public double[][] GetProfilePoints()
        {
            var neckHalfWidth = NeckWidth / 2.0;
            var baseHalfWidth = BaseWidth / 2.0;
            var neckHeight = OverallHeight - BaseHeight;
            var baseBottomY = -BaseHeight;
            var baseTopY = baseBottomY + BaseChamfer;
            var chamferInnerX = baseHalfWidth - BaseChamferWidth;

            return new double[][]
            {
                new[] { -neckHalfWidth, neckHeight },
                new[] { neckHalfWidth, neckHeight },
                new[] { neckHalfWidth, 0.0 },
                new[] { baseHalfWidth, 0.0 },
                new[] { baseHalfWidth, baseTopY },
                new[] { chamferInnerX, baseBottomY },
                new[] { -chamferInnerX, baseBottomY },
                new[] { -baseHalfWidth, baseTopY },
                new[] { -baseHalfWidth, 0.0 },
                new[] { -neckHalfWidth, 0.0 }
            };
        }

        public static TSlotNutGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[TSLOTGEOM-001] T-slot nut parameters are not provided.");
            }

            var unit = GetUnit(parameters);
            // The numbers 2 to 8 become the codes TSLOTGEOM-002 to TSLOTGEOM-008 in the messages
            // raised when a value is missing.
            var geometry = new TSlotNutGeometry
            {
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 3),
                BaseWidth = GetRequiredLength(parameters, "base_width", unit, 4),
                NeckWidth = GetRequiredLength(parameters, "neck_width", unit, 5),
                BaseHeight = GetRequiredLength(parameters, "base_height", unit, 6),
                OverallHeight = GetRequiredLength(parameters, "overall_height", unit, 7),
                BaseChamfer = GetRequiredLength(parameters, "base_chamfer", unit, 8),
                ThreadCallout = MetricThread.GetCalloutText(parameters, unit)
            };
            // The length check runs before the shape checks, so a mismatched length is reported
            // even when other dimensions are also invalid.
            geometry.ValidateLength(parameters, unit);
            geometry.Validate();
            return geometry;
        }

        private static string GetUnit(StandardProductParameters parameters)
        {
            // A blank unit falls back to "mm"; any other value must pass
            // StandardPartDimensions.ValidateUnit.
            var unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            StandardPartDimensions.ValidateUnit(unit);
            return unit;
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            const string prefix = "TSLOTGEOM";
            // Zero-padded to three digits: 2 becomes "002", giving "[TSLOTGEOM-002]
            // thread_diameter is required.".
            var code = errorNumber.ToString("000", CultureInfo.InvariantCulture);
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, "[" + prefix + "-" + code + "] " + key + " is required.");
        }

        private void ValidateLength(StandardProductParameters parameters, string unit)
        {
            // Omitting "length" or passing the same value as base_width is accepted.
            if (string.IsNullOrWhiteSpace(parameters.GetValue("length")))
            {
                return;
            }

            var providedLength = ProductLengthUnits.GetRequiredLength(parameters, "length", unit, "[TSLOTGEOM-009] length must be a number.");
            // With base_width 20, a length of 20 passes and a length of 21 throws TSLOTGEOM-010.
            if (Math.Abs(providedLength - BaseWidth) > LengthTolerance)
            {
                throw new ArgumentException("[TSLOTGEOM-010] DIN 508 T-slot nuts have a square base, so length must equal base_width e. Omit length or pass the same value.");
            }
        }

        private void Validate()
        {
            // Positivity is checked first, so the later comparisons only see dimensions above
            // zero.
            ValidatePositiveDimensions();
            ValidateBody();
            ValidateThreadedHole();
            ValidateBaseChamfers();
        }

        private void ValidatePositiveDimensions()
        {
            if (ThreadDiameter <= 0 || ThreadPitch <= 0 || BaseWidth <= 0 || NeckWidth <= 0 ||
                BaseHeight <= 0 || OverallHeight <= 0 || BaseChamfer <= 0)
            {
                throw new ArgumentException("[TSLOTGEOM-020] T-slot nut dimensions must be greater than zero.");
            }
        }

        private void ValidateBody()
        {
            if (NeckWidth >= BaseWidth)
            {
                throw new ArgumentException("[TSLOTGEOM-021] Neck width a must be smaller than base width e, otherwise the nut has no shoulders.");
            }

            if (BaseHeight >= OverallHeight)
            {
                throw new ArgumentException("[TSLOTGEOM-022] Base height k must be smaller than overall height h, otherwise the nut has no neck.");
            }
        }

        private void ValidateThreadedHole()
        {
            // D1 drops to zero or below when the pitch is coarse for the diameter; d = 1 with P =
            // 1 gives 1 - 1.082532, which is below zero.
            if (MinorDiameter <= 0)
            {
                throw new ArgumentException("[TSLOTGEOM-023] Thread diameter and pitch produce an invalid minor diameter D1.");
            }

            if (ThreadDiameter >= NeckWidth)
            {
                throw new ArgumentException("[TSLOTGEOM-024] Thread diameter d must be smaller than neck width a, otherwise the thread cuts through the neck walls.");
            }
        }

        private void ValidateBaseChamfers()
        {
            if (BaseChamfer >= BaseHeight)
            {
                throw new ArgumentException("[TSLOTGEOM-025] Base chamfer f must be smaller than base height k.");
            }

            // The flat bottom face spans about e - 2f. With e = 20 and f = 1 that is 18, which
            // must exceed d, so d = 8 passes.
            if (BaseWidth - 2.0 * BaseChamferWidth <= ThreadDiameter)
            {
                throw new ArgumentException("[TSLOTGEOM-026] Base chamfers f leave no bottom face around the thread: base width e minus 2f must exceed thread diameter d.");
            }
        }
    }
}
