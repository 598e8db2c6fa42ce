/*
 * Produces PNG chat attachments from SolidWorks views. CaptureActiveWorkArea saves whatever the
 * active document currently shows. CaptureModelGeometryViews builds a composite through
 * CaptureCompositeImage, which turns the model to front, top, right and isometric in turn, saves
 * each view and packs them into a 2 × 2 grid. Every capture goes through SaveView, which writes a
 * temporary bitmap and reads it back. Each caller disposes the images it holds once the attachment
 * or composite has been made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Chat;
using ralroto.Services.Chat;

namespace ralroto.Services
{
    /// <summary>
    /// Pictures of SolidWorks models for the chat and the main table: the active work area, or
    /// the front, top, right and isometric views of a model side by side.
    /// </summary>
    internal sealed class SolidWorksModelViewImageService
    {
        /// <summary>
        /// Each grid cell is 512 pixels square; views are saved at twice that size and then shrunk
        /// to fit a cell.
        /// </summary>
        private const int ViewSize = 512;
        /// <summary>
        /// Array order sets grid position: index 0 is top-left, 1 top-right, 2 bottom-left, 3
        /// bottom-right.
        /// </summary>
        private static readonly int[] CompositeViews =
        {
            (int)swStandardViews_e.swFrontView, (int)swStandardViews_e.swTopView,
            (int)swStandardViews_e.swRightView, (int)swStandardViews_e.swIsometricView
        };
        private readonly ChatImageAttachmentService attachments;

        public SolidWorksModelViewImageService(ChatImageAttachmentService attachments)
        {
            this.attachments = attachments ?? throw new ArgumentNullException("attachments");
        }

        public ChatOperationResult<ChatImageAttachment> CaptureActiveWorkArea()
        {
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            // A running SolidWorks with no open document also ends in the no_active_document
            // failure.
            ModelDoc2 document = application == null ? null : application.ActiveDoc;
            if (document == null)
                return ChatOperationResult<ChatImageAttachment>.Failure("SolidWorks has no active document.", "no_active_document");
            // The saved image is disposed when this block ends, after the attachment has been
            // created from it.
            using (Image image = SaveView(document))
                return image == null
                    ? ChatOperationResult<ChatImageAttachment>.Failure("SolidWorks could not save the work area image.", "capture_failed")
                    : attachments.CreateAttachment(image, "solidworks", "solidworks-work-area.png");
        }

        public ChatOperationResult<ChatImageAttachment> CaptureModelGeometryViews(string filePath)
        {
            // Failures keep their message and code when passed on as an attachment failure.
            ChatOperationResult<Image> composite = CaptureCompositeImage(filePath);
            if (!composite.IsSuccessful)
                return ChatOperationResult<ChatImageAttachment>.Failure(composite.ErrorMessage, composite.ErrorCode);
            // The composite is disposed once the attachment exists; the file name comes from the
            // model path, for example "bolt-views.png" for "C:\Parts\bolt.sldprt".
            using (Image image = composite.Value)
                return attachments.CreateAttachment(image, "solidworks", Path.GetFileNameWithoutExtension(filePath) + "-views.png");
        }

        /// <summary>
        /// Opens the model when it is not open, shows each standard view in turn and joins them in a
        /// 2 × 2 grid. A blank path uses the active document.
        /// </summary>
        public static ChatOperationResult<Image> CaptureCompositeImage(string modelPath)
        {
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            if (application == null)
                return ChatOperationResult<Image>.Failure("SolidWorks is not running or its API is unavailable.", "solidworks_not_running");
            // The error callback below can fill this; it stays empty when the model is simply not
            // returned, and the generic message is used.
            string error = "";
            ModelDoc2 model = string.IsNullOrWhiteSpace(modelPath)
                ? application.ActiveDoc
                : SolidWorksConnectionService.GetModelDocument(application, modelPath,
                    code => "SolidWorks could not open the model (error " + code + ").", message => error = message);
            if (model == null)
                return ChatOperationResult<Image>.Failure(error.Length > 0 ? error : "The model is not available.", "model_unavailable");

            var views = new List<Image>();
            try
            {
                // This turns the model in the user's window; it is left showing the isometric view
                // afterwards.
                foreach (int view in CompositeViews)
                {
                    model.ShowNamedView2("", view);
                    model.ViewZoomtofit2();
                    Image image = SaveView(model);
                    // Returning early still runs the finally block, which disposes the views
                    // already captured.
                    if (image == null)
                        return ChatOperationResult<Image>.Failure("SolidWorks could not save a model view.", "capture_failed");
                    views.Add(image);
                }
                // Combine draws copies into a new bitmap, so the single views can be disposed in
                // finally while the composite is returned.
                return ChatOperationResult<Image>.Success(Combine(views));
            }
            finally
            {
                views.ForEach(image => image.Dispose());
            }
        }

        private static Image Combine(IList<Image> views)
        {
            // A 1024 × 1024 canvas with a white background, so unused or partly covered cells stay
            // white.
            var composite = new Bitmap(ViewSize * 2, ViewSize * 2);
            using (Graphics graphics = Graphics.FromImage(composite))
            {
                graphics.Clear(Color.White);
                for (int index = 0; index < views.Count; index++)
                {
                    // Each fitted copy is centred in its cell: for index 3 and a fitted size of
                    // 512 × 384, x = 512 + 0 = 512 and y = 512 + 64 = 576.
                    using (Image fitted = SolidWorks.SolidWorksFilePreviewService.CreateFittedCopy(views[index], ViewSize))
                        graphics.DrawImage(fitted, (index % 2) * ViewSize + (ViewSize - fitted.Width) / 2,
                            (index / 2) * ViewSize + (ViewSize - fitted.Height) / 2);
                }
            }
            return composite;
        }

        /// <summary>Saves the current view through a temporary bitmap file, read back into memory.</summary>
        private static Image SaveView(ModelDoc2 document)
        {
            // A GUID in the name keeps concurrent captures from sharing a temporary file.
            string path = Path.Combine(Path.GetTempPath(), "ralroto-view-" + Guid.NewGuid().ToString("N") + ".bmp");
            try
            {
                if (!document.SaveBMP(path, ViewSize * 2, ViewSize * 2) || !File.Exists(path))
                    return null;
                // Image.FromFile keeps the file locked until disposed, so the pixels are copied
                // into a new Bitmap before the file is deleted.
                using (Image saved = Image.FromFile(path))
                    return new Bitmap(saved);
            }
            finally
            {
                // The temporary file is removed whether the save succeeded, failed or threw.
                if (File.Exists(path))
                    File.Delete(path);
            }
        }
    }
}
