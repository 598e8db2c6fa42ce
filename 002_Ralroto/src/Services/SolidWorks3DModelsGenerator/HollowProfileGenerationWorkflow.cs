/*
 * Runs the shared steps that turn a hollow-profile sketch into a SolidWorks part. It either
 * creates a part from the default template or uses the active part, then opens a sketch on the
 * front plane or on the user's single selected plane or planar face. It lets the caller's delegate
 * draw the profile, then either extrudes it mid-plane to the requested length or simply closes the
 * sketch. ValidateInput is meant to run before Generate, which reads options.BuildTarget and
 * options.Length without null checks. Each failing step throws InvalidOperationException carrying
 * a numbered PROFILEGEN code.
 */
using System;
using ralroto.Models.StandardProducts;
using sl = SolidWorks.Interop.sldworks;
using sw = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class HollowProfileGenerationWorkflow
    {
        /// <summary>
        /// Passed to ReferencePlaneSelector.GetReferencePlane when a new part is sketched; the
        /// error raised on a failed selection calls the result the front reference plane.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Name the extrusion's depth dimension has when it is created; SetExtrusionNames renames
        /// it to "L".
        /// </summary>
        private const string ExtrusionDepthDimensionName = "D1";

        /// <summary>
        /// Both generators call this before parsing their own parameters, so a missing application,
        /// an unset build target or a length on a selected-plane build fails before any SolidWorks
        /// document is touched.
        /// </summary>
        public static void ValidateInput(sl.SldWorks application, StandardProductModelGenerationOptions options)
        {
            ValidateApplication(application);
            ValidateOptions(options);
        }

        /// <summary>
        /// The order is fixed: the target model must exist and a sketch must be open before
        /// createProfile runs, because the delegate draws into the model's active sketch. IsNewPart
        /// is derived from BuildTarget alone, so a selected-plane build always reports false.
        /// </summary>
        public static ProfileModelGenerationData Generate(
            sl.SldWorks application,
            StandardProductModelGenerationOptions options,
            Action<sl.ModelDoc2> createProfile)
        {
            sl.ModelDoc2 model = GetTargetModel(application, options.BuildTarget);
            OpenSketch(model, options.BuildTarget);
            createProfile(model);

            // When no length is given this call also closes the sketch, so the sketch is not left
            // open on return either way.
            bool extruded = ExtrudeWhenRequested(model, options);
            // Rebuilds so the new sketch or extrusion is regenerated before the view is fitted to
            // it.
            model.EditRebuild3();
            model.ViewZoomtofit2();

            return new ProfileModelGenerationData(
                model,
                options.BuildTarget == StandardProductBuildTarget.NewPart,
                extruded);
        }

        private static sl.ModelDoc2 GetTargetModel(
            sl.SldWorks application,
            StandardProductBuildTarget buildTarget)
        {
            // Any target other than NewPart (after validation, only SelectedPlane) draws into the
            // document that is already active.
            return buildTarget == StandardProductBuildTarget.NewPart
                ? CreatePartDocument(application)
                : GetActivePart(application);
        }

        private static sl.ModelDoc2 CreatePartDocument(sl.SldWorks application)
        {
            // The new part is based on the user's default part template; a blank path means none
            // is configured, which stops with error 001 before NewDocument is called.
            string templatePath = application.GetUserPreferenceStringValue(
                (int)sw.swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrWhiteSpace(templatePath))
            {
                throw new InvalidOperationException(
                    "[PROFILEGEN-001] Default SolidWorks part template is not configured.");
            }

            // A null return from NewDocument means the part was not created and is reported as
            // error 002.
            var model = (sl.ModelDoc2)application.NewDocument(templatePath, 0, 0d, 0d);
            if (model == null)
            {
                throw new InvalidOperationException("[PROFILEGEN-002] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static sl.ModelDoc2 GetActivePart(sl.SldWorks application)
        {
            // The as-cast yields null when nothing is open, and the type check rejects drawings
            // and assemblies, so only an open part gets past this point.
            var model = application.ActiveDoc as sl.ModelDoc2;
            if (model == null || model.GetType() != (int)sw.swDocumentTypes_e.swDocPART)
            {
                throw new InvalidOperationException(
                    "[PROFILEGEN-003] Open a SolidWorks part and select one plane or planar face.");
            }

            return model;
        }

        private static void OpenSketch(
            sl.ModelDoc2 model,
            StandardProductBuildTarget buildTarget)
        {
            // InsertSketch(true) toggles sketch mode, so with a sketch already open it would close
            // that sketch instead of starting the profile; the workflow refuses to start instead.
            if (model.SketchManager.ActiveSketch != null)
            {
                throw new InvalidOperationException(
                    "[PROFILEGEN-004] Close the active sketch before building the profile.");
            }

            // A new part gets its front plane selected by code; an existing part must already
            // carry the user's selection, which is checked here but left unchanged.
            if (buildTarget == StandardProductBuildTarget.NewPart)
            {
                SelectFrontPlane(model);
            }
            else
            {
                ValidateSelectedPlaneOrFace(model);
            }

            // InsertSketch places the sketch on the current selection; reading ActiveSketch
            // afterwards confirms that a sketch really opened.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[PROFILEGEN-005] Failed to open the profile sketch.");
            }
        }

        private static void SelectFrontPlane(sl.ModelDoc2 model)
        {
            sl.Feature plane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            if (plane == null)
            {
                throw new InvalidOperationException("[PROFILEGEN-006] No reference plane found in the new part document.");
            }

            // Clearing first makes the plane the only selected entity, and Select2(false, 0)
            // replaces rather than appends, so the sketch lands on this plane.
            model.ClearSelection2(true);
            if (!plane.Select2(false, 0))
            {
                throw new InvalidOperationException("[PROFILEGEN-007] Failed to select the front reference plane.");
            }
        }

        private static void ValidateSelectedPlaneOrFace(sl.ModelDoc2 model)
        {
            var selectionManager = model.SelectionManager as sl.SelectionMgr;
            // Mark -1 counts selections under any mark; zero or several selected objects both fail
            // with error 008.
            if (selectionManager == null || selectionManager.GetSelectedObjectCount2(-1) != 1)
            {
                throw new InvalidOperationException(
                    "[PROFILEGEN-008] Select exactly one reference plane or planar face.");
            }

            // SelectionMgr indices start at 1, so this reads the single selected object; a
            // reference plane is accepted at once.
            int selectedType = selectionManager.GetSelectedObjectType3(1, -1);
            if ((sw.swSelectType_e)selectedType == sw.swSelectType_e.swSelPLANES)
            {
                return;
            }

            var face = selectionManager.GetSelectedObject6(1, -1) as sl.Face2;
            var surface = face == null ? null : face.GetSurface() as sl.Surface;
            // Anything else passes only if it is a face whose underlying surface is planar; an
            // edge or a cylindrical face fails with error 009.
            if ((sw.swSelectType_e)selectedType != sw.swSelectType_e.swSelFACES || surface == null || !surface.IsPlane())
            {
                throw new InvalidOperationException(
                    "[PROFILEGEN-009] The selected object must be a reference plane or planar face.");
            }
        }

        private static bool ExtrudeWhenRequested(
            sl.ModelDoc2 model,
            StandardProductModelGenerationOptions options)
        {
            // Without a length, the second InsertSketch(true) closes the profile sketch and the
            // part keeps only the sketch, reported as not extruded.
            if (!options.HasLength)
            {
                model.SketchManager.InsertSketch(true);
                return false;
            }

            // FeatureExtrusion2 takes lengths in meters, so the decimal option length is converted
            // from its unit, which is mm when Unit is blank.
            double lengthInMeters = ProductLengthUnits.GetLengthInMeters(options.Length.Value, GetUnit(options));
            // Single-direction extrusion with the mid-plane end condition, so the depth is split
            // evenly on both sides of the sketch plane: a 0.5 m length puts 0.25 m on each side.
            sl.Feature extrusion = model.FeatureManager.FeatureExtrusion2(
                true,
                false,
                false,
                (int)sw.swEndConditions_e.swEndCondMidPlane,
                0,
                lengthInMeters,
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
                true,
                true,
                true,
                0,
                0.0,
                false);

            // A null feature means no extrusion was made; error 010 stops before any renaming is
            // attempted.
            if (extrusion == null)
            {
                throw new InvalidOperationException("[PROFILEGEN-010] Failed to extrude the profile.");
            }

            SetExtrusionNames(model, extrusion);
            return true;
        }

        /// <summary>
        /// Gives the feature and its depth dimension the fixed names "ProfileExtrusion" and "L" so
        /// they can be addressed by name afterwards.
        /// </summary>
        private static void SetExtrusionNames(sl.ModelDoc2 model, sl.Feature extrusion)
        {
            SketchDefinitionTools.SetFeatureName(model, extrusion, "ProfileExtrusion");
            SketchDefinitionTools.SetFeatureDimensionName(extrusion, ExtrusionDepthDimensionName, "L");
        }

        private static void ValidateApplication(sl.SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[PROFILEGEN-022] SolidWorks application is not connected.");
            }
        }

        private static void ValidateOptions(StandardProductModelGenerationOptions options)
        {
            // Null options and an Undefined target share error 023.
            if (options == null || options.BuildTarget == StandardProductBuildTarget.Undefined)
            {
                throw new ArgumentException(
                    "[PROFILEGEN-023] Build target must be new_part or selected_plane.");
            }

            // This keeps selected-plane builds sketch-only; ExtrudeWhenRequested itself extrudes
            // whenever HasLength is true and does not look at the target.
            if (options.BuildTarget == StandardProductBuildTarget.SelectedPlane && options.HasLength)
            {
                throw new ArgumentException(
                    "[PROFILEGEN-024] Length is supported only when building a new part.");
            }

            // Reads Length.HasValue directly instead of HasLength, so any negative value is
            // rejected; zero passes this check.
            if (options.Length.HasValue
                && options.Length.Value < 0m)
            {
                throw new ArgumentException(
                    "[PROFILEGEN-025] Profile length cannot be negative.");
            }
        }

        private static string GetUnit(StandardProductModelGenerationOptions options)
        {
            // Blank units fall back to mm, the same default the generators use for profile
            // parameters.
            return string.IsNullOrWhiteSpace(options.Unit) ? "mm" : options.Unit;
        }
    }
}
