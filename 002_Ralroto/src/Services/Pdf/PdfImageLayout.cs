/*
 * Turns percentage-based image placements into absolute frames for a given page size. It can also
 * write a centered placement back as percentages. X and width are percentages of the page width,
 * and Y and height are percentages of the page height. Random placements take their position from
 * the placement's seed combined with a layout key. Repeated calls for the same placement, page and
 * key therefore return the same frame, which keeps hit-testing in FindImageAt consistent with what
 * InsertImages draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal static class PdfImageLayout
    {
        /// <summary>
        /// This floor keeps frame sizes from collapsing to zero or going negative.
        /// </summary>
        private const double MinimumSize = 0.01;

        public static PdfImageFrame GetFrame(PdfImagePlacement placement, PdfPageSize page, int layoutKey)
        {
            if (placement == null) throw new ArgumentNullException(nameof(placement));

            // For example, a page 600 wide with WidthPercent 25 gives a width of 150.
            double width = Math.Max(MinimumSize, page.Width * placement.WidthPercent / 100);
            double height = Math.Max(MinimumSize, GetHeight(placement, page, width));
            // Random placement ignores XPercent and YPercent completely.
            if (placement.IsRandomPosition)
            {
                return GetRandomFrame(placement, page, width, height, layoutKey);
            }
            return new PdfImageFrame(
                page.Width * placement.XPercent / 100,
                page.Height * placement.YPercent / 100,
                width,
                height,
                placement.RotationDegrees);
        }

        public static double GetHeightPercent(PdfImagePlacement placement, PdfPageSize page)
        {
            if (placement == null) throw new ArgumentNullException(nameof(placement));
            // Converts the computed height back into a percentage of the page height. When
            // proportions are kept, this shows the effective value rather than the stored
            // HeightPercent.
            return GetHeight(placement, page, page.Width * placement.WidthPercent / 100) / page.Height * 100;
        }

        private static double GetHeight(PdfImagePlacement placement, PdfPageSize page, double width)
        {
            // When proportions are kept, the height follows the pixel aspect ratio. For example, a
            // width of 150 for a 400×200 image gives a height of 75.
            if (!placement.KeepProportions)
            {
                return page.Height * placement.HeightPercent / 100;
            }
            return width * placement.Image.PixelHeight / placement.Image.PixelWidth;
        }

        private static PdfImageFrame GetRandomFrame(
            PdfImagePlacement placement,
            PdfPageSize page,
            double width,
            double height,
            int layoutKey)
        {
            // The corners of the rotated frame placed at the origin show how far rotation pushes
            // the image past (0, 0). That sets the offset range that keeps every corner inside the
            // page.
            IReadOnlyList<Point> unaligned = new PdfImageFrame(
                0, 0, width, height, placement.RotationDegrees).GetCorners();
            // Multiplication binds tighter than ^, so the seed is (RandomSeed * 397) ^ layoutKey.
            // The same placement can therefore land in different spots for different layout keys.
            var random = new Random(placement.RandomSeed * 397 ^ layoutKey);
            // For example, an unrotated image 150 wide on a page 600 wide allows x from 0 to 450.
            double x = GetRandomOffset(
                random,
                -unaligned.Min(corner => corner.X),
                page.Width - unaligned.Max(corner => corner.X));
            double y = GetRandomOffset(
                random,
                -unaligned.Min(corner => corner.Y),
                page.Height - unaligned.Max(corner => corner.Y));
            return new PdfImageFrame(x, y, width, height, placement.RotationDegrees);
        }

        private static double GetRandomOffset(Random random, double minimum, double maximum)
        {
            // The random draw happens before the range check, so y always uses the second value of
            // the sequence, even when x falls back to centering.
            double value = random.NextDouble();
            // When the image is larger than the page on this axis, it is centered and overhangs
            // both edges. For example, a width of 700 on a page 600 wide gives min 0 and max -100,
            // so the offset is -50.
            if (maximum <= minimum)
            {
                return (minimum + maximum) / 2;
            }
            return minimum + value * (maximum - minimum);
        }

        public static PdfImagePlacement FindImageAt(
            IReadOnlyList<PdfImagePlacement> images,
            PdfPageSize page,
            int layoutKey,
            Point point)
        {
            if (images == null) return null;
            // Searches from the end of the list, so the image drawn last (topmost) wins. Returns
            // null when no frame contains the point.
            return images.Reverse()
                .FirstOrDefault(image => GetFrame(image, page, layoutKey).Contains(point));
        }

        public static void PlaceCentered(
            PdfImagePlacement placement,
            PdfPageSize page,
            double widthPercent,
            double maxHeightPercent)
        {
            if (placement == null) throw new ArgumentNullException(nameof(placement));
            double width = page.Width * widthPercent / 100;
            // The height limit is turned into an equivalent width through the aspect ratio, and
            // the smaller width wins. For example, on a 600×800 page with 50% and 80% and a
            // 100×400 image, the width limit is 300 and the height limit gives 160, so the width
            // is 160 and the height is 640.
            double maxHeight = page.Height * maxHeightPercent / 100 * GetWidthToHeight(placement.Image);
            SetCentered(placement, page, Math.Min(width, maxHeight));
        }

        public static void FitIntoPage(PdfImagePlacement placement, PdfPageSize page, double margin)
        {
            if (placement == null) throw new ArgumentNullException(nameof(placement));
            // The margin is subtracted on both sides of each axis.
            double availableWidth = Math.Max(MinimumSize, page.Width - 2 * margin);
            double availableHeight = Math.Max(MinimumSize, page.Height - 2 * margin);
            SetCentered(placement, page, Math.Min(availableWidth, availableHeight * GetWidthToHeight(placement.Image)));
        }

        private static void SetCentered(PdfImagePlacement placement, PdfPageSize page, double width)
        {
            double height = width / GetWidthToHeight(placement.Image);
            // Setting KeepProportions makes GetFrame rederive the height from the width and the
            // aspect ratio. The HeightPercent written below is then informational.
            placement.KeepProportions = true;
            placement.WidthPercent = width / page.Width * 100;
            placement.HeightPercent = height / page.Height * 100;
            placement.XPercent = (page.Width - width) / 2 / page.Width * 100;
            placement.YPercent = (page.Height - height) / 2 / page.Height * 100;
        }

        private static double GetWidthToHeight(PdfImageSource image)
        {
            return (double)image.PixelWidth / image.PixelHeight;
        }
    }
}
