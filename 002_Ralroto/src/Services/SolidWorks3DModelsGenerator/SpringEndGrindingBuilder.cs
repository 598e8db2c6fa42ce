/*
 * Cuts the ground ends of a spring by drawing a rectangle on the axis plane over the part to keep
 * and removing everything outside it. CutGroundEnds runs a fixed order: draw and constrain the
 * rectangle, dimension it in one dimensioning pass, close the sketch, take it as the last added
 * feature, name it and link its width to the control sketch's mean diameter by equation, then
 * select it and cut. Most steps clear the selection before and after, since constraints and
 * dimensions act on whatever is currently selected.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
internal sealed class SpringEndGrindingBuilder
{
    public void CutGroundEnds(SldWorks application, ModelDoc2 model, SpringGeometry geometry, Feature controlSketch)
    {
        // Without a ground end there is nothing to cut, so no sketch or feature is created.
        if (!geometry.HasGroundEnd) return;
        SpringControlSketchBuilder.OpenSketchOnAxisPlane(model);
        RectangleSketch keepArea = CreateKeepArea(model, geometry);
        AnchorKeepArea(model, keepArea, geometry, controlSketch);
        object widthDimension = AddKeepAreaDimensions(application, model, keepArea, geometry);
        SketchDefinitionTools.TraceIncompleteDefinition(model, SpringFeatureNames.EndCutSketch);
        // Closing the sketch here makes it the last added feature that GetCutProfile picks up
        // next; a feature created in between would be taken instead.
        model.SketchManager.InsertSketch(true);
        Feature cutProfile = GetCutProfile(model);
        LinkKeepAreaWidth(model, geometry, cutProfile, widthDimension);
        SelectCutProfile(model, cutProfile);
        Feature cut = CreateOutwardCut(model);
        if (cut == null) throw new InvalidOperationException("[SPRINGGRIND-001] Failed to cut the ground spring ends.");
        model.ClearSelection2(true);
        SpringEquationLinker.SetFeatureName(model, cut, SpringFeatureNames.EndCut);
    }

    private static Feature CreateOutwardCut(ModelDoc2 model)
    {
        // Sd false with both end conditions through all cuts both ways from the sketch plane, and
        // Flip true removes material outside the closed profile instead of inside, so only the
        // spring within the rectangle remains.
        return model.FeatureManager.FeatureCut4(
            false,
            true,
            false,
            (int)swEndConditions_e.swEndCondThroughAll,
            (int)swEndConditions_e.swEndCondThroughAll,
            0.0,
            0.0,
            false,
            false,
            false,
            false,
            0.0,
            0.0,
            false,
            false,
            false,
            false,
            false,
            true,
            true,
            false,
            false,
            false,
            (int)swStartConditions_e.swStartSketchPlane,
            0.0,
            false,
            false);
    }

    private static Feature GetCutProfile(ModelDoc2 model)
    {
        Feature profile = model.Extension.GetLastFeatureAdded() as Feature;
        if (profile == null) throw new InvalidOperationException("[SPRINGGRIND-009] Failed to resolve the end grinding sketch.");
        return profile;
    }

    private static void SelectCutProfile(ModelDoc2 model, Feature profile)
    {
        model.ClearSelection2(true);
        // Contour selection is switched off so the whole sketch, not one region of it, is selected
        // as the cut profile.
        model.SelectionManager.EnableContourSelection = false;
        if (!profile.Select2(false, 0)) throw new InvalidOperationException("[SPRINGGRIND-002] Failed to select the end grinding sketch.");
    }

    private static RectangleSketch CreateKeepArea(ModelDoc2 model, SpringGeometry geometry)
    {
        double radius = geometry.OuterRadius;
        // A ground end puts its side exactly at the spring end, so the wire is trimmed there; a
        // non-ground end pushes the side one outer radius further out. Example: FreeLength 0.05,
        // OuterRadius 0.01, only the start ground gives left 0, right 0.06, centre 0.03, span
        // 0.06.
        double left = SpringEndForms.IsGround(geometry.StartEnd) ? 0.0 : -radius;
        double right = SpringEndForms.IsGround(geometry.EndEnd) ? geometry.FreeLength : geometry.FreeLength + radius;
        return SketchPrimitiveBuilder.CreateRectangle(model.SketchManager, (left + right) / 2.0, 0.0, right - left, GetKeepAreaWidth(geometry));
    }

    private static double GetKeepAreaWidth(SpringGeometry geometry)
    {
        // Equals the outer diameter plus one radial size, so the rectangle reaches past the coils
        // radially and the cut trims only along the axis. Example: outer radius 10 mm, radial size
        // 2 mm give mean radius 9 mm and width 22 mm against a 20 mm outer diameter.
        return 2.0 * (geometry.MeanRadius + geometry.RadialSize);
    }

    private static void AnchorKeepArea(ModelDoc2 model, RectangleSketch keepArea, SpringGeometry geometry, Feature controlSketch)
    {
        SpringControlSketchBuilder.ConnectRectangleCorners(model, keepArea);
        AddConstraint(model, keepArea.HorizontalSides[0], "sgHORIZONTAL2D");
        AddConstraint(model, keepArea.HorizontalSides[1], "sgHORIZONTAL2D");
        AddConstraint(model, keepArea.VerticalSides[0], "sgVERTICAL2D");
        AddConstraint(model, keepArea.VerticalSides[1], "sgVERTICAL2D");
        // The first ground side is pinned with its midpoint on the control point, which also
        // centres the rectangle on the axis; a second ground side then only needs to be coincident
        // with its point, as centring is already fixed.
        bool groundByEdge = false;
        if (SpringEndForms.IsGround(geometry.StartEnd))
        {
            AnchorSideToPoint(model, controlSketch, keepArea.VerticalSides[1], 0.0, true);
            groundByEdge = true;
        }
        if (SpringEndForms.IsGround(geometry.EndEnd))
        {
            AnchorSideToPoint(model, controlSketch, keepArea.VerticalSides[0], geometry.FreeLength, !groundByEdge);
        }
    }

    private static void AnchorSideToPoint(ModelDoc2 model, Feature controlSketch, SketchSegment side, double x, bool centerOnPoint)
    {
        model.ClearSelection2(true);
        SpringControlSketchBuilder.SelectControlPoint(controlSketch, x, 0.0, false);
        // The control point is selected first and the side appended, so the constraint applies to
        // the pair.
        if (!side.Select4(true, null)) throw new InvalidOperationException("[SPRINGGRIND-003] Failed to select a grinding rectangle side.");
        model.SketchAddConstraints(centerOnPoint ? "sgATMIDDLE" : "sgCOINCIDENT");
        model.ClearSelection2(true);
    }

    private static void AddConstraint(ModelDoc2 model, SketchSegment segment, string constraintId)
    {
        model.ClearSelection2(true);
        if (!segment.Select4(false, null)) throw new InvalidOperationException("[SPRINGGRIND-004] Failed to select a grinding rectangle side.");
        model.SketchAddConstraints(constraintId);
        model.ClearSelection2(true);
    }

    private static object AddKeepAreaDimensions(SldWorks application, ModelDoc2 model, RectangleSketch keepArea, SpringGeometry geometry)
    {
        object widthDimension = null;
        // All dimensions are added inside one AddDimensions callback; widthDimension is captured
        // by the delegate so it can be linked after the sketch is closed.
        SketchPrimitiveBuilder.AddDimensions(application, delegate()
        {
            widthDimension = AddWidthDimension(model, keepArea, geometry);
            AddFreeSideDimension(model, keepArea.VerticalSides[1], geometry.StartEnd, geometry);
            AddFreeSideDimension(model, keepArea.VerticalSides[0], geometry.EndEnd, geometry);
        });
        model.ClearSelection2(true);
        return widthDimension;
    }

    private static object AddWidthDimension(ModelDoc2 model, RectangleSketch keepArea, SpringGeometry geometry)
    {
        model.ClearSelection2(true);
        if (!keepArea.HorizontalSides[0].Select4(false, null) || !keepArea.HorizontalSides[1].Select4(true, null))
            throw new InvalidOperationException("[SPRINGGRIND-005] Failed to select the grinding rectangle sides.");
        object dimension = model.AddVerticalDimension2(geometry.FreeLength * 1.2, 0.0, 0.0);
        if (dimension == null) throw new InvalidOperationException("[SPRINGGRIND-006] Failed to add the grinding rectangle width dimension.");
        model.ClearSelection2(true);
        return dimension;
    }

    private static void LinkKeepAreaWidth(ModelDoc2 model, SpringGeometry geometry, Feature cutSketch, object widthDimension)
    {
        // The sketch is renamed before linking because the equation refers to the width as
        // CutWidth@EndCutProfile; the expression D_m + 2 * radial size matches the width formula
        // used when drawing.
        SpringEquationLinker.SetFeatureName(model, cutSketch, SpringFeatureNames.EndCutSketch);
        SpringEquationLinker.LinkDimension(model, SpringEquationLinker.GetDimension(widthDimension), SpringFeatureNames.EndCutWidth,
            SpringFeatureNames.EndCutSketch, SpringFeatureNames.GetReference(SpringFeatureNames.MeanDiameter, SpringFeatureNames.ControlSketch)
            + " + 2 * " + SpringFeatureNames.GetRadialSizeReference(geometry));
    }

    private static void AddFreeSideDimension(ModelDoc2 model, SketchSegment side, SpringEndForm form, SpringGeometry geometry)
    {
        // Ground sides are held by control points instead. As this runs only when at least one end
        // is ground, at most one side is dimensioned, so FreeSidePosition names at most one
        // dimension.
        if (SpringEndForms.IsGround(form)) return;
        model.ClearSelection2(true);
        SpringControlSketchBuilder.SelectOrigin(model, false);
        if (!side.Select4(true, null)) throw new InvalidOperationException("[SPRINGGRIND-007] Failed to select a free grinding rectangle side.");
        object dimension = model.AddHorizontalDimension2(geometry.FreeLength / 2.0, geometry.OuterRadius * 2.4, 0.0);
        if (dimension == null) throw new InvalidOperationException("[SPRINGGRIND-008] Failed to add a grinding rectangle position dimension.");
        SpringEquationLinker.SetDimensionName(dimension, SpringFeatureNames.FreeSidePosition);
        model.ClearSelection2(true);
    }
}

}
