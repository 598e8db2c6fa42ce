/*
 * Builds a square or rectangular washer part in SolidWorks, optionally with a tapered face.
 * GenerateSquareWasher creates a part from the default template, sketches an outline with a hole
 * on the first reference plane, relates and dimensions it, and extrudes it to the thick-edge
 * thickness. For tapered washers it then sketches a closed profile on the second reference plane
 * and removes material with a mid-plane cut. Each step depends on the selection state left by the
 * previous one, so the helpers clear the selection before selecting and after finishing, and every
 * failed API call throws InvalidOperationException with its own code.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class SquareWasherModelGenerator
    {
        /// <summary>
        /// Indexes passed to ReferencePlaneSelector: the body sketch goes on plane 0 and the taper
        /// sketch on plane 1.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        private const int TaperSketchPlaneIndex = 1;

        /// <summary>
        /// Geometry is built and validated before a document is opened, so bad parameters fail
        /// without leaving an empty part behind. The body is extruded to ThickEdgeThickness, and
        /// the taper cut only removes material from that block.
        /// </summary>
        public ModelDoc2 GenerateSquareWasher(SldWorks application, StandardProductParameters parameters)
        {
            ValidateApplication(application);
            SquareWasherGeometry geometry = SquareWasherGeometry.Create(parameters);
            ModelDoc2 model = CreatePartDocument(application);
            SketchProfile(application, model, geometry);
            // The depth dimension is named "ThickEdge" on tapered washers, where "s" belongs to
            // the taper sketch instead, and "s" otherwise.
            ExtrudeProfile(model, geometry.ThickEdgeThickness, GetExtrusionDepthName(geometry));
            if (geometry.IsTapered)
            {
                CutTaper(application, model, geometry);
            }
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// Uses the template from the user's default part setting; an empty setting or a null
        /// document from NewDocument both abort before any sketching.
        /// </summary>
        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            string template = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-008] Default SolidWorks part template is not configured.");
            }

            // The three zeros are the paper size, width and height arguments of NewDocument.
            ModelDoc2 model = (ModelDoc2)application.NewDocument(template, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-009] Failed to create a new SolidWorks part document.");
            }
            return model;
        }

        private static void SketchProfile(
            SldWorks application,
            ModelDoc2 model,
            SquareWasherGeometry geometry)
        {
            // The plane must be selected before InsertSketch so the sketch opens on it;
            // ActiveSketch stays null if no sketch was opened.
            SelectFrontPlane(model);
            SketchManager sketchManager = model.SketchManager;
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-010] Failed to open the square washer profile sketch.");
            }

            // The returned name is kept so TraceIncompleteDefinition can report on this sketch at
            // the end.
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            RectangleSketch outline = SketchPrimitiveBuilder.CreateRectangle(
                sketchManager,
                0,
                0,
                geometry.SideWidth,
                geometry.SideLength);
            SketchSegment hole = SketchPrimitiveBuilder.CreateCircle(
                sketchManager,
                0,
                0,
                geometry.InnerDiameter / 2d);
            // Construction axes through the origin give the relations something to tie the outline
            // and hole to.
            SketchSegment[] axes = SquareWasherSketchConstraints.CreateBodyAxes(
                sketchManager, geometry);
            SquareWasherSketchConstraints.AddBodyRelations(model, outline, hole, axes);
            // For a square washer, the equal-length relation replaces a second side dimension, so
            // only "a" and "d" get dimensioned, matching SquareBodyDimensionNames.
            if (geometry.IsSquare)
            {
                AddEqualSideRelation(model, outline);
            }
            // Dimensions are added inside the delegate handed to
            // SketchPrimitiveBuilder.AddDimensions rather than directly.
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                AddProfileDimensions(model, outline, hole, geometry);
            });
            // Leaves no sketch entities selected before the definition trace and the extrusion
            // that follows.
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        /// <summary>
        /// Selects one horizontal side and appends one vertical side, so sgSAMELENGTH ties the
        /// width to the length.
        /// </summary>
        private static void AddEqualSideRelation(ModelDoc2 model, RectangleSketch square)
        {
            model.ClearSelection2(true);
            if (!square.HorizontalSides[0].Select4(false, null) ||
                !square.VerticalSides[0].Select4(true, null))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-013] Failed to select square washer sides.");
            }
            model.SketchAddConstraints("sgSAMELENGTH");
            model.ClearSelection2(true);
        }

        private static void AddProfileDimensions(
            ModelDoc2 model,
            RectangleSketch outline,
            SketchSegment hole,
            SquareWasherGeometry geometry)
        {
            // The width is always dimensioned; the length gets its own dimension only when the
            // washer is not square, because the equal-length relation already fixes it.
            AddSideWidthDimension(model, outline, geometry);
            if (!geometry.IsSquare)
            {
                AddSideLengthDimension(model, outline, geometry);
            }
            AddHoleDimension(model, hole, geometry);
        }

        /// <summary>
        /// Selecting both vertical sides and adding a horizontal dimension measures the distance
        /// between them, which is the side width. The text sits at three quarters of the side
        /// length. The name is "a" for a square and "b" otherwise, which leaves "a" for the length
        /// dimension in the rectangular case.
        /// </summary>
        private static void AddSideWidthDimension(
            ModelDoc2 model,
            RectangleSketch outline,
            SquareWasherGeometry geometry)
        {
            model.ClearSelection2(true);
            if (!outline.VerticalSides[0].Select4(false, null) ||
                !outline.VerticalSides[1].Select4(true, null))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-014] Failed to select opposite square washer sides.");
            }
            object dimension = model.AddHorizontalDimension2(
                0,
                geometry.SideLength * 0.75,
                0);
            if (dimension == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-015] Failed to add the square washer side dimension.");
            }
            SketchConstraintBuilder.SetDimensionName(
                dimension,
                geometry.IsSquare ? "a" : "b");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Counterpart of the width dimension: the two horizontal sides with a vertical dimension
        /// give the side length. Its text is placed at 0.75 of the width, and it is always named
        /// "a".
        /// </summary>
        private static void AddSideLengthDimension(
            ModelDoc2 model,
            RectangleSketch outline,
            SquareWasherGeometry geometry)
        {
            model.ClearSelection2(true);
            if (!outline.HorizontalSides[0].Select4(false, null) ||
                !outline.HorizontalSides[1].Select4(true, null))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-022] Failed to select opposite square washer sides along a.");
            }
            object dimension = model.AddVerticalDimension2(
                geometry.SideWidth * 0.75,
                0,
                0);
            if (dimension == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-023] Failed to add the square washer length dimension.");
            }
            SketchConstraintBuilder.SetDimensionName(dimension, "a");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// The diameter dimension text is placed below and to the left of the origin, at -0.75 of
        /// the width and -0.55 of the length.
        /// </summary>
        private static void AddHoleDimension(
            ModelDoc2 model,
            SketchSegment hole,
            SquareWasherGeometry geometry)
        {
            model.ClearSelection2(true);
            if (!hole.Select4(false, null))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-017] Failed to select the square washer hole.");
            }
            object dimension = model.AddDiameterDimension2(
                -geometry.SideWidth * 0.75,
                -geometry.SideLength * 0.55,
                0);
            if (dimension == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-018] Failed to add the square washer hole dimension.");
            }
            SketchConstraintBuilder.SetDimensionName(dimension, "d");
            model.ClearSelection2(true);
        }

        private static string GetExtrusionDepthName(SquareWasherGeometry geometry)
        {
            return geometry.IsTapered ? "ThickEdge" : "s";
        }

        /// <summary>
        /// Single-direction blind extrusion to the given thickness, with no draft, merged into the
        /// part and starting at the sketch plane. The resulting feature and depthName are then
        /// handed to WasherSketchBuilder.SetBodyExtrusionNames.
        /// </summary>
        private static void ExtrudeProfile(ModelDoc2 model, double thickness, string depthName)
        {
            Feature feature = model.FeatureManager.FeatureExtrusion2(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                thickness,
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
                true,
                true,
                true,
                (int)swStartConditions_e.swStartSketchPlane,
                0.0,
                false);
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-019] Failed to extrude the square washer profile.");
            }
            WasherSketchBuilder.SetBodyExtrusionNames(model, feature, depthName);
        }

        /// <summary>
        /// A missing plane and a failed selection get separate error codes here, unlike
        /// SelectTaperSketchPlane, which reports both as SQWASHGEN-024.
        /// </summary>
        private static void SelectFrontPlane(ModelDoc2 model)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            if (plane == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-021] No reference plane found in the new part document.");
            }
            model.ClearSelection2(true);
            if (!plane.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-020] Failed to select the front reference plane.");
            }
        }

        /// <summary>
        /// Sketches the taper profile, selects that sketch feature and cuts with it. The depth is
        /// twice SideLength with a mid-plane end condition, so the cut reaches SideLength to each
        /// side of the sketch plane.
        /// </summary>
        private static void CutTaper(
            SldWorks application,
            ModelDoc2 model,
            SquareWasherGeometry geometry)
        {
            Feature profile = SketchTaperCutProfile(application, model, geometry);
            SelectTaperCutProfile(model, profile);
            Feature cut = CreateMidPlaneCut(model, geometry.SideLength * 2d);
            if (cut == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-028] Failed to cut the taper of the square washer.");
            }
            SketchDefinitionTools.SetFeatureName(model, cut, "TaperCut");
        }

        /// <summary>
        /// The second InsertSketch(true) closes the sketch, so that GetLastFeatureAdded returns the
        /// finished sketch feature that the cut then selects.
        /// </summary>
        private static Feature SketchTaperCutProfile(
            SldWorks application,
            ModelDoc2 model,
            SquareWasherGeometry geometry)
        {
            SelectTaperSketchPlane(model);
            SketchManager sketchManager = model.SketchManager;
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-025] Failed to open the square washer taper sketch.");
            }

            string sketchName = SketchDefinitionTools.SetActiveSketchName(
                model, "TaperProfile");
            // The same converted points feed both the drawn segments and ConstrainTaperProfile,
            // whose dimension positions are computed from them, so the two must stay in step.
            double[][] points = GetTaperSketchPoints(geometry.GetTaperCutProfile());
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(
                sketchManager,
                points);
            SquareWasherSketchConstraints.ConstrainTaperProfile(
                application, model, sides, points);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            sketchManager.InsertSketch(true);

            Feature profile = model.Extension.GetLastFeatureAdded();
            if (profile == null)
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-026] Failed to resolve the square washer taper sketch.");
            }
            return profile;
        }

        /// <summary>
        /// Copies each point with its second coordinate negated; for example, {2, 3} becomes {2,
        /// -3}. The input arrays are left unchanged, an empty profile gives an empty array, and
        /// each point needs at least two entries.
        /// </summary>
        internal static double[][] GetTaperSketchPoints(double[][] profile)
        {
            double[][] points = new double[profile.Length][];
            for (int index = 0; index < profile.Length; index++)
            {
                points[index] = new double[] { profile[index][0], -profile[index][1] };
            }
            return points;
        }

        private static void SelectTaperSketchPlane(ModelDoc2 model)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(
                model, TaperSketchPlaneIndex);
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-024] Failed to select the square washer taper sketch plane.");
            }
        }

        private static void SelectTaperCutProfile(ModelDoc2 model, Feature profile)
        {
            model.ClearSelection2(true);
            // With contour selection off, Select2 picks the whole sketch feature rather than a
            // single region of it.
            model.SelectionManager.EnableContourSelection = false;
            if (!profile.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SQWASHGEN-027] Failed to select the square washer taper sketch.");
            }
        }

        /// <summary>
        /// Single-direction cut with a mid-plane end condition, no draft, feature scope with
        /// auto-select, starting at the sketch plane. A null result means the cut failed, and
        /// CutTaper checks for it.
        /// </summary>
        private static Feature CreateMidPlaneCut(ModelDoc2 model, double depth)
        {
            return model.FeatureManager.FeatureCut4(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondMidPlane,
                (int)swEndConditions_e.swEndCondBlind,
                depth,
                0,
                false,
                false,
                false,
                false,
                0,
                0,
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
                0,
                false,
                false);
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(
                    "application",
                    "[SQWASHGEN-001] SolidWorks application is not connected.");
            }
        }
    }
}
