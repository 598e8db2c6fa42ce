/*
 * Turns one catalogue row into the checked plane geometry of a bore retaining ring. The outer
 * circle has radius Df/2 and is centred on the origin. The gap is cut symmetrically about the
 * negative y axis. An inner circle set off from the centre makes the section thicker away from the
 * gap. Create builds the subclass for the design, then reads, validates and finishes it in that
 * fixed order. Every derived property is recomputed from the six stored dimensions on each read,
 * and the subclasses place and check their lug with GetLugPoint, Rotate and the protected
 * validation helpers.
 */
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator;

internal abstract class BoreRetainingRingGeometry : IRetainingRingGeometry
{
    /// <summary>
    /// Fraction of the back width b left as the section at the gap. Together with TopSectionFactor
    /// it fixes the inner circle: its lowest point lies at y = -R + b/3 and its highest at y = R -
    /// TopSectionFactor*b.
    /// </summary>
    protected const double GapSectionFactor = 1d / 3;

    /// <summary>
    /// The root fillet is r = l/2.
    /// </summary>
    private const double LugRootRadiusFactor = 0.5;

    /// <summary>
    /// Scales the housing bore down to the diameter assumed for the fitted ring; both GapWidth and
    /// ValidateGap depend on it.
    /// </summary>
    private const double AssemblyCompressionFactor = 0.99;

    /// <summary>
    /// Which design this geometry implements. The generator dispatches on
    /// the concrete type rather than on this.
    /// </summary>
    public abstract ShaftRetainingRingDesign Design
    {
        get;
    }

    protected abstract double TopSectionFactor { get; }

    /// <summary>
    /// Derives the design-dependent indicators from the already validated
    /// shared dimensions.
    /// </summary>
    protected abstract void SetDesignShape();

    public double HousingBoreDiameter { get; private set; }
    public double FreeOuterDiameter { get; private set; }

    public double BackWidth { get; private set; }

    public double LugRadialWidth { get; private set; }
    public double LugHoleDiameter { get; private set; }
    public double Thickness { get; private set; }

    public double OuterRadius { get { return FreeOuterDiameter / 2; } }

    /// <summary>
    /// Example with the stepped factor 2/3 and b = 3: InnerRadius = R - 1.5 and InnerCenterOffset =
    /// 0.5, which leaves a section of 2 at the top and 1 at the gap.
    /// </summary>
    public double InnerRadius { get { return OuterRadius - (TopSectionFactor + GapSectionFactor) / 2 * BackWidth; } }

    public double InnerCenterOffset { get { return (TopSectionFactor - GapSectionFactor) / 2 * BackWidth; } }

    public double InnerCenterY { get { return -InnerCenterOffset; } }

    /// <summary>
    /// Gap width g = pi * (Df - 0.99 * Db).
    /// </summary>
    public double GapWidth { get { return Math.PI * (FreeOuterDiameter - AssemblyCompressionFactor * HousingBoreDiameter); } }

    /// <summary>
    /// Angle between the negative y axis and each gap edge, since sin phi = (g/2)/R. For example,
    /// Db = 40 and Df = 42 give g = pi*2.4, about 7.54, and phi = asin(0.1795), about 0.180 rad.
    /// ValidateGap keeps g/Df below 1, so Asin stays defined.
    /// </summary>
    public double HalfGapAngle { get { return Math.Asin(GapWidth / FreeOuterDiameter); } }

    public double OuterCornerX { get { return GapWidth / 2; } }

    /// <summary>
    /// Lower end of the right gap edge on the outer circle; it equals GetLugPoint(0, -R).
    /// </summary>
    public double OuterCornerY { get { return -Math.Sqrt(OuterRadius * OuterRadius - OuterCornerX * OuterCornerX); } }

    /// <summary>
    /// Point on the gap edge at radius R - l, where the lug's inner end meets that edge.
    /// </summary>
    public double InnerCornerX { get { return GetLugPoint(0, -(OuterRadius - LugRadialWidth))[0]; } }
    public double InnerCornerY { get { return GetLugPoint(0, -(OuterRadius - LugRadialWidth))[1]; } }

    /// <summary>r = l/2.</summary>
    public double LugRootRadius { get { return LugRootRadiusFactor * LugRadialWidth; } }

    public bool IsNotchedLug { get { return false; } }
    public double HoleRadius { get { return LugHoleDiameter / 2; } }
    public double HoleCenterX { get { return GetHoleCenter()[0]; } }
    public double HoleCenterY { get { return GetHoleCenter()[1]; } }

    private double[] GetHoleCenter()
    {
        // In the rotated lug frame the hole centre lies l/2 from the gap edge, into the ring
        // material, and R - l/2 out along it, which is halfway through the lug radially.
        return GetLugPoint(LugRadialWidth / 2, -(OuterRadius - LugRadialWidth / 2));
    }

    /// <summary>
    /// xy frame coordinates from along-the-far-edge and radial distances:
    /// $x = a\cos\phi_g - r\sin\phi_g$,
    /// $y = a\sin\phi_g + r\cos\phi_g$.
    /// </summary>
    protected double[] GetLugPoint(double along, double radial)
    {
        return Rotate(along, radial, HalfGapAngle);
    }

