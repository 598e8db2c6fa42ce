/*
 * Builds a pan head screw part in a running SolidWorks session and returns the new model document.
 * GeneratePanHeadScrew first derives a PanHeadScrewGeometry from the product parameters and then
 * creates a part from the user's default template. It revolves a closed profile sketch about its
 * centreline into the body, cuts the cross recess, adds the threaded end and zooms to fit. The
 * profile sketch comes from PanHeadScrewProfileBuilder, and SelectRevolveProfile must place the
 * sketch and its axis in the selection before FeatureRevolve2 is called. Each failed step throws
 * with a PANGEN code, and nothing here closes the partly built document.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class PanHeadScrewModelGenerator
    {
        /// <summary>
        /// Selection marks let the revolve tell the two selected entities apart: the profile sketch
        /// carries mark 0 and the appended centreline carries mark 16.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// Revolve angle in radians (2π), so the blind revolve sweeps a full turn and closes the
        /// body on itself.
        /// </summary>
        private const double FullRevolution = Math.PI * 2;

        public ModelDoc2 GeneratePanHeadScrew(
            SldWorks application,
            StandardProductParameters parameters)
        {
            ValidateApplication(application);

            PanHeadScrewGeometry geometry =
                PanHeadScrewGeometry.Create(parameters);
            // Geometry is derived before the document exists, so if deriving it throws, no part
            // document has been created yet.
            ModelDoc2 model = CreatePartDocument(application);

            CreateRevolvedBody(application, model, geometry);
            // The recess cut and the threaded end come after the revolve because they change the
            // body it creates.
            CrossRecessBuilder.CutCrossRecess(
                application,
                model,
                geometry.Recess);
            CreateThreadedEnd(model, geometry);
            model.ViewZoomtofit2();

            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(
                    nameof(application),
                    "[PANGEN-001] SolidWorks application is not connected.");
            }
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // Reads the default part template path from the user's SolidWorks preferences; an
            // empty or missing value stops generation before NewDocument is tried.
            string template = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);

            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException(
                    "[PANGEN-002] Default SolidWorks part template is " +
                    "not configured.");
            }

            // NewDocument gets the template together with a paper size and zero width and height;
            // a null result becomes PANGEN-003 below.
            var model = (ModelDoc2)application.NewDocument(
                template,
                (int)swDwgPaperSizes_e.swDwgPaperAsize,
                0,
                0);

            if (model == null)
            {
                throw new InvalidOperationException(
                    "[PANGEN-003] Failed to create a new SolidWorks part " +
                    "document.");
            }

            return model;
        }

        private static void CreateRevolvedBody(
            SldWorks application,
            ModelDoc2 model,
            PanHeadScrewGeometry geometry)
        {
            PanHeadScrewRevolveProfile profile =
                PanHeadScrewProfileBuilder.CreateProfileSketch(
                    application,
                    model,
                    geometry);

            SelectRevolveProfile(model, profile);

            // The revolve acts on the current selection, so SelectRevolveProfile must run first;
            // the direction-one angle is FullRevolution, and a null Feature means SolidWorks
            // rejected the selection or the arguments.
            Feature feature = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swThinWallType_e.swThinWallOneDirection,
                FullRevolution,
                0,
                false,
                false,
                0,
                0,
                (int)swStartConditions_e.swStartSketchPlane,
                0,
                0,
                true,
                true,
                true);

            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[PANGEN-004] Failed to revolve the screw body.");
            }

            // Gives the revolve the fixed name BodyRevolve in place of the default feature name.
            SketchDefinitionTools.SetFeatureName(
                model,
                feature,
                "BodyRevolve");
        }

        private static void SelectRevolveProfile(
            ModelDoc2 model,
            PanHeadScrewRevolveProfile profile)
        {
            // Starts from an empty selection so that only the sketch and the axis chosen below
            // reach the revolve.
            model.ClearSelection2(true);

            SelectionMgr selectionManager =
                (SelectionMgr)model.SelectionManager;
            // With contour selection off, Select2 on the sketch feature picks the whole sketch
            // rather than one contour region.
            selectionManager.EnableContourSelection = false;

            // Append false replaces any selection, and the sketch gets the profile mark.
            if (!profile.SketchFeature.Select2(
                    false,
                    RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException(
                    "[PANGEN-005] Failed to select the screw profile " +
                    "sketch.");
            }

            SelectData selectionData =
                (SelectData)selectionManager.CreateSelectData();
            selectionData.Mark = RevolveAxisSelectionMark;

            // Append true adds the centreline next to the sketch, and SelectData carries the axis
            // mark.
            if (!profile.Axis.Select4(true, selectionData))
            {
                throw new InvalidOperationException(
                    "[PANGEN-006] Failed to select the screw revolution " +
                    "axis.");
            }
        }

        private static void CreateThreadedEnd(
            ModelDoc2 model,
            PanHeadScrewGeometry geometry)
        {
            // Copies the shank and thread values from the geometry: the cosmetic thread length
            // becomes ThreadLength and the point chamfer becomes EndChamfer.
            ExternalThreadDefinition definition =
                new ExternalThreadDefinition
                {
                    ShankRadius = geometry.ShankRadius,
                    MinorDiameter = geometry.MinorDiameter,
                    ThreadLength = geometry.CosmeticThreadLength,
                    EndChamfer = geometry.PointChamfer,
                    ThreadCallout = geometry.ThreadCallout
                };

            ExternalThreadBuilder.CreateThreadedEnd(model, definition);
        }
    }
}
