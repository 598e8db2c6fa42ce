/*
 * Holds the data of a spring and draws its characteristic line. The line runs from (0, initial
 * tension) to (maximum deflection, maximum force), with a dot at the working point. It is scaled
 * into the element's size less a fixed margin on each side. SetCharacteristic keeps data only when
 * IsRenderable is true, and ClearCharacteristic empties the chart. Both request a redraw, and
 * OnRender reads the stored data on each pass.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>The force over deflection line of a spring, F = F0 + k·s, with its working point.</summary>
    internal sealed class SpringCharacteristicChartData
    {
        public double SpringRateNewtonsPerMillimeter { get; set; }
        public double InitialTensionNewtons { get; set; }
        public double WorkingDeflectionMillimeters { get; set; }
        public double WorkingForceNewtons { get; set; }
        public double WorkingShearStressMegapascal { get; set; }
        public double MaximumDeflectionMillimeters { get; set; }
        /// <summary>True when the line ends at the solid length rather than at a chosen range.</summary>
        public bool HasSolidLimit { get; set; }

        public double MaximumForceNewtons
        {
            // Example: F0 = 5 N, k = 2 N/mm and a maximum deflection of 30 mm give 5 + 2·30 = 65
            // N.
            get { return InitialTensionNewtons + SpringRateNewtonsPerMillimeter * MaximumDeflectionMillimeters; }
        }

        /// <summary>A line needs a positive rate and range, both finite.</summary>
        public bool IsRenderable
        {
            get
            {
                // The chart divides by the maximum deflection and the maximum force, so both must
                // be positive. A strongly negative initial tension fails here: F0 = -25 N, k = 2
                // N/mm and a range of 10 mm give -5 N.
                return IsPositive(SpringRateNewtonsPerMillimeter) && IsPositive(MaximumDeflectionMillimeters) &&
                    IsPositive(MaximumForceNewtons);
            }
        }

        private static bool IsPositive(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value > 0;
        }
    }

    /// <summary>Draws SpringCharacteristicChartData; nothing is drawn until data that can be drawn is set.</summary>
    internal sealed class SpringCharacteristicChart : FrameworkElement
    {
        private const double ChartMargin = 28;
        private SpringCharacteristicChartData data;

        public void SetCharacteristic(SpringCharacteristicChartData characteristic)
        {
            // Data that cannot be drawn is dropped, which leaves the chart empty just as
            // ClearCharacteristic does.
            data = characteristic != null && characteristic.IsRenderable ? characteristic : null;
            InvalidateVisual();
        }

        public void ClearCharacteristic()
        {
            data = null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            double width = ActualWidth - 2 * ChartMargin;
            double height = ActualHeight - 2 * ChartMargin;
            // Nothing is drawn until the element is larger than both margins together, 56 px, in
            // each direction.
            if (data == null || width <= 0 || height <= 0)
                return;

            Pen axisPen = new Pen(Brushes.Gray, 1);
            Pen linePen = new Pen(Brushes.SteelBlue, 2);
            // WPF's y grows downward, so the origin sits at the bottom-left corner of the plot
            // area.
            Point origin = new Point(ChartMargin, ChartMargin + height);
            drawingContext.DrawLine(axisPen, origin, new Point(ChartMargin + width, origin.Y));
            drawingContext.DrawLine(axisPen, origin, new Point(ChartMargin, ChartMargin));

            // Maps deflection linearly across the width and flips force, so 0 N lies at the bottom
            // and the maximum force at the top. With height 100 and a maximum of 65 N, 5 N lands
            // at y = 28 + 100·(1 − 5/65) ≈ 120.3.
            Func<double, double, Point> toPoint = (deflection, force) => new Point(
                ChartMargin + width * deflection / data.MaximumDeflectionMillimeters,
                ChartMargin + height * (1 - force / data.MaximumForceNewtons));
            drawingContext.DrawLine(linePen, toPoint(0, data.InitialTensionNewtons),
                toPoint(data.MaximumDeflectionMillimeters, data.MaximumForceNewtons));

            // The working point is capped at the line's end so the dot stays inside the plot.
            Point working = toPoint(Math.Min(data.WorkingDeflectionMillimeters, data.MaximumDeflectionMillimeters),
                Math.Min(data.WorkingForceNewtons, data.MaximumForceNewtons));
            drawingContext.DrawEllipse(Brushes.OrangeRed, null, working, 4, 4);
            DrawLabel(drawingContext, data.MaximumForceNewtons.ToString("0.#", CultureInfo.CurrentCulture) + " N", new Point(2, ChartMargin - 16));
            DrawLabel(drawingContext, data.MaximumDeflectionMillimeters.ToString("0.#", CultureInfo.CurrentCulture) + " mm",
                new Point(ChartMargin + width - 40, origin.Y + 4));
        }

        private void DrawLabel(DrawingContext drawingContext, string text, Point location)
        {
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, Brushes.DimGray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(formatted, location);
        }
    }
}
