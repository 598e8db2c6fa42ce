using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Defines the metric dimensions and derived features of an ISO 3266 or DIN 580 lifting eye bolt.
    /// </summary>
    internal sealed class LiftingEyeBoltGeometry
    {
        #region Fields

        /// <summary>
        /// Minimum height added above the collar contact height before rounding up to whole millimetres.
        /// </summary>
        private const double CollarLiftMillimeters = 0.5;

        /// <summary>
        /// Reduction of the reduced-diameter neck relative to the metric thread root diameter.
        /// </summary>
        private const double NeckDiameterReductionMillimeters = 0.3;

        private Din580LiftingEyeBoltDimensions dinDimensions;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether DIN 580 dimensions are driving the profile.
        /// </summary>
        public bool IsDin580
        {
            // DIN dimensions are only created for DIN 580; the ISO path leaves this field null.
            get { return dinDimensions != null; }
        }

        /// <summary>
        /// Gets a value indicating whether the DIN 580 eye reaches below the base of the profile and needs trimming.
        /// </summary>
        public bool RequiresSeatTrim
        {
            // Trimming is needed when the eye's outer circle reaches below height zero; the 1e-9
            // tolerance stops rounding noise from triggering it.
            get { return this.IsDin580 && this.EyeOuterRadius - this.EyeCenterHeight > 1e-9; }
        }

        /// <summary>
        /// Gets the nominal thread diameter.
        /// </summary>
        public double ThreadDiameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the thread pitch.
        /// </summary>
        public double ThreadPitch
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the inner diameter of the circular eye.
        /// </summary>
        public double EyeInnerDiameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the diameter of the circular eye cross-section.
        /// </summary>
        public double EyeSectionDiameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the diameter of the collar.
        /// </summary>
        public double CollarDiameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the length of the shank.
        /// </summary>
        public double ShankLength
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the undercut radius below the collar.
        /// </summary>
        public double UnderCollarRadius
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the distance to the start of the thread.
        /// </summary>
        public double ThreadStartDistance
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the thread callout text.
        /// </summary>
        public string ThreadCallout
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the nominal shank radius.
        /// </summary>
        public double ShankRadius
        {
            get { return this.ThreadDiameter / 2.0; }
        }

        /// <summary>
        /// Gets the collar radius.
        /// </summary>
        public double CollarRadius
        {
            get { return this.CollarDiameter / 2.0; }
        }

        /// <summary>
        /// Gets the metric thread root diameter.
        /// </summary>
        public double MinorDiameter
        {
            get { return MetricThread.GetRootDiameter(this.ThreadDiameter, this.ThreadPitch); }
        }

        /// <summary>
        /// Gets the radius of the reduced neck.
        /// </summary>
        public double NeckRadius
        {
            get
            {
                // ISO neck is the root diameter reduced by 0.3 mm; e.g. a 10.0 mm root diameter
                // gives a neck radius of 4.85 mm.
                return this.IsDin580
                    ? this.dinDimensions.NeckDiameter / 2.0
                    : (this.MinorDiameter - ProductLengthUnits.GetMetersFromMillimeters(NeckDiameterReductionMillimeters)) / 2.0;
            }
        }

        /// <summary>
        /// Gets the mean radius of the circular eye.
        /// </summary>
        public double EyeMeanRadius
        {
            get { return (this.EyeInnerDiameter + this.EyeSectionDiameter) / 2.0; }
        }

        /// <summary>
        /// Gets the radius of the circular eye section.
        /// </summary>
        public double EyeSectionRadius
        {
            get { return this.EyeSectionDiameter / 2.0; }
        }

        /// <summary>
        /// Gets the outer radius of the circular eye.
        /// </summary>
        public double EyeOuterRadius
        {
            get { return this.EyeInnerDiameter / 2.0 + this.EyeSectionDiameter; }
        }

        /// <summary>
        /// Gets the height of the eye centre.
        /// </summary>
        public double EyeCenterHeight
        {
            // DIN measures down from the overall height, while ISO puts the eye's lowest point at
            // zero.
            get { return this.IsDin580 ? this.dinDimensions.Height - this.EyeOuterRadius : this.EyeOuterRadius; }
        }

        /// <summary>
        /// Gets the height of the bottom of the circular eye bore.
        /// </summary>
        public double EyeBoreBottomHeight
        {
            get { return this.EyeCenterHeight - this.EyeInnerDiameter / 2.0; }
        }

        /// <summary>
        /// Gets the height at which the collar radius meets the outer circle of the eye.
        /// </summary>
        public double CollarContactHeight
        {
            // The collar edge lies on the eye's outer circle; CollarRadius must be smaller than
            // EyeOuterRadius (checked in ValidateEyeDimensions) for the root to be real.
            get { return this.EyeCenterHeight - Math.Sqrt(this.EyeOuterRadius * this.EyeOuterRadius - this.CollarRadius * this.CollarRadius); }
        }

        /// <summary>
        /// Gets the profile height of the collar.
        /// </summary>
        public double CollarHeight
        {
            get
            {
                // ISO collar rises at least 0.5 mm above the contact and is rounded up to a whole
                // millimetre; e.g. a contact height of 3.2 mm gives 4 mm.
                return this.IsDin580
                    ? this.dinDimensions.CollarHeight
                    : ProductLengthUnits.GetMetersFromMillimeters(
                        Math.Ceiling(ProductLengthUnits.GetMillimetersFromMeters(this.CollarContactHeight) + CollarLiftMillimeters));
            }
        }

        /// <summary>
        /// Gets the radial size of the conical point.
        /// </summary>
        public double PointChamfer
        {
            get { return (this.ThreadDiameter - this.MinorDiameter) / 2.0; }
        }

        /// <summary>
        /// Gets the cosmetic thread length.
        /// </summary>
        public double CosmeticThreadLength
        {
            get { return this.ShankLength - this.ThreadStartDistance; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates and validates an eye bolt geometry from the product parameters.
        /// </summary>
        public static LiftingEyeBoltGeometry Create(StandardProductParameters parameters, string standardNumber = "ISO 3266")
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters), "[EYEBOLTGEOM-001] Lifting eye bolt parameters are not provided.");
            }

            // A blank unit defaults to millimetres for every length.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            Din580LiftingEyeBoltDimensions dinDimensions = Din580LiftingEyeBoltDimensions.CreateForStandard(parameters, unit, standardNumber);
            var geometry = new LiftingEyeBoltGeometry
            {
                dinDimensions = dinDimensions,
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 3),
                EyeInnerDiameter = GetRequiredLength(parameters, "eye_inner_diameter", unit, 4),
                EyeSectionDiameter = GetRequiredLength(parameters, "eye_section_diameter", unit, 5),
                CollarDiameter = GetRequiredLength(parameters, "collar_diameter", unit, 6),
                ShankLength = GetRequiredLength(parameters, "shank_length", unit, 7),
                UnderCollarRadius = dinDimensions == null
                    ? GetRequiredLength(parameters, "under_head_radius", unit, 8)
                    : GetDinUndercutRadius(parameters, unit),
                ThreadStartDistance = GetRequiredLength(parameters, "thread_start_distance", unit, 9),
                ThreadCallout = MetricThread.GetCalloutText(parameters, unit)
            };
            geometry.Validate();
            return geometry;
        }

        /// <summary>
        /// Derives the DIN 580 undercut radius from the thread pitch and the thread start distance.
        /// </summary>
        /// <param name="parameters">Product parameters containing the metric thread dimensions.</param>
        /// <param name="unit">Unit of the supplied lengths.</param>
        /// <returns>The smaller of half the thread pitch and a quarter of the thread start distance, in metres.</returns>
        private static double GetDinUndercutRadius(StandardProductParameters parameters, string unit)
        {
            return Math.Min(
                GetRequiredLength(parameters, "thread_pitch", unit, 3) / 2.0,
                GetRequiredLength(parameters, "thread_start_distance", unit, 9) / 4.0);
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                "[EYEBOLTGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        private void Validate()
        {
            // The order matters: later checks use MinorDiameter, NeckRadius and square roots that
            // are only meaningful once the earlier checks pass.
            ValidatePositiveDimensions();
            ValidateThreadRootDiameter();
            ValidateShankDimensions();
            ValidateEyeDimensions();
            if (this.IsDin580)
            {
                this.dinDimensions.Validate(this);
            }
        }

        private void ValidatePositiveDimensions()
        {
            if (this.ThreadDiameter <= 0.0 || this.ThreadPitch <= 0.0 || this.EyeInnerDiameter <= 0.0 || this.EyeSectionDiameter <= 0.0 ||
                this.CollarDiameter <= 0.0 || this.ShankLength <= 0.0 || this.UnderCollarRadius <= 0.0 || this.ThreadStartDistance <= 0.0)
            {
                throw new ArgumentException("[EYEBOLTGEOM-010] Lifting eye bolt dimensions must be greater than zero.");
            }
        }

        private void ValidateThreadRootDiameter()
        {
            if (this.MinorDiameter <= 0.0)
            {
                throw new ArgumentException("[EYEBOLTGEOM-011] Thread diameter and pitch produce an invalid root diameter.");
            }
        }

        private void ValidateShankDimensions()
        {
            if (this.NeckRadius <= 0.0)
            {
                throw new ArgumentException("[EYEBOLTGEOM-017] Thread root diameter leaves no reduced neck.");
            }

            if (this.ThreadStartDistance >= this.ShankLength)
            {
                throw new ArgumentException("[EYEBOLTGEOM-012] Thread start distance leaves no threaded shank.");
            }

            if (this.UnderCollarRadius >= this.ThreadStartDistance)
            {
                throw new ArgumentException("[EYEBOLTGEOM-013] Undercut radius does not fit before the thread start.");
            }

            if (this.NeckRadius + this.UnderCollarRadius >= this.CollarRadius)
            {
                throw new ArgumentException("[EYEBOLTGEOM-014] Undercut radius does not fit the collar bearing face.");
            }
        }

        private void ValidateEyeDimensions()
        {
            if (this.CollarRadius >= this.EyeOuterRadius)
            {
                throw new ArgumentException("[EYEBOLTGEOM-015] Collar diameter is not smaller than the eye outer diameter.");
            }

            // CollarHeight evaluates the contact-height square root, which is guarded by the
            // collar-radius check just above.
            if (this.CollarHeight >= this.EyeBoreBottomHeight)
            {
                throw new ArgumentException("[EYEBOLTGEOM-016] Collar height reaches the bore of the eye.");
            }
        }

        #endregion
    }

    /// <summary>
    /// Stores the DIN 580 overall/collar/neck dimensions that drive the eye bolt profile.
    /// </summary>
    internal sealed class Din580LiftingEyeBoltDimensions
    {
        public double Height { get; private set; }
        public double EyeOuterDiameter { get; private set; }
        public double CollarHeight { get; private set; }
        public double NeckDiameter { get; private set; }

        public static Din580LiftingEyeBoltDimensions CreateForStandard(StandardProductParameters parameters, string unit, string standardNumber)
        {
            // Spaces and case are ignored, so "iso 3266" and "DIN580" both match; a null standard
            // is rejected.
            string standard = (standardNumber ?? "").Replace(" ", "").ToUpperInvariant();
            if (standard == "ISO3266")
            {
                return null;
            }

            if (standard != "DIN580")
            {
                throw new ArgumentException("[DIN580GEOM-001] Supported eye bolt standards are ISO 3266 and DIN 580.");
            }

            return new Din580LiftingEyeBoltDimensions
            {
                Height = GetRequiredLength(parameters, "height", unit, 2),
                EyeOuterDiameter = GetRequiredLength(parameters, "eye_outer_diameter", unit, 3),
                CollarHeight = GetRequiredLength(parameters, "collar_height", unit, 4),
                NeckDiameter = GetRequiredLength(parameters, "neck_diameter", unit, 5),
            };
        }

        public void Validate(LiftingEyeBoltGeometry geometry)
        {
            // The given outer diameter must equal the inner diameter plus twice the section
            // diameter within 1e-9 m.
            if (Math.Abs(this.EyeOuterDiameter - 2.0 * geometry.EyeOuterRadius) > 1e-9)
            {
                throw new ArgumentException("[DIN580GEOM-006] DIN 580 eye dimensions must satisfy d3 = d4 + 2k.");
            }
            if (this.NeckDiameter >= geometry.MinorDiameter)
            {
                throw new ArgumentException("[DIN580GEOM-007] DIN 580 neck diameter must be smaller than the thread root.");
            }
            // The collar must reach above the point where it meets the eye's outer circle, or the
            // ring would not join it.
            if (this.CollarHeight <= geometry.CollarContactHeight)
            {
                throw new ArgumentException("[DIN580GEOM-008] DIN 580 eye height leaves the ring disconnected from the collar.");
            }
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            string message = "[DIN580GEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] A positive DIN 580 " + key + " is required.";
            double length = ProductLengthUnits.GetRequiredLength(parameters, key, unit, message);
            if (length <= 0.0)
            {
                throw new ArgumentException(message);
            }
            return length;
        }
    }
}
