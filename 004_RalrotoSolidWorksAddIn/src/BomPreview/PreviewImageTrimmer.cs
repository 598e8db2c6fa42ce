/*
 * Turns a rendered preview into a trimmed PNG. Pixels are read once into an ARGB int array, and
 * the box around everything that is not background is found. That box is padded by a small margin,
 * optionally darkened by a square minimum filter for line drawings, and then downscaled onto a
 * white canvas. Background is judged against the top-left pixel as well as near-white and
 * near-transparent values, and the same test drives both the trimming in TrySave and the emptiness
 * check in HasContent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// Writes preview images cropped to their outermost model content.
    /// </summary>
    internal static class PreviewImageTrimmer
    {
        /// <summary>
        /// Channel value at or above which R, G and B together count as white background.
        /// </summary>
        private const int BackgroundThreshold = 245;
        /// <summary>
        /// Per-channel distance from the top-left pixel that still counts as background, so
        /// slightly shaded border pixels are not taken as content.
        /// </summary>
        private const int CornerTolerance = 6;
        /// <summary>
        /// Margin as a fraction of the larger content side; for 200x100 content this is ceil(6) = 6
        /// pixels on every side.
        /// </summary>
        private const double MarginRatio = 0.03;
        /// <summary>
        /// Upper bound on the filter radius, which limits the window to 11 pixels.
        /// </summary>
        private const int MaximumLineRadius = 5;
        /// <summary>
        /// Line width, in output pixels, that widened lines aim for after downscaling.
        /// </summary>
        private const double TargetLineWidth = 2.5;

        /// <summary>
        /// Saves one PNG cropped around its outermost content.
        /// </summary>
        public static bool TrySave(
            string sourcePath,
            string targetPath,
            int maximumSide,
            bool isLineDrawing)
        {
            using (Bitmap source = new Bitmap(sourcePath))
            {
                int[] pixels = ReadPixels(source);
                Rectangle content = GetContentBounds(pixels, source.Width, source.Height);
                // A fully background image gives an empty box, so nothing is written and the
                // caller gets false.
                if (content.Width <= 0 || content.Height <= 0)
                {
                    return false;
                }

                content = AddMargin(content, source.Size);
                // The scale only shrinks and never enlarges: with maximumSide 256, a 512x300 crop
                // gets 0.5, while a 200x150 crop keeps 1.0.
                double scale = Math.Min(1.0, (double)maximumSide / Math.Max(content.Width, content.Height));
                // Non-line previews get radius 0, which makes CreateCrop a plain copy with no
                // filtering.
                int radius = isLineDrawing ? GetLineRadius(scale) : 0;
                using (Bitmap cropped = CreateCrop(pixels, source.Width, content, radius))
                {
                    SaveScaled(cropped, scale, targetPath);
                }

                return true;
            }
        }

        /// <summary>
        /// Describes dimensions and corner for diagnostics.
        /// </summary>
        public static string Describe(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                // Masking off alpha makes the corner print as six hex digits of RGB.
                Color corner = bitmap.GetPixel(0, 0);
                return bitmap.Width + "x" + bitmap.Height + ", corner #"
                    + (corner.ToArgb() & 0xFFFFFF).ToString("X6");
            }
        }

        /// <summary>
        /// Checks whether a preview has any non-background content.
        /// </summary>
        public static bool HasContent(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                int[] pixels = ReadPixels(bitmap);
                Rectangle content = GetContentBounds(pixels, bitmap.Width, bitmap.Height);
                // GetContentBounds returns Rectangle.Empty when no pixel passes, so a zero width
                // means the preview is blank.
                return content.Width > 0;
            }
        }

        /// <summary>
        /// Saves the crop after resizing it to the final PNG dimensions.
        /// </summary>
        private static void SaveScaled(Bitmap cropped, double scale, string targetPath)
        {
            // Each side rounds to the nearest pixel but never below 1, so an extreme scale still
            // yields a valid bitmap.
            Size scaledSize = new Size(
                Math.Max(1, (int)Math.Round(cropped.Width * scale)),
                Math.Max(1, (int)Math.Round(cropped.Height * scale)));
            using (Bitmap scaled = new Bitmap(
                scaledSize.Width, scaledSize.Height, PixelFormat.Format24bppRgb))
            using (Graphics graphics = Graphics.FromImage(scaled))
            {
                // The 24-bit target has no alpha, so clearing to white first makes transparent
                // crop pixels come out white instead of blending over black.
                graphics.Clear(Color.White);
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(cropped, new Rectangle(Point.Empty, scaledSize));
                scaled.Save(targetPath, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Finds the extremities of the model using the actual border colour.
        /// </summary>
        private static Rectangle GetContentBounds(int[] pixels, int width, int height)
        {
            // The top-left pixel defines the border colour; an empty array falls back to white.
            Color corner = pixels.Length > 0 ? Color.FromArgb(pixels[0]) : Color.White;
            // The edges start inverted so the first content pixel sets all four; right stays -1
            // when nothing is found.
            int left = width;
            int top = height;
            int right = -1;
            int bottom = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (IsBackground(Color.FromArgb(pixels[y * width + x]), corner))
                    {
                        continue;
                    }

                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }

            // Right and bottom are inclusive indices, hence the +1 for FromLTRB's exclusive edges;
            // a single content pixel at (3,4) gives a 1x1 box at (3,4).
            return right < 0
                ? Rectangle.Empty
                : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        /// <summary>
        /// Ignores the background and antialiasing near it.
        /// </summary>
        private static bool IsBackground(Color color, Color corner)
        {
            bool isWhite = color.R >= BackgroundThreshold && color.G >= BackgroundThreshold
                && color.B >= BackgroundThreshold;
            bool matchesCorner = Math.Abs(color.R - corner.R) <= CornerTolerance
                && Math.Abs(color.G - corner.G) <= CornerTolerance
                && Math.Abs(color.B - corner.B) <= CornerTolerance;
            // A pixel is background when it is nearly transparent, near white, or close to the
            // corner on every channel; with corner (200,200,200), (204,197,200) is background and
            // (210,200,200) is not.
            return color.A < 16 || isWhite || matchesCorner;
        }

        /// <summary>
        /// Keeps breathing room around the model.
        /// </summary>
        private static Rectangle AddMargin(Rectangle content, Size limit)
        {
            int margin = (int)Math.Ceiling(Math.Max(content.Width, content.Height) * MarginRatio);
            // Each edge is clamped to the image so the rectangle stays inside the pixel array that
            // CreateCrop copies rows from.
            return Rectangle.FromLTRB(
                Math.Max(0, content.Left - margin),
                Math.Max(0, content.Top - margin),
                Math.Min(limit.Width, content.Right + margin),
                Math.Min(limit.Height, content.Bottom + margin));
        }

        /// <summary>
        /// Chooses how far SolidWorks lines are widened before scaling.
        /// </summary>
        private static int GetLineRadius(double scale)
        {
            // Radius r widens a line to 2r+1 pixels, so this solves (2r+1)*scale =
            // TargetLineWidth; scale 0.5 gives (5-1)/2 = 2, and scale 1 gives 0.75, which rounds
            // to 1.
            int radius = (int)Math.Round((TargetLineWidth / scale - 1) / 2);
            // Clamping to 1..5 means line drawings always get some widening; scale 0.1 would give
            // 12 and becomes 5.
            return Math.Min(MaximumLineRadius, Math.Max(1, radius));
        }

        /// <summary>
        /// Copies the visible content for encoding.
        /// </summary>
        private static Bitmap CreateCrop(
            int[] pixels, int width, Rectangle content, int radius)
        {
            int[] cropped = new int[content.Width * content.Height];
            for (int row = 0; row < content.Height; row++)
            {
                // Rows are copied one at a time because source rows are width pixels long while
                // crop rows are content.Width long.
                Array.Copy(
                    pixels,
                    (content.Top + row) * width + content.Left,
                    cropped,
                    row * content.Width,
                    content.Width);
            }
            if (radius > 0)
            {
                // A horizontal pass followed by a vertical pass gives each pixel the darkest
                // brightness in its (2r+1)-square neighbourhood, without scanning the whole square
                // per pixel.
                cropped = KeepDarkest(cropped, content.Width, content.Height, radius, true);
                cropped = KeepDarkest(cropped, content.Width, content.Height, radius, false);
            }

            return CreateBitmap(cropped, content.Width, content.Height);
        }

        /// <summary>
        /// Spreads the darkest pixels so model lines survive downscaling.
        /// </summary>
        private static int[] KeepDarkest(
            int[] pixels, int width, int height, int radius, bool isHorizontal)
        {
            // Writing into a fresh array means every pixel is compared against unmodified
            // neighbours.
            int[] result = new int[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int darkest = pixels[y * width + x];
                    for (int offset = -radius; offset <= radius; offset++)
                    {
                        int sourceX = isHorizontal ? x + offset : x;
                        int sourceY = isHorizontal ? y : y + offset;
                        // Neighbours past the edge are skipped, so border pixels use a shorter
                        // window.
                        if (sourceX < 0 || sourceY < 0 || sourceX >= width || sourceY >= height)
                        {
                            continue;
                        }

                        int value = pixels[sourceY * width + sourceX];
                        // Strict less-than keeps the centre pixel when brightness is tied. Nearly
                        // transparent pixels rank brightest in this comparison.
                        if (GetBrightness(value) < GetBrightness(darkest))
                        {
                            darkest = value;
                        }
                    }

                    result[y * width + x] = darkest;
                }
            }

            return result;
        }

        private static int GetBrightness(int argb)
        {
            // Sum of R, G and B, from 0 to 765; nearly transparent pixels (alpha below 16) rank
            // above that as 766, matching the background test.
            if (((argb >> 24) & 0xFF) < 16)
            {
                return 766;
            }

            return ((argb >> 16) & 0xFF) + ((argb >> 8) & 0xFF) + (argb & 0xFF);
        }

        /// <summary>
        /// Reads the whole rendering.
        /// </summary>
        private static int[] ReadPixels(Bitmap bitmap)
        {
            Rectangle bounds = new Rectangle(Point.Empty, bitmap.Size);
            // LockBits converts the source to 32-bit ARGB, so each int holds one pixel in the
            // Color.ToArgb layout.
            BitmapData data = bitmap.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int[] pixels = new int[bitmap.Width * bitmap.Height];
                for (int row = 0; row < bitmap.Height; row++)
                {
                    // Rows are copied one by one because Stride can include padding beyond Width *
                    // 4 bytes.
                    Marshal.Copy(data.Scan0 + row * data.Stride, pixels, row * bitmap.Width, bitmap.Width);
                }

                return pixels;
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even if a copy throws.
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Creates a bitmap that ignores source padding.
        /// </summary>
        private static Bitmap CreateBitmap(int[] pixels, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int row = 0; row < height; row++)
                {
                    // Each row is written at its stride offset, so any padding in the new bitmap
                    // is left untouched.
                    Marshal.Copy(pixels, row * width, data.Scan0 + row * data.Stride, width);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }
    }
}
