/*
 * Turns submitted stud parameters into a SolidWorks part. Generate validates them into a
 * StudGeometry before any document exists, creates the part, and revolves the body sketch into a
 * solid. It then adds one cosmetic thread per thread region and, for chamfered ends, revolve-cuts
 * the chamfer triangles. Both revolves rely on SelectRevolveProfile leaving the sketch and its
 * centerline selected, with the axis under mark 16.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator;

using System;
using global::SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

/// <summary>
/// Builds the independent stud CAD model: the body (closed profile revolved
/// one turn around its own centerline), then a cosmetic thread over the full
/// length or over the two end regions, then, for chamfered ends, a
/// revolve-cut of both end chamfers.
/// </summary>
internal sealed class StudModelGenerator
{
    // Revolve selection uses sketch marker 0 for the profile and marker 16
    // for the axis.
    private const int RevolveProfileSelectionMark = 0;
    /// <summary>
    /// The sketch feature is selected with mark 0 and the axis with this mark, as the revolve calls
    /// read them.
    /// </summary>
    private const int RevolveAxisSelectionMark = 16;
    /// <summary>
    /// The revolve calls take radians: one full turn, about 6.2832.
    /// </summary>
    private const double FullRevolution = 360.0 * Math.PI / 180.0;

    public ModelDoc2 Generate(SldWorks application, StandardProductParameters parameters)
    {
        StudGeometry geometry = StudGeometry.Create(parameters);
        ModelDoc2 model = StandardPartCadBuilder.CreatePart(application);

        RevolveBody(application, model, geometry);

        // One region for a fully threaded stud, two (b1 and b2) for a double-ended one.
        foreach (StudThreadRegion region in geometry.GetThreadRegions())
        {
            StudThreadBuilder.AddCosmeticThread(model, geometry, region);
        }

        if (geometry.HasChamferedEnds)
        {
            CutEndChamfers(application, model, geometry);
        }

        model.ViewZoomtofit2();

        return model;
    }

    private static void RevolveBody(
        SldWorks application, ModelDoc2 model, StudGeometry geometry)
    {
        StudProfile profile = StudProfileBuilder.CreateProfileSketch(application, model, geometry);
        SelectRevolveProfile(
            model,
            profile.SketchFeature,
            profile.Axis);

        // The final three trues are merge result, use feature scope and auto-select bodies.
        Feature feature = model.FeatureManager.FeatureRevolve2(
            true, true, false, // single direction, solid, not thin
            false, false, false, // not a cut, not reversed, not both directions
            0, 0, // blind end condition
            FullRevolution, 0.0,
            false, false, 0.0, 0.0,
            0, 0.0, 0.0,
            true, true, true);

        if (feature == null)
        {
            throw new InvalidOperationException(
                "[STUDGEN-001] Failed to revolve the stud body.");
        }

        // Clearing first keeps the marked profile and axis from carrying into later selections.
        model.ClearSelection2(true);
        SketchDefinitionTools.SetFeatureName(model, feature, "BodyRevolve");
    }

    private static void CutEndChamfers(
        SldWorks application, ModelDoc2 model, StudGeometry geometry)
    {
        StudChamferProfile profile =
            StudChamferProfileBuilder.CreateProfileSketch(application, model, geometry);

        SelectRevolveProfile(
            model,
            profile.SketchFeature,
            profile.Axis);

        // One full-turn cut removes both end triangles, since they share one sketch.
        Feature chamferCut = model.FeatureManager.FeatureRevolveCut2(
            FullRevolution, false, 0.0, 0, 0,
            true, true, false, false, false);

        if (chamferCut == null)
        {
            throw new InvalidOperationException(
                "[STUDGEN-004] Failed to cut the stud end chamfers.");
        }

        model.ClearSelection2(true);
        SketchDefinitionTools.SetFeatureName(model, chamferCut, "EndChamferCut");
    }

    private static void SelectRevolveProfile(
        ModelDoc2 model,
        Feature sketchFeature,
        global::SolidWorks.Interop.sldworks.SketchSegment axis)
    {
        model.ClearSelection2(true);
        SelectionMgr selectionManager = model.SelectionManager;
        // With contour selection off, Select2 below picks the sketch feature as a whole rather
        // than one contour of it.
        selectionManager.EnableContourSelection = false;

        if (!sketchFeature.Select2(false, 0))
        {
            throw new InvalidOperationException(
                "[STUDGEN-002] Failed to select the stud sketch to revolve.");
        }

        SelectData axisData = selectionManager.CreateSelectData();
        axisData.Mark = RevolveAxisSelectionMark;

        // Append (true) keeps the sketch selected alongside the axis; false would replace it.
        if (!axis.Select4(true, axisData))
        {
            throw new InvalidOperationException(
                "[STUDGEN-003] Failed to select the stud revolution axis.");
        }
    }
}
