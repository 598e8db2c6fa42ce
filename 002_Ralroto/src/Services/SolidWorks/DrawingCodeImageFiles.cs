/*
 * Holds the bitmaps rendered for one drawing's codes as BMP files in a private temporary folder,
 * keyed by code id. TryAdd renders and saves an image, GetPath returns its file for insertion, and
 * Dispose deletes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal sealed class DrawingCodeImageFiles : IDisposable
    {
        /// <summary>
        /// A new random folder name per instance keeps separate instances from sharing files; the
        /// folder is only created on the first save.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(),
            "RALROTO-Codes-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<Guid, string> _paths = new Dictionary<Guid, string>();

        public bool TryAdd(DrawingCodeDefinition code, string value)
        {
            System.Drawing.Bitmap bitmap;
            string reason;
            if (!DrawingCodeImageService.TryCreate(code, value, out bitmap, out reason))
                return false;
            // The bitmap is disposed as soon as it is written, and only its file path is kept.
            using (bitmap)
                SaveImage(code.Id, bitmap);
            return true;
        }

        private void SaveImage(Guid id, System.Drawing.Bitmap bitmap)
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, id.ToString("N") + ".bmp");
            bitmap.Save(path, ImageFormat.Bmp);
            // Dictionary.Add throws on a duplicate code id, so each code can be added only once
            // per instance.
            _paths.Add(id, path);
        }

        public string GetPath(Guid id)
        {
            // Throws KeyNotFoundException for a code whose image was never added.
            return _paths[id];
        }

        public void Dispose()
        {
            try
            {
                if (Directory.Exists(_folder))
                    Directory.Delete(_folder, true);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Trace.TraceWarning("[CODEFILE-001] Cannot remove temporary code images: " + exception.GetType().Name);
            }
        }
    }
}
