/*
 * Describes one image on a PDF page: position and size as percentages, rotation, and an optional
 * seeded random position.
 */
using System;

namespace ralroto.Models.Pdf
{
    /// <summary>One media asset occurrence on one PDF page.</summary>
    public sealed class PdfImagePlacement
    {
        public PdfImagePlacement(PdfImageSource image)
        {
            // A null image is rejected, and proportions are kept by default.
            Image = image ?? throw new ArgumentNullException(nameof(image));
            KeepProportions = true;
        }

        public PdfImageSource Image { get; }
        public double XPercent { get; set; }
        public double YPercent { get; set; }
        public double WidthPercent { get; set; }
        public double HeightPercent { get; set; }
        public bool KeepProportions { get; set; }
        public double RotationDegrees { get; set; }

        public bool IsRandomPosition { get; set; }
        public int RandomSeed { get; set; }

        public PdfImagePlacement Clone()
        {
            // MemberwiseClone is shallow, so the copy shares the same Image object while its
            // numbers and flags change independently.
            return (PdfImagePlacement)MemberwiseClone();
        }
    }
}
