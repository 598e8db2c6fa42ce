/*
 * Supplies PNG files for BOM rows from a per-user cache folder under LocalApplicationData. The
 * cache name is a 16-hex-character hash of the model path, its write time and size, the
 * configuration (except for thumbnails), the option code, MaximumSide and RendererVersion. A
 * changed model or changed options therefore give a new file instead of reusing an old one. On a
 * cache miss, a source image comes from the shell thumbnail or the drawing view renderer.
 * PreviewImageTrimmer then trims it to at most MaximumSide, and the source is deleted.
 * GetImageCode returns the first 8 characters of the same hash, so picture codes change exactly
 * when the cache file would.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Globalization;
using System.IO;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// 部品名とオプションから一時画像を提供します。
    /// </summary>
    internal sealed class BomPreviewImageProvider : IDisposable
    {
        /// <summary>
        /// Used both as the trimmer's size limit and inside the cache key.
        /// </summary>
        public const int MaximumSide = 360;
        /// <summary>
        /// Thumbnails are requested larger than MaximumSide, and the trimmer brings them down.
        /// </summary>
        private const int ThumbnailRequestSide = 400;
        private const int ImageCodeLength = 8;
        private const int CacheNameLength = 16;
        /// <summary>
        /// Part of every cache key; changing it gives every model a new cache name.
        /// </summary>
        private const string RendererVersion = "1";
        private readonly BomPreviewOptions _options;
        private readonly DrawingViewImageRenderer _renderer;
        private readonly string _cacheFolder;

        /// <summary>SOLIDWORKS の描画機能と閲覧 COM を画像作成用に包みます。</summary>
        public BomPreviewImageProvider(SldWorks application, BomPreviewOptions options)
        {
            _options = options;
            _renderer = new DrawingViewImageRenderer(application);
            _cacheFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO",
                "BomPreviewCache");
        }

        /// <summary>SOLIDWORKS へ渡す短い画像コードを作ります。</summary>
        public string GetImageCode(string modelPath, string configuration)
        {
            string cacheName = GetCacheName(modelPath, configuration);
            // Example: a cache name "0123456789abcdef" gives the code "01234567".
            return cacheName.Substring(0, ImageCodeLength);
        }

        /// <summary>部品の準備ができていれば、キャッシュした PNG のパスを返します。</summary>
        public string GetImagePath(string modelPath, string configuration)
        {
            string cacheName = GetCacheName(modelPath, configuration);
            string imagePath = Path.Combine(_cacheFolder, cacheName + ".png");
            // An existing file is returned without further checks; the key already encodes the
            // model's write time and size.
            if (File.Exists(imagePath))
            {
                return imagePath;
            }
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(_cacheFolder);
            if (!TryCreateImage(modelPath, configuration, imagePath))
            {
                // Null tells the caller no image could be made for this model.
                return null;
            }
            return imagePath;
        }

        /// <summary>元画像を作成して余白を取り除いた画像を保存し、元画像は最後に削除します。</summary>
        private bool TryCreateImage(
            string modelPath,
            string configuration,
            string path)
        {
            // The source sits beside the target, named "<cacheName>-source.png".
            string sourcePath = Path.Combine(
                Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path) + "-source.png");
            try
            {
                // Thumbnail style reads the shell thumbnail and ignores the configuration; every
                // other style renders a drawing view.
                bool isCreated = _options.Style == BomPreviewStyle.Thumbnail
                    ? ShellThumbnailReader.TrySave(modelPath, sourcePath, ThumbnailRequestSide)
                    : _renderer.TryRender(modelPath, configuration, _options, sourcePath);
                if (!isCreated)
                {
                    return false;
                }
                // Background removal is requested only for the Lines style.
                bool removeBackground = _options.Style == BomPreviewStyle.Lines;
                if (PreviewImageTrimmer.TrySave(sourcePath, path, MaximumSide, removeBackground))
                {
                    return true;
                }
                AddInDiagnosticsLog.WriteWarning(
                    "BOMIMAGE-002",
                    "The image of " + Path.GetFileName(modelPath)
                        + " is empty (" + PreviewImageTrimmer.Describe(sourcePath)
                        + ", style " + _options.Code + ").");
                return false;
            }
            finally
            {
                // Runs after success, failure or an exception, so the source file is not left
                // behind; exceptions still propagate.
                DeleteFile(sourcePath);
            }
        }

        /// <summary>部品の変更時刻と大きさ、選択したオプションから一時ファイル名を作ります。</summary>
        private string GetCacheName(string modelPath, string configuration)
        {
            FileInfo modelFile = new FileInfo(modelPath);
            // A missing model file gives "missing", so its name stays fixed until the file
            // appears.
            string revision = modelFile.Exists
                ? modelFile.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture) + ":"
                    + modelFile.Length.ToString(CultureInfo.InvariantCulture)
                : "missing";
            // Thumbnails do not depend on the configuration, so it is left out of their key and
            // all configurations share one image.
            string scheme = _options.Style == BomPreviewStyle.Thumbnail
                ? string.Empty
                : configuration;
            // Example material:
            // "c:\parts\a.sldprt|638000000000000000:12345|Default|Lines-Isometric|360|1".
            string material = modelPath.ToLowerInvariant() + "|" + revision + "|"
                + scheme + "|" + _options.Code + "|"
                + MaximumSide + "|" + RendererVersion;
            return StableHash.Get(material, CacheNameLength);
        }

        /// <summary>一時ファイルのロックが残っても、全体の処理は止めません。</summary>
        private static void DeleteFile(string path)
        {
            // A file that cannot be deleted is only logged, so the image work continues.
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception exception)
                when (exception is IOException || exception is UnauthorizedAccessException)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMIMAGE-001",
                    "A temporary image was not deleted. " + exception.Message);
            }
        }

        public void Dispose()
        {
            _renderer.Dispose();
        }
    }
}