    /// <summary>
    /// Counter-clockwise rotation of (x, y) about the origin by angle radians; passing a negative
    /// angle maps points back into an edge frame.
    /// </summary>
    protected static double[] Rotate(double x, double y, double angle)
    {
        double c = Math.Cos(angle);
        double s = Math.Sin(angle);
        return new double[]{x * c - y * s, x * s + y * c};
    }

    public static BoreRetainingRingGeometry Create(StandardProductParameters parameters, ShaftRetainingRingDesign design)
    {
        if (parameters == null)
            throw new ArgumentNullException("parameters", "[BOREGEOM-001] Bore retaining ring parameters are not provided.");

        BoreRetainingRingGeometry geometry;
        // Stepped selects the stepped subclass, and every other design value falls back to the
        // tapered one.
        switch (design)
        {
            case ShaftRetainingRingDesign.Stepped:
                geometry = new BoreRetainingRingSteppedGeometry();
                break;
            default:
                geometry = new BoreRetainingRingTaperedGeometry();
                break;
        }

        // The order matters: the checks read the stored dimensions, and SetDesignShape assumes
        // they have already passed.
        geometry.ReadCatalogueRow(parameters);
        geometry.ValidateCatalogueRow();
        geometry.SetDesignShape();
        return geometry;
    }

    private void ReadCatalogueRow(StandardProductParameters parameters)
    {
        // A blank unit is taken as millimetres, and the same unit applies to all six lengths.
        string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
        HousingBoreDiameter = GetRequiredLength(parameters, "housing_bore_diameter", unit, 2);
        FreeOuterDiameter = GetRequiredLength(parameters, "free_outer_diameter", unit, 3);
        BackWidth = GetRequiredLength(parameters, "radial_width", unit, 4);
        LugRadialWidth = GetRequiredLength(parameters, "lug_width", unit, 5);
        LugHoleDiameter = GetRequiredLength(parameters, "lug_hole_diameter", unit, 6);
        Thickness = GetRequiredLength(parameters, "thickness", unit, 7);
    }

    private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
    {
        // The number is padded to three digits, so 2 gives the prefix [BOREGEOM-002].
        return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
            "[BOREGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
    }

    private void ValidateCatalogueRow()
    {
        if (HousingBoreDiameter <= 0 || FreeOuterDiameter <= 0 || BackWidth <= 0
            || LugRadialWidth <= 0 || LugHoleDiameter <= 0 || Thickness <= 0)
            throw new ArgumentException("[BOREGEOM-010] Bore retaining ring dimensions must be greater than zero.");
        if (LugHoleDiameter >= LugRadialWidth)
            throw new ArgumentException("[BOREGEOM-011] Lug hole diameter is not smaller than the lug radial width.");

        ValidateGap();

        if (LugRadialWidth >= InnerRadius)
            throw new ArgumentException("[BOREGEOM-014] The lug is wider than the ring allows.");
    }

    private void ValidateGap()
    {
        // Df must exceed 0.99*Db for the gap width to be positive; for example, Db = 40 needs Df >
        // 39.6.
        if (FreeOuterDiameter <= AssemblyCompressionFactor * HousingBoreDiameter)
            throw new ArgumentException("[BOREGEOM-012] The free outer diameter is not larger than the compressed ring.");
        // Keeping g below Df holds the Asin argument in HalfGapAngle under 1.
        if (GapWidth >= FreeOuterDiameter)
            throw new ArgumentException("[BOREGEOM-013] The gap is not narrower than the free outer diameter.");
    }

    /// <summary>
    /// Three strict clearances: the fillet circle must lie inside the outer circle, material must
    /// remain between the hole and the outer edge, and the hole must not touch the fillet arc.
    /// </summary>
    protected void ValidateRootAndHole(double rootCenterX, double rootCenterY)
    {
        if (Math.Sqrt(rootCenterX * rootCenterX + rootCenterY * rootCenterY) + LugRootRadius >= OuterRadius)
            throw new ArgumentException("[BOREGEOM-015] The lug root fillet leaves no material at the outer edge.");
        double holeCenterRadius = Math.Sqrt(HoleCenterX * HoleCenterX + HoleCenterY * HoleCenterY);
        if (OuterRadius - holeCenterRadius <= HoleRadius)
            throw new ArgumentException("[BOREGEOM-016] The assembly hole breaks through the outer edge.");

        double deltaX = HoleCenterX - rootCenterX;
        double deltaY = HoleCenterY - rootCenterY;
        double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        // The hole reaches the fillet circle, from inside or from outside, whenever the gap
        // between the centre distance and the fillet radius is no more than the hole radius.
        if (Math.Abs(distance - LugRootRadius) <= HoleRadius)
            throw new ArgumentException("[BOREGEOM-017] The assembly hole breaks through the lug side.");
    }

    protected bool IsInsideInnerCircle(double x, double y)
    {
        double dy = y - InnerCenterY;
        // Strict comparison, so a point lying exactly on the inner circle counts as outside it.
        return Math.Sqrt(x * x + dy * dy) < InnerRadius;
    }
}
