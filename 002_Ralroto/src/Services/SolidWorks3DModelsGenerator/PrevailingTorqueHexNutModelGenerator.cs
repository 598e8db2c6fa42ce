/*
 * Builds a prevailing-torque hex nut as a SolidWorks part. GenerateNut derives the geometry and
 * creates the part document. It then revolves a body section, cuts the hexagon flats through that
 * body, revolves a collar section on the body's top face, adds a cosmetic thread and zooms to fit.
 * Both revolves go through RevolveSection, which opens a sketch on the front plane, draws a
 * centerline and a closed profile, and hands them to a constraint callback. It then closes the
 * sketch and selects the sketch and the axis with separate marks before the revolve is created.
 * Every failed step throws an InvalidOperationException with a coded message.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class PrevailingTorqueHexNutModelGenerator
    {
        /// <summary>
        /// Indices passed to HexNutBodyBuilder.SelectReferencePlane: revolve sections are sketched
        /// on index 0 and the hexagon on index 2.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        private const int RightPlaneIndex = 2;
        /// <summary>
        /// Selection marks that tell the profile sketch (0) apart from the centerline (16) when
        /// both are selected together before FeatureRevolve2.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// 2π radians, so each revolve sweeps a closed solid of revolution rather than a partial
        /// sector.
        /// </summary>
        private const double FullRevolution = 2d * Math.PI;
        /// <summary>
        /// Sets how far the centerline runs past each end of the nut. For example, a Height of 0.01
        /// m gives an overhang of 0.003 m, so the axis spans x = -0.003 to 0.013.
        /// </summary>
        private const double AxisLengthRatio = 0.3d;
        private const bool ReverseCutAlongNut = true;
        private const bool CutOutsideHexagon = true;

        /// <summary>
        /// Throws ArgumentNullException before any geometry or document work if application is
        /// null. Otherwise it returns the new part document with all features built.
        /// </summary>
        public ModelDoc2 GenerateNut(
            SldWorks application,
            ralroto.Models.StandardProducts.StandardProductParameters parameters)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[PTNUTGEN-001] SolidWorks application is not connected.");
            }

            // Geometry is computed once, before the document exists, so every later step reads the
            // same dimensions.
            HexNutGeometry geometry = HexNutGeometry.CreatePrevailingTorque(parameters);
            ModelDoc2 model = HexNutBodyBuilder.CreatePartDocument(application);
            // The order matters. The hexagon cut comes after the body revolve, so it has material
            // to trim. The collar is revolved after the cut, so the cut does not trim it and the
            // collar keeps its round outline up to the flat radius.
            RevolveNutBody(application, model, geometry);
            CutHexagonFlats(application, model, geometry);
            RevolveInsertCollar(application, model, geometry);
            HexNutBodyBuilder.AddCosmeticThread(model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        private static void RevolveNutBody(SldWorks application, ModelDoc2 model, HexNutGeometry geometry)
        {
            // The callback runs while the section sketch is still open, so the body relations and
            // dimensions land in that sketch.
            Feature body = RevolveSection(
                model,
                geometry,
                GetBodyProfilePoints(geometry),
                "BodyProfile",
                delegate(SketchSegment axis, SketchSegment[] sides)
                {
                    PrevailingTorqueHexNutSketchConstraints.ConstrainBody(application, model, geometry, axis, sides);
                });
            // A null return from the revolve means the feature was not created. The check keeps
            // SetFeatureName from receiving null.
            if (body == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-002] Failed to revolve the steel nut body.");
            }

            SketchDefinitionTools.SetFeatureName(model, body, "BodyRevolve");
        }

        private static void RevolveInsertCollar(SldWorks application, ModelDoc2 model, HexNutGeometry geometry)
        {
            // Same flow as the body revolve. The collar profile starts on the body's top face, and
            // its constraint callback ties the section to the existing body edge.
            Feature collar = RevolveSection(
                model,
                geometry,
                GetCollarProfilePoints(geometry),
                "CollarProfile",
                delegate(SketchSegment axis, SketchSegment[] sides)
                {
                    PrevailingTorqueHexNutSketchConstraints.ConstrainCollar(application, model, geometry, axis, sides);
                });
            if (collar == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-003] Failed to revolve the insert collar.");
            }

            SketchDefinitionTools.SetFeatureName(model, collar, "CollarRevolve");
        }

        /// <summary>
        /// Steps: open a sketch, name it, draw the axis and then the profile, constrain them
        /// through the callback, and report an incomplete definition. It then closes the sketch,
        /// selects sketch and axis, and revolves. It returns the revolve feature or null, and the
        /// callers check for null.
        /// </summary>
        private static Feature RevolveSection(
            ModelDoc2 model,
            HexNutGeometry geometry,
            double[][] points,
            string sketchBaseName,
            Action<SketchSegment, SketchSegment[]> constrainSection)
        {
            OpenProfileSketch(model);
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, sketchBaseName);
            SketchManager sketchManager = model.SketchManager;
            // The axis is drawn before the profile so the callback receives both segments to
            // relate.
            SketchSegment axis = CreateRevolutionAxis(sketchManager, geometry);
            SketchSegment[] profile = SketchPrimitiveBuilder.CreateClosedProfile(sketchManager, points);
            constrainSection(axis, profile);
            // Reports an under-defined sketch while it is still active, before it is closed.
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // The sketch must be closed before it can be selected as a feature for the revolve.
            Feature sketch = CloseProfileSketch(model);
            SelectRevolveProfile(model, sketch, axis);
            // Arguments request a single-direction, solid, non-thin, non-cut blind revolve of
            // FullRevolution, merged into existing bodies (Merge is true). The thin-wall values
            // are passed but unused, because IsThin is false.
            Feature revolve = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                FullRevolution,
                0d,
                false,
                false,
                0d,
                0d,
                (int)swThinWallType_e.swThinWallOneDirection,
                0d,
                0d,
                true,
                true,
                true);
            // Clears the selection so that the next feature starts from an empty selection.
            model.ClearSelection2(true);
            return revolve;
        }

        /// <summary>
        /// Points are (axial x, radial y) pairs, drawn in this order. They run from the bore at x =
        /// 0 out to the flat radius, chamfer out to the corner radius, run along the corner
        /// cylinder, chamfer back in to the flat radius at the body top, and drop to the bore. The
        /// constraint class relies on this order and addresses the sides as bottom face, first
        /// chamfer, corner cylinder, second chamfer, top face and bore.
        /// </summary>
        private static double[][] GetBodyProfilePoints(HexNutGeometry geometry)
        {
            double boreRadius = geometry.MinorRadius;
            double flatRadius = geometry.FlatRadius;
            double cornerRadius = geometry.CornerRadius;
            double bodyHeight = geometry.NutBodyHeight;
            return new[]
            {
                new[] { 0d, boreRadius },
                new[] { 0d, flatRadius },
                new[] { geometry.GetChamferHeight(geometry.FirstChamferAngle), cornerRadius },
                new[] { bodyHeight - geometry.GetChamferHeight(geometry.SecondChamferAngle), cornerRadius },
                new[] { bodyHeight, flatRadius },
                new[] { bodyHeight, boreRadius }
            };
        }

        /// <summary>
        /// The collar section begins at x = NutBodyHeight, where the body ends, and reaches the
        /// full Height. It has five sides: bottom, cylinder at the flat radius, chamfer inward by
        /// ChamferDepth, top and bore. The constraint class indexes them in that order.
        /// </summary>
        private static double[][] GetCollarProfilePoints(HexNutGeometry geometry)
        {
            double boreRadius = geometry.MinorRadius;
            double flatRadius = geometry.FlatRadius;
            double bodyHeight = geometry.NutBodyHeight;
            double height = geometry.Height;
            double secondChamferHeight = geometry.GetChamferHeight(geometry.SecondChamferAngle);
            return new[]
            {
                new[] { bodyHeight, boreRadius },
                new[] { bodyHeight, flatRadius },
                new[] { height - secondChamferHeight, flatRadius },
                new[] { height, flatRadius - geometry.ChamferDepth },
                new[] { height, boreRadius }
            };
        }

        /// <summary>
        /// InsertSketch(true) toggles sketch mode on the selected plane. A null ActiveSketch
        /// afterwards means no sketch was opened.
        /// </summary>
        private static void OpenProfileSketch(ModelDoc2 model)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, FrontPlaneIndex);
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-004] Failed to open the nut section sketch.");
            }
        }

        /// <summary>
        /// The second InsertSketch(true) leaves sketch mode. The sketch is then read back as the
        /// last feature added, which it is only while no other feature has been created in between.
        /// </summary>
        private static Feature CloseProfileSketch(ModelDoc2 model)
        {
            model.SketchManager.InsertSketch(true);
            Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-005] Failed to resolve the nut section sketch.");
            }

            model.ClearSelection2(true);
            return sketch;
        }

        /// <summary>
        /// The centerline lies on y = 0 along x and extends past both ends of the nut. It is
        /// created inside BuildGeometry's callback, so a failed creation leaves axis null and
        /// triggers the exception.
        /// </summary>
        private static SketchSegment CreateRevolutionAxis(SketchManager sketchManager, HexNutGeometry geometry)
        {
            double overhang = geometry.Height * AxisLengthRatio;
            SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate
            {
                axis = sketchManager.CreateCenterLine(
                    -overhang,
                    0d,
                    0d,
                    geometry.Height + overhang,
                    0d,
                    0d);
            });

            if (axis == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-006] Failed to create the nut revolution axis.");
            }

            return axis;
        }

        /// <summary>
        /// Turning off contour selection makes Select2 pick the whole sketch feature. The sketch
        /// replaces the current selection (append false) and the axis is then appended (append
        /// true), each carrying its mark for FeatureRevolve2.
        /// </summary>
        private static void SelectRevolveProfile(
            ModelDoc2 model,
            Feature sketch,
            SketchSegment axis)
        {
            model.ClearSelection2(true);
            SelectionMgr selectionManager = model.SelectionManager;
            selectionManager.EnableContourSelection = false;
            if (!sketch.Select2(false, RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException("[PTNUTGEN-007] Failed to select the nut section sketch.");
            }

            SelectData data = selectionManager.CreateSelectData();
            data.Mark = RevolveAxisSelectionMark;
            if (!axis.Select4(true, data))
            {
                throw new InvalidOperationException("[PTNUTGEN-008] Failed to select the nut revolution axis.");
            }
        }

        /// <summary>
        /// Creates, selects and cuts the hexagon sketch. Because the end condition is through-all,
        /// the depth arguments are zero. The cut removes material outside the hexagon along the
        /// nut's length, leaving the flats on the body.
        /// </summary>
        private static void CutHexagonFlats(
            SldWorks application,
            ModelDoc2 model,
            HexNutGeometry geometry)
        {
            Feature sketch = SketchHexagonFlats(application, model, geometry);
            SelectHexagonSketch(model, sketch);
            Feature cut = model.FeatureManager.FeatureCut4(
                true,
                true,
                ReverseCutAlongNut,
                (int)swEndConditions_e.swEndCondThroughAll,
                0,
                0d,
                0d,
                false,
                false,
                false,
                false,
                0d,
                0d,
                false,
                false,
                false,
                false,
                false,
                CutOutsideHexagon,
                true,
                false,
                false,
                false,
                0,
                0d,
                false,
                false);
            if (cut == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-009] Failed to cut the hexagon flats of the nut.");
            }

            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, cut, "HexagonCut");
        }

        /// <summary>
        /// Opens a sketch on the right plane and draws a hexagon from WidthAcrossFlats. It uses the
        /// dimension name "s", the same name the body section gives its flat diameter.
        /// </summary>
        private static Feature SketchHexagonFlats(
            SldWorks application,
            ModelDoc2 model,
            HexNutGeometry geometry)
        {
            HexNutBodyBuilder.SelectReferencePlane(model, RightPlaneIndex);
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-010] Failed to open the hexagon flats sketch.");
            }

            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "HexagonProfile");
            SketchPrimitiveBuilder.CreateHexagon(
                application,
                model,
                model.SketchManager,
                geometry.WidthAcrossFlats,
                "s");
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Leaves sketch mode. The selection is not cleared here because SelectHexagonSketch
            // clears it next.
            model.SketchManager.InsertSketch(true);
            Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[PTNUTGEN-011] Failed to resolve the hexagon flats sketch.");
            }

            return sketch;
        }

        /// <summary>
        /// Selects only the hexagon sketch, with mark 0, as the cut profile.
        /// </summary>
        private static void SelectHexagonSketch(ModelDoc2 model, Feature sketch)
        {
            model.ClearSelection2(true);
            model.SelectionManager.EnableContourSelection = false;
            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[PTNUTGEN-012] Failed to select the hexagon flats sketch.");
            }
        }
    }
}
