/*
 * Renders a model picture by placing a temporary view on a 0.1 m square drawing, scaling it to
 * fill 90% of the sheet, and exporting the sheet as a PNG. The drawing is created on the first
 * TryRender and reused for later calls. It is closed by Dispose, or earlier when the temporary
 * view cannot be removed, and closing reactivates the document that was active when the drawing
 * was created. Each TryRender creates the view, sets its configuration and display mode, fits it,
 * exports it, and then always deletes the view. PictureFitter separately centers a padded picture
 * inside a BOM cell rectangle.
 */
using System;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// Generates a spot image via a temporary drawing view and exports the sheet as PNG.
    /// </summary>
    internal sealed class DrawingViewImageRenderer : IDisposable
    {
        /// <summary>
        /// The sheet side is 0.1 m, because SOLIDWORKS API lengths are in meters. The point 0.05,
        /// 0.05 is therefore the sheet center.
        /// </summary>
        const double SheetSide = 0.1;
        /// <summary>Fill of the drawing sheet by the part before export.</summary>
        const double FillRatio = 0.9;
        readonly SldWorks _application;
        ModelDoc2 _drawing;
        string _returnTitle;

        public DrawingViewImageRenderer(SldWorks application)
        {
            _application = application;
        }

        public bool TryRender(
            string modelPath,
            string configuration,
            BomPreviewOptions options,
            string pngPath)
        {
            var drawing = GetDrawing();
            if (drawing == null)
            {
                return false;
            }

            // The view name is the preview view's enum name prefixed with an asterisk, which is
            // the form standard model view names take.
            var view = ((DrawingDoc)drawing).CreateDrawViewFromModelView3(
                modelPath, GetViewName(options.View), 0.05, 0.05, 0);
            if (view == null)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMRENDER-001",
                    "No drawing view was created for " + Path.GetFileName(modelPath));
                return false;
            }

            try
            {
                SetConfiguration(drawing, view, configuration);
                view.SetDisplayMode4(false, GetDisplayMode(options.Style), false, true, false);
                FitView(view);
                return Export(drawing, pngPath);
            }
            finally
            {
                // The view is deleted in finally, even when an earlier step throws, so the reused
                // drawing holds no leftover view for the next render.
                DeleteView(drawing, view);
            }
        }

        /// <summary>
        /// Switches the view configuration only when it differs, to avoid an unneeded rebuild.
        /// </summary>
        static void SetConfiguration(ModelDoc2 drawing, View view, string configuration)
        {
            // An empty configuration keeps whatever configuration the view already references.
            if (string.IsNullOrEmpty(configuration) ||
                view.ReferencedConfiguration == configuration)
            {
                return;
            }

            view.ReferencedConfiguration = configuration;
            drawing.EditRebuild3();
        }

        /// <summary>
        /// Scales the view so that its outline fills the sheet by the fill ratio
        /// and places it back at the sheet center.
        /// </summary>
        static void FitView(View view)
        {
            if (!(view.GetOutline() is double[] outline) || outline.Length < 4)
            {
                return;
            }

            // The outline holds xmin, ymin, xmax, ymax. For example, an outline 0.2 m wide and
            // 0.05 m high gives factors of 0.45 and 1.8. The smaller one, 0.45, brings the width
            // to 0.09 m, which is 90% of the sheet.
            var width = outline[2] - outline[0];
            var height = outline[3] - outline[1];
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var factor = Math.Min(
                SheetSide * FillRatio / width,
                SheetSide * FillRatio / height);
            view.ScaleDecimal *= factor;
            // The view is placed back at the sheet center because rescaling can move it.
            view.Position = new[] { 0.05, 0.05 };
        }

        static bool Export(ModelDoc2 drawing, string pngPath)
        {
            drawing.GraphicsRedraw2();
            if (!SaveImage(drawing, pngPath))
            {
                return false;
            }

            // If the exported image has no content, the sheet is zoomed to fit and the same path
            // is saved again, overwriting the empty file.
            if (PreviewImageTrimmer.HasContent(pngPath))
            {
                return true;
            }

            // The sheet was exported empty with the default zoom; repeat with zoom-to-fit.
            drawing.ViewZoomtofit2();
            drawing.GraphicsRedraw2();
            return SaveImage(drawing, pngPath);
        }

        static bool SaveImage(ModelDoc2 drawing, string pngPath)
        {
            var errors = 0;
            var warnings = 0;
            // The Copy option saves the PNG without retargeting the drawing to that file, and
            // Silent suppresses dialogs. The save counts as a success only if the call returns
            // true and the file exists.
            if (drawing.Extension.SaveAs3(pngPath, 0,
                    (int)(swSaveAsOptions_e.swSaveAsOptions_Silent | swSaveAsOptions_e.swSaveAsOptions_Copy),
                    null, null, ref errors, ref warnings) && File.Exists(pngPath))
            {
                return true;
            }

            AddInDiagnosticsLog.WriteWarning(
                "BOMRENDER-002",
                "The drawing view was not exported. SOLIDWORKS error: " + errors);
            return false;
        }

        void DeleteView(ModelDoc2 drawing, View view)
        {
            drawing.ClearSelection2(true);
            // If the temporary view cannot be selected or deleted, the drawing is closed. The next
            // GetDrawing then starts from a fresh document instead of piling up views.
            if (!drawing.Extension.SelectByID2(view.GetName2(), "DRAWINGVIEW", 0, 0, 0,
                    false, 0, null, 0))
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMRENDER-003",
                    "The temporary drawing view was not selected for deletion.");
                CloseDrawing();
                return;
            }

            if (!drawing.Extension.DeleteSelection2(0))
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMRENDER-006",
                    "The temporary drawing view was not deleted.");
                CloseDrawing();
            }
        }

        ModelDoc2 GetDrawing()
        {
            if (_drawing != null)
            {
                return _drawing;
            }

            var template = _application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing);
            if (string.IsNullOrEmpty(template))
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMRENDER-004",
                    "The default drawing template is not set.");
                return null;
            }

            // The title of the currently active document is recorded before the new drawing is
            // created, because CloseDrawing uses it to switch back.
            _returnTitle = (_application.ActiveDoc as ModelDoc2)?.GetTitle();
            // The new document uses the default drawing template and a user-defined paper size of
            // 0.1 m by 0.1 m.
            _drawing = _application.NewDocument(
                template, (int)swDwgPaperSizes_e.swDwgPapersUserDefined, SheetSide, SheetSide)
                as ModelDoc2;
            if (_drawing == null)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMRENDER-005",
                    "The temporary drawing was not created from " + template);
                return null;
            }

            PrepareDrawing(_drawing);
            return _drawing;
        }

        /// <summary>
        /// Sets a user-defined square sheet without a sheet format and fits it into the window.
        /// </summary>
        static void PrepareDrawing(ModelDoc2 drawing)
        {
            // The sheet is reset to a 1:1 scale with no sheet format, so no border or title block
            // shows up in the export.
            var sheet = ((DrawingDoc)drawing).GetCurrentSheet() as Sheet;
            ((DrawingDoc)drawing).SetupSheet5(
                sheet?.GetName(),
                (int)swDwgPaperSizes_e.swDwgPapersUserDefined,
                (int)swDwgTemplates_e.swDwgTemplateNone,
                1, 1, false, string.Empty,
                SheetSide, SheetSide, string.Empty, true);
            drawing.ViewZoomtofit2();
            drawing.GraphicsRedraw2();
        }

        void CloseDrawing()
        {
            if (_drawing == null)
            {
                return;
            }

            var title = _drawing.GetTitle();
            // The field is cleared before CloseDoc, so a repeated CloseDrawing or Dispose does
            // nothing.
            _drawing = null;
            _application.CloseDoc(title);

            if (!string.IsNullOrEmpty(_returnTitle))
            {
                int errors = 0;
                _application.ActivateDoc3(_returnTitle, false,
                    (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref errors);
            }
        }

        public void Dispose()
        {
            CloseDrawing();
        }

        static string GetViewName(BomPreviewView view)
        {
            return "*" + view;
        }

        static int GetDisplayMode(BomPreviewStyle style)
        {
            // The Lines style maps to hidden-lines-removed mode, and any other style maps to
            // shaded mode.
            return style == BomPreviewStyle.Lines
                ? (int)swDisplayMode_e.swHIDDEN
                : (int)swDisplayMode_e.swSHADED;
        }
    }

    /// <summary>
    /// Geometric fit of an existing picture into a given cell rectangle.
    /// </summary>
    internal static class PictureFitter
    {
        /// <summary>
        /// The padding is 8% of the cell on each side, which leaves 84% of the width and of the
        /// height usable.
        /// </summary>
        public const double PaddingRatio = 0.08;

        /// <summary>
        /// A 20 by 10 cell with a 400 by 100 pixel image gives a usable area of 16.8 by 8.4 and a
        /// ratio of min(0.042, 0.084) = 0.042. The result is 16.8 wide and 4.2 high, offset by 1.6
        /// and 2.9 from the cell corner. A picture with no pixels throws.
        /// </summary>
        public static SheetRectangle Fit(SheetRectangle cell, int pixelWidth, int pixelHeight)
        {
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pixelWidth),
                    "[BOMFIT-001] The picture has no pixels.");
            }

            var usableWidth = cell.Width * (1 - PaddingRatio * 2);
            var usableHeight = cell.Height * (1 - PaddingRatio * 2);
            var ratio = Math.Min(usableWidth / pixelWidth, usableHeight / pixelHeight);
            var width = pixelWidth * ratio;
            var height = pixelHeight * ratio;
            return new SheetRectangle(
                cell.X + (cell.Width - width) / 2,
                cell.Y + (cell.Height - height) / 2,
                width,
                height);
        }
    }
}
