/*
 * Takes a bitmap snapshot of a card once, when the drag starts, and draws it translucent, shadowed
 * and tilted inside an adorner layer. The caller must build it while the card is still laid out,
 * because ActualWidth and ActualHeight give the snapshot size. After that, SetPointer moves the
 * image on each pointer update, and Bounds reports the same untilted rectangle that OnRender
 * draws.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace ralroto.Forms.TaskPlanner
{
	/// <summary>
	/// Слой перетаскивания карточки на доске. Снимок карточки рисуется не как
	/// отдельное окно, а внутри оверлея основного окна.
	/// </summary>
	internal sealed class BoardDragAdorner : Adorner
	{
		const double SnapshotOpacity = 0.85;
		const double TiltAngle = 2;
		readonly ImageSource snapshot;
		readonly Size size;
		/// <summary>
		/// Distance from the card's top-left corner to the grab point. For example, pointer
		/// (200,150) with offset (30,10) draws the card at (170,140), so the card stays under the
		/// cursor at the spot where it was grabbed.
		/// </summary>
		readonly Vector grabOffset;
		Point pointer;

		public BoardDragAdorner(UIElement adornedElement, FrameworkElement card, Vector grabOffset) : base(adornedElement)
		{
			size = new Size(card.ActualWidth, card.ActualHeight);
			snapshot = CreateSnapshot(card, size);
			this.grabOffset = grabOffset;
			// The image does not take hit tests, so elements beneath it still receive pointer
			// input during the drag.
			IsHitTestVisible = false;
			Opacity = SnapshotOpacity;
			Effect = new DropShadowEffect
			{
				BlurRadius = 14,
				ShadowDepth = 4,
				Direction = 270,
				Opacity = 0.22,
				Color = Color.FromRgb(15, 23, 42)
			};
		}

		public Rect Bounds
		{
			get { return new Rect(pointer - grabOffset, size); }
		}

		public void SetPointer(Point position)
		{
			// An unchanged position skips the redraw.
			if (pointer == position)
			{
				return;
			}

			pointer = position;
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (snapshot == null)
			{
				return;
			}

			var topLeft = pointer - grabOffset;
			var center = new Point(topLeft.X + size.Width / 2, topLeft.Y + size.Height / 2);
			// Rotating about the card's centre tilts it in place; Pop removes the rotation after
			// the draw.
			drawingContext.PushTransform(new RotateTransform(TiltAngle, center.X, center.Y));
			drawingContext.DrawImage(snapshot, new Rect(topLeft, size));
			drawingContext.Pop();
		}

		static ImageSource CreateSnapshot(FrameworkElement card, Size cardSize)
		{
			if (cardSize.Width < 1 || cardSize.Height < 1)
			{
				return null;
			}

			var dpi = VisualTreeHelper.GetDpi(card);
			// The pixel size is scaled by DPI. A 200×80 card at 150% becomes 300×120 pixels at 144
			// dpi, which displays back as 200×80 units.
			var bitmap = new RenderTargetBitmap(
				(int)Math.Ceiling(cardSize.Width * dpi.DpiScaleX),
				(int)Math.Ceiling(cardSize.Height * dpi.DpiScaleY),
				dpi.PixelsPerInchX,
				dpi.PixelsPerInchY,
				PixelFormats.Pbgra32);
			var brush = new VisualBrush(card)
			{
				Viewbox = new Rect(cardSize),
				ViewboxUnits = BrushMappingMode.Absolute,
				Stretch = Stretch.Fill
			};
			var visual = new DrawingVisual();
			using (var drawingContext = visual.RenderOpen())
			{
				drawingContext.DrawRectangle(brush, null, new Rect(cardSize));
			}

			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}
	}
}
