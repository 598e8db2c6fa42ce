/*
 * Draws the "fx" mark of a formula cell as small italic semi-bold text, using the error brush when
 * the badge was built for a failing formula. The two brushes are created once and shared by every
 * badge.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ralroto.Forms.Main
{
    /// <summary>The "fx" mark of a cell that holds a formula; red while the formula fails.</summary>
    internal sealed class FormulaCellBadge : CellBadge
    {
        private static readonly Brush NormalBrush = CreateFrozenBrush(Color.FromRgb(29, 78, 216));
        private static readonly Brush ErrorBrush = CreateFrozenBrush(Color.FromRgb(220, 38, 38));
        private readonly bool hasError;

        public FormulaCellBadge(bool hasError)
        {
            this.hasError = hasError;
        }

        public override double Width => 16;

        public override void Draw(DrawingContext drawing, double left, double pixelsPerDip)
        {
            FormattedText text = new FormattedText("fx", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Italic, FontWeights.SemiBold, FontStretches.Normal),
                9, hasError ? ErrorBrush : NormalBrush, pixelsPerDip);
            // Drawn 2 units in from left and 1 down, inside the 16 units that Width reserves.
            drawing.DrawText(text, new Point(left + 2, 1));
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            // A frozen brush can't change and can be used from any thread, so one static instance
            // serves every badge.
            brush.Freeze();
            return brush;
        }
    }
}
