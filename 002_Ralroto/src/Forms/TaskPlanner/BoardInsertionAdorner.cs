/*
 * Draws the drop-point marker over the board: a rounded bar with a white dot at its left end.
 * SetLine shows or moves the marker and Hide clears it, and both redraw only when the stored
 * rectangle changes.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ralroto.Forms.TaskPlanner
{
	/// <summary>
	/// Индикатор точки вставки на доске: горизонтальная линия между карточками и
	/// точка на её левом конце. Рисуется внутри оверлея основного окна.
	/// </summary>
	internal sealed class BoardInsertionAdorner : Adorner
	{
		const double LineThickness = 3;
		const double DotRadius = 4;
		readonly Brush lineBrush;
		Rect? line;

		public BoardInsertionAdorner(UIElement adornedElement, Brush lineBrush) : base(adornedElement)
		{
			this.lineBrush = lineBrush;
			IsHitTestVisible = false;
		}

		public void SetLine(double left, double right, double y)
		{
			// The bar is centred on y. Its width is clamped to 0 when right is less than left.
			var bounds = new Rect(left, y - LineThickness / 2, Math.Max(0, right - left), LineThickness);
			if (line.HasValue && line.Value == bounds)
			{
				return;
			}

			line = bounds;
			InvalidateVisual();
		}

		public void Hide()
		{
			if (!line.HasValue)
			{
				return;
			}

			line = null;
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (!line.HasValue || lineBrush == null)
			{
				return;
			}

			var bounds = line.Value;
			drawingContext.DrawRoundedRectangle(lineBrush, null, bounds, LineThickness / 2, LineThickness / 2);
			// The centre is 3 in from the left end with radius 3. The 2-wide stroke adds 1
			// outward, so the dot reaches 1 unit past the bar's start.
			var dotCenter = new Point(bounds.Left + DotRadius - 1, bounds.Top + bounds.Height / 2);
			drawingContext.DrawEllipse(Brushes.White, new Pen(lineBrush, 2), dotCenter, DotRadius - 1, DotRadius - 1);
		}
	}
}
