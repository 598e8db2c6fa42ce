/*
 * Refreshes each model's properties from its SolidWorks document and regenerates a JPEG preview
 * image for a single model. ReloadProperties walks the models in order and asks the advance
 * callback before each one. It gives up with false as soon as a document cannot be opened.
 * LoadPreview captures a composite view, writes it to the model's preview path and only then
 * refreshes the cached preview. Both build the document path from the model's folder and its
 * first-load file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models;
using ralroto.Services.Chat;
using ralroto.Services.Windows;
using Drawing = System.Drawing;
namespace ralroto.Services.Tables
{
    internal static class MainTableDocumentService
    {
        internal static bool ReloadProperties(SldWorks application, IReadOnlyList<SWModelsData> models, Func<int, bool> advance)
        {
            for (int i = 0; i < models.Count; i++)
            {
                // The callback gets the 1-based number of the model about to be processed; a false
                // answer stops the loop, and the method still returns true.
                if (!advance(i + 1)) break;
                var model = models[i];
                ModelDoc2 modelDoc = Forms.Main.AppServices.solid_get_model_doc_2(application, GetModelPath(model));
                // Returning here leaves the models before this one already updated.
                if (modelDoc == null)
                    return false;

                model.UpdatePropertiesFromModel(modelDoc);
            }
            return true;
        }

        internal static bool LoadPreview(SWModelsData model)
        {
            string previewPath = PreviewImageService.GetModelPreviewFilePath(model);
            // An empty preview path means there is nowhere to save, so no capture is attempted.
            if (previewPath.Length == 0)
                return false;

            ChatOperationResult<Drawing.Image> preview = SolidWorksModelViewImageService.CaptureCompositeImage(GetModelPath(model));
            if (!preview.IsSuccessful || preview.Value == null)
                return false;

            if (!SavePreview(preview.Value, previewPath))
                return false;

            // The cache is refreshed only after the file was written successfully.
            PreviewImageService.SetCachedModelPreview(model);
            return true;
        }

        private static bool SavePreview(Drawing.Image image, string previewPath)
        {
            try
            {
                // The using block disposes the captured image even when Save throws.
                using (image)
                    image.Save(previewPath, Drawing.Imaging.ImageFormat.Jpeg);
                return true;
            }
            catch (Exception ex) when (ex is ExternalException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only these exception types become false; any other exception propagates to the
                // caller.
                return false;
            }
        }

        /// <summary>
        /// Null folder or file name parts are treated as empty strings before combining.
        /// </summary>
        private static string GetModelPath(SWModelsData model) => Path.Combine(model.path ?? "", model.file_name_first_load ?? "");
    }
}
