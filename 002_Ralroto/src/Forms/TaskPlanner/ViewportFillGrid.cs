using System;
using System.Windows;
using System.Windows.Controls;

namespace ralroto.Forms.TaskPlanner
{
    public sealed class ViewportFillGrid : Grid
    {
        public static readonly DependencyProperty ViewportHeightProperty =
            DependencyProperty.Register(nameof(ViewportHeight), typeof(double), typeof(ViewportFillGrid),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        // The height of the enclosing viewport.
        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        /// <summary>
        /// A finite height constraint keeps normal Grid measuring and ViewportHeight has no effect.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // Under an unconstrained height the children measure unconstrained,
            // and the panel reports at least the viewport height.
            if (!double.IsInfinity(constraint.Height))
            {
                return base.MeasureOverride(constraint);
            }

            // A negative or unset ViewportHeight clamps to 0, giving the plain content height.
            double fillHeight = Math.Max(0d, this.ViewportHeight);
            Size fitted = base.MeasureOverride(constraint);
            // Reports the larger of viewport and content height, so a 500 viewport with 300 of
            // content measures 500, and 700 of content measures 700.
            return new Size(fitted.Width, Math.Max(fillHeight, fitted.Height));
        }
    }
}
