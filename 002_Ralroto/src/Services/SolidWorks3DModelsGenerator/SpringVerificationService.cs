/*
 * Checks a spring design against its material and a working deflection. It returns rate, force,
 * shear stress, safety factor, travel, energy, wire length, mass and warnings. Calculate runs a
 * fixed chain: request checks, geometry creation from the options, material property resolution, a
 * compression travel check, then CreateResult and a final finiteness test. Problems found by these
 * checks come back as a result with IsSuccessful false and a coded message instead of being
 * thrown. SpringGeometry lengths are treated as meters, while the request and result use
 * millimeters, so values are converted where they cross.
 */
using System;
using System.Collections.Generic;

using ralroto.Models.Materials;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
  /// <summary>
  /// Input for Calculate; deflection and initial tension must not be negative, and initial tension
  /// only counts for extension springs.
  /// </summary>
  internal sealed class SpringVerificationRequest
  {
    public SpringModelOptions Options { get; set; }

    public SolidWorksMaterial Material { get; set; }

    public decimal WorkingDeflectionMillimeters { get; set; }

    public decimal InitialTensionNewtons { get; set; }
  }

  /// <summary>
  /// Output of Calculate. Nullable members stay null where they do not apply: the safety factor
  /// without yield strength or at zero stress, solid height and remaining travel for
  /// non-compression springs, and mass without density.
  /// </summary>
  internal sealed class SpringVerificationResult
  {
    public SpringVerificationResult()
    {
      // The message and the warning list start empty rather than null.
      this.ErrorMessage = "";
      this.Warnings = new List<string>();
    }

    public bool IsSuccessful { get; set; }

    public string ErrorMessage { get; set; }

    public double ShearModulusPascal { get; set; }

    public bool IsShearModulusDerived { get; set; }

    public double SpringRateNewtonsPerMillimeter { get; set; }

    public double ForceNewtons { get; set; }

    public double SpringIndex { get; set; }

    public double MaximumShearStressMegapascal { get; set; }

    public double? StaticSafetyFactor { get; set; }

    public double? SolidHeightMillimeters { get; set; }

    public double? RemainingTravelMillimeters { get; set; }

    public double StoredEnergyJoule { get; set; }

    public double WireLengthMillimeters { get; set; }

    public double? MassGrams { get; set; }

    public List<string> Warnings { get; set; }

    /// <summary>
    /// A null message is replaced with a generic one, so the failure built here always carries
    /// text.
    /// </summary>
    public static SpringVerificationResult Failure(string errorMessage)
    {
      return new SpringVerificationResult
      {
        IsSuccessful = false,
        ErrorMessage = errorMessage ?? "Spring verification failed."
      };
    }
  }

  /// <summary>
  /// GetMaterialData fills this only with a positive shear modulus; density and yield strength are
  /// null when missing, non-finite or not positive.
  /// </summary>
  internal sealed class SpringMaterialCalculationData
  {
    public double ShearModulusPascal { get; set; }

    public bool IsShearModulusDerived { get; set; }

    public double? DensityKilogramsPerCubicMeter { get; set; }

    public double? YieldStrengthPascal { get; set; }
  }

  internal sealed class SpringVerificationService
  {
    /// <summary>
    /// Texts appended by AddWarnings; the 4 and 12 in SpringIndexWarning match the limits checked
    /// there.
    /// </summary>
    private const string RectangularWireWarning =
      "Rectangular-wire stress is a Saint-Venant torsion estimate; validate it with the applicable spring standard or FEA.";
    private const string SpringIndexWarning =
      "The spring index is outside the common 4–12 range; review manufacturability and stress accuracy.";
    private const string StaticStrengthWarning =
      "The estimated static shear safety factor is below 1.0.";
    private const string SolidHeightWarning =
      "The working point reaches the estimated solid height.";

    public SpringVerificationResult Calculate(SpringVerificationRequest request)
    {
      string error = ValidateRequest(request);
      if (error.Length > 0)
      {
        return SpringVerificationResult.Failure(error);
      }

      SpringGeometry geometry;
      try
      {
        // Only ArgumentException from geometry creation becomes a failed result; other exception
        // types reach the caller.
        geometry = SpringGeometry.Create(request.Options);
      }
      catch (ArgumentException exception)
      {
        return SpringVerificationResult.Failure(exception.Message);
      }

      // ValidateRequest has already ensured Material is not null here.
      SpringMaterialCalculationData material = GetMaterialData(request.Material, out error);
      if (error.Length > 0)
      {
        return SpringVerificationResult.Failure(error);
      }

      // Needs the geometry, so it must follow its creation; only compression springs are checked.
      error = ValidateWorkingDeflection(request, geometry);
      if (error.Length > 0)
      {
        return SpringVerificationResult.Failure(error);
      }

      SpringVerificationResult result = CreateResult(request, geometry, material);
      // Only rate, force and stress are tested. For example, a round wire whose mean diameter
      // equals its wire size makes the Wahl factor denominator zero, the stress becomes infinite,
      // and this failure is returned.
      return IsNumericallyValid(result)
        ? result
        : SpringVerificationResult.Failure(
            "[SPRINGCALC-006] The entered values produce an invalid numerical result.");
    }

    private static SpringVerificationResult CreateResult(
      SpringVerificationRequest request,
      SpringGeometry geometry,
      SpringMaterialCalculationData material)
    {
      // Compression example with round wire: shear modulus 80 GPa, wire 1 mm, mean diameter 10 mm
      // and 10 active coils give 1 N/mm. A 5 mm deflection then gives 5 N, index 10, about 146 MPa
      // and 0.0125 J.
      double deflectionMillimeters = (double)request.WorkingDeflectionMillimeters;
      // Initial tension in newtons is added to the force only for extension springs; the request
      // value is ignored for other types.
      double initialTensionMillimeters =
        request.Options.Type == SpringType.Extension ? (double)request.InitialTensionNewtons : 0.0;
      double springRateMillimeters = GetSpringRate(geometry, material.ShearModulusPascal);
      double forceNewtons =
        springRateMillimeters * deflectionMillimeters + initialTensionMillimeters;

      double shearStressPascal = GetMaximumShearStress(geometry, forceNewtons);
      // Stored energy is the area under the force-deflection line: initial tension times
      // deflection plus half the rate times deflection squared. That is in N·mm, so dividing by
      // 1000 gives joules. Wire length comes back in meters and is scaled to millimeters.
      SpringVerificationResult result = new SpringVerificationResult
      {
        IsSuccessful = true,
        ShearModulusPascal = material.ShearModulusPascal,
        IsShearModulusDerived = material.IsShearModulusDerived,
        SpringRateNewtonsPerMillimeter = springRateMillimeters,
        ForceNewtons = forceNewtons,
        SpringIndex = GetMeanDiameter(geometry) / geometry.RadialSize,
        MaximumShearStressMegapascal = shearStressPascal / 1000000.0,
        StaticSafetyFactor = GetStaticSafetyFactor(material, shearStressPascal),
        StoredEnergyJoule =
          (initialTensionMillimeters * deflectionMillimeters +
           0.5 * springRateMillimeters * deflectionMillimeters * deflectionMillimeters) / 1000.0,
        WireLengthMillimeters = GetWireLength(geometry) * 1000.0,
        MassGrams = GetMassGrams(geometry, material)
      };

      // Must run before AddWarnings, which reads RemainingTravelMillimeters for the solid height
      // warning.
      SetCompressionTravel(result, request, geometry);
      AddWarnings(result, geometry);
      return result;
    }

    /// <summary>
    /// Returns an empty string when every check passes, otherwise the message of the first failing
    /// check.
    /// </summary>
    private static string ValidateRequest(SpringVerificationRequest request)
    {
      if (request == null || request.Options == null)
      {
        return "[SPRINGCALC-001] Spring parameters are not available.";
      }

      if (request.Material == null)
      {
        return "[SPRINGCALC-002] Select a calculation material.";
      }

      if (request.WorkingDeflectionMillimeters < 0m)
      {
        return "[SPRINGCALC-004] Working deflection cannot be negative.";
      }

      return request.InitialTensionNewtons < 0m
        ? "[SPRINGCALC-005] Initial tension cannot be negative."
        : "";
    }

    private static string ValidateWorkingDeflection(
      SpringVerificationRequest request,
      SpringGeometry geometry)
    {
      if (request.Options.Type != SpringType.Compression)
      {
        return "";
      }

      // Solid height is total coils times axial wire size. With free length 50 mm, 10 coils and 2
      // mm axial size, travel to solid is 30 mm, so a 30 mm deflection passes and 30.1 mm fails.
      double solidHeight = geometry.TotalCoils * geometry.AxialSize;
      double travelToSolid = geometry.FreeLength - solidHeight;
      if (travelToSolid < 0.0)
      {
        return "[SPRINGCALC-007] The estimated solid height exceeds the free length.";
      }

      // Deflection is converted to meters, and the 1e-9 margin lets a deflection equal to the
      // travel pass despite rounding.
      return (double)request.WorkingDeflectionMillimeters / 1000.0 <= travelToSolid + 1e-9
        ? ""
        : "[SPRINGCALC-008] Working deflection exceeds the estimated travel to solid height.";
    }

    private static SpringMaterialCalculationData GetMaterialData(
      SolidWorksMaterial material,
      out string error)
    {
      error = "";
      // A missing property set is treated like one with no values, which ends in the
      // SPRINGCALC-003 error.
      SolidWorksMaterialProperties properties =
        material.Properties ?? new SolidWorksMaterialProperties();

      // A stored positive shear modulus wins; otherwise one is derived, and the derived flag is
      // set only when derivation succeeds.
      double? shearModulus = GetPositiveValue(properties.ShearModulus);
      bool derivedShearModulus = false;
      if (!shearModulus.HasValue)
      {
        shearModulus = DeriveShearModulus(properties);
        derivedShearModulus = shearModulus.HasValue;
      }

      if (!shearModulus.HasValue)
      {
        error = "[SPRINGCALC-003] Material shear modulus is unavailable and cannot be derived.";
        return null;
      }

      return new SpringMaterialCalculationData
      {
        ShearModulusPascal = shearModulus.Value,
        IsShearModulusDerived = derivedShearModulus,
        DensityKilogramsPerCubicMeter = GetPositiveValue(properties.MassDensity),
        YieldStrengthPascal = GetPositiveValue(properties.YieldStrength)
      };
    }

    /// <summary>
    /// Uses G = E / (2 (1 + v)); for example, E 200 GPa with v 0.3 gives about 76.9 GPa. Poisson's
    /// ratio only needs to be finite, but values at or beyond -1 and 0.5 give null.
    /// </summary>
    private static double? DeriveShearModulus(SolidWorksMaterialProperties properties)
    {
      double? elasticModulus = GetPositiveValue(properties.ElasticModulus);
      double? poissonsRatio = GetFiniteValue(properties.PoissonsRatio);
      if (!elasticModulus.HasValue || !poissonsRatio.HasValue)
      {
        return null;
      }

      return poissonsRatio.Value <= -1.0 || poissonsRatio.Value >= 0.5
        ? null
        : (double?)(elasticModulus.Value / (2.0 * (1.0 + poissonsRatio.Value)));
    }

    /// <summary>
    /// Round wire uses k = G d^4 / (8 D^3 n), and rectangular wire uses 4 G J / (pi D^3 n) with J
    /// from GetRectangularTorsionConstant. The N/m result is divided by 1000 to give N/mm.
    /// </summary>
    private static double GetSpringRate(SpringGeometry geometry, double shearModulus)
    {
      double meanDiameter = GetMeanDiameter(geometry);
      double rateNewtonsPerMeter;
      if (geometry.Section == SpringSectionShape.Round)
      {
        rateNewtonsPerMeter =
          shearModulus * Math.Pow(geometry.RadialSize, 4.0) /
          (8.0 * Math.Pow(meanDiameter, 3.0) * geometry.ActiveCoils);
      }
      else
      {
        double torsionConstant = GetRectangularTorsionConstant(geometry);
        rateNewtonsPerMeter =
          4.0 * shearModulus * torsionConstant /
          (Math.PI * Math.Pow(meanDiameter, 3.0) * geometry.ActiveCoils);
      }

      return rateNewtonsPerMeter / 1000.0;
    }

    /// <summary>
    /// Approximate torsion constant a b^3 (1/3 - 0.21 r (1 - r^4 / 12)), with a the longer side, b
    /// the shorter side and r = b / a. A square section gives about 0.141 a^4, and sorting the
    /// sides makes the result independent of which side is axial.
    /// </summary>
    private static double GetRectangularTorsionConstant(SpringGeometry geometry)
    {
      double larger = Math.Max(geometry.AxialSize, geometry.RadialSize);
      double smaller = Math.Min(geometry.AxialSize, geometry.RadialSize);
      double ratio = smaller / larger;
      return larger * Math.Pow(smaller, 3.0) *
        ((1.0 / 3.0) - 0.21 * ratio * (1.0 - Math.Pow(ratio, 4.0) / 12.0));
    }

    /// <summary>
    /// Round wire scales 8 F D / (pi d^3) by the Wahl curvature factor built from the index D / d.
    /// Rectangular wire uses the torque F D / 2 times (3 + 1.8 b / a) / (a b^2).
    /// </summary>
    private static double GetMaximumShearStress(SpringGeometry geometry, double force)
    {
      double meanDiameter = GetMeanDiameter(geometry);
      if (geometry.Section == SpringSectionShape.Round)
      {
        double index = meanDiameter / geometry.RadialSize;
        double wahlFactor = ((4.0 * index - 1.0) / (4.0 * index - 4.0)) + 0.615 / index;
        return wahlFactor * 8.0 * force * meanDiameter /
          (Math.PI * Math.Pow(geometry.RadialSize, 3.0));
      }

      double longer = Math.Max(geometry.AxialSize, geometry.RadialSize);
      double shorter = Math.Min(geometry.AxialSize, geometry.RadialSize);
      return force * meanDiameter / 2.0 / (longer * shorter * shorter) * (3.0 + 1.8 * shorter / longer);
    }

    private static void SetCompressionTravel(
      SpringVerificationResult result,
      SpringVerificationRequest request,
      SpringGeometry geometry)
    {
      if (request.Options.Type != SpringType.Compression)
      {
        return;
      }

      // Same solid height as ValidateWorkingDeflection but in millimeters. With the 50, 20 and 30
      // mm example there, remaining travel is 0 and the solid height warning follows.
      double solidHeightMillimeters = geometry.TotalCoils * geometry.AxialSize * 1000.0;
      result.SolidHeightMillimeters = solidHeightMillimeters;
      result.RemainingTravelMillimeters = geometry.FreeLength * 1000.0 -
        solidHeightMillimeters - (double)request.WorkingDeflectionMillimeters;
    }

    /// <summary>
    /// Each helix segment is unrolled into the hypotenuse of its circumferential length (2 pi R
    /// times revolutions) and its axial length. For example, R 5 mm, 10 revolutions and 50 mm give
    /// about 318 mm; the result is in meters.
    /// </summary>
    private static double GetWireLength(SpringGeometry geometry)
    {
      double wireLength = 0.0;
      foreach (SpringHelixSegment segment in geometry.Segments)
      {
        double circumferentialLength =
          2.0 * Math.PI * geometry.MeanRadius * segment.Revolutions;
        wireLength += Math.Sqrt(
          circumferentialLength * circumferentialLength + segment.Length * segment.Length);
      }

      return wireLength;
    }

    private static double? GetMassGrams(SpringGeometry geometry, SpringMaterialCalculationData material)
    {
      if (!material.DensityKilogramsPerCubicMeter.HasValue)
      {
        return null;
      }

      // Round wire uses a circle of diameter RadialSize, and other sections use axial times radial
      // size; volume times density gives kilograms, which are scaled to grams.
      double sectionArea = geometry.Section == SpringSectionShape.Round
        ? Math.PI * geometry.RadialSize * geometry.RadialSize / 4.0
        : geometry.AxialSize * geometry.RadialSize;
      double massKilograms =
        GetWireLength(geometry) * sectionArea * material.DensityKilogramsPerCubicMeter.Value;
      return massKilograms * 1000.0;
    }

    private static double? GetStaticSafetyFactor(
      SpringMaterialCalculationData material,
      double shearStressPascal)
    {
      // Shear yield is taken as yield strength divided by the square root of 3; the result is null
      // when yield strength is unknown or stress is zero.
      return material.YieldStrengthPascal.HasValue && shearStressPascal > 0.0
        ? (double?)(material.YieldStrengthPascal.Value / Math.Sqrt(3.0) / shearStressPascal)
        : null;
    }

    private static void AddWarnings(SpringVerificationResult result, SpringGeometry geometry)
    {
      if (result.IsShearModulusDerived)
      {
        result.Warnings.Add("Shear modulus was derived from elastic modulus and Poisson's ratio.");
      }

      if (geometry.Section == SpringSectionShape.Rectangular)
      {
        result.Warnings.Add(RectangularWireWarning);
      }

      if (result.SpringIndex < 4.0 || result.SpringIndex > 12.0)
      {
        result.Warnings.Add(SpringIndexWarning);
      }

      if (result.StaticSafetyFactor.HasValue && result.StaticSafetyFactor.Value < 1.0)
      {
        result.Warnings.Add(StaticStrengthWarning);
      }

      if (result.RemainingTravelMillimeters.HasValue &&
        result.RemainingTravelMillimeters.Value <= 0.0)
      {
        result.Warnings.Add(SolidHeightWarning);
      }
    }

    /// <summary>
    /// The rate must be strictly positive, but force and stress may be zero, as with zero
    /// deflection and no initial tension.
    /// </summary>
    private static bool IsNumericallyValid(SpringVerificationResult result)
    {
      return IsFinite(result.SpringRateNewtonsPerMillimeter) &&
        result.SpringRateNewtonsPerMillimeter > 0.0 &&
        IsFinite(result.ForceNewtons) && result.ForceNewtons >= 0.0 &&
        IsFinite(result.MaximumShearStressMegapascal) &&
        result.MaximumShearStressMegapascal >= 0.0;
    }

    private static double GetMeanDiameter(SpringGeometry geometry)
    {
      return geometry.MeanRadius * 2.0;
    }

    /// <summary>
    /// Missing, non-finite and non-positive values all count as absent.
    /// </summary>
    private static double? GetPositiveValue(SolidWorksMaterialPropertyValue property)
    {
      double? value = GetFiniteValue(property);
      return value.HasValue && value.Value > 0.0 ? value : null;
    }

    /// <summary>
    /// Zero and negative values pass here, which Poisson's ratio needs.
    /// </summary>
    private static double? GetFiniteValue(SolidWorksMaterialPropertyValue property)
    {
      return property != null && property.Value.HasValue && IsFinite(property.Value.Value)
        ? property.Value
        : null;
    }

    private static bool IsFinite(double value)
    {
      return !double.IsNaN(value) && !double.IsInfinity(value);
    }
  }
}
