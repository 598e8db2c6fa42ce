/*
 * Loads a language's flag image from an embedded resource, scales it to a 20 by 20 bitmap and
 * caches it by flag file name, ignoring case. The lookup and the load share one lock, so
 * concurrent callers get the same cached Image instance, which callers should therefore not
 * dispose. A missing resource is logged as a warning and returns null. The null is not cached, so
 * each later call looks again and logs again. AddInIconPaths is a plain holder for two arrays of
 * icon paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using Ralroto.Localization;

namespace Ralroto.SolidWorksAddIn
{
    internal static class AddInFlagImageService
    {
        private const string ResourcePrefix = "Ralroto.SolidWorksAddIn.Flags.";
        private const int FlagSize = 20;

        private static readonly Dictionary<string, Image> CachedFlags =
            new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        private static readonly object SyncRoot = new object();

        public static Image GetFlag(SupportedLanguage language)
        {
            // A null language returns null without touching the cache or the lock.
            if (language == null)
                return null;

            string fileName = language.FlagFileName;

            lock (SyncRoot)
            {
                Image cachedImage;
                if (CachedFlags.TryGetValue(fileName, out cachedImage))
                    return cachedImage;

                Image image = LoadFlag(fileName);
                // Only successful loads are cached.
                if (image != null)
                    CachedFlags[fileName] = image;

                return image;
            }
        }

        private static Image LoadFlag(string fileName)
        {
            // The resource name is the prefix plus the file name, for example
            // "Ralroto.SolidWorksAddIn.Flags." followed by FlagFileName. Both must match the
            // embedded name exactly.
            using (Stream stream = typeof(AddInFlagImageService).Assembly
                .GetManifestResourceStream(ResourcePrefix + fileName))
            {
                if (stream == null)
                {
                    AddInDiagnosticsLog.WriteWarning(
                        "ADDINFLAG-001",
                        "The flag image " + fileName + " is not embedded in the add-in.");
                    return null;
                }

                // The source decoded from the stream is disposed once its resized copy exists, so
                // the returned bitmap does not depend on the stream staying open.
                using (Image source = Image.FromStream(stream))
                    return GetResized(source);
            }
        }

        private static Image GetResized(Image source)
        {
            // The target is always square, so a source that is not square is stretched to fit
            // rather than padded.
            var flagImage = new Bitmap(FlagSize, FlagSize);
            using (Graphics graphics = Graphics.FromImage(flagImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(source, 0, 0, FlagSize, FlagSize);
            }

            return flagImage;
        }
    }

    /// <summary>
    /// Both arrays start null until a caller sets them.
    /// </summary>
    internal sealed class AddInIconPaths
    {
        public string[] CommandIcons { get; set; }
        public string[] MainIcons { get; set; }
    }
}
