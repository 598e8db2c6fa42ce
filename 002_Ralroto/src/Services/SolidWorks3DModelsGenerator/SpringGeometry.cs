/*
 * Converts spring options into metre-based sizes, checks them, and lays the spring out along the x
 * axis as consecutive helix segments. Create runs SetSizes, ValidateSizes and SetSegments in that
 * order, because the layout needs converted, validated sizes and counts. Each end is offset by
 * half the axial size, less when ground, each closed end gets one coil at near-solid pitch, and
 * the active coils share the remaining length evenly.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{

internal sealed class SpringHelixSegment
{
    public double StartX { get; private set; }
    public double Revolutions { get; private set; }
    public double Pitch { get; private set; }
    public double StartAngle { get; private set; }

    public SpringHelixSegment(double startX, double revolutions, double pitch, double startAngle)
    {
        StartX = startX;
        Revolutions = revolutions;
        Pitch = pitch;
        StartAngle = startAngle;
    }

    /// <summary>
    /// Axial length of the segment, e.g. 6 revolutions at 0.0075 m pitch span 0.045 m.
    /// </summary>
    public double Length { get { return Revolutions * Pitch; } }
}

internal sealed class SpringGeometry
{
    private const double ClosedEndRevolutions = 1.0;
    private const double GrindDepthFactor = 0.25;
    /// <summary>
    /// Lengths are in metres, so closed coils sit 0.1 mm apart rather than touching.
    /// </summary>
    private const double ClosedCoilClearance = 0.0001;

    public SpringSectionShape Section { get; private set; }
    public double AxialSize { get; private set; }
    public double RadialSize { get; private set; }
    public double OuterRadius { get; private set; }
    public double MeanRadius { get; private set; }
    public double InnerRadius { get { return OuterRadius - RadialSize; } }
    public double FreeLength { get; private set; }
    public double TotalCoils { get; private set; }
    public double ActiveCoils { get; private set; }
    /// <summary>
    /// Equals the number of closed ends, since each closed end takes one revolution away from the
    /// active coils.
    /// </summary>
    public double ClosedCoils { get { return TotalCoils - ActiveCoils; } }
    public int ActiveSegmentIndex { get; private set; }
    public double Pitch { get; private set; }
    public double ClosedPitch { get { return AxialSize + ClosedCoilClearance; } }
    public double StartOffset { get; private set; }
    public double EndOffset { get; private set; }
    public bool IsRightHand { get; private set; }
    public SpringEndForm StartEnd { get; private set; }
    public SpringEndForm EndEnd { get; private set; }
    public IList<SpringHelixSegment> Segments { get { return segments; } }
    public bool HasGroundEnd { get { return SpringEndForms.IsGround(StartEnd) || SpringEndForms.IsGround(EndEnd); } }

    private readonly List<SpringHelixSegment> segments = new List<SpringHelixSegment>();

    public IList<double> GetStationPositions()
    {
        List<double> stations = new List<double>();
        foreach (SpringHelixSegment segment in segments) stations.Add(segment.StartX);
        // One station per segment start plus the end of the last one, so three segments give four
        // stations; AddSegments always adds the active segment, so a created geometry has at least
        // one.
        SpringHelixSegment last = segments[segments.Count - 1];
        stations.Add(last.StartX + last.Length);
        return stations;
    }

    public static SpringGeometry Create(SpringModelOptions options)
    {
        if (options == null) throw new ArgumentNullException("options", "[SPRINGGEO-001] Spring parameters are not provided.");
        SpringGeometry geometry = new SpringGeometry();
        geometry.SetSizes(options);
        geometry.ValidateSizes();
        geometry.SetSegments();
        return geometry;
    }

    private void SetSizes(SpringModelOptions options)
    {
        // A blank unit falls back to millimetres; all lengths below are stored in metres.
        string unit = string.IsNullOrWhiteSpace(options.Unit) ? "mm" : options.Unit;
        bool round = options.Section == SpringSectionShape.Round;
        Section = options.Section;
        AxialSize = ProductLengthUnits.GetLengthInMeters(round ? options.WireDiameter : options.SectionWidth, unit);
        RadialSize = ProductLengthUnits.GetLengthInMeters(round ? options.WireDiameter : options.SectionThickness, unit);
        OuterRadius = ProductLengthUnits.GetRadiusInMeters(options.OuterDiameter, unit);
        FreeLength = ProductLengthUnits.GetLengthInMeters(options.FreeLength, unit);
        // Half a radial size inside the outer radius, e.g. outer 10 mm and radial 2 mm give 9 mm.
        MeanRadius = OuterRadius - RadialSize / 2.0;
        TotalCoils = (double)options.TotalCoils;
        IsRightHand = options.IsRightHand;
        StartEnd = options.StartEnd;
        EndEnd = options.EndEnd;
    }

    private void ValidateSizes()
    {
        if (AxialSize <= 0 || RadialSize <= 0) throw new ArgumentException("[SPRINGGEO-002] Wire section dimensions must be greater than zero.");
        if (FreeLength <= 0) throw new ArgumentException("[SPRINGGEO-003] Free length must be greater than zero.");
        if (OuterRadius <= RadialSize) throw new ArgumentException("[SPRINGGEO-004] Outer diameter must be greater than twice the section thickness.");
        if (TotalCoils <= 0) throw new ArgumentException("[SPRINGGEO-005] Total number of coils must be greater than zero.");
        ValidateCoilGranularity();
    }

    private void ValidateCoilGranularity()
    {
        // Doubling tests for half coils: 7.5 gives 15 and passes, 7.25 gives 14.5 and fails.
        double half = TotalCoils * 2.0;
        if (Math.Abs(half - Math.Round(half)) > 0.000001) throw new ArgumentException("[SPRINGGEO-009] Total number of coils must be a multiple of 0.5.");
    }

    private void ValidateActivePart(double activeLength)
    {
        if (ActiveCoils < ClosedEndRevolutions) throw new ArgumentException("[SPRINGGEO-006] Closed ends leave fewer than one active coil.");
        if (activeLength <= 0) throw new ArgumentException("[SPRINGGEO-007] Free length is too small for the requested ends.");
    }

    private void ValidatePitch()
    {
        if (Pitch < ClosedPitch) throw new ArgumentException("[SPRINGGEO-008] Coils would touch: increase free length or reduce the number of coils.");
    }

    private void SetSegments()
    {
        StartOffset = GetEndOffset(StartEnd);
        EndOffset = GetEndOffset(EndEnd);
        // Example with 2 mm round wire, FreeLength 50 mm, 8 total coils and both end forms
        // counting as closed and ground: offsets 0.5 mm each, activeLength 49 mm, ActiveCoils 6,
        // passiveLength 2 * 2.1 = 4.2 mm, usable 44.8 mm, Pitch about 7.467 mm.
        double activeLength = FreeLength - StartOffset - EndOffset;
        int closedEnds = GetClosedEndCount();
        ActiveCoils = TotalCoils - closedEnds;
        double passiveLength = closedEnds * ClosedEndRevolutions * ClosedPitch;
        double usableLength = activeLength - passiveLength;
        ValidateActivePart(usableLength);
        Pitch = usableLength / ActiveCoils;
        ValidatePitch();
        AddSegments(StartOffset);
    }

    private void AddSegments(double startX)
    {
        double x = startX;
        double passedRevolutions = 0.0;
        if (SpringEndForms.IsClosed(StartEnd))
        {
            // Each segment starts where the previous one ends, so a closed start coil uses
            // ClosedPitch of length before the active part begins.
            segments.Add(CreateSegment(x, ClosedEndRevolutions, ClosedPitch, passedRevolutions));
            x += ClosedEndRevolutions * ClosedPitch;
            passedRevolutions += ClosedEndRevolutions;
        }
        ActiveSegmentIndex = segments.Count;
        segments.Add(CreateSegment(x, ActiveCoils, Pitch, passedRevolutions));
        x += ActiveCoils * Pitch;
        passedRevolutions += ActiveCoils;
        if (SpringEndForms.IsClosed(EndEnd)) segments.Add(CreateSegment(x, ClosedEndRevolutions, ClosedPitch, passedRevolutions));
    }

    private static SpringHelixSegment CreateSegment(double startX, double revolutions, double pitch, double passedRevolutions)
    {
        // Only the fractional revolutions wound so far set the start angle, so each helix
        // continues where the previous one stopped: after 7.5 revolutions the next segment starts
        // at π, after 7 at 0.
        double fraction = passedRevolutions - Math.Floor(passedRevolutions);
        return new SpringHelixSegment(startX, revolutions, pitch, fraction * 2.0 * Math.PI);
    }

    private int GetClosedEndCount()
    {
        return (SpringEndForms.IsClosed(StartEnd) ? 1 : 0) + (SpringEndForms.IsClosed(EndEnd) ? 1 : 0);
    }

    private double GetEndOffset(SpringEndForm form)
    {
        double radial = AxialSize / 2.0;
        // A non-ground end starts half the axial size in; grinding takes off a quarter of the
        // axial size, so 2 mm wire gives 1 mm or 0.5 mm.
        if (!SpringEndForms.IsGround(form)) return radial;
        return radial - AxialSize * GrindDepthFactor;
    }
}

}
