/*
 * Reads the pin and hole parameters of an internally threaded parallel pin, checks that they form
 * a buildable part, and exposes derived sketch coordinates. Create is the only way to get an
 * instance. It fills the pin dimensions and then the hole dimensions, takes the thread callout
 * text, and finally calls Validate. The validation must run last, because every computed property
 * reads several of the stored values. All properties are read-only outside the class, and the
 * computed ones (radii, depths, crown junction) are recalculated from the stored values on each
 * read.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class InternalThreadPinGeometry
    {
        public const string ThreadEndChamferAngleKey = "thread_end_chamfer_angle";
        public const string PointChamferAngleKey = "point_chamfer_angle";

        /// <summary>
        /// Used for either chamfer angle when PinChamferAngle finds no value under its key.
        /// </summary>
        public const double DefaultChamferAngleDegrees = 15.0;
        /// <summary>
        /// The countersink slope is measured from the axis. The tangent of 60 degrees (about 1.732)
        /// turns the radial step into a depth.
        /// </summary>
        public const double CountersinkHalfAngleDegrees = 60.0;
        /// <summary>
        /// A drill tip with a 59 degree half angle. DrillPointLength divides the drill radius by
        /// its tangent of about 1.664.
        /// </summary>
        public const double DrillPointHalfAngleDegrees = 59.0;

        public double Diameter { get; private set; }

        public double Length { get; private set; }

        public double ThreadDiameter { get; private set; }

        public double ThreadPitch { get; private set; }

        public double ThreadLength { get; private set; }

        public double DrillDepth { get; private set; }

        public double CounterboreDiameter { get; private set; }

        public double CounterboreDepth { get; private set; }

        public double ThreadEndChamfer { get; private set; }

        public double PointChamfer { get; private set; }

        public double ThreadEndChamferAngleDegrees { get; private set; }

        public double PointChamferAngleDegrees { get; private set; }

        public double EndRadius { get; private set; }

        public string ThreadCallout { get; private set; }

        public double Radius
        {
            get { return Diameter / 2.0; }
        }

        /// <summary>
        /// A blank "end_radius" gives 0, so an EndRadius of 0 means a flat plain end.
        /// </summary>
        public bool HasCrownedEnd
        {
            get { return EndRadius > 0.0; }
        }

        /// <summary>
        /// Where the threaded-end chamfer meets the end face. For example, with Radius 5, chamfer
        /// 0.5 and 15 degrees: 5 - 0.5 * 0.268 = 4.866.
        /// </summary>
        public double ThreadEndFaceRadius
        {
            get { return Radius - ThreadEndChamfer * GetTangent(ThreadEndChamferAngleDegrees); }
        }

        public double PlainEndFaceRadius
        {
            get { return Radius - PointChamfer * GetTangent(PointChamferAngleDegrees); }
        }

        public double LeadStartX
        {
            get { return Length - PointChamfer; }
        }

        /// <summary>
        /// The tap drill size is the thread diameter minus the pitch. For example, thread 6 with
        /// pitch 1 gives 5. ValidatePositiveDimensions keeps this value above zero.
        /// </summary>
        public double DrillDiameter
        {
            get { return ThreadDiameter - ThreadPitch; }
        }

        public double DrillRadius
        {
            get { return DrillDiameter / 2.0; }
        }

        /// <summary>
        /// The countersink's axial length. For example, a counterbore diameter of 6.4 over a drill
        /// radius of 2.5 gives (3.2 - 2.5) / 1.732 = 0.404.
        /// </summary>
        public double CountersinkLength
        {
            get
            {
                return (CounterboreDiameter / 2.0 - DrillRadius) / GetTangent(CountersinkHalfAngleDegrees);
            }
        }

        public double CountersinkEndDepth
        {
            get { return CounterboreDepth + CountersinkLength; }
        }

        public double ThreadStartDepth
        {
            get { return CounterboreDepth; }
        }

        public double CosmeticThreadLength
        {
            get { return ThreadLength - ThreadStartDepth; }
        }

        /// <summary>
        /// The axial length of the cone tip. For example, a drill radius of 2.5 gives 2.5 / 1.664 =
        /// 1.502, so HoleDepth = DrillDepth + 1.502.
        /// </summary>
        public double DrillPointLength
        {
            get { return DrillRadius / GetTangent(DrillPointHalfAngleDegrees); }
        }

        public double HoleDepth
        {
            get { return DrillDepth + DrillPointLength; }
        }

        /// <summary>
        /// The crown arc's centre on the axis. It is set so the arc has radius EndRadius and passes
        /// through the tip at (Length, 0).
        /// </summary>
        public double CrownCenterX
        {
            get { return Length - EndRadius; }
        }

        /// <summary>
        /// The axial distance from the crown junction to the tip. It is 0 for a flat end, so
        /// CrownJunctionX and CrownJunctionY then fall on the end of the lead at (Length,
        /// PlainEndFaceRadius).
        /// </summary>
        public double CrownLength
        {
            get
            {
                if (!HasCrownedEnd)
                {
                    return 0.0;
                }

                return GetCrownLength();
            }
        }

        public double CrownJunctionX
        {
            get { return Length - CrownLength; }
        }

        /// <summary>
        /// The lead rises from PlainEndFaceRadius at the tip end by the tangent of the lead angle.
        /// Going back CrownLength from the tip gives this radius at the junction.
        /// </summary>
        public double CrownJunctionY
        {
            get { return PlainEndFaceRadius + CrownLength * GetTangent(PointChamferAngleDegrees); }
        }

        public static InternalThreadPinGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[ITPINGEOM-001] Parallel pin parameters are not provided.");
            }

            // A blank unit falls back to "mm" before any length is read.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = new InternalThreadPinGeometry();
            geometry.SetPinDimensions(parameters, unit);
            geometry.SetHoleDimensions(parameters, unit);
            geometry.ThreadCallout = MetricThread.GetCalloutText(parameters, unit, "internal_thread_diameter");
            // Validate runs only after every stored value is set, because its checks read computed
            // properties built from both the pin and hole values.
            geometry.Validate();
            return geometry;
        }

        private void SetPinDimensions(StandardProductParameters parameters, string unit)
        {
            // The numbers 2 to 11 become the error codes ITPINGEOM-002 to ITPINGEOM-011 in the
            // "required" messages.
            Diameter = GetRequiredLength(parameters, "pin_diameter", unit, 2);
            Length = GetRequiredLength(parameters, "pin_length", unit, 3);
            ThreadEndChamfer = GetRequiredLength(parameters, "thread_end_chamfer", unit, 10);
            PointChamfer = GetRequiredLength(parameters, "point_chamfer", unit, 11);
            EndRadius = GetOptionalLength(parameters, "end_radius", unit);
            ThreadEndChamferAngleDegrees = PinChamferAngle.GetDegrees(parameters, ThreadEndChamferAngleKey, DefaultChamferAngleDegrees);
            PointChamferAngleDegrees = PinChamferAngle.GetDegrees(parameters, PointChamferAngleKey, DefaultChamferAngleDegrees);
        }

        private void SetHoleDimensions(StandardProductParameters parameters, string unit)
        {
            ThreadDiameter = GetRequiredLength(parameters, "internal_thread_diameter", unit, 4);
            ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 5);
            ThreadLength = GetRequiredLength(parameters, "internal_thread_length", unit, 6);
            DrillDepth = GetRequiredLength(parameters, "drill_depth", unit, 7);
            CounterboreDiameter = GetRequiredLength(parameters, "counterbore_diameter", unit, 8);
            CounterboreDepth = GetRequiredLength(parameters, "counterbore_depth", unit, 9);
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            string message = "[ITPINGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.";
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, message);
        }

        /// <summary>
        /// Empty or whitespace text gives 0, which means the end is not crowned. Text that is not a
        /// number throws ITPINGEOM-012, and zero or a negative value throws ITPINGEOM-013.
        /// </summary>
        private static double GetOptionalLength(StandardProductParameters parameters, string key, string unit)
        {
            string text = parameters.GetValue(key).Trim();

            if (text.Length == 0)
            {
                return 0.0;
            }

            decimal value;

            // Parsed with the invariant culture and without thousands separators, so "1,5" is
            // rejected instead of being read as 15.
            if (!decimal.TryParse(text, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException("[ITPINGEOM-012] " + key + " must be a number.");
            }

            if (value <= 0)
            {
                throw new ArgumentException("[ITPINGEOM-013] " + key + " must be greater than zero.");
            }

            return ProductLengthUnits.GetLengthInMeters(value, unit);
        }

        private void Validate()
        {
            ValidatePositiveDimensions();
            ValidateStandardOrder();
            ValidatePinEnds();
            ValidateHoleFit();
        }

        private void ValidatePositiveDimensions()
        {
            if (Diameter <= 0.0 || Length <= 0.0 ||
                ThreadDiameter <= 0.0 || ThreadPitch <= 0.0 || ThreadLength <= 0.0 ||
                DrillDepth <= 0.0 || CounterboreDiameter <= 0.0 || CounterboreDepth <= 0.0 ||
                ThreadEndChamfer <= 0.0 || PointChamfer <= 0.0)
            {
                throw new ArgumentException("[ITPINGEOM-014] Parallel pin dimensions must be greater than zero.");
            }

            // Keeps DrillDiameter = ThreadDiameter - ThreadPitch above zero.
            if (ThreadPitch >= ThreadDiameter)
            {
                throw new ArgumentException("[ITPINGEOM-015] Thread pitch leaves no tap drill diameter.");
            }
        }

        private void ValidateStandardOrder()
        {
            // Requires the nesting thread < counterbore < pin diameter, so each hole step fits
            // inside the next.
            if (ThreadDiameter >= CounterboreDiameter || CounterboreDiameter >= Diameter)
            {
                throw new ArgumentException("[ITPINGEOM-016] Internal thread diameter must be less than counterbore diameter, and that less than pin diameter.");
            }

            if (ThreadLength > DrillDepth || DrillDepth >= Length)
            {
                throw new ArgumentException("[ITPINGEOM-017] Internal thread length must not exceed drill depth, and drill depth must be less than pin length.");
            }

            if (CounterboreDepth >= ThreadLength)
            {
                throw new ArgumentException("[ITPINGEOM-018] Counterbore depth must be less than internal thread length.");
            }

            // With each chamfer under half the length, their sum is under Length. This keeps
            // ThreadEndChamfer < LeadStartX, so Cylinder has positive length.
            if (ThreadEndChamfer * 2.0 >= Length || PointChamfer * 2.0 >= Length)
            {
                throw new ArgumentException("[ITPINGEOM-019] Pin end chamfers must be less than half the pin length.");
            }

            if (HasCrownedEnd && EndRadius < Radius)
            {
                throw new ArgumentException("[ITPINGEOM-020] End crown radius must be at least half the pin diameter.");
            }
        }

        private void ValidatePinEnds()
        {
            // A face radius of zero or less would make the lead line reach or cross the axis.
            if (PlainEndFaceRadius <= 0.0)
            {
                throw new ArgumentException("[ITPINGEOM-021] Plain end lead does not fit the pin radius.");
            }

            // The threaded end face must stay outside the counterbore radius, or the chamfer would
            // cut into the hole mouth.
            if (ThreadEndFaceRadius <= CounterboreDiameter / 2.0)
            {
                throw new ArgumentException("[ITPINGEOM-022] Threaded end chamfer reaches the counterbore.");
            }

            // The crown circle must pass above the pin radius at LeadStartX. If it does not, it
            // cannot cross the lead between LeadStartX and Length.
            if (HasCrownedEnd && GetCrownOverhangAtLeadStart() <= 0.0)
            {
                throw new ArgumentException("[ITPINGEOM-023] End crown does not meet the lead of the plain end.");
            }
        }

        private void ValidateHoleFit()
        {
            // The thread must run deeper than the countersink, or no threaded length is left.
            if (ThreadLength <= CountersinkEndDepth)
            {
                throw new ArgumentException("[ITPINGEOM-024] Countersink leaves no length for the internal thread.");
            }

            // The drill tip must stop before the lead starts, so the hole stays inside the
            // cylindrical part.
            if (HoleDepth >= LeadStartX)
            {
                throw new ArgumentException("[ITPINGEOM-025] Drilled hole reaches the plain end of the pin.");
            }
        }

        /// <summary>
        /// Solves for c, the distance from the tip, where the crown circle meets the lead.
        /// Substituting x = Length - c and y = p + c*t into (x - CrownCenterX)^2 + y^2 =
        /// EndRadius^2 gives (1+t^2)c^2 - 2(R - p*t)c + p^2 = 0, and the smaller root is taken. For
        /// example, with Radius 5, PointChamfer 1, 15 degrees and EndRadius 20: p = 4.732, free =
        /// 18.732, coefficient = 1.0718, discriminant = 326.9 and c ≈ 0.608.
        /// </summary>
        private double GetCrownLength()
        {
            double tangent = GetTangent(PointChamferAngleDegrees);
            double lead = PlainEndFaceRadius;
            double free = EndRadius - lead * tangent;
            double coefficient = 1.0 + tangent * tangent;
            double discriminant = free * free - coefficient * lead * lead;
            // A negative discriminant is clamped to 0, so the square root never sees a negative
            // value.
            return (free - Math.Sqrt(Math.Max(0.0, discriminant))) / coefficient;
        }

        /// <summary>
        /// On the crown circle at x = LeadStartX, y^2 = 2*EndRadius*PointChamfer - PointChamfer^2.
        /// The result is that y^2 minus Radius^2. For example, EndRadius 20, chamfer 1 and radius 5
        /// give 14. EndRadius 10 would give -6, which is rejected.
        /// </summary>
        private double GetCrownOverhangAtLeadStart()
        {
            return 2.0 * EndRadius * PointChamfer - PointChamfer * PointChamfer - Radius * Radius;
        }

        private static double GetTangent(double degrees)
        {
            return Math.Tan(degrees * Math.PI / 180.0);
        }
    }
}
