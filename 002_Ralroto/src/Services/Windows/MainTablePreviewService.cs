using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ralroto.Models;

namespace ralroto.Services.Windows
{
    /// <summary>A preview source file as the table saw it: whether it exists and when it last changed.</summary>
    internal sealed class MainTablePreviewFile
    {
        public MainTablePreviewFile(string path, bool exists, DateTime lastWriteTimeUtc)
        {
            Path = path ?? "";
            Exists = exists;
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        public string Path { get; }
        public bool Exists { get; }
        public DateTime LastWriteTimeUtc { get; }
    }

    /// <summary>
    /// Loads the model and drawing previews the main table shows, off the UI thread, and keeps
    /// each image until its file changes. The two readers can be handed in; null uses the files
    /// on disk and PreviewImageService.
    /// </summary>
    internal sealed class MainTablePreviewService : IDisposable
    {
        internal const int CellPreviewSize = 96;
        private readonly Func<string, MainTablePreviewFile> readFile;
        private readonly Func<string, string, int, BitmapSource> readImage;
        private readonly Dictionary<string, BitmapSource> images = new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource disposal = new CancellationTokenSource();

        public MainTablePreviewService(Func<string, MainTablePreviewFile> readFile, Func<string, string, int, BitmapSource> readImage)
        {
            this.readFile = readFile ?? ReadFile;
            this.readImage = readImage ?? ((path, cachedModelPath, size) => PreviewImageService.CreatePreview(path, cachedModelPath, null, size));
        }

        /// <summary>The model file of a row: its folder and the file name it was loaded under.</summary>
        internal static string GetModelPath(SWModelsData model)
        {
            return model == null ? "" : Path.Combine(model.path ?? "", model.file_name_first_load ?? "");
        }

        public Task<MainTablePreviewFile> GetFileAsync(string path)
        {
            return Task.Run(() => readFile(path ?? ""), disposal.Token);
        }

        /// <summary>The small image of a cell; null when the file is missing or shows no preview.</summary>
        public Task<BitmapSource> GetImageAsync(MainTablePreviewFile file)
        {
            if (file == null || !file.Exists) return Task.FromResult<BitmapSource>(null);
            return Task.Run(() => GetImage(file, "", CellPreviewSize), disposal.Token);
        }

        /// <summary>A large image of the row's model or drawing, for the cursor preview and the viewer.</summary>
        public Task<BitmapSource> GetLargeImageAsync(SWModelsData model, bool isDrawing, int size, CancellationToken token = default(CancellationToken))
        {
            if (model == null) return Task.FromResult<BitmapSource>(null);
            string path = isDrawing ? model.GetDrawingPath() : GetModelPath(model);
            string cachedModelPath = isDrawing ? "" : PreviewImageService.GetCachedModelPreviewPath(model);
            CancellationToken cancel = CancellationTokenSource.CreateLinkedTokenSource(token, disposal.Token).Token;
            return Task.Run(() =>
            {
                MainTablePreviewFile file = readFile(path);
                cancel.ThrowIfCancellationRequested();
                return file.Exists ? GetImage(file, cachedModelPath, size) : null;
            }, cancel);
        }

        /// <summary>The preview of a file as PNG bytes, for exported tables; null without a preview.</summary>
        public Task<byte[]> GetPngImageAsync(string path)
        {
            return Task.Run(() =>
            {
                MainTablePreviewFile file = readFile(path ?? "");
                BitmapSource image = file.Exists ? GetImage(file, "", CellPreviewSize) : null;
                if (image == null) return null;
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }, disposal.Token);
        }

        public void Dispose()
        {
            disposal.Cancel();
            lock (images) images.Clear();
        }

        private BitmapSource GetImage(MainTablePreviewFile file, string cachedModelPath, int size)
        {
            string key = file.Path + "|" + file.LastWriteTimeUtc.Ticks + "|" + size + "|" + cachedModelPath;
            lock (images)
            {
                BitmapSource cached;
                if (images.TryGetValue(key, out cached)) return cached;
            }
            disposal.Token.ThrowIfCancellationRequested();
            BitmapSource image = readImage(file.Path, cachedModelPath, size);
            // Frozen images can be handed to the UI thread.
            if (image != null && image.CanFreeze) image.Freeze();
            lock (images) images[key] = image;
            return image;
        }

        private static MainTablePreviewFile ReadFile(string path)
        {
            FileInfo info = path.Length == 0 ? null : new FileInfo(path);
            return info != null && info.Exists
                ? new MainTablePreviewFile(path, true, info.LastWriteTimeUtc)
                : new MainTablePreviewFile(path, false, DateTime.MinValue);
        }
    }
}
