/*
 * Cuts a rectangular slot into the part. A rectangle is sketched on a reference plane, given
 * relations and dimensions, and closed, and a cut feature is run from that sketch. CutSlot drives
 * the sequence. SketchSlot opens the plane sketch, draws and constrains the rectangle, and returns
 * the closed sketch feature. SelectSlotSketch then makes that sketch the only selection, so
 * FeatureCut4 uses it as the profile. Each failing step throws InvalidOperationException with its
 * own code.
 */
using System;

using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
  internal static class SpringPinSlotCutter
  {
    /// <summary>
    /// Index handed to ReferencePlaneSelector.GetReferencePlane; the plane it returns hosts the
    /// slot sketch.
    /// </summary>
    private const int RightPlaneIndex = 2;

    /// <summary>
    /// Names given to the two sketch dimensions in AddSlotDimensions; the strings used there must
    /// stay in step with this list.
    /// </summary>
    internal static readonly string[] DimensionNames = { "SlotWidth", "SlotHeight" };

    public static void CutSlot(SldWorks application, ModelDoc2 model, SpringPinGeometry geometry)
    {
      Feature sketch = SketchSlot(application, model, geometry);
      SelectSlotSketch(model, sketch);

      // Works on the current selection, so it depends on SelectSlotSketch having left the slot
      // sketch as the sole selected item; a null result means no cut was created.
      Feature cut = model.FeatureManager.FeatureCut4(
        false, false, false, 1, 1, 0, 0,
        false, false, false, false, 0, 0, false, false,
        false, false, false, true, true, false, false,
        false, 0, 0, false, false);
      if (cut == null)
      {
        throw new InvalidOperationException(
          "[SPRINGPINSLOT-001] Failed to cut the spring pin slot.");
      }

      SketchDefinitionTools.SetFeatureName(model, cut, "SlotCut");
    }

    private static Feature SketchSlot(SldWorks application, ModelDoc2 model, SpringPinGeometry geometry)
    {
      // The plane sketch must be open first, because the naming, drawing and constraint calls
      // below all work on the active sketch.
      OpenRightSketch(model);

      string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "SlotProfile");
      RectangleSketch slot = SketchPrimitiveBuilder.CreateRectangle(
        model.SketchManager, 0, geometry.SlotHeight / 2.0, geometry.SlotWidth, geometry.SlotHeight);
      AddSlotRelations(model, slot);
      SketchPrimitiveBuilder.AddDimensions(application, () => AddSlotDimensions(model, slot, geometry));
      // Runs after both relations and dimensions, so it reports on the finished constraint set.
      SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);

      // InsertSketch(true) while a sketch is active closes it; the just-closed sketch is then the
      // last feature added, which the lookup below returns.
      model.SketchManager.InsertSketch(true);
      Feature result = model.Extension.GetLastFeatureAdded() as Feature;
      if (result == null)
      {
        throw new InvalidOperationException(
          "[SPRINGPINSLOT-002] Failed to resolve the spring pin slot sketch.");
      }

      return result;
    }

    private static void OpenRightSketch(ModelDoc2 model)
    {
      // Selection is cleared before Select2(false, 0) so the plane becomes the only selection for
      // InsertSketch; a missing plane and a failed selection raise the same error.
      Feature rightPlane = ReferencePlaneSelector.GetReferencePlane(model, RightPlaneIndex);
      model.ClearSelection2(true);
      if (rightPlane == null || !rightPlane.Select2(false, 0))
      {
        throw new InvalidOperationException(
          "[SPRINGPINSLOT-003] Right reference plane was not found.");
      }

      // With the plane selected this opens a sketch on it; ActiveSketch stays null if that did not
      // happen.
      model.SketchManager.InsertSketch(true);
      if (model.SketchManager.ActiveSketch == null)
      {
        throw new InvalidOperationException(
          "[SPRINGPINSLOT-004] Failed to open the spring pin slot sketch.");
      }
    }

    private static void SelectSlotSketch(ModelDoc2 model, Feature sketch)
    {
      // The earlier selection is cleared and contour selection switched off, so Select2 picks the
      // sketch feature itself as the whole cut profile.
      model.ClearSelection2(true);
      ((dynamic)model.SelectionManager).EnableContourSelection = false;
      if (!sketch.Select2(false, 0))
      {
        throw new InvalidOperationException(
          "[SPRINGPINSLOT-005] Failed to select the spring pin slot sketch.");
      }
    }

    private static void AddSlotRelations(ModelDoc2 model, RectangleSketch slot)
    {
      // Index 0 of each pair is used as bottom or left and index 1 as top or right;
      // ConnectClosedContour receives them in loop order bottom, left, top, right.
      SketchSegment bottom = slot.HorizontalSides[0];
      SketchSegment top = slot.HorizontalSides[1];
      SketchSegment left = slot.VerticalSides[0];
      SketchSegment right = slot.VerticalSides[1];

      WasherSketchBuilder.ConnectClosedContour(model, new[] { bottom, left, top, right });
      foreach (SketchSegment sideSegment in slot.HorizontalSides)
      {
        SketchConstraintBuilder.AddSegmentRelation(model, sideSegment, "sgHORIZONTAL2D");
      }

      foreach (SketchSegment sideSegment in slot.VerticalSides)
      {
        SketchConstraintBuilder.AddSegmentRelation(model, sideSegment, "sgVERTICAL2D");
      }

      // Ties the bottom side to the sketch origin through the midpoint helper; this fixes the
      // rectangle's position, while the dimensions only fix its size.
      SketchDefinitionTools.AddOriginMidpointRelation(model, bottom);
    }

    private static void AddSlotDimensions(ModelDoc2 model, RectangleSketch slot, SpringPinGeometry geometry)
    {
      // The bottom side carries SlotWidth and the right side carries SlotHeight.
      SketchConstraintBuilder.AddSegmentLengthDimension(
        model, slot.HorizontalSides[0], true, 0, -geometry.WallThickness, "SlotWidth");
      SketchConstraintBuilder.AddSegmentLengthDimension(
        model, slot.VerticalSides[1], false, 0, geometry.SlotHeight / 2.0, "SlotHeight");
    }
  }
}
