/*
 * Holds the feature and dimension names the spring generator assigns and its equations refer to,
 * and builds indexed and referenced forms of them. Segment names join a one-based segment index
 * with an operation, station names count from one, and GetReference wraps a dimension and its
 * owning feature in the quoted name@feature form used in equations.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{

internal static class SpringFeatureNames
{
    public const string Axis = "SpringAxis";
    public const string ControlSketch = "ControlProfile";
    public const string FreeLength = "L0";
    public const string MeanDiameter = "D_m";
    public const string OuterDiameter = "D_e";
    public const string InnerDiameter = "D_i";
    public const string WireDiameter = "d";
    public const string SectionWidth = "b";
    public const string SectionThickness = "h";
    public const string TotalCoils = "n_t";
    public const string EndCutSketch = "EndCutProfile";
    public const string EndCut = "EndCut";
    public const string EndCutWidth = "CutWidth";
    public const string FreeSidePosition = "FreeSidePosition";
    public const string PlaneOffset = "Offset";
    /// <summary>
    /// Same text as MeanDiameter; references tell the two apart only by the feature name after @.
    /// </summary>
    public const string HelixDiameter = "D_m";
    public const string HelixHeight = "Height";
    public const string ActiveCoils = "n";

    private const string SegmentPart = "Segment";

    public static string GetSectionDimension(string sourceName)
    {
        return sourceName;
    }

    public static string GetStation(int index)
    {
        // Index is zero-based: GetStation(0) gives Station1.
        return "Station" + (index + 1);
    }

    public static string GetPlane(int segmentIndex)
    {
        return GetSegmentName(segmentIndex, "Plane");
    }

    public static string GetHelix(int segmentIndex)
    {
        return GetSegmentName(segmentIndex, "Helix");
    }

    public static string GetHelixSketch(int segmentIndex)
    {
        return GetSegmentName(segmentIndex, "HelixProfile");
    }

    public static string GetSection(int segmentIndex)
    {
        return GetSegmentName(segmentIndex, "WireProfile");
    }

    public static string GetSweep(int segmentIndex)
    {
        return GetSegmentName(segmentIndex, "Sweep");
    }

    private static string GetSegmentName(int segmentIndex, string operation)
    {
        return StandardFeatureNames.GetIndexedName(SegmentPart, segmentIndex + 1, operation);
    }

    public static string GetStationReference(int index)
    {
        return GetReference(GetStation(index), ControlSketch);
    }

    public static string GetAxialSizeReference(SpringGeometry geometry)
    {
        // Round wire uses its diameter d for both axial and radial size; other sections use width
        // b axially and thickness h radially.
        return GetReference(geometry.Section == SpringSectionShape.Round ? WireDiameter : SectionWidth, ControlSketch);
    }

    public static string GetRadialSizeReference(SpringGeometry geometry)
    {
        return GetReference(geometry.Section == SpringSectionShape.Round ? WireDiameter : SectionThickness, ControlSketch);
    }

    public static string GetReference(string dimensionName, string featureName)
    {
        // Example: dimension D_m and feature ControlProfile give "D_m@ControlProfile" including
        // the quotes.
        return "\"" + dimensionName + "@" + featureName + "\"";
    }
}

}
