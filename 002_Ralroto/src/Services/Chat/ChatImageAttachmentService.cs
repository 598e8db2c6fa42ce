using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Turns images from the clipboard, the image editor and screen captures into PNG chat
    /// attachments, and attachments back into images and files.
    /// </summary>
    internal sealed class ChatImageAttachmentService
    {
        public ChatOperationResult<ChatImageAttachment> CreateClipboardAttachment(Image image)
        {
            return CreateAttachment(image, "clipboard", "clipboard.png");
        }

        public ChatOperationResult<ChatImageAttachment> CreateEditedAttachment(Image image)
        {
            return CreateAttachment(image, "edited", "edited.png");
        }

        /// <summary>
        /// Encodes the image as PNG. Images larger than the attachment limits are refused, not
        /// scaled.
        /// </summary>
        public ChatOperationResult<ChatImageAttachment> CreateAttachment(Image image, string source, string name)
        {
            if (image == null)
            {
                return ChatOperationResult<ChatImageAttachment>.Failure("The image is unavailable.", "image_unavailable");
            }
            if (image.Width > ChatImageAttachment.MaxImageDimension || image.Height > ChatImageAttachment.MaxImageDimension)
            {
                return ChatOperationResult<ChatImageAttachment>.Failure(
                    "The image is larger than " + ChatImageAttachment.MaxImageDimension + " pixels.", "image_too_large");
            }

            string data;
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                data = Convert.ToBase64String(stream.ToArray());
            }
            if (data.Length > ChatImageAttachment.MaxBase64Length)
            {
                return ChatOperationResult<ChatImageAttachment>.Failure("The image file is too large.", "image_too_large");
            }

            return ChatOperationResult<ChatImageAttachment>.Success(new ChatImageAttachment
            {
                Type = "image",
                MimeType = "image/png",
                DataBase64 = data,
                SourceType = source,
                Source = source,
                Name = name,
                Detail = "high",
                Width = image.Width,
                Height = image.Height,
                CapturedAt = DateTimeOffset.UtcNow.ToString("o")
            });
        }

        public ChatOperationResult<Image> CreateImage(ChatImageAttachment attachment)
        {
            if (attachment == null || !attachment.HasContent())
            {
                return ChatOperationResult<Image>.Failure("The image has no content.", "image_unavailable");
            }
            try
            {
                byte[] bytes = Convert.FromBase64String(attachment.DataBase64);
                // The bitmap is copied so that it does not depend on the stream.
                using (MemoryStream stream = new MemoryStream(bytes))
                using (Image image = Image.FromStream(stream))
                {
                    return ChatOperationResult<Image>.Success(new Bitmap(image));
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException)
            {
                return ChatOperationResult<Image>.Failure("The image could not be read.", "image_invalid");
            }
        }

        public ChatOperationResult<string> SaveAsPng(ChatImageAttachment attachment, string filename)
        {
            ChatOperationResult<Image> image = CreateImage(attachment);
            if (!image.IsSuccessful)
            {
                return ChatOperationResult<string>.Failure(image.ErrorMessage, image.ErrorCode);
            }
            try
            {
                using (image.Value)
                {
                    image.Value.Save(filename, ImageFormat.Png);
                }
                return ChatOperationResult<string>.Success(filename);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                exception is System.Runtime.InteropServices.ExternalException)
            {
                return ChatOperationResult<string>.Failure("The image could not be saved.", "image_save_failed");
            }
        }
    }
}
