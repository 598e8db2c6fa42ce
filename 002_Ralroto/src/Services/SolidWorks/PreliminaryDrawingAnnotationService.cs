/*
 * Adds dimensions and a bill of materials to a drawing whose views already exist. InsertDimensions
 * either imports the model's own dimensions into the main view or auto-dimensions each
 * orthographic view with a chain, ordinate or baseline scheme. It collects problems as messages
 * instead of stopping. InsertBom places a BOM table at the top right of the current sheet, using
 * the template from the table template service, and throws when that fails. Views are selected
 * through PreliminaryDrawingViewService, and the selection is cleared after dimensioning.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks
{
    internal sealed class PreliminaryDrawingAnnotationService
    {
        public List<string> InsertDimensions(
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            DrawingViewSet views,
            DrawingDimensionStrategy strategy)
        {
            // The ModelItems strategy works only on the main view; every other strategy dimensions
            // each orthographic view.
            if (strategy == DrawingDimensionStrategy.ModelItems)
                return InsertModelDimensions(drawingModel, drawing, views.Main);

            var errors = new List<string>();
            int scheme = GetDimensionScheme(strategy);
            foreach (View view in views.GetOrthographic())
            {
                // A view that cannot be selected is recorded and skipped, so the remaining views
                // are still dimensioned.
                if (!PreliminaryDrawingViewService.SelectView(drawingModel, drawing, view))
                {
                    errors.Add("[DRAWDIM-001] A drawing view could not be selected.");
                    continue;
                }

                const int second = 1;
                const int third = 1;
                // The chosen scheme is passed for both the horizontal and vertical positions. Any
                // status other than success is reported with its number, and the loop moves on.
                int status = drawing.AutoDimension(1, scheme, second, scheme, third);
                if (status != (int)swAutodimStatus_e.swAutodimStatusSuccess)
                    errors.Add(
                        "[DRAWDIM-002] Auto-dimensioning returned status " + status + ".");
            }
            // Cleared once after all views, whether or not any of them failed.
            drawingModel.ClearSelection2(true);
            return errors;
        }

        private static List<string> InsertModelDimensions(
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            View mainView)
        {
            if (!PreliminaryDrawingViewService.SelectView(drawingModel, drawing, mainView))
                return new List<string>
                {
                    "[DRAWDIM-004] The main drawing view could not be selected."
                };

            int options = 32776;
            object result = drawing.InsertModelAnnotations3(
                (int)swImportModelItemsSource_e.swImportModelItemsFromEntireModel,
                options,
                false,
                true,
                false, true);
            drawingModel.ClearSelection2(true);

            // A null return is read as nothing inserted and reported as a message, not an
            // exception. The selection has already been cleared either way.
            return result == null
                ? new List<string>
                {
                    "[DRAWDIM-003] No model dimensions were available to insert."
                }
                : new List<string>();
        }

        /// <summary>
        /// Any strategy other than Chain or Ordinate maps to baseline.
        /// </summary>
        private static int GetDimensionScheme(DrawingDimensionStrategy strategy)
        {
            if (strategy == DrawingDimensionStrategy.Chain)
                return (int)swAutodimScheme_e.swAutodimSchemeChain;
            if (strategy == DrawingDimensionStrategy.Ordinate)
                return (int)swAutodimScheme_e.swAutodimSchemeOrdinate;
            return (int)swAutodimScheme_e.swAutodimSchemeBaseline;
        }

        public void InsertBom(
            SldWorks application,
            DrawingDoc drawing,
            View mainView,
            DrawingBomType bomType)
        {
            string template = GetBomTemplate(application);
            // An empty template path stops before anything is inserted into the drawing.
            if (template.Length == 0)
                throw new InvalidOperationException(
                    "[DRAWBOM-001] No SolidWorks BOM template was found in File Locations.");

            double[] sheetSize = GetSheetSize(drawing);
            // A top-level BOM gets an empty configuration; the other types follow the
            // configuration the main view shows.
            string configuration = bomType == DrawingBomType.TopLevel
                ? ""
                : mainView.ReferencedConfiguration;
            // The anchor point sits 0.01 short of the sheet width and height, with the table's
            // top-right corner on it, just inside the sheet's top-right corner.
            object table = mainView.InsertBomTable3(
                /*useAnchorPoint:*/ false,
                sheetSize[0] - 0.01,
                sheetSize[1] - 0.01,
                (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopRight,
                GetBomType(bomType),
                configuration,
                template,
                false);
            if (table == null)
                throw new InvalidOperationException(
                    "[DRAWBOM-002] Failed to insert the assembly BOM table.");
        }

        private static int GetBomType(DrawingBomType bomType)
        {
            // Any type other than TopLevel and PartsOnly maps to an indented BOM.
            if (bomType == DrawingBomType.TopLevel)
                return (int)swBomType_e.swBomType_TopLevelOnly;
            if (bomType == DrawingBomType.PartsOnly)
                return (int)swBomType_e.swBomType_PartsOnly;
            return (int)swBomType_e.swBomType_Indented;
        }

        private static double[] GetSheetSize(DrawingDoc drawing)
        {
            var sheet = drawing.GetCurrentSheet() as Sheet;
            double[] properties = sheet == null ? null : sheet.GetProperties() as double[];
            // Indices 5 and 6 of the sheet properties are used as width and height, so a missing
            // sheet or fewer than seven values is an error.
            if (properties == null || properties.Length < 7)
                throw new InvalidOperationException(
                    "[DRAWBOM-003] Failed to read the drawing sheet dimensions.");
            return new[] { properties[5], properties[6] };
        }

        private static string GetBomTemplate(SldWorks application)
        {
            return new DrawingTableTemplateService().GetTemplatePath(
                application,
                "bill_of_materials");
        }
    }
}
