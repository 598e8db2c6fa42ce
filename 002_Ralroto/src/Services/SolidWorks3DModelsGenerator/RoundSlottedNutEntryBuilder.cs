/*
 * Cuts a DIN 546 round nut's thread entry in one pass. It opens a sketch on reference plane 0,
 * draws the revolve axis and the three-sided profile from the geometry, constrains and dimensions
 * them, then closes the sketch. It then revolve-cuts the profile a full turn about the axis and
 * names the feature EntryCut. The sketch must be closed before the revolve, and each checked step
 * that comes back null aborts with an InvalidOperationException carrying an RNUTENTRY code.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // The thread entry countersink of a DIN 546 round nut: the 120° cone between
    // the thread minor diameter D1 and the entry diameter da, cut by revolving
    // its profile.
    internal static class RoundSlottedNutEntryBuilder
    {
        /// <summary>
        /// Passed to HexNutBodyBuilder.SelectReferencePlane; in this sketch X runs along the nut
        /// axis and Y is radial.
        /// </summary>
        private const int FrontPlaneIndex = 0;

        // A full turn, in radians.
        private const double FullRevolution = 2 * Math.PI;

        // The profile's three sides, in creation order.
        private const int FaceSide = 0;
        /// <summary>
        /// The geometry's points are (0, D1/2), (0, da/2) and (t, D1/2), where t is EntryDepth. The
        /// face side is the vertical at x = 0, the cone runs from da/2 down to D1/2, and the bore
        /// side closes back along D1/2.
        /// </summary>
        private const int ConeSide = 1;
        private const int BoreSide = 2;

        // Dimension text sits this fraction of the outer radius away from the profile.
        private const double TextOffsetFactor = 0.3;

        public static void CutEntry(SldWorks application, ModelDoc2 model,
            RoundSlottedNutGeometry geometry)
        {
            // Relations and dimensions need the open sketch and its segments, and the definition
            // trace runs before the sketch closes. The revolve needs the closed sketch feature
            // with the axis selected.
            string sketchName = OpenEntrySketch(model);
            SketchSegment axis = CreateEntryAxis(model.SketchManager, geometry);
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(
                model.SketchManager, geometry.GetEntryProfilePoints());

            AddEntryRelations(application, model, axis, sides);
            SketchPrimitiveBuilder.AddDimensions(application,
                delegate { AddEntryDimensions(model, geometry, axis, sides); });
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);

            Feature sketch = CloseEntrySketch(model);
            RoundSlottedNutModelGenerator.SelectRevolveProfile(model, sketch, axis);

            // 2π, a full turn, cuts the whole ring; the remaining arguments are fixed.
            Feature entry = model.FeatureManager.FeatureRevolveCut2(
                FullRevolution, false, 0, 0, 0, true, true, false, false, false);
            // Selection is cleared before the null check, so a failed cut also leaves nothing
            // selected.
            model.ClearSelection2(true);

            if (entry == null)
            {
                throw new InvalidOperationException(
                    "[RNUTENTRY-001] Failed to cut the thread entry countersink of the round slotted nut.");
            }
            SketchDefinitionTools.SetFeatureName(model, entry, "EntryCut");
        }

        private static string OpenEntrySketch(ModelDoc2 model)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, FrontPlaneIndex);
            // InsertSketch(true) toggles sketch mode: here it opens the sketch, and the same call
            // in CloseEntrySketch closes it.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[RNUTENTRY-003] Failed to open the thread entry sketch of the round slotted nut.");
            }
            return SketchDefinitionTools.SetActiveSketchName(model, "EntryProfile");
        }

        private static Feature CloseEntrySketch(ModelDoc2 model)
        {
            model.SketchManager.InsertSketch(true);
            // The sketch that was just closed is the last feature added, which is how it is found.
            Feature entry = (Feature)model.Extension.GetLastFeatureAdded();
            if (entry == null)
            {
                throw new InvalidOperationException(
                    "[RNUTENTRY-002] Failed to resolve the thread entry sketch of the round slotted nut.");
            }
            model.ClearSelection2(true);
            return entry;
        }

        // The revolve axis, from the origin to the apex of the entry cone.
        private static SketchSegment CreateEntryAxis(SketchManager sketchManager,
            RoundSlottedNutGeometry geometry)
        {
            SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate
            {
                // The axis ends at EntryApexPosition = (da/2) / tan 60°, where the cone line meets
                // the axis; da = 0.026 gives 0.013 / 1.732 ≈ 0.0075.
                axis = sketchManager.CreateCenterLine(0, 0, 0,
                    geometry.EntryApexPosition, 0, 0);
            });
            if (axis == null)
            {
                throw new InvalidOperationException(
                    "[RNUTENTRY-004] Failed to create the thread entry revolution axis.");
            }
            return axis;
        }

        private static void AddEntryRelations(SldWorks application, ModelDoc2 model,
            SketchSegment axis, SketchSegment[] sides)
        {
            SketchConstraintBuilder.AddOriginRelation(model,
                SketchConstraintBuilder.GetSegmentPoint(axis, true));
            // The origin and horizontal relations together fix the axis on the nut's centre line.
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgHORIZONTAL2D");

            // The end of the axis lies on the cone, at its apex.
            SketchConstraintBuilder.AddPointOnSegmentRelation(model,
                SketchConstraintBuilder.GetSegmentPoint(axis, false), sides[ConeSide]);

            // A vertical face side and a horizontal bore leave only da and the cone's slope for
            // the dimensions to set.
            SketchConstraintBuilder.AddSegmentRelation(model, sides[FaceSide], "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[BoreSide], "sgHORIZONTAL2D");

            // The face side starts on the body's edge.
            NutSketchTools.AddBodyEdgePierce(application, model,
                SketchConstraintBuilder.GetSegmentPoint(sides[FaceSide], true));
        }

        private static void AddEntryDimensions(ModelDoc2 model, RoundSlottedNutGeometry geometry,
            SketchSegment axis, SketchSegment[] sides)
        {
            // An outer radius of 0.03, for example, puts the text 0.009 from the profile.
            double offset = geometry.OuterRadius * TextOffsetFactor;

            // da is dimensioned as a diameter about the axis, taken from the face side's end point
            // at da/2.
            SketchConstraintBuilder.AddAxisDiameterDimension(model,
                SketchConstraintBuilder.GetSegmentPoint(sides[FaceSide], false), axis,
                new double[] { -offset, geometry.EntryRadius / 2, 0 },
                "da");

            // The entry angle, measured between the cone and the bore side.
            double[] text = NutSketchTools.GetAngleTextPoint(geometry.EntryDepth,
                geometry.MinorRadius, -1, 0, -geometry.EntryDepth,
                geometry.EntryRadius - geometry.MinorRadius, offset);
            // In the drawn profile the cone and the horizontal bore meet at 60°, half of the 120°
            // included angle.
            SketchConstraintBuilder.AddAngleDimension(model, sides[ConeSide], sides[BoreSide],
                text[0], text[1], "EntryAngle");
        }

        /// <summary>
        /// The names given to the two dimensions above, in the order they are added.
        /// </summary>
        internal static readonly string[] DimensionNames = { "da", "EntryAngle" };
    }
}
