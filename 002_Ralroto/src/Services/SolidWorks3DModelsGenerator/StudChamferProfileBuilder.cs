/*
 * Builds the chamfer sketch on the front plane: two right triangles, one at each stud end, plus a
 * centerline on the stud axis, for the revolve cut in StudModelGenerator. CreateProfileSketch
 * opens the sketch through StudProfileBuilder, draws the triangles and axis, relates them, and
 * dimensions the end triangle only. It then closes the sketch and stores its feature on the
 * returned StudChamferProfile. The start triangle gets its size from the end triangle through
 * same-length relations.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator;

using global::SolidWorks.Interop.sldworks;

/// <summary>
/// Creates the closed triangle profiles (cylinder side, end-face side and
/// the slope between them) that are revolve-cut at both stud ends to form
/// the end chamfers. The revolution axis is shared with the body profile.
/// </summary>
internal static class StudChamferProfileBuilder
{
    internal static readonly string[] DimensionNames =
        new string[] { "d3", "ChamferAngle" };

    public static StudChamferProfile CreateProfileSketch(
        SldWorks application, ModelDoc2 model, StudGeometry geometry)
    {
        string sketchName = StudProfileBuilder.OpenFrontSketch(model, "EndChamferProfile");

        global::SolidWorks.Interop.sldworks.SketchManager sketchManager =
            model.SketchManager;

        // true builds the triangle at x = -Length/2 (StartTriangle), false the one at +Length/2
        // (EndTriangle).
        StudChamferProfile profile = new StudChamferProfile(
            CreateTriangle(sketchManager, geometry, true),
            CreateTriangle(sketchManager, geometry, false),
            CreateRevolutionAxis(sketchManager, geometry));

        AddTriangleRelations(application, model, profile);
        AddAxisRelations(model, profile);

        SketchPrimitiveBuilder.AddDimensions(
            application,
            () => AddProfileDimensions(model, profile, geometry));

        profile.SketchFeature = StudProfileBuilder.CloseSketch(
            model,
            sketchName);

        return profile;
    }

    /// <summary>
    /// E.g. Radius 0.005, EndFaceRadius 0.004 and Length 0.04 give ChamferLength 0.001 at 45
    /// degrees and, at the negative end, points (-0.019, 0.005), (-0.02, 0.005), (-0.02, 0.004).
    /// </summary>
    private static StudChamferTriangle CreateTriangle(
        SketchManager sketchManager, StudGeometry geometry, bool atNegativeEnd)
    {
        return new StudChamferTriangle(
            SketchPrimitiveBuilder.CreateClosedProfile(
                sketchManager, geometry.GetEndChamferPoints(atNegativeEnd)));
    }

    private static SketchSegment CreateRevolutionAxis(
        SketchManager sketchManager, StudGeometry geometry)
    {
        double half = geometry.Length / 2.0;
        SketchSegment axis = null;

        // axis is set inside the delegate, so it stays null if creation failed or the delegate
        // never ran, and the check below turns that into an exception.
        SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate
        {
            axis = sketchManager.CreateCenterLine(-half, 0.0, 0.0, half, 0.0, 0.0);
        });

        if (axis == null)
        {
            throw new System.InvalidOperationException(
                "[STUDCHAMFER-001] Failed to create the revolution axis of the stud end chamfers.");
        }

        return axis;
    }

    private static void AddTriangleRelations(
        SldWorks application, ModelDoc2 model, StudChamferProfile profile)
    {
        foreach (StudChamferTriangle triangle
            in new StudChamferTriangle[] { profile.StartTriangle, profile.EndTriangle })
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model, triangle.Cylinder, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(
                model, triangle.EndFace, "sgVERTICAL2D");

            NutSketchTools.AddBodyEdgePierce(
                application,
                model,
                SketchConstraintBuilder.GetSegmentPoint(triangle.Cylinder, false));
        }

        // Equal end faces and slopes make the start triangle match the end triangle, which alone
        // carries the d3 and ChamferAngle dimensions.
        SketchConstraintBuilder.AddSegmentPairRelation(
            model, profile.StartTriangle.EndFace, profile.EndTriangle.EndFace, "sgSAMELENGTH");
        SketchConstraintBuilder.AddSegmentPairRelation(
            model, profile.StartTriangle.Slope, profile.EndTriangle.Slope, "sgSAMELENGTH");
    }

    private static void AddAxisRelations(
        ModelDoc2 model, StudChamferProfile profile)
    {
        SketchConstraintBuilder.AddSegmentRelation(model, profile.Axis, "sgHORIZONTAL2D");
        SketchDefinitionTools.AddOriginMidpointRelation(model, profile.Axis);
        // One axis end point lies on the end triangle's end face; with the midpoint on the origin,
        // the axis stays symmetric about it.
        SketchConstraintBuilder.AddPointOnSegmentRelation(
            model,
            SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
            profile.EndTriangle.EndFace);
    }

    private static void AddProfileDimensions(
        ModelDoc2 model, StudChamferProfile profile, StudGeometry geometry)
    {
        // Text placement only; e.g. a radius of 0.005 gives offset 0.003, and d3 sits just past
        // the positive end, halfway up the end face.
        double half = geometry.Length / 2.0;
        double offset = geometry.Radius * StudProfileBuilder.TextOffsetFactor;
        StudChamferTriangle endTriangle = profile.EndTriangle;

        SketchConstraintBuilder.AddAxisDiameterDimension(
            model,
            SketchConstraintBuilder.GetSegmentPoint(endTriangle.EndFace, false),
            profile.Axis,
            new double[] { half + offset, geometry.EndFaceRadius / 2.0, 0.0 },
            "d3");

        // Passes the vertex where the cylinder side meets the slope on the positive end (Length/2
        // - ChamferLength, Radius), the cylinder direction (1, 0) and the slope's run and drop
        // (ChamferLength, EndFaceRadius - Radius) to place the angle text.
        double[] angleText = NutSketchTools.GetAngleTextPoint(
            half - geometry.ChamferLength, geometry.Radius, 1.0, 0.0,
            geometry.ChamferLength,
            geometry.EndFaceRadius - geometry.Radius, offset);

        SketchConstraintBuilder.AddAngleDimension(
            model,
            endTriangle.Cylinder,
            endTriangle.Slope,
            angleText[0],
            angleText[1],
            "ChamferAngle");
    }
}

/// <summary>
/// Segments handed back to StudModelGenerator; SketchFeature is set only after the sketch closes,
/// hence its public setter.
/// </summary>
internal sealed class StudChamferProfile
{
    public StudChamferProfile(
        StudChamferTriangle startTriangle,
        StudChamferTriangle endTriangle,
        SketchSegment axis)
    {
        StartTriangle = startTriangle;
        EndTriangle = endTriangle;
        Axis = axis;
    }

    public StudChamferTriangle StartTriangle { get; private set; }
    public StudChamferTriangle EndTriangle { get; private set; }
    public SketchSegment Axis { get; private set; }
    public Feature SketchFeature { get; set; }
}

internal sealed class StudChamferTriangle
{
    public StudChamferTriangle(SketchSegment[] sides)
    {
        Cylinder = sides[0];
        EndFace = sides[1];
        Slope = sides[2];
    }

    public SketchSegment Cylinder { get; private set; }
    public SketchSegment EndFace { get; private set; }
    public SketchSegment Slope { get; private set; }
}
