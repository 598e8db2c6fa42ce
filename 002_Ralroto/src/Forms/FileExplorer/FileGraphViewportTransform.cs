/*
 * Static helpers that zoom and pan a graph hosted in a ScrollViewer. GetWheelScale turns a wheel
 * delta into a clamped scale, Zoom applies that scale while keeping the point under the anchor
 * fixed, and Pan scrolls by a pointer drag. Zoom and Pan both finish in SetOffsets, which clamps
 * the offsets to the scrollable range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ralroto.Forms.FileExplorer
{
    internal static class FileGraphViewportTransform
    {
        /// <summary>
        /// Each 120-unit wheel notch multiplies the scale by 1.1, and partial deltas scale
        /// smoothly. For example, current 1.0 with delta 240 gives 1.21, and delta -120 gives about
        /// 0.909; the result is then clamped to the range from minimum to maximum.
        /// </summary>
        internal static double GetWheelScale(double current, int delta, double minimum,
            double maximum)
        {
            return Math.Max(minimum, Math.Min(maximum, current * Math.Pow(1.1, delta / 120.0)));
        }

        internal static FrameworkElement GetViewport(ScrollViewer scroll)
        {
            // The template parts are not available until the template is applied. If the content
            // presenter is not found, the ScrollViewer itself is used as the viewport.
            scroll.ApplyTemplate();
            return scroll.Template?.FindName("PART_ScrollContentPresenter", scroll)
                as FrameworkElement
                ?? scroll;
        }

        internal static void Zoom(ScrollViewer scroll, FrameworkElement content,
            ScaleTransform transform, double scale, Point anchor)
        {
            // Layout must be current so the anchor maps through the old scale.
            scroll.UpdateLayout();
            // The anchor is in viewport coordinates; here it becomes the content point under the
            // cursor.
            Point before = GetViewport(scroll).TranslatePoint(anchor, content);
            transform.ScaleX = transform.ScaleY = scale;
            scroll.UpdateLayout();
            // After rescaling, the same content point is mapped back to the viewport, and the
            // offsets shift by how far it drifted from the anchor.
            Point after = content.TranslatePoint(before, GetViewport(scroll));
            SetOffsets(scroll, scroll.HorizontalOffset + after.X - anchor.X,
                scroll.VerticalOffset + after.Y - anchor.Y);
        }

        internal static void Pan(ScrollViewer scroll, Vector pointerDelta)
        {
            // Subtracting the delta makes the content follow the pointer: a drag to the right
            // lowers the horizontal offset.
            SetOffsets(scroll, scroll.HorizontalOffset - pointerDelta.X,
                scroll.VerticalOffset - pointerDelta.Y);
        }

        private static void SetOffsets(ScrollViewer scroll, double horizontal, double vertical)
        {
            // Each offset is clamped to the range from 0 to ScrollableWidth or ScrollableHeight,
            // so a request out of range stops at the edge.
            scroll.ScrollToHorizontalOffset(Math.Max(0,
                Math.Min(scroll.ScrollableWidth, horizontal)));
            scroll.ScrollToVerticalOffset(Math.Max(0,
                Math.Min(scroll.ScrollableHeight, vertical)));
            // Layout is flushed so that later reads of the offsets or TranslatePoint see the new
            // position.
            scroll.UpdateLayout();
        }
    }
}
