/*
 * Builds a SolidWorks part for a T-slot nut from checked TSlotNutGeometry. Generate runs a fixed
 * sequence: first it sketches a dimensioned body profile on the front plane and extrudes it
 * symmetrically by the base width. Next it sketches the minor-diameter circle on the top plane and
 * cuts it through all in both directions. Last it adds a cosmetic thread. Each step works on the
 * sketch or selection the previous one left, so the order matters, and each failure throws
 * InvalidOperationException with a TSLOTGEN code.
 */
using ralroto.Models.StandardProducts;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class TSlotNutModelGenerator
    {
        // Standard SolidWorks reference planes.
        private const int FrontPlaneIndex = 0;
        private const int TopPlaneIndex = 1;

        /// <summary>
        /// ExtrudeBody renames the extrusion dimension with this name to "e", and SketchThreadHole
        /// passes the same string as the name of the hole diameter dimension.
        /// </summary>
        private const string ExtrusionDepthDimensionName = "D1";

        public ModelDoc2 Generate(SldWorks application, StandardProductParameters parameters)
        {
            ValidateApplication(application);

            // Geometry is read and checked before any document is created, so bad or null
            // parameters fail without opening an empty part.
            var geometry = TSlotNutGeometry.Create(parameters);
            var model = HexNutBodyBuilder.CreatePartDocument(application);

            SketchBodyProfile(application, model, geometry);
            ExtrudeBody(model, geometry);
            CutThreadHole(application, model, geometry);
            // The cosmetic thread uses the nominal diameter over the full overall height, while
            // the cut hole itself has the minor diameter.
            InternalThreadBuilder.AddCosmeticThread(model, geometry.ThreadDiameter, geometry.OverallHeight, geometry.ThreadCallout);

            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[TSLOTGEN-001] SolidWorks application is not connected.");
            }
        }

        private static void SketchBodyProfile(SldWorks application, ModelDoc2 model, TSlotNutGeometry geometry)
        {
            OpenSketch(model, FrontPlaneIndex);
            var state = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");

            var sketchManager = model.SketchManager;
            // The ten points give ten sides, which TSlotNutSketchConstraints addresses by
            // position.
            var sides = SketchPrimitiveBuilder.CreateClosedProfile(sketchManager, geometry.GetProfilePoints());
            var axis = TSlotNutSketchConstraints.CreateSymmetryAxis(sketchManager, geometry);

            TSlotNutSketchConstraints.AddBodyRelations(model, sides, axis);
            TSlotNutSketchConstraints.AddBodyDimensions(application, model, sides, geometry);

            // No InsertSketch call closes this sketch here; ExtrudeBody runs next while it is
            // still active.
            SketchDefinitionTools.TraceIncompleteDefinition(model, state);
        }

        private static void ExtrudeBody(ModelDoc2 model, TSlotNutGeometry geometry)
        {
            // The mid-plane end condition splits the depth evenly across the front plane, so for e
            // = 20 the body spans 10 on either side.
            var feature = model.FeatureManager.FeatureExtrusion2(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondMidPlane,
                (int)swEndConditions_e.swEndCondBlind,
                geometry.Length,
                0.0,
                false, false, false, false,
                0.0, 0.0,
                false, false, false, false,
                true, true, true,
                (int)swStartConditions_e.swStartSketchPlane,
                0.0,
                false);
            if (feature == null)
            {
                throw new InvalidOperationException("[TSLOTGEN-003] Failed to extrude the T-slot nut profile.");
            }

            SketchDefinitionTools.SetFeatureName(model, feature, "BodyExtrusion");
            SketchDefinitionTools.SetFeatureDimensionName(feature, ExtrusionDepthDimensionName, "e");
            model.ClearSelection2(true);
        }

        private static void CutThreadHole(SldWorks application, ModelDoc2 model, TSlotNutGeometry geometry)
        {
            var sketch = SketchThreadHole(application, model, geometry);

            model.ClearSelection2(true);
            // The closed hole sketch must be the only selection, because FeatureCut4 uses it as
            // the cut profile.
            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[TSLOTGEN-004] Failed to select the T-slot nut hole sketch.");
            }

            // The sketch plane passes through the origin at shoulder level, so the cut runs
            // through all in both directions: up through the neck and down through the base.
            var cut = model.FeatureManager.FeatureCut4(
                false, false, false,
                (int)swEndConditions_e.swEndCondThroughAll,
                (int)swEndConditions_e.swEndCondThroughAll,
                0.0, 0.0,
                false, false, false, false,
                0.0, 0.0,
                false, false, false, false,
                false,
                true, true, false, false, false,
                (int)swStartConditions_e.swStartSketchPlane,
                0.0,
                false, false);
            if (cut == null)
            {
                throw new InvalidOperationException("[TSLOTGEN-005] Failed to cut the T-slot nut threaded hole.");
            }

            SketchDefinitionTools.SetFeatureName(model, cut, "ThreadHoleCut");
            model.ClearSelection2(true);
        }

        private static Feature SketchThreadHole(SldWorks application, ModelDoc2 model, TSlotNutGeometry geometry)
        {
            OpenSketch(model, TopPlaneIndex);
            var state = SketchDefinitionTools.SetActiveSketchName(model, "ThreadHoleProfile");

            var sketchManager = model.SketchManager;
            // The circle is centred on the origin at the minor radius, so the hole matches the
            // thread minor diameter D1.
            var hole = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0.0, 0.0, geometry.MinorRadius);
            SketchConstraintBuilder.AddOriginRelation(model, SketchDefinitionTools.GetArcCenter(hole));

            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                // The label is placed down and to the left, at 1.4 times the radius on both axes,
                // clear of the circle.
                SketchConstraintBuilder.AddDiameterDimension(model, hole,
                    -geometry.MinorRadius * 1.4, -geometry.MinorRadius * 1.4,
                    ExtrusionDepthDimensionName);
            });

            SketchDefinitionTools.TraceIncompleteDefinition(model, state);
            // This second InsertSketch call closes the sketch, which makes it the last feature
            // added so it can be fetched below.
            sketchManager.InsertSketch(true);

            var sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[TSLOTGEN-006] Failed to resolve the T-slot nut hole sketch.");
            }

            return sketch;
        }

        private static void OpenSketch(ModelDoc2 model, int planeIndex)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, planeIndex);
            model.SketchManager.InsertSketch(true);
            // InsertSketch toggles sketch mode, so a null active sketch means that no sketch
            // opened on the selected plane.
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[TSLOTGEN-002] Failed to open a T-slot nut sketch.");
            }
        }
    }
}
