using System;
using System.Globalization;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Derives the 2D profile coordinates of a shaft retaining ring from one
    /// catalogue row.
    /// </summary>
    internal abstract class ShaftRetainingRingGeometry
        : IRetainingRingGeometry
    {
        /// <summary>
        /// The gap section is a third of the back width; TopSectionFactor is set by each design.
        /// </summary>
        protected const double GapSectionFactor = 1.0 / 3.0;

        private const double LugRootRadiusFactor = 0.5;

        /// <summary>
        /// In model units (metres): shafts up to 9 mm get notched lugs.
        /// </summary>
        private const double NotchedLugShaftDiameterLimit = 0.009;

        /// <summary>
        /// Tapered and stepped rings use different radial sections.
        /// </summary>
        public abstract ShaftRetainingRingDesign Design { get; }

        protected abstract double TopSectionFactor { get; }

        protected abstract void SetDesignShape();

        /// <summary>
        /// Nominal shaft diameter in model units.
        /// </summary>
        public double ShaftDiameter { get; private set; }

        /// <summary>
        /// Free (uncompressed) inner diameter in model units.
        /// </summary>
        public double FreeInnerDiameter { get; private set; }

        /// <summary>
        /// Radial wall thickness (back width) in model units.
        /// </summary>
        public double BackWidth { get; private set; }

        /// <summary>
        /// Lug radial width in model units.
        /// </summary>
        public double LugRadialWidth { get; private set; }

        /// <summary>
        /// Diameter of the lug tool hole in model units.
        /// </summary>
        public double LugHoleDiameter { get; private set; }

        /// <summary>
        /// Axial thickness of the ring in model units.
        /// </summary>
        public double Thickness { get; private set; }

        /// <summary>
        /// Radius of the inner boundary (half the free inner diameter).
        /// </summary>
        public double InnerRadius
        {
            get { return FreeInnerDiameter / 2.0; }
        }

        /// <summary>
        /// Radius of the outer boundary.
        /// </summary>
        public double OuterRadius
        {
            // Example: factors 1.0 and 1/3, back width 1.5 give OuterRadius = InnerRadius +
            // (4/3)/2 × 1.5 = InnerRadius + 1.0.
            get { return InnerRadius + ((TopSectionFactor + GapSectionFactor) / 2.0 * BackWidth); }
        }

        public double OuterCenterOffset
        {
            // The outer circle centre is shifted so the section is the top factor at one end and
            // the gap factor at the other.
            get { return ((TopSectionFactor - GapSectionFactor) / 2.0 * BackWidth); }
        }

        /// <summary>
        /// Free gap width, equal to the lug hole diameter.
        /// </summary>
        public double GapWidth
        {
            get { return LugHoleDiameter; }
        }

        /// <summary>
        /// Half of the free gap width, measured along X from the Y axis.
        /// </summary>
        public double HalfGap
        {
            get { return GapWidth / 2.0; }
        }

        /// <summary>
        /// Lug radial width.
        /// </summary>
        public double LugWidth
        {
            get { return LugRadialWidth; }
        }

        /// <summary>
        /// Radius of the lug root, half the lug radial width.
        /// </summary>
        public double LugRootRadius
        {
            get { return LugRootRadiusFactor * LugRadialWidth; }
        }

        /// <summary>
        /// Height (distance along Y) of the inner corners at HalfGap, where the
        /// inner boundary circle meets the gap.
        /// </summary>
        public double InnerCornerHeight
        {
            get
            {
                // ValidateCatalogueRow requires GapWidth < FreeInnerDiameter, which keeps this
                // square root real.
                return Math.Sqrt((InnerRadius * InnerRadius) - (HalfGap * HalfGap));
            }
        }

        /// <summary>
        /// Far X of the lug outer faces.
        /// </summary>
        public double LugFarX
        {
            get { return HalfGap + LugWidth; }
        }

        /// <summary>
        /// True for the smaller shaft diameters.
        /// </summary>
        public bool IsNotchedLug
        {
            get { return ShaftDiameter <= NotchedLugShaftDiameterLimit; }
        }

        public double HoleRadius
        {
            get { return LugHoleDiameter / 2.0; }
        }

        public double HoleCenterX
        {
            // On notched lugs the hole is centred on the gap edge; otherwise it is at mid-lug.
            get { return IsNotchedLug ? HalfGap : (HalfGap + (LugWidth / 2.0)); }
        }

        public double HoleCenterY
        {
            get { return -(InnerCornerHeight + (LugRadialWidth / 2.0)); }
        }

        /// <summary>
        /// Selects the concrete design calculator for one product dataset.
        /// </summary>
        public static ShaftRetainingRingGeometry Create(
            ralroto.Models.StandardProducts.StandardProductParameters parameters,
            ShaftRetainingRingDesign design)
        {
            if (parameters == null)
                throw new ArgumentNullException(
                    "parameters",
                    "[RINGGEOM-001] Shaft retaining ring parameters are not provided.");

            ShaftRetainingRingGeometry geometry =
                design == ShaftRetainingRingDesign.Stepped
                    ? (ShaftRetainingRingGeometry)new ShaftRetainingRingSteppedGeometry()
                    : new ShaftRetainingRingTaperedGeometry();
            // Order matters: values are read, then checked, then the design shape is set, which
            // may rely on valid values.
            geometry.ReadCatalogueRow(parameters);
            geometry.ValidateCatalogueRow();
            geometry.SetDesignShape();
            return geometry;
        }

        /// <summary>
        /// Reads all nominal mechanical values of one catalogue row.
        /// </summary>
        private void ReadCatalogueRow(
            ralroto.Models.StandardProducts.StandardProductParameters parameters)
        {
            // A blank unit means millimetres; values are converted to model units.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            ShaftDiameter = GetRequiredLength(parameters, "shaft_diameter", unit, 2);
            FreeInnerDiameter = GetRequiredLength(parameters, "free_inner_diameter", unit, 3);
            BackWidth = GetRequiredLength(parameters, "radial_width", unit, 4);
            LugRadialWidth = GetRequiredLength(parameters, "lug_width", unit, 5);
            LugHoleDiameter = GetRequiredLength(parameters, "lug_hole_diameter", unit, 6);
            Thickness = GetRequiredLength(parameters, "thickness", unit, 7);
        }

        private static double GetRequiredLength(
            ralroto.Models.StandardProducts.StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                "[RINGGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) +
                    "] " + key + " is required.");
        }

        private void ValidateCatalogueRow()
        {
            if (ShaftDiameter <= 0.0 || FreeInnerDiameter <= 0.0 || BackWidth <= 0.0 ||
                LugRadialWidth <= 0.0 || LugHoleDiameter <= 0.0 || Thickness <= 0.0)
                throw new ArgumentException(
                    "[RINGGEOM-010] Shaft retaining ring dimensions must be greater than zero.");

            if (LugHoleDiameter >= LugRadialWidth)
                throw new ArgumentException(
                    "[RINGGEOM-011] Lug hole diameter is not smaller than the lug radial width.");

            if (GapWidth >= FreeInnerDiameter)
                throw new ArgumentException(
                    "[RINGGEOM-012] The gap is not narrower than the free inner diameter.");
        }

        /// <summary>
        /// Checks that the tool hole stays clear of the lug root arc.
        /// </summary>
        protected bool IsHoleClearOfRoot(double rootCenterX, double rootCenterY)
        {
            double deltaX = HoleCenterX - rootCenterX;
            double deltaY = HoleCenterY - rootCenterY;
            // The hole is clear when its centre lies more than one hole radius from the root arc,
            // whether inside or outside it.
            return Math.Abs(Math.Sqrt(deltaX * deltaX + deltaY * deltaY) - LugRootRadius) >
                   HoleRadius;
        }
    }
}
