/*
 * Draws a non-interactive hint box over a board while a card is dragged: a title line and a note
 * line in a rounded, shadowed box, kept inside a column rectangle and placed just below or above
 * the dragged card. A caller passes the text and the two rectangles to Show on each drag update,
 * and calls Hide when the hint should disappear. Both methods only store state and invalidate, so
 * all measuring and placement happens in OnRender, which formats the text first and then asks
 * GetBounds where the box fits.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ralroto.Forms.TaskPlanner
{
    internal sealed class BoardDragHintAdorner : Adorner
    {
        private const string KeyName = "Alt";
        private const double TextSize = 12;
        private const double HorizontalPadding = 10;
        private const double VerticalPadding = 6;
        private const double LineSpacing = 2;
        private const double CardGap = 10;
        private const double CornerRadius = 6;
        private static readonly Brush BackgroundBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#EFF6FF");
        private static readonly Brush TextBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#1E40AF");
        private static readonly Brush NoteBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#334155");
        private static readonly Brush ShadowBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#0F172A", 0.08);
        private static readonly Pen BorderPen = CreateBorderPen();
        private static readonly Typeface TextTypeface = new Typeface(
            new FontFamily("Segoe UI"),
            FontStyles.Normal,
            FontWeights.Normal,
            FontStretches.Normal);
        /// <summary>
        /// State from the last Show call; OnRender reads it, and Show compares against it to skip
        /// needless repaints.
        /// </summary>
        string title;
        string note;
        Rect area;
        Rect draggedCard;
        bool isShown;

        public BoardDragHintAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Turning off hit testing keeps the hint from taking mouse input away from the board
            // under the drag.
            IsHitTestVisible = false;
        }

        public void Show(
            string titleText,
            string noteText,
            Rect columnArea,
            Rect draggedCardBounds)
        {
            // Drag updates can repeat identical values; returning here avoids invalidating and
            // re-rendering for nothing.
            if (isShown &&
                title == titleText &&
                note == noteText &&
                area == columnArea &&
                draggedCard == draggedCardBounds)
            {
                return;
            }

            // Null text becomes an empty string so CreateText and SetKeyNameBold always receive a
            // string.
            title = titleText ?? "";
            note = noteText ?? "";
            area = columnArea;
            draggedCard = draggedCardBounds;
            isShown = true;
            InvalidateVisual();
        }

        public void Hide()
        {
            if (!isShown)
            {
                return;
            }

            isShown = false;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A column no wider than twice the card gap (20) leaves no usable room, so nothing is
            // drawn.
            if (!isShown || area.Width <= CardGap * 2)
            {
                return;
            }

            // Text wraps inside the column minus padding and a small margin, but never narrower
            // than 40; for a 300-wide column that is 300 - 20 - 8 = 272.
            double maximumTextWidth = Math.Max(
                40,
                area.Width - (HorizontalPadding * 2) - 8);
            FormattedText titleText = CreateText(title, maximumTextWidth, TextBrush);
            titleText.SetFontWeight(FontWeights.SemiBold);
            FormattedText noteText = CreateText(note, maximumTextWidth, NoteBrush);
            // Only the first ordinal match of the key name in the note is bolded.
            SetKeyNameBold(noteText, note);
            Rect boxBounds = GetBounds(
                Math.Max(titleText.WidthIncludingTrailingWhitespace,
                    noteText.WidthIncludingTrailingWhitespace),
                titleText.Height + LineSpacing + noteText.Height);
            // The shadow is the same box shifted down 1 unit and drawn first, so the bordered box
            // covers all but its lower edge.
            drawingContext.DrawRoundedRectangle(
                ShadowBrush,
                null,
                new Rect(boxBounds.X, boxBounds.Y + 1, boxBounds.Width, boxBounds.Height),
                CornerRadius,
                CornerRadius);
            drawingContext.DrawRoundedRectangle(
                BackgroundBrush,
                BorderPen,
                boxBounds,
                CornerRadius,
                CornerRadius);

            Point titleLocation = new Point(
                boxBounds.X + HorizontalPadding,
                boxBounds.Y + VerticalPadding);
            drawingContext.DrawText(titleText, titleLocation);
            drawingContext.DrawText(
                noteText,
                new Point(
                    titleLocation.X,
                    titleLocation.Y + titleText.Height + LineSpacing));
        }

        private Rect GetBounds(double textWidth, double textHeight)
        {
            double width = Math.Ceiling(textWidth) + (HorizontalPadding * 2);
            double height = Math.Ceiling(textHeight) + (VerticalPadding * 2);
            // The box starts at the card's left edge but is pulled left to stay 4 inside the
            // column's right edge, then held at least 4 from its left edge; with column 0–300,
            // card Left 250 and width 120, left = max(4, min(250, 176)) = 176.
            double left = Math.Max(
                area.Left + 4,
                Math.Min(draggedCard.Left, area.Right - width - 4));
            double below = draggedCard.Bottom + CardGap;
            double above = draggedCard.Top - CardGap - height;
            // Below the card is preferred when it fits, or when placing it above would cross the
            // column top; then it is lifted to stay 4 above the column bottom. Otherwise it goes
            // above: card 440–500, column bottom 520, height 40 gives below 510 + 40 > 520, so top
            // = 440 - 10 - 40 = 390.
            double top = below + height <= area.Bottom || above < area.Top
                ? Math.Min(below, area.Bottom - height - 4)
                : above;
            // Rounding and adding 0.5 puts the 1-unit border on pixel centres so it renders
            // crisply.
            return new Rect(Math.Round(left) + 0.5, Math.Round(top) + 0.5, width, height);
        }

        private FormattedText CreateText(string text, double maxWidth, Brush brush)
        {
            // Passing the element's PixelsPerDip lets the text measure and render correctly at the
            // current display scaling.
            return new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                TextTypeface,
                TextSize,
                brush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                MaxTextWidth = maxWidth,
                Trimming = TextTrimming.None
            };
        }

        private static void SetKeyNameBold(FormattedText formatted, string text)
        {
            int index = text.IndexOf(KeyName, StringComparison.Ordinal);
            if (index >= 0)
            {
                formatted.SetFontWeight(FontWeights.Bold, index, KeyName.Length);
            }
        }

        private static Pen CreateBorderPen()
        {
            Pen pen = new Pen(TaskPlannerBrushes.CreateFrozenBrush("#BFDBFE"), 1);
            pen.Freeze();
            return pen;
        }
    }
}
