/*
 * Draws the stud body sketch on the front plane: a closed rectangle Length wide and Radius high
 * resting on the axis, plus a centerline along it. The revolve turns this into a cylinder of the
 * thread diameter. CreateProfileSketch opens, draws, relates, dimensions and closes in that order,
 * and returns the segments, axis and sketch feature. OpenFrontSketch, CloseSketch and
 * TextOffsetFactor are shared with the chamfer sketch.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator;

using global::SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

/// <summary>
/// Creates the closed 2D profile of the stud: the start face, the cylinder
/// side, the end face and the base line, revolved into the stud body. Every
/// segment is constrained before the revolution, and the driving dimensions
/// are created last.
/// </summary>
internal static class StudProfileBuilder
{
    // The profile is edited on the front plane; its axis of symmetry is the
    // stud's SolidWorks revolution axis.
    private const int FrontPlaneIndex = 0;
    /// <summary>
    /// Text offset as a share of the radius, e.g. 0.6 × 0.005 = 0.003.
    /// </summary>
    internal const double TextOffsetFactor = 0.6;

    internal static readonly string[] DimensionNames =
        new string[] { "l", "d" };

    public static StudProfile CreateProfileSketch(
        SldWorks application, ModelDoc2 model, StudGeometry geometry)
    {
        string sketchName = OpenFrontSketch(model, "BodyProfile");

        global::SolidWorks.Interop.sldworks.SketchManager sketchManager =
            model.SketchManager;

        // Points (-L/2, 0), (-L/2, R), (L/2, R), (L/2, 0) become start face, cylinder, end face
        // and base line in that order; e.g. L 0.04 spans x from -0.02 to 0.02.
        StudProfile profile = new StudProfile(
            SketchPrimitiveBuilder.CreateClosedProfile(sketchManager, geometry.GetProfilePoints()));

        profile.Axis = CreateRevolutionAxis(sketchManager, geometry);

        AddProfileRelations(model, profile);

        SketchPrimitiveBuilder.AddDimensions(
            application,
            () => AddProfileDimensions(model, profile, geometry));

        profile.SketchFeature = CloseSketch(model, sketchName);

        return profile;
    }

    internal static string OpenFrontSketch(ModelDoc2 model, string sketchBaseName)
    {
        Feature planeFeature =
            ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);

        model.ClearSelection2(true);

        if (planeFeature == null || !planeFeature.Select2(false, 0))
        {
            throw new System.InvalidOperationException(
                "[STUDPROFILE-001] Front reference plane was not found.");
        }

        // With the plane selected, InsertSketch opens a sketch on it; a null ActiveSketch means
        // none is in edit.
        model.SketchManager.InsertSketch(true);

        if (model.SketchManager.ActiveSketch == null)
        {
            throw new System.InvalidOperationException(
                "[STUDPROFILE-002] Failed to open a stud sketch.");
        }

        return SketchDefinitionTools.SetActiveSketchName(model, sketchBaseName);
    }

    internal static Feature CloseSketch(ModelDoc2 model, string sketchName)
    {
        // The definition is traced while the sketch is still active; InsertSketch then closes it,
        // making this sketch the last feature added.
        SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        model.SketchManager.InsertSketch(true);

        Feature feature = model.Extension.GetLastFeatureAdded();

        if (feature == null)
        {
            throw new System.InvalidOperationException(
                "[STUDPROFILE-004] Failed to resolve a stud sketch.");
        }

        return feature;
    }

    private static SketchSegment CreateRevolutionAxis(
        SketchManager sketchManager, StudGeometry geometry)
    {
        double half = geometry.Length / 2.0;
        SketchSegment axis = null;

        SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate
        {
            axis = sketchManager.CreateCenterLine(-half, 0.0, 0.0, half, 0.0, 0.0);
        });

        if (axis == null)
        {
            throw new System.InvalidOperationException(
                "[STUDPROFILE-003] Failed to create the stud revolution axis.");
        }

        return axis;
    }

    private static void AddProfileRelations(
        ModelDoc2 model, StudProfile profile)
    {
        // Horizontal and vertical sides keep the profile a rectangle.
        foreach (SketchSegment side
            in new SketchSegment[] { profile.BaseLine, profile.Cylinder })
        {
            SketchConstraintBuilder.AddSegmentRelation(model, side, "sgHORIZONTAL2D");
        }

        foreach (SketchSegment side
            in new SketchSegment[] { profile.StartFace, profile.EndFace })
        {
            SketchConstraintBuilder.AddSegmentRelation(model, side, "sgVERTICAL2D");
        }

        // Axis ends coincide with the base line ends in crossed order, putting the base line on
        // the revolution axis; the origin midpoint relation then centres the stud on the origin.
        SketchConstraintBuilder.AddCoincidentRelation(
            model,
            SketchConstraintBuilder.GetSegmentPoint(profile.Axis, true),
            SketchConstraintBuilder.GetSegmentPoint(profile.BaseLine, false));
        SketchConstraintBuilder.AddCoincidentRelation(
            model,
            SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
            SketchConstraintBuilder.GetSegmentPoint(profile.BaseLine, true));
        SketchDefinitionTools.AddOriginMidpointRelation(model, profile.Axis);
    }

    private static void AddProfileDimensions(
        ModelDoc2 model, StudProfile profile, StudGeometry geometry)
    {
        double half = geometry.Length / 2.0;
        double offset = geometry.Radius * TextOffsetFactor;

        // Start face to end face is the stud length, with text below the axis at (0, -offset).
        SketchConstraintBuilder.AddSegmentDistanceDimension(
            model,
            profile.StartFace,
            profile.EndFace,
            true,
            0.0,
            -offset,
            "l");
        // Diameter from the cylinder side across the axis is twice Radius, e.g. 0.01 for R 0.005;
        // text sits a quarter length left of centre.
        SketchConstraintBuilder.AddAxisDiameterDimension(
            model,
            profile.Cylinder,
            profile.Axis,
            new double[] { -half / 2.0, geometry.Radius / 2.0, 0.0 },
            "d");
    }
}

/// <summary>
/// Axis and SketchFeature are filled after construction, so they keep public setters.
/// </summary>
internal sealed class StudProfile
{
    public StudProfile(SketchSegment[] sides)
    {
        StartFace = sides[0];
        Cylinder = sides[1];
        EndFace = sides[2];
        BaseLine = sides[3];
    }

    public SketchSegment StartFace { get; private set; }
    public SketchSegment Cylinder { get; private set; }
    public SketchSegment EndFace { get; private set; }
    public SketchSegment BaseLine { get; private set; }
    public SketchSegment Axis { get; set; }
    public Feature SketchFeature { get; set; }
}
