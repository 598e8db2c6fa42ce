using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator;

/// <summary>
/// Two-height back sector plus a lug on the far edge.
/// </summary>
internal sealed class BoreRetainingRingSteppedGeometry : BoreRetainingRingGeometry
{
    /// <summary>
    /// The back sector spans ±30° about the vertical axis.
    /// </summary>
    private const double BackSectorHalfAngleDegrees = 30;

    public override ShaftRetainingRingDesign Design
    {
        get { return ShaftRetainingRingDesign.Stepped; }
    }

    protected override double TopSectionFactor
    {
        get { return 2.0 / 3.0; }
    }

    /// <summary>Back sector circle, radius Df/2 - b.</summary>
    public double BackRadius { get { return OuterRadius - BackWidth; } }

    /// <summary>The back sector half angle in radians.</summary>
    private static double BackSectorHalfAngle
    {
        get { return BackSectorHalfAngleDegrees * Math.PI / 180; }
    }

    /// <summary>Half width of the back sector in x.</summary>
    public double StepX { get { return BackRadius * Math.Sin(BackSectorHalfAngle); } }

    /// <summary>Back sector width in x, measured between the two back corners.</summary>
    public double BackSectorWidth { get { return 2 * StepX; } }

    /// <summary>Height of the back sector plane in y.</summary>
    public double StepBackY { get { return BackRadius * Math.Cos(BackSectorHalfAngle); } }

    /// <summary>Height of the thin rim at the back corners.</summary>
    public double StepRimY { get { return InnerCenterY + Math.Sqrt(InnerRadius * InnerRadius - StepX * StepX); } }

    /// <summary>Inner edge of the lug: a circle of radius R - l at the OD centre.</summary>
    public double LugInnerRadius { get { return OuterRadius - LugRadialWidth; } }

    /// <summary>Lug pocket arc angle, 2*asin(l/Df).</summary>
    public double LugSpanAngle { get { return 2 * Math.Asin(LugRadialWidth / FreeOuterDiameter); } }

    /// <summary>Inner edge angle measured from the horizontal, phi_g + 2*asin(l/Df).</summary>
    public double FarEdgeAngle { get { return HalfGapAngle + LugSpanAngle; } }

    // The four inner points are design-dependent, so they are set by
    // SetDesignShape().
    public double FarCornerX { get; private set; }
    public double FarCornerY { get; private set; }
    public double RootCenterX { get; private set; }
    public double RootCenterY { get; private set; }
    public double EdgeTangentX { get; private set; }
    public double EdgeTangentY { get; private set; }
    public double RimTangentX { get; private set; }
    public double RimTangentY { get; private set; }

    protected override void SetDesignShape()
    {
        // The far edge must stay inside the disc.
        if (FarEdgeAngle >= Math.PI / 2)
            throw new ArgumentException("[BORESTEPPED-001] The lug reaches past the side of the ring.");

        // Rotates the inner-circle centre into the far-edge frame. Here the edge is vertical, so
        // the root fillet centre lies LugRootRadius from it.
        double[] c = Rotate(0, InnerCenterY, -FarEdgeAngle);
        double tipRadius = InnerRadius - LugRootRadius;
        // The horizontal distance from the fillet centre to the inner-circle centre, in the
        // far-edge frame.
        double halfChord = LugRootRadius - c[0];

        if (tipRadius <= Math.Abs(halfChord))
            throw new ArgumentException("[BORESTEPPED-002] The lug root fillet cannot reach the thin rim.");

        // The fillet centre sits tipRadius from the inner centre. This makes it tangent inside the
        // inner circle, and the lower root of the two is chosen.
        double rootY = c[1] - Math.Sqrt(tipRadius * tipRadius - halfChord * halfChord);

        // The root centre must lie below the lug inner corner, or no straight portion of the far
        // edge remains.
        if (rootY >= -LugInnerRadius)
            throw new ArgumentException("[BORESTEPPED-003] The lug root fillet leaves no straight far edge.");

        SetFarEdgePoints(rootY);
        // The rim tangent point lies on the line from the inner centre through the root centre,
        // scaled out to InnerRadius.
        RimTangentX = InnerRadius * RootCenterX / tipRadius;
        RimTangentY = InnerCenterY + InnerRadius * (RootCenterY - InnerCenterY) / tipRadius;
        ValidateLug();
    }

    private void SetFarEdgePoints(double rootY)
    {
        double[] corner = Rotate(0, -LugInnerRadius, FarEdgeAngle);
        double[] root = Rotate(LugRootRadius, rootY, FarEdgeAngle);
        double[] edge = Rotate(0, rootY, FarEdgeAngle);
        FarCornerX = corner[0]; FarCornerY = corner[1];
        RootCenterX = root[0]; RootCenterY = root[1];
        EdgeTangentX = edge[0]; EdgeTangentY = edge[1];
    }

    private void ValidateLug()
    {
        if (StepRimY <= StepBackY)
            throw new ArgumentException("[BORESTEPPED-004] The back sector step has no height.");
        if (!IsInsideInnerCircle(FarCornerX, FarCornerY))
            throw new ArgumentException("[BORESTEPPED-005] The lug does not reach inside the thin rim.");
        if (RimTangentX <= 0 || RimTangentY >= StepRimY)
            throw new ArgumentException("[BORESTEPPED-006] The lug root fillet does not land below the back sector.");
        ValidateHoleInsideLug();
        ValidateRootAndHole(RootCenterX, RootCenterY);
    }

    private void ValidateHoleInsideLug()
    {
        // Distance from the centre must be past the lug inner arc.
        double holeRadius = Math.Sqrt(HoleCenterX * HoleCenterX + HoleCenterY * HoleCenterY);
        if (holeRadius - HoleRadius <= LugInnerRadius)
            throw new ArgumentException("[BORESTEPPED-007] The assembly hole breaks through the lug inner arc.");
        // Rotating back into the far-edge frame makes the edge the line x = 0. The hole must stay
        // that far to its negative-x side.
        double[] lugCoords = Rotate(HoleCenterX, HoleCenterY, -FarEdgeAngle);
        if (-lugCoords[0] <= HoleRadius)
            throw new ArgumentException("[BORESTEPPED-008] The assembly hole breaks through the far edge.");
    }
}
