/*
 * Holds one drawn shape on an image: its kind, its geometry (points, bounds and path), its colour,
 * its stroke width and whether it is filled.
 */
using System.Drawing;

namespace ralroto.Models.Chat
{
    internal sealed class ImageAnnotation
    {
        public ImageAnnotationKind Kind { get; set; }

        public PointF Start { get; set; }

        public PointF End { get; set; }

        public RectangleF Bounds { get; set; }

        public PointF[] Points { get; set; }

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public bool IsFilled { get; set; }
    }
}
