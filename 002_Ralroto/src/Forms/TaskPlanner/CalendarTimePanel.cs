/*
 * Lays out children on a time axis. Each child carries attached start and end minutes, a lane and
 * a lane count, and GetSlot maps these onto the panel's size: along the height when Orientation is
 * Vertical, along the width otherwise. Measure and arrange both go through GetSlot, which works in
 * vertical coordinates, and for horizontal layout the resulting rectangle is transposed. The
 * attached properties invalidate the parent's arrange when changed. The panel's own range and
 * spacing properties are plain CLR properties, so setting them triggers no new layout pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ralroto.Forms.TaskPlanner
{
    internal sealed class CalendarTimePanel : Panel
    {
        /// <summary>
        /// Attached per child; AffectsParentArrange makes a change re-run ArrangeOverride on the
        /// containing panel.
        /// </summary>
        public static readonly DependencyProperty StartMinuteProperty = DependencyProperty.RegisterAttached(
            "StartMinute",
            typeof(double),
            typeof(CalendarTimePanel),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty EndMinuteProperty = DependencyProperty.RegisterAttached(
            "EndMinute",
            typeof(double),
            typeof(CalendarTimePanel),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty LaneProperty = DependencyProperty.RegisterAttached(
            "Lane",
            typeof(int),
            typeof(CalendarTimePanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty LaneCountProperty = DependencyProperty.RegisterAttached(
            "LaneCount",
            typeof(int),
            typeof(CalendarTimePanel),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty IsFullWidthProperty = DependencyProperty.RegisterAttached(
            "IsFullWidth",
            typeof(bool),
            typeof(CalendarTimePanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public double RangeStartMinute { get; set; }
        /// <summary>
        /// RangeStartMinute to RangeEndMinute is the span mapped onto the full axis length; the
        /// default 0 to 1440 covers one day in minutes.
        /// </summary>
        public double RangeEndMinute { get; set; } = 1440;
        public double MinItemLength { get; set; }
        public double LaneGap { get; set; } = 2;
        public double EndPadding { get; set; }

        public static void SetPlacement(UIElement element, double startMinute, double endMinute, int lane, int laneCount)
        {
            element.SetValue(StartMinuteProperty, startMinute);
            element.SetValue(EndMinuteProperty, endMinute);
            element.SetValue(LaneProperty, lane);
            // The lane count is kept at least 1 here, and GetSlot clamps both lane count and lane
            // again before dividing by the count.
            element.SetValue(LaneCountProperty, Math.Max(1, laneCount));
        }

        public static void SetFullWidth(UIElement element, double startMinute, double endMinute)
        {
            SetPlacement(element, startMinute, endMinute, 0, 1);
            // IsFullWidth is set only here; SetPlacement does not clear it, so an element once
            // marked keeps spanning the full cross length.
            element.SetValue(IsFullWidthProperty, true);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            double axis = vertical ? availableSize.Height : availableSize.Width;
            double cross = vertical ? availableSize.Width : availableSize.Height;
            // Slots cannot be computed for an unbounded dimension, so in that case children are
            // measured with the panel's own constraint.
            bool hasFiniteAxes = !double.IsInfinity(axis) && !double.IsInfinity(cross);
            foreach (UIElement child in InternalChildren)
            {
                if (!hasFiniteAxes)
                {
                    child.Measure(availableSize);
                    continue;
                }

                Rect slot = GetSlot(child, axis, cross);
                // The slot is in vertical coordinates; for horizontal orientation its width and
                // height are swapped, so the child is measured at the size it will be arranged at.
                child.Measure(vertical ? slot.Size : new Size(slot.Height, slot.Width));
            }

            // Fixed-size lane slots may exceed the viewport. The desired size must still
            // fit the scrolling parent's constraint instead of making that parent scroll.
            return new Size(
                double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        // Child positions are assigned from the arranged slot on every parent layout pass.
        // Requesting another layout pass here would recursively re-arrange unchanged children.
        protected override void OnChildDesiredSizeChanged(UIElement child)
        {
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            double axis = vertical ? finalSize.Height : finalSize.Width;
            double cross = vertical ? finalSize.Width : finalSize.Height;
            foreach (UIElement child in InternalChildren)
            {
                Rect verticalSlot = GetSlot(child, axis, cross);
                Rect rendered = vertical
                    ? verticalSlot
                    : new Rect(verticalSlot.Y, verticalSlot.X, verticalSlot.Height, verticalSlot.Width);
                // Children are measured again at their final slot because the measure pass may
                // have used the unbounded constraint instead.
                child.Measure(rendered.Size);
                child.Arrange(rendered);
            }

            return finalSize;
        }

        /// <summary>
        /// Example: range 0 to 1440, axisLength 720, crossLength 300, EndPadding 0, LaneGap 2,
        /// MinItemLength 40. A child from 540 to 600 in lane 1 of 3 gets start 270 and end 300,
        /// visible length max(30, 40) = 40, lane width 100 and width 98, giving Rect(100, 270, 98,
        /// 40).
        /// </summary>
        private Rect GetSlot(UIElement child, double axisLength, double crossLength)
        {
            // At least 1 minute, so an empty or reversed range neither divides by zero nor flips
            // the axis.
            double range = Math.Max(1, RangeEndMinute - RangeStartMinute);
            double start = (((double)child.GetValue(StartMinuteProperty)) - RangeStartMinute) / range * axisLength;
            double end = (((double)child.GetValue(EndMinuteProperty)) - RangeStartMinute) / range * axisLength;
            // Both ends are clipped to 0 through axisLength and end is kept at or after start, so
            // items outside the range collapse to zero length at an edge.
            start = Math.Max(0, Math.Min(axisLength, start));
            end = Math.Max(start, Math.Min(axisLength, end));

            // Full-width items ignore lanes, MinItemLength, EndPadding and LaneGap, and they span
            // the whole cross length.
            if ((bool)child.GetValue(IsFullWidthProperty))
            {
                return new Rect(0, start, crossLength, end - start);
            }

            // Short items are stretched to MinItemLength but never past the end of the axis.
            double visibleLength = Math.Min(Math.Max(end - start, MinItemLength), Math.Max(0, axisLength - start));
            int laneCount = Math.Max(1, (int)child.GetValue(LaneCountProperty));
            int lane = Math.Max(0, Math.Min(laneCount - 1, (int)child.GetValue(LaneProperty)));
            double laneWidth = Math.Max(0, crossLength - EndPadding) / laneCount;
            // The gap is taken from every lane except the last, which instead ends at crossLength
            // minus EndPadding.
            double gap = lane < laneCount - 1 ? LaneGap : 0;
            double width = Math.Max(0, laneWidth - gap);
            return new Rect(lane * laneWidth, start, width, visibleLength);
        }
    }
}
