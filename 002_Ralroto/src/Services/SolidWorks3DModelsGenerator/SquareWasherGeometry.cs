/*
 * Holds and checks the sizes of a square or rectangular washer whose thickness may taper linearly
 * across its width, and supplies the profile for cutting that taper. Instances come only from the
 * two Create methods. The text-parameter overload reads lengths through
 * ProductLengthUnits.GetRequiredLength and forwards them to the numeric one. Both end in Validate,
 * and setters are private, so a returned object keeps positive sizes, a hole smaller than both
 * sides and material at the thin edge.
 */
using System;
using System.Globalization;

using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
  internal sealed class SquareWasherGeometry
  {
    private const double PercentPerUnit = 100.0;
    private const double SideTolerance = 1e-12;

    public double InnerDiameter { get; private set; }

    public double SideLength { get; private set; }

    public double SideWidth { get; private set; }

    public double Thickness { get; private set; }

    /// <summary>
    /// A fraction, not a percent: 5 % becomes 0.05, the thickness change per unit of offset across
    /// the width.
    /// </summary>
    public double TaperRatio { get; private set; }

    public bool IsSquare
    {
      get { return Math.Abs(this.SideWidth - this.SideLength) < SideTolerance; }
    }

    public bool IsTapered
    {
      get { return this.TaperRatio > 0.0; }
    }

    /// <summary>
    /// Thickness at offset -SideWidth/2. For example, with thickness 4, width 20 and 10 % taper,
    /// the thin edge is 3 and the thick edge 5, with the nominal Thickness on the centre line.
    /// </summary>
    public double ThinEdgeThickness
    {
      get { return this.Thickness - this.TaperRatio * this.SideWidth / 2.0; }
    }

    public double ThickEdgeThickness
    {
      get { return this.Thickness + this.TaperRatio * this.SideWidth / 2.0; }
    }

    public static SquareWasherGeometry Create(
      double innerDiameter,
      double sideLength,
      double? sideWidth,
      double thickness,
      double taperPercent)
    {
      // Taper is checked before construction because TaperRatio comes from it; a null side width
      // makes the washer square.
      ValidateTaperPercent(taperPercent);
      SquareWasherGeometry geometry = new SquareWasherGeometry
      {
        InnerDiameter = innerDiameter,
        SideLength = sideLength,
        SideWidth = sideWidth ?? sideLength,
        Thickness = thickness,
        TaperRatio = taperPercent / PercentPerUnit
      };
      geometry.Validate();
      return geometry;
    }

    public static SquareWasherGeometry Create(StandardProductParameters parameters)
    {
      if (parameters == null)
      {
        throw new ArgumentNullException(
          "parameters",
          "[SQWASHGEOM-001] Square washer parameters are not provided.");
      }

      string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
      return Create(
        ProductLengthUnits.GetRequiredLength(
          parameters,
          "inner_diameter",
          unit,
          "[SQWASHGEOM-002] Inner diameter is required."),
        ProductLengthUnits.GetRequiredLength(
          parameters,
          "side_length",
          unit,
          "[SQWASHGEOM-003] Side length is required."),
        GetOptionalSideWidth(parameters, unit),
        ProductLengthUnits.GetRequiredLength(
          parameters,
          "thickness",
          unit,
          "[SQWASHGEOM-004] Thickness is required."),
        GetTaperPercent(parameters));
    }

    private static double? GetOptionalSideWidth(StandardProductParameters parameters, string unit)
    {
      // A blank side_width yields null, and therefore a square washer; a non-blank value must
      // parse as a length.
      return string.IsNullOrWhiteSpace(parameters.GetValue("side_width"))
        ? null
        : (double?)ProductLengthUnits.GetRequiredLength(
            parameters,
            "side_width",
            unit,
            "[SQWASHGEOM-005] Side width must be a number.");
    }

    private static double GetTaperPercent(StandardProductParameters parameters)
    {
      // The percent sign and surrounding spaces are stripped, and an empty value means a flat
      // washer.
      string value = parameters.GetValue("taper_percent").Replace("%", "").Trim();
      if (value.Length == 0)
      {
        return 0.0;
      }

      decimal taperPercent;
      // Parsed with invariant culture and thousands separators disallowed, so an entry like 1,5 is
      // rejected.
      if (!decimal.TryParse(
            value,
            NumberStyles.Any & ~NumberStyles.AllowThousands,
            CultureInfo.InvariantCulture,
            out taperPercent))
      {
        throw new ArgumentException("[SQWASHGEOM-006] Taper percent must be a number.");
      }

      return (double)taperPercent;
    }

    public double[][] GetTaperCutProfile()
    {
      if (!this.IsTapered)
      {
        throw new InvalidOperationException(
          "[SQWASHGEOM-011] A flat washer has no taper to cut.");
      }

      // The profile extends past each side by a setback of at most a quarter of the width and at
      // most thin-edge thickness / (2 x ratio). This keeps its low end at least half the thin-edge
      // thickness above zero. For example, width 20, thickness 4 and 10 % give setback 5, centerY
      // 15 and corners (-15, 2.5), (15, 5.5), (15, 9.5), (-15, 9.5).
      double tangentSetback = Math.Min(this.SideWidth / 4.0, this.ThinEdgeThickness / (2.0 * this.TaperRatio));
      double centerY = this.SideWidth / 2.0 + tangentSetback;
      double topZ = this.GetTaperHeight(centerY) + this.Thickness;
      return new[]
      {
        new[] { -centerY, this.GetTaperHeight(-centerY) },
        new[] { centerY, this.GetTaperHeight(centerY) },
        new[] { centerY, topZ },
        new[] { -centerY, topZ }
      };
    }

    public double GetTaperHeight(double offsetAcrossWidth)
    {
      return this.Thickness + this.TaperRatio * offsetAcrossWidth;
    }

    private static void ValidateTaperPercent(double taperPercent)
    {
      // 100 % or more is rejected here; lower values can still fail the thin-edge check in
      // Validate.
      if (taperPercent < 0.0 || taperPercent >= PercentPerUnit)
      {
        throw new ArgumentException(
          "[SQWASHGEOM-007] Taper percent must be from 0 to less than 100.");
      }
    }

    private void Validate()
    {
      if (this.InnerDiameter <= 0.0 || this.SideLength <= 0.0 ||
        this.SideWidth <= 0.0 || this.Thickness <= 0.0)
      {
        throw new ArgumentException(
          "[SQWASHGEOM-008] Square washer dimensions must be greater than zero.");
      }

      if (this.InnerDiameter >= this.SideLength || this.InnerDiameter >= this.SideWidth)
      {
        throw new ArgumentException(
          "[SQWASHGEOM-009] Inner diameter must be smaller than both sides.");
      }

      // For example, width 20 and thickness 1 fail at 10 % taper, because the thin edge would be
      // 0.
      if (this.ThinEdgeThickness <= 0.0)
      {
        throw new ArgumentException(
          "[SQWASHGEOM-010] The taper leaves no material at the thin edge.");
      }
    }
  }
}
