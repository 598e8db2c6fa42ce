/*
 * Shows a custom-drawn tooltip with a reason when the pointer rests on a disabled item of a
 * ToolStrip. Callers record each item's state and reason through Set. The strip's mouse-move
 * handler tracks the hovered item and starts a timer set to the system hover time. On each tick
 * the helper builds UnavailableToolTipContent scaled to the strip's DPI and shows it below the
 * cursor. The tooltip's Popup and Draw events pass that content to UnavailableToolTipPainter,
 * which sizes and paints a framed box. The shownContent field is set just before a tooltip is
 * shown and cleared when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ralroto.SolidWorksAddIn.TextEditing
{
    internal sealed class ToolStripUnavailableToolTip : IDisposable
    {
        /// <summary>
        /// Vertical distance in 96-DPI pixels from the cursor to the tooltip; at 144 DPI the scale
        /// is 1.5 and the offset rounds to 33.
        /// </summary>
        private const int CursorOffset = 22;
        private readonly ToolStrip strip;
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Timer hoverTimer = new Timer();
        private readonly Dictionary<ToolStripItem, string> reasons =
            new Dictionary<ToolStripItem, string>();
        private readonly Font reasonFont = SystemFonts.StatusFont;
        private readonly Font labelFont;
        /// <summary>
        /// Item under the pointer at the last mouse move, or null; a tick shows a tooltip only if
        /// this item still has a reason.
        /// </summary>
        private ToolStripItem hoveredItem;
        private UnavailableToolTipContent shownContent;

        public ToolStripUnavailableToolTip(ToolStrip strip)
        {
            this.strip = strip;
            labelFont = CreateLabelFont(reasonFont);
            toolTip.OwnerDraw = true;
            toolTip.UseAnimation = false;
            toolTip.UseFading = false;
            toolTip.Popup += ToolTip_Popup;
            toolTip.Draw += ToolTip_Draw;
            hoverTimer.Interval = SystemInformation.MouseHoverTime;
            hoverTimer.Tick += HoverTimer_Tick;
            strip.MouseMove += Strip_MouseMove;
            strip.MouseLeave += Strip_MouseLeave;
            strip.VisibleChanged += Strip_VisibleChanged;
        }

        public void Set(ToolStripItem item, bool enabled, string disabledReason)
        { item.Enabled = enabled; reasons[item] = enabled ? null : disabledReason; }

        public string GetReason(ToolStripItem item)
        {
            string reason;
            // Returns null for a null, enabled or never-registered item, and treats an empty
            // reason as no reason.
            if (item == null || item.Enabled || !reasons.TryGetValue(item, out reason)) { return null; }
            return string.IsNullOrEmpty(reason) ? null : reason;
        }

        public UnavailableToolTipContent CreateContent(string reason, float scale)
        {
            return new UnavailableToolTipContent(
                TextEditReasons.GetUnavailableLabel(), reason, labelFont, reasonFont, scale);
        }

        private void Strip_MouseMove(object sender, MouseEventArgs eventArguments)
        {
            ToolStripItem item = strip.GetItemAt(eventArguments.Location);
            // Movement within the same item does nothing, so the timer isn't restarted and a
            // tooltip already shown stays where it is.
            if (item == hoveredItem) { return; }
            hoveredItem = item;
            // Any change of item hides the current tooltip and stops a pending timer before a new
            // one may start.
            HideToolTip();
            if (GetReason(item) != null) { hoverTimer.Start(); }
        }

        private void Strip_MouseLeave(object sender, EventArgs eventArguments)
        { hoveredItem = null; HideToolTip(); }

        private void Strip_VisibleChanged(object sender, EventArgs eventArguments)
        {
            if (strip.Visible) { return; }
            hoveredItem = null; HideToolTip();
        }

        private void HoverTimer_Tick(object sender, EventArgs eventArguments)
        {
            hoverTimer.Stop();
            string reason = GetReason(hoveredItem);
            // Checked again because Set may have enabled the item, or the strip may have been
            // hidden, during the wait.
            if (reason == null || !strip.Visible) { return; }
            // DeviceDpi over 96 gives the scale: 1.0 at 96 DPI and 1.25 at 120 DPI.
            shownContent = CreateContent(reason, strip.DeviceDpi / 96f);
            Point cursor = strip.PointToClient(Cursor.Position);
            int yOffset = (int)Math.Round(CursorOffset * shownContent.Scale);
            // This text is not what appears: with OwnerDraw on, ToolTip_Draw paints shownContent
            // at the size chosen in ToolTip_Popup.
            toolTip.Show(reason, strip, cursor.X, cursor.Y + yOffset);
        }

        private void HideToolTip()
        {
            hoverTimer.Stop();
            if (shownContent == null) { return; }
            shownContent = null;
            toolTip.Hide(strip);
        }

        private void ToolTip_Popup(object sender, PopupEventArgs eventArguments)
        {
            // Cancels any popup that has no content from HoverTimer_Tick to draw.
            if (shownContent == null) { eventArguments.Cancel = true; return; }
            eventArguments.ToolTipSize = UnavailableToolTipPainter.Measure(shownContent);
        }

        private void ToolTip_Draw(object sender, DrawToolTipEventArgs eventArguments)
        {
            if (shownContent == null) { return; }
            UnavailableToolTipPainter.Paint(eventArguments.Graphics, eventArguments.Bounds, shownContent);
        }

        private static Font CreateLabelFont(Font baseFont)
        {
            // If the family is missing, GDI+ substitutes another family and Name no longer
            // matches, so the bold form of the base font is used instead.
            Font segoeFont = new Font("Segoe UI Semibold", baseFont.SizeInPoints);
            if (segoeFont.Name == "Segoe UI Semibold") { return segoeFont; }
            segoeFont.Dispose();
            return new Font(baseFont, FontStyle.Bold);
        }

        public void Dispose()
        {
            strip.MouseMove -= Strip_MouseMove;
            strip.MouseLeave -= Strip_MouseLeave;
            strip.VisibleChanged -= Strip_VisibleChanged;
            hoverTimer.Dispose();
            toolTip.Dispose();
            labelFont.Dispose();
            reasonFont.Dispose();
        }
    }

    /// <summary>
    /// Holds the data for one tooltip, fixed once constructed; null texts become empty strings and
    /// a scale at or below zero falls back to 1.
    /// </summary>
    internal sealed class UnavailableToolTipContent
    {
        public UnavailableToolTipContent(
            string label, string reason, Font labelFont, Font reasonFont, float scale)
        {
            Label = label ?? string.Empty;
            Reason = reason ?? string.Empty;
            LabelFont = labelFont;
            ReasonFont = reasonFont;
            Scale = scale <= 0f ? 1f : scale;
        }

        public string Label { get; private set; }
        public string Reason { get; private set; }
        public Font LabelFont { get; private set; }
        public Font ReasonFont { get; private set; }
        public float Scale { get; private set; }
    }

    /// <summary>
    /// Lays out and paints the tooltip: a 1-pixel border, then padding, then an icon column made of
    /// the icon plus a gap, then the label on one line with the wrapped reason beneath it. Sizes
    /// are in 96-DPI units, scaled and rounded.
    /// </summary>
    internal static class UnavailableToolTipPainter
    {
        private const float PaddingLeft = 6.0f;
        private const float PaddingTop = 4.0f;
        private const float PaddingRight = 1.0f;
        private const float PaddingBottom = 4.0f;
        private const float IconSize = 14.0f;
        private const float IconGap = 6.0f;
        private const float ReasonGap = 2.0f;
        private const float MaxContentWidth = 360.0f;
        private const TextFormatFlags LabelFlags = TextFormatFlags.NoPrefix
            | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
        private const TextFormatFlags ReasonFlags = TextFormatFlags.NoPrefix
            | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
        private static readonly Color BackgroundColor = Color.FromArgb(241, 242, 247);
        private static readonly Color BorderColor = Color.FromArgb(118, 118, 118);
        private static readonly Color IconColor = Color.FromArgb(100, 116, 139);
        private static readonly Color LabelColor = Color.FromArgb(51, 65, 85);
        private static readonly Color ReasonColor = Color.FromArgb(71, 85, 105);

        /// <summary>
        /// At scale 1 the icon column is 20, so a label 70 wide and a reason 150 wide give a width
        /// of 20 + 150 + 7 + 2 = 179; text heights of 15 and 15 give 15 + 2 + 15 + 8 + 2 = 42. The
        /// extra 2 covers the border on both sides.
        /// </summary>
        public static Size Measure(UnavailableToolTipContent content)
        {
            Size labelSize = MeasureLabel(content);
            Size reasonSize = MeasureReason(content);
            float scale = content.Scale;
            int textColumnWidth = GetIconColumnWidth(scale)
                + Math.Max(labelSize.Width, reasonSize.Width);
            int textHeight = labelSize.Height + Scale(ReasonGap, scale) + reasonSize.Height;
            return new Size(
                textColumnWidth + Scale(PaddingLeft + PaddingRight, scale) + 2,
                textHeight + Scale(PaddingTop + PaddingBottom, scale) + 2);
        }

        private static Size MeasureLabel(UnavailableToolTipContent content)
        {
            return TextRenderer.MeasureText(
                content.Label, content.LabelFont, Size.Empty, LabelFlags);
        }

        private static Size MeasureReason(UnavailableToolTipContent content)
        {
            // Wraps the reason so that the icon column plus the text stays within the maximum
            // width, 360 - 20 = 340 pixels at scale 1; the height has no limit.
            int maxWidth = Scale(MaxContentWidth, content.Scale)
                - GetIconColumnWidth(content.Scale);
            return TextRenderer.MeasureText(
                content.Reason, content.ReasonFont,
                new Size(maxWidth, int.MaxValue),
                ReasonFlags);
        }

        public static void Paint(
            Graphics graphics, Rectangle bounds, UnavailableToolTipContent content)
        {
            PaintFrame(graphics, bounds);
            float scale = content.Scale;
            int left = bounds.Left + 1 + Scale(PaddingLeft, scale);
            int top = bounds.Top + 1 + Scale(PaddingTop, scale);
            int textLeft = left + GetIconColumnWidth(scale);
            // Measured again with the same rules as Measure, so the text rectangles match the size
            // set in the Popup handler.
            Size labelSize = MeasureLabel(content);
            Size reasonSize = MeasureReason(content);

            PaintIcon(graphics, new PointF(left, top + Scale(1.0f, scale)), scale);
            TextRenderer.DrawText(
                graphics,
                content.Label,
                content.LabelFont,
                new Rectangle(textLeft, top, labelSize.Width, labelSize.Height),
                LabelColor,
                LabelFlags);
            int reasonTop = top + labelSize.Height + Scale(ReasonGap, scale);
            TextRenderer.DrawText(
                graphics,
                content.Reason,
                content.ReasonFont,
                new Rectangle(textLeft, reasonTop, reasonSize.Width, reasonSize.Height),
                ReasonColor,
                ReasonFlags);
        }

        private static void PaintFrame(Graphics graphics, Rectangle bounds)
        {
            using (SolidBrush brush = new SolidBrush(BackgroundColor))
            using (Pen pen = new Pen(BorderColor))
            {
                graphics.FillRectangle(brush, bounds);
                // DrawRectangle covers one pixel more than the width and height it is given, hence
                // the minus one to keep the border inside the bounds.
                graphics.DrawRectangle(pen, bounds.Left, bounds.Top,
                    bounds.Width - 1, bounds.Height - 1);
            }
        }

        private static void PaintIcon(
            Graphics graphics, PointF origin, float scale)
        {
            // Saved here and restored at the end, so anti-aliasing doesn't carry into later
            // drawing on the same Graphics.
            System.Drawing.Drawing2D.SmoothingMode previousMode =
                graphics.SmoothingMode;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(IconColor, 1.5f * scale))
            {
                pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                // Draws a 12-unit circle inset by 1 inside the 14-unit icon box, crossed by a
                // diagonal stroke from upper left to lower right.
                graphics.DrawEllipse(
                    pen,
                    origin.X + 1.0f * scale,
                    origin.Y + 1.0f * scale,
                    12.0f * scale,
                    12.0f * scale);
                graphics.DrawLine(
                    pen,
                    origin.X + 2.8f * scale,
                    origin.Y + 2.8f * scale,
                    origin.X + 11.2f * scale,
                    origin.Y + 11.2f * scale);
            }
            graphics.SmoothingMode = previousMode;
        }

        private static int GetIconColumnWidth(float scale)
        { return Scale(IconSize + IconGap, scale); }

        /// <summary>
        /// Math.Round rounds halves to even by default, so at scale 1.25 the reason gap of 2
        /// becomes 2.5 and rounds to 2.
        /// </summary>
        private static int Scale(float value, float scale)
        { return (int)Math.Round(value * scale); }
    }
}
