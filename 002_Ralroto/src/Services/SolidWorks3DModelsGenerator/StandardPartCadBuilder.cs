namespace ralroto.Services.SolidWorks3DModelsGenerator;

using global::SolidWorks.Interop.sldworks;
using global::SolidWorks.Interop.swconst;
using System;

/// <summary>
/// Infrastructure for fastener/stud part document creation. Workflow concerns
/// (geometry validation, revolve operations, thread cosmetics) belong to
/// concrete generators, not to this class.
/// </summary>
internal static class StandardPartCadBuilder
{
    /// <summary>
    /// Creates a new SolidWorks part document from the application's
    /// configured default part template. Throws if the application is not
    /// visible (driving dimensions during sketch editing need visible
    /// SolidWorks) or no template is configured.
    /// </summary>
    internal static ModelDoc2 CreatePart(SldWorks application)
    {
        // Every later call dereferences the application, so a missing connection fails here with a
        // coded message.
        if (application == null)
        {
            throw new ArgumentNullException(
                "application",
                "[PARTCAD-001] SolidWorks is not connected.");
        }

        // Checked before any document is created so that no half-built part is left open when
        // SolidWorks is hidden.
        if (!application.Visible)
        {
            throw new InvalidOperationException(
                "[PARTCAD-024] SolidWorks must be visible to create driving sketch dimensions.");
        }

        // An empty or whitespace path means no default part template is set; NewDocument is never
        // called with it.
        string templatePath = application.GetUserPreferenceStringValue(
            (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);

        if (string.IsNullOrWhiteSpace(templatePath))
        {
            throw new InvalidOperationException(
                "[PARTCAD-002] Default part template is not configured.");
        }

        // The paper size and dimensions are zero because a part template has no drawing sheet.
        ModelDoc2 model =
            application.NewDocument(templatePath, 0, 0.0, 0.0)
            as ModelDoc2;

        if (model == null)
        {
            throw new InvalidOperationException(
                "[PARTCAD-003] Failed to create a part document.");
        }

        return model;
    }

    /// <summary>
    /// Opens a sketch on one of the three default reference planes. The
    /// concrete generator is responsible for adding whatever geometry is
    /// required and closing the sketch.
    /// </summary>
    internal static void OpenSketch(ModelDoc2 model, int planeIndex = 0)
    {
        // The plane is selected without appending, so earlier selections are cleared first to keep
        // them from becoming the sketch target.
        model.ClearSelection2(true);

        Feature planeFeature =
            ReferencePlaneSelector.GetReferencePlane(model, planeIndex);

        if (planeFeature == null || !planeFeature.Select2(false, 0))
        {
            throw new InvalidOperationException(
                "[PARTCAD-004] Reference plane is unavailable.");
        }

        // InsertSketch toggles sketch mode; the active sketch is checked afterwards because the
        // call itself returns nothing to test.
        model.SketchManager.InsertSketch(true);

        if (model.SketchManager.ActiveSketch == null)
        {
            throw new InvalidOperationException(
                "[PARTCAD-005] Failed to open the profile sketch.");
        }
    }

    /// <summary>
    /// Blind (or mid-plane) one-direction extrusion of the closed sketch,
    /// optionally starting at an offset from the sketch plane.
    /// </summary>
    internal static Feature Extrude(
        ModelDoc2 model,
        double depth,
        double offset = 0.0,
        bool midPlane = false)
    {
        // FeatureExtrusion2 acts on the current selection, so nothing stale may remain selected.
        model.ClearSelection2(true);

        const bool SingleDirection = true;
        const int BlindEndCondition =
            (int)swEndConditions_e.swEndCondBlind;

        // A start offset of exactly zero uses start condition 0 (the sketch plane); any other
        // value, including a negative one, switches to an offset start.
        Feature feature = model.FeatureManager.FeatureExtrusion2(
            SingleDirection, false, false,
            midPlane ? (int)swEndConditions_e.swEndCondMidPlane : BlindEndCondition,
            0, depth, 0.0, false, false, false, false,
            0.0, 0.0, false, false, false, false, true, true, true,
            offset == 0.0 ? 0
                : (int)swStartConditions_e.swStartOffset,
            offset, false);

        if (feature == null)
        {
            throw new InvalidOperationException(
                "[PARTCAD-006] Failed to extrude the standard part profile.");
        }

        return feature;
    }

    /// <summary>
    /// Finalizes the part: hides the visible sketch profiles of the generated
    /// feature, restores an isometric view and zooms to fit. The profiles are
    /// hidden, not deleted.
    /// </summary>
    internal static void FinishPart(ModelDoc2 model, Feature generatedFeature)
    {
        model.ClearSelection2(true);

        // The sketch is hidden while nothing else is selected, so BlankSketch acts only on the
        // profile selected inside.
        HideGeneratedProfile(model, generatedFeature);

        model.ClearSelection2(true);
        // A zoom applied before the view change would fit the old orientation, so the isometric
        // view comes first.
        model.ShowNamedView2("*Isometric", (int)swStandardViews_e.swIsometricView);
        model.ViewZoomtofit2();

        ModelView view = model.ActiveView as ModelView;

        // The active view can be null, so the redraw is skipped instead of failing.
        if (view != null)
        {
            view.GraphicsRedraw(null);
        }
    }

    private static void HideGeneratedProfile(
        ModelDoc2 model, Feature generatedFeature)
    {
        // A null feature gives no sub-features, so the method does nothing.
        Feature subFeature = generatedFeature == null
            ? null
            : generatedFeature.GetFirstSubFeature() as Feature;

        while (subFeature != null)
        {
            // Only profile sketches that are still shown are hidden; already hidden ones are
            // skipped, so a repeated call changes nothing.
            if (subFeature.GetTypeName2() == "ProfileFeature" &&
                subFeature.Visible == (int)swVisibilityState_e.swVisibilityStateShown)
            {
                // Each profile replaces the selection, so BlankSketch never hides more than one
                // sketch at a time.
                if (!subFeature.Select2(false, 0))
                {
                    throw new InvalidOperationException(
                        "[PARTCAD-026] Failed to select the generated profile for hiding.");
                }
                model.BlankSketch();
            }

            subFeature = subFeature.GetNextSubFeature() as Feature;
        }
    }
}
