/*
 * Shows one System.Drawing image in a WPF pan-and-zoom viewport and lets the user draw arrows,
 * ellipses, rectangles and regular polygons over it, then copy, save, attach or send the result.
 * Mouse and keyboard handlers drive two flags, isPanning and isDrawing. During a drag the
 * annotation service builds a preview annotation in image-pixel coordinates, and on release it is
 * appended to the committed list, which with a redo stack forms the undo history. Every redraw
 * goes through RefreshView and UpdateAnnotationCanvas, which map image coordinates to the screen
 * by multiplying by zoom and placing the image layer at offset. Exported images are built from the
 * original image plus the committed list only, and the window disposes the image it was given when
 * it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using ralroto.Forms.Common;
using ralroto.Models.Chat;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using DrawingColor = System.Drawing.Color;
using WpfCursors = System.Windows.Input.Cursors;
using DrawingImage = System.Drawing.Image;
using DrawingPointF = System.Drawing.PointF;
using DrawingRectangle = System.Drawing.Rectangle;
using WpfMedia = System.Windows.Media;
using WinFormsClipboard = System.Windows.Forms.Clipboard;
using WinFormsColorDialog = System.Windows.Forms.ColorDialog;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using WinFormsIWin32Window = System.Windows.Forms.IWin32Window;
using WinFormsScreen = System.Windows.Forms.Screen;

namespace ralroto.Forms.Chat
{
    public partial class ImageViewerForm : Window, ILocalizableWindow
    {
        /// <summary>
        /// Taken off the working-area size in GetViewSize so that a large image does not make the
        /// viewport fill the whole screen.
        /// </summary>
        private const double WorkingAreaMargin = 80.0;
        /// <summary>
        /// Height reserved for everything in the window except the viewport: taken off the
        /// working-area height before limiting the view, and added back when the window height is
        /// set.
        /// </summary>
        private const double WindowChromeHeight = 92.0;
        /// <summary>
        /// Lower bound for each viewport dimension, so tiny images or small screens still get a
        /// usable area.
        /// </summary>
        private const double MinimumViewSize = 160.0;
        /// <summary>
        /// Zoom range and wheel factor: each wheel notch multiplies or divides zoom by 1.2, and the
        /// result is clamped to 0.05..20.
        /// </summary>
        private const double MinZoom = 0.05;
        private const double MaxZoom = 20.0;
        private const double ZoomStep = 1.2;

        /// <summary>
        /// Owned by this window and disposed in OnClosed, so it must not be used after the window
        /// closes.
        /// </summary>
        private readonly DrawingImage viewedImage;
        private readonly ImageAnnotationService annotationService;
        /// <summary>
        /// Committed annotations in drawing order; the last one is the first to be undone and the
        /// last one painted, so it appears on top.
        /// </summary>
        private readonly List<ImageAnnotation> annotations;
        /// <summary>
        /// Undone annotations, most recent on top; emptied whenever a new annotation is committed
        /// or everything is cleared, so redo only replays a direct undo chain.
        /// </summary>
        private readonly Stack<ImageAnnotation> redoAnnotations;
        private DrawingColor annotationColor = DrawingColor.Red;
        private ImageAnnotationKind activeTool;
        /// <summary>
        /// Shape being dragged right now; drawn after the committed list but never part of it until
        /// FinishDrawing adds it.
        /// </summary>
        private ImageAnnotation previewAnnotation;
        /// <summary>
        /// Drag endpoints in image pixels rather than screen units, so they stay correct if zoom or
        /// offset change during the drag.
        /// </summary>
        private DrawingPointF drawingStart;
        private DrawingPointF drawingEnd;
        /// <summary>
        /// Screen position of the image's top-left corner inside ViewportSurface; screen = image *
        /// zoom + offset.
        /// </summary>
        private Point offset;
        /// <summary>
        /// Last pointer position seen while panning; it is replaced on each move, so every move
        /// applies only the delta since the previous one.
        /// </summary>
        private Point panStart;
        private bool isDrawing;
        private bool isPanning;
        /// <summary>
        /// Becomes true only after FitAndCenter has seen a viewport with a non-zero size; until
        /// then RefreshView and the resize handler do nothing.
        /// </summary>
        private bool hasView;
        /// <summary>
        /// Set by any zoom or pan; after that, resizing keeps the user's zoom and only clamps the
        /// offset instead of refitting the image.
        /// </summary>
        private bool userInteracted;
        private double zoom = 1.0;
        /// <summary>
        /// An empty list means attach mode; SetSendMode switches to send mode when it is given at
        /// least one action.
        /// </summary>
        private IReadOnlyList<ImageEditorSendAction> sendActions = new ImageEditorSendAction[0];
        private static readonly ResourceTextProvider textProvider = new ResourceTextProvider("ralroto.Forms.Chat.ImageViewerForm");

        /// <summary>
        /// InitializeComponent must run before the image source is set and before InitializeEditor,
        /// because both use named elements from the markup. The language subscription is removed
        /// again in OnClosed.
        /// </summary>
        public ImageViewerForm(DrawingImage image, string title)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            viewedImage = image;
            annotationService = new ImageAnnotationService();
            annotations = new List<ImageAnnotation>();
            redoAnnotations = new Stack<ImageAnnotation>();

            InitializeComponent();
            ViewedImageElement.Source = CreateBitmapSource(viewedImage);
            InitializeEditor(title);
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
        }

        /// <summary>
        /// Receives the edited bitmap and returns whether it was accepted. The bitmap is disposed
        /// as soon as the call returns, so a handler that keeps the image must make its own copy.
        /// </summary>
        internal Func<DrawingImage, bool> AttachEditedImageRequested { get; set; }

        public void ApplyLocalization()
        {
            WindowTextLocalizer.Apply(this, GetText);
        }

        private static string GetText(string key, string fallback)
        {
            return textProvider.GetString(key, fallback);
        }

        /// <summary>
        /// The language event can be raised off the UI thread; Invoke marshals the update
        /// synchronously onto the window's dispatcher.
        /// </summary>
        private void LocalizationService_LanguageChanged(object sender, EventArgs eventArgs)
        {
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
                return;
            }

            Dispatcher.Invoke(new Action(ApplyLocalization));
        }

        /// <summary>
        /// Unsubscribing stops the shared localization service from holding and updating a closed
        /// window; the viewed image is disposed here because the window owns it.
        /// </summary>
        protected override void OnClosed(EventArgs eventArgs)
        {
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
            viewedImage.Dispose();
            base.OnClosed(eventArgs);
        }

        /// <summary>
        /// By SourceInitialized the window has a native handle, so GetWorkingArea can find its
        /// monitor and DPI transform before anything is shown.
        /// </summary>
        private void ImageViewerWindow_SourceInitialized(object sender, EventArgs eventArgs)
        {
            SetSizeForImage();
        }

        /// <summary>
        /// Fitting waits for ContentRendered because only then does ViewportSurface have an actual
        /// size; with a zero size FitAndCenter returns without setting hasView.
        /// </summary>
        private void ImageViewerWindow_ContentRendered(object sender, EventArgs eventArgs)
        {
            FitAndCenter();
            RefreshView();
            ViewportSurface.Focus();
        }

        /// <summary>
        /// Resizes before the first fit, or while the viewport has no width, are ignored. Until the
        /// user zooms or pans, each resize refits the image; afterwards zoom is kept and only the
        /// offset is pulled back into range.
        /// </summary>
        private void ImageViewerWindow_SizeChanged(object sender, SizeChangedEventArgs eventArgs)
        {
            if (!hasView || ViewportSurface.ActualWidth <= 0.0)
            {
                return;
            }

            if (userInteracted)
            {
                ClampOffset();
            }
            else
            {
                FitAndCenter();
            }

            RefreshView();
        }

        private void InitializeEditor(string title)
        {
            if (!string.IsNullOrWhiteSpace(title))
            {
                Title = title;
            }

            // Both combo boxes start on their third entry, and GetStrokeWidth and
            // GetPolygonSideCount read the selected text, not the index.
            PolygonSidesComboBox.SelectedIndex = 2;
            StrokeWidthComboBox.SelectedIndex = 2;
            UpdateColorSwatch();
            // Pan is the starting tool; SetSendMode can later switch to the arrow tool.
            SetActiveTool(ImageAnnotationKind.Pan);
            UpdateHistoryButtons();
            SetStatus(GetEditorHint());
        }

        private void ImageViewerWindow_PreviewKeyDown(object sender, KeyEventArgs eventArgs)
        {
            // Undo requires Control alone, so Ctrl+Shift+Z only ever reaches the redo branch.
            if (IsRedoShortcut(eventArgs))
            {
                RedoLastAnnotation();
                eventArgs.Handled = true;
                return;
            }

            if (IsUndoShortcut(eventArgs))
            {
                UndoLastAnnotation();
                eventArgs.Handled = true;
                return;
            }

            HandleEscape(eventArgs);
            // Pressing or releasing Ctrl or Shift rebuilds the preview at once, so the shape
            // changes mid-drag without the mouse having to move.
            if (IsModifierKey(eventArgs.Key))
            {
                UpdateDrawingPreview();
            }
        }

        private void ImageViewerWindow_PreviewKeyUp(object sender, KeyEventArgs eventArgs)
        {
            if (IsModifierKey(eventArgs.Key))
            {
                UpdateDrawingPreview();
            }
        }

        /// <summary>
        /// During a drag Escape only cancels that drag; otherwise it asks before closing. The key
        /// is marked handled even when the user chooses to keep the window open.
        /// </summary>
        private void HandleEscape(KeyEventArgs eventArgs)
        {
            if (eventArgs.Key != Key.Escape)
            {
                return;
            }

            if (isDrawing)
            {
                CancelDrawing();
            }
            else if (ConfirmDiscardAnnotations())
            {
                Close();
            }

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Prompts only when committed annotations exist; items that are only on the redo stack do
        /// not count. The default button is No.
        /// </summary>
        private bool ConfirmDiscardAnnotations()
        {
            if (annotations.Count == 0)
            {
                return true;
            }

            return MessageBox.Show(
                this,
                GetText("DiscardAnnotationsQuestion", "Close the window and discard the annotations?"),
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        private static bool IsUndoShortcut(KeyEventArgs eventArgs)
        {
            return eventArgs.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control;
        }

        /// <summary>
        /// Accepts Ctrl+Y or Ctrl+Shift+Z; because the modifiers are tested bit by bit, extra
        /// modifiers such as Alt do not block it.
        /// </summary>
        private static bool IsRedoShortcut(KeyEventArgs eventArgs)
        {
            var control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            var shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            return control && (eventArgs.Key == Key.Y || (eventArgs.Key == Key.Z && shift));
        }

        private static bool IsModifierKey(Key key)
        {
            return key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftShift || key == Key.RightShift;
        }

        /// <summary>
        /// Any drag in progress is cancelled first, so it is discarded rather than committed under
        /// the new tool.
        /// </summary>
        private void SetActiveTool(ImageAnnotationKind tool)
        {
            CancelDrawing();
            activeTool = tool;
            PanButton.IsChecked = tool == ImageAnnotationKind.Pan;
            ArrowButton.IsChecked = tool == ImageAnnotationKind.Arrow;
            EllipseButton.IsChecked = tool == ImageAnnotationKind.Ellipse;
            RectangleButton.IsChecked = tool == ImageAnnotationKind.Rectangle;
            PolygonButton.IsChecked = tool == ImageAnnotationKind.RegularPolygon;
            SetEditorControlAvailability();
            SetCanvasCursor();
        }

        private void SetEditorControlAvailability()
        {
            // Stroke width applies to every drawing tool, fill only to closed shapes, and the side
            // count only to the polygon tool.
            var annotating = activeTool != ImageAnnotationKind.Pan;
            var filling = activeTool == ImageAnnotationKind.Ellipse ||
                activeTool == ImageAnnotationKind.Rectangle ||
                activeTool == ImageAnnotationKind.RegularPolygon;
            StrokeWidthLabel.IsEnabled = annotating;
            StrokeWidthComboBox.IsEnabled = annotating;
            FillButton.IsEnabled = filling;
            PolygonSidesLabel.IsEnabled = activeTool == ImageAnnotationKind.RegularPolygon;
            PolygonSidesComboBox.IsEnabled = activeTool == ImageAnnotationKind.RegularPolygon;
        }

        private void SetCanvasCursor()
        {
            ViewportSurface.Cursor = activeTool == ImageAnnotationKind.Pan ? WpfCursors.SizeAll : WpfCursors.Cross;
        }

        /// <summary>
        /// Moves the newest annotation onto the redo stack. Example: after drawing A, B, C and
        /// undoing twice, the list is [A] and B is on top of the stack, so the next redo restores
        /// B, not C.
        /// </summary>
        private void UndoLastAnnotation()
        {
            if (annotations.Count == 0)
            {
                return;
            }

            var removed = annotations.Count - 1;
            redoAnnotations.Push(annotations[removed]);
            annotations.RemoveAt(removed);
            UpdateHistoryButtons();
            UpdateAnnotationCanvas();
            SetStatus("Last annotation removed.");
        }

        private void RedoLastAnnotation()
        {
            if (redoAnnotations.Count == 0)
            {
                return;
            }

            annotations.Add(redoAnnotations.Pop());
            UpdateHistoryButtons();
            UpdateAnnotationCanvas();
            SetStatus("Last annotation restored.");
        }

        /// <summary>
        /// Clears the redo stack too, so a clear cannot be undone.
        /// </summary>
        private void ClearAnnotations()
        {
            if (annotations.Count == 0 && redoAnnotations.Count == 0)
            {
                return;
            }

            annotations.Clear();
            redoAnnotations.Clear();
            UpdateHistoryButtons();
            UpdateAnnotationCanvas();
            SetStatus("Annotations cleared.");
        }

        private void UpdateHistoryButtons()
        {
            UndoButton.IsEnabled = annotations.Count > 0;
            RedoButton.IsEnabled = redoAnnotations.Count > 0;
        }

        /// <summary>
        /// The right button always pans, and the left button pans with the Pan tool. A left press
        /// outside the image bounds starts nothing; once a drag has started, later points are
        /// clamped to the image.
        /// </summary>
        private void ViewportSurface_MouseDown(object sender, MouseButtonEventArgs eventArgs)
        {
            var location = eventArgs.GetPosition(ViewportSurface);
            ViewportSurface.Focus();
            if (IsPanGesture(eventArgs))
            {
                BeginPanning(location);
                eventArgs.Handled = true;
                return;
            }

            if (eventArgs.ChangedButton != MouseButton.Left)
            {
                return;
            }

            DrawingPointF imagePoint;
            if (!TryGetImagePoint(location, out imagePoint))
            {
                return;
            }

            BeginDrawing(imagePoint);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// A drag that leaves the image keeps its end point pinned to the nearest image edge, so
        /// shapes never extend past the picture.
        /// </summary>
        private void ViewportSurface_MouseMove(object sender, MouseEventArgs eventArgs)
        {
            var location = eventArgs.GetPosition(ViewportSurface);
            if (isPanning)
            {
                PanTo(location);
                return;
            }

            if (!isDrawing)
            {
                return;
            }

            drawingEnd = GetClampedImagePoint(location);
            UpdateDrawingPreview();
        }

        /// <summary>
        /// Any button release ends panning, not only the button that started it.
        /// </summary>
        private void ViewportSurface_MouseUp(object sender, MouseButtonEventArgs eventArgs)
        {
            if (isPanning)
            {
                EndPanning();
                eventArgs.Handled = true;
                return;
            }

            if (eventArgs.ChangedButton == MouseButton.Left && isDrawing)
            {
                FinishDrawing();
                eventArgs.Handled = true;
            }
        }

        private void ViewportSurface_MouseWheel(object sender, MouseWheelEventArgs eventArgs)
        {
            ZoomAt(eventArgs.GetPosition(ViewportSurface), eventArgs.Delta);
            eventArgs.Handled = true;
        }

        private bool IsPanGesture(MouseButtonEventArgs eventArgs)
        {
            return eventArgs.ChangedButton == MouseButton.Right || (eventArgs.ChangedButton == MouseButton.Left && activeTool == ImageAnnotationKind.Pan);
        }

        /// <summary>
        /// Capturing the mouse keeps move and release events coming when the pointer leaves the
        /// viewport, so the drag can always finish.
        /// </summary>
        private void BeginDrawing(DrawingPointF imagePoint)
        {
            isDrawing = true;
            drawingStart = imagePoint;
            drawingEnd = imagePoint;
            ViewportSurface.CaptureMouse();
            UpdateDrawingPreview();
        }

        /// <summary>
        /// Rebuilds the preview from the stored endpoints and the current tool, color, width, fill,
        /// side count and modifier state, so changing any of them mid-drag updates the shape. The
        /// service may return null, which FinishDrawing treats as nothing to commit.
        /// </summary>
        private void UpdateDrawingPreview()
        {
            if (!isDrawing)
            {
                return;
            }

            previewAnnotation = annotationService.CreateAnnotation(
                activeTool,
                drawingStart,
                drawingEnd,
                annotationColor,
                GetStrokeWidth(),
                FillButton.IsChecked == true,
                GetPolygonSideCount(),
                IsControlPressed(),
                IsShiftPressed());
            UpdateAnnotationCanvas();
        }

        /// <summary>
        /// The preview is rebuilt one last time so the committed shape reflects the modifiers held
        /// at release. Committing a new annotation empties the redo stack.
        /// </summary>
        private void FinishDrawing()
        {
            UpdateDrawingPreview();
            if (previewAnnotation != null)
            {
                annotations.Add(previewAnnotation);
                redoAnnotations.Clear();
                UpdateHistoryButtons();
            }

            isDrawing = false;
            previewAnnotation = null;
            ViewportSurface.ReleaseMouseCapture();
            UpdateAnnotationCanvas();
        }

        /// <summary>
        /// Returns early when no drag or preview exists, so switching tools while idle does not
        /// redraw.
        /// </summary>
        private void CancelDrawing()
        {
            if (!isDrawing && previewAnnotation == null)
            {
                return;
            }

            isDrawing = false;
            previewAnnotation = null;
            if (ViewportSurface != null)
            {
                ViewportSurface.ReleaseMouseCapture();
            }

            if (AnnotationCanvas != null)
            {
                UpdateAnnotationCanvas();
            }
        }

        /// <summary>
        /// Zooms so that the image point under the cursor stays put. Example: zoom 1, offset (0,0),
        /// cursor (100,50) gives image point (100,50); at zoom 1.2 the offset becomes (-20,-10),
        /// which maps that point back to (100,50) before ClampOffset adjusts it. When the clamp
        /// leaves zoom unchanged at a limit, nothing happens.
        /// </summary>
        private void ZoomAt(Point center, int delta)
        {
            if (delta == 0)
            {
                return;
            }

            var scale = delta > 0 ? ZoomStep : 1.0 / ZoomStep;
            var nextZoom = Clamp(zoom * scale, MinZoom, MaxZoom);
            if (Math.Abs(nextZoom - zoom) < double.Epsilon)
            {
                return;
            }

            var imagePoint = new Point((center.X - offset.X) / zoom, (center.Y - offset.Y) / zoom);
            zoom = nextZoom;
            offset = new Point(center.X - imagePoint.X * zoom, center.Y - imagePoint.Y * zoom);
            userInteracted = true;
            ClampOffset();
            RefreshView();
        }

        /// <summary>
        /// The move cursor is shown even for a right-drag under a drawing tool; EndPanning puts
        /// back the cursor of the active tool.
        /// </summary>
        private void BeginPanning(Point location)
        {
            isPanning = true;
            panStart = location;
            ViewportSurface.CaptureMouse();
            ViewportSurface.Cursor = WpfCursors.SizeAll;
        }

        private void PanTo(Point location)
        {
            // Adds only the movement since the last event, then stores the new position as the
            // base for the next one.
            offset = new Point(offset.X + location.X - panStart.X, offset.Y + location.Y - panStart.Y);
            panStart = location;
            userInteracted = true;
            ClampOffset();
            RefreshView();
        }

        private void EndPanning()
        {
            isPanning = false;
            ViewportSurface.ReleaseMouseCapture();
            SetCanvasCursor();
        }

        /// <summary>
        /// Sizes the image element and annotation canvas to the scaled image and places the image
        /// layer at offset. HighQuality scaling is used at or above actual size and Fant when
        /// shrinking.
        /// </summary>
        private void RefreshView()
        {
            if (!hasView)
            {
                return;
            }

            var scaledWidth = viewedImage.Width * zoom;
            var scaledHeight = viewedImage.Height * zoom;
            ImageLayer.Width = scaledWidth;
            ImageLayer.Height = scaledHeight;
            ViewedImageElement.Width = scaledWidth;
            ViewedImageElement.Height = scaledHeight;
            AnnotationCanvas.Width = scaledWidth;
            AnnotationCanvas.Height = scaledHeight;
            Canvas.SetLeft(ImageLayer, offset.X);
            Canvas.SetTop(ImageLayer, offset.Y);
            RenderOptions.SetBitmapScalingMode(ViewedImageElement, zoom >= 1.0 ? BitmapScalingMode.HighQuality : BitmapScalingMode.Fant);
            UpdateAnnotationCanvas();
        }

        /// <summary>
        /// Rebuilds every shape on each call, committed annotations first and the preview last so
        /// it is drawn on top.
        /// </summary>
        private void UpdateAnnotationCanvas()
        {
            if (AnnotationCanvas == null)
            {
                return;
            }

            AnnotationCanvas.Children.Clear();
            foreach (var annotation in annotations)
            {
                AddAnnotation(annotation);
            }

            if (previewAnnotation != null)
            {
                AddAnnotation(previewAnnotation);
            }
        }

        /// <summary>
        /// Arrows and polygons have their own builders; any other kind goes to AddBoundedShape,
        /// which draws an ellipse for Ellipse and a rectangle otherwise.
        /// </summary>
        private void AddAnnotation(ImageAnnotation annotation)
        {
            if (annotation == null)
            {
                return;
            }

            if (annotation.Kind == ImageAnnotationKind.Arrow)
            {
                AddArrow(annotation);
                return;
            }

            if (annotation.Kind == ImageAnnotationKind.RegularPolygon)
            {
                AddPolygon(annotation);
                return;
            }

            AddBoundedShape(annotation);
        }

        /// <summary>
        /// Bounds and stroke width are stored in image pixels and multiplied by zoom, so the shape
        /// keeps its size relative to the image at every zoom.
        /// </summary>
        private void AddBoundedShape(ImageAnnotation annotation)
        {
            System.Windows.Shapes.Shape shape = annotation.Kind == ImageAnnotationKind.Ellipse
                ? new System.Windows.Shapes.Ellipse()
                : new System.Windows.Shapes.Rectangle();
            shape.Width = annotation.Bounds.Width * zoom;
            shape.Height = annotation.Bounds.Height * zoom;
            shape.Stroke = CreateBrush(annotation.Color);
            shape.StrokeThickness = annotation.StrokeWidth * zoom;
            shape.StrokeLineJoin = PenLineJoin.Round;
            shape.Fill = annotation.IsFilled ? CreateBrush(annotation.Color) : null;
            Canvas.SetLeft(shape, annotation.Bounds.X * zoom);
            Canvas.SetTop(shape, annotation.Bounds.Y * zoom);
            AnnotationCanvas.Children.Add(shape);
        }

        /// <summary>
        /// Fewer than three points cannot form a closed shape, so such an annotation draws nothing.
        /// </summary>
        private void AddPolygon(ImageAnnotation annotation)
        {
            if (annotation.Points == null || annotation.Points.Length < 3)
            {
                return;
            }

            var polygon = new System.Windows.Shapes.Polygon
            {
                Stroke = CreateBrush(annotation.Color),
                StrokeThickness = annotation.StrokeWidth * zoom,
                StrokeLineJoin = PenLineJoin.Round,
                Fill = annotation.IsFilled ? CreateBrush(annotation.Color) : null
            };
            foreach (var point in annotation.Points)
            {
                polygon.Points.Add(new Point(point.X * zoom, point.Y * zoom));
            }

            AnnotationCanvas.Children.Add(polygon);
        }

        /// <summary>
        /// Scales both ends to screen units and takes the direction from start to end. The head
        /// length is at least 6 image pixels or four times the stroke width; for example, stroke 3
        /// gives 12 image pixels, which at zoom 0.5 is 6 screen units.
        /// </summary>
        private void AddArrow(ImageAnnotation annotation)
        {
            var startX = annotation.Start.X * zoom;
            var startY = annotation.Start.Y * zoom;
            var endX = annotation.End.X * zoom;
            var endY = annotation.End.Y * zoom;
            var angle = Math.Atan2(endY - startY, endX - startX);
            var headLength = Math.Max(6.0, annotation.StrokeWidth * 4.0) * zoom;
            var brush = CreateBrush(annotation.Color);
            var thickness = annotation.StrokeWidth * zoom;

            AddLine(startX, startY, endX, endY, brush, thickness);
            AddArrowHead(endX, endY, angle, headLength, brush, thickness);
        }

        /// <summary>
        /// angle + π points back toward the start; turning 30° (π/6) either way from it gives the
        /// two barbs of the head.
        /// </summary>
        private void AddArrowHead(double endX, double endY, double angle, double length, WpfMedia.Brush brush, double thickness)
        {
            var leftAngle = angle + Math.PI - (Math.PI / 6.0);
            var rightAngle = angle + Math.PI + (Math.PI / 6.0);
            AddLine(endX, endY, endX + Math.Cos(leftAngle) * length, endY + Math.Sin(leftAngle) * length, brush, thickness);
            AddLine(endX, endY, endX + Math.Cos(rightAngle) * length, endY + Math.Sin(rightAngle) * length, brush, thickness);
        }

        private void AddLine(double startX, double startY, double endX, double endY, WpfMedia.Brush brush, double thickness)
        {
            AnnotationCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = startX,
                Y1 = startY,
                X2 = endX,
                Y2 = endY,
                Stroke = brush,
                StrokeThickness = thickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            });
        }

        /// <summary>
        /// Freezing makes the brush read-only, which lets WPF share it without tracking changes.
        /// </summary>
        private static WpfMedia.SolidColorBrush CreateBrush(DrawingColor color)
        {
            var brush = new WpfMedia.SolidColorBrush(WpfMedia.Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The caller owns the returned bitmap and must dispose it.
        /// </summary>
        private ChatOperationResult<System.Drawing.Bitmap> CreateEditedImage()
        {
            return annotationService.CreateEditedImage(viewedImage, annotations);
        }

        /// <summary>
        /// The bitmap is disposed after the clipboard call. An ExternalException, which the
        /// clipboard API raises when it cannot set the data, becomes a status message instead of a
        /// crash.
        /// </summary>
        private void CopyEditedImage()
        {
            var image = CreateEditedImage();
            if (!image.IsSuccessful)
            {
                SetStatus(image.ErrorMessage);
                return;
            }

            using (image.Value)
            {
                try
                {
                    WinFormsClipboard.SetImage(image.Value);
                    SetStatus("Edited image copied.");
                }
                catch (ExternalException)
                {
                    SetStatus("Unable to copy the edited image.");
                }
            }
        }

        /// <summary>
        /// Cancelling the dialog returns without changing the status. The service renders the
        /// committed annotations onto the image and writes the PNG, and its error message is shown
        /// on failure.
        /// </summary>
        private void SaveEditedImage()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                AddExtension = true,
                DefaultExt = ".png",
                FileName = "ralroto-ai-chat-edited.png",
                Filter = "PNG image (*.png)|*.png"
            };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            var result = annotationService.SaveEditedImageAsPng(viewedImage, annotations, dialog.FileName);
            SetStatus(result.IsSuccessful ? "Edited image saved." : result.ErrorMessage);
        }

        /// <summary>
        /// On success the window closes; on failure it stays open with all annotations kept so the
        /// user can try again.
        /// </summary>
        private void AttachEditedImage()
        {
            if (AttachEditedImageRequested == null)
            {
                SetStatus("The chat is not available.");
                return;
            }

            var image = CreateEditedImage();
            if (!image.IsSuccessful)
            {
                SetStatus(image.ErrorMessage);
                return;
            }

            using (image.Value)
            {
                if (!AttachEditedImageRequested(image.Value))
                {
                    SetStatus("Unable to attach the edited image.");
                    return;
                }
            }

            Close();
        }

        /// <summary>
        /// The fit zoom never goes above 1, so small images are shown at actual size, and the image
        /// is centered. Example: an 800x600 viewport and a 1600x900 image give min(0.5, 0.667) =
        /// 0.5, a scaled size of 800x450 and an offset of (0,75).
        /// </summary>
        private void FitAndCenter()
        {
            if (ViewportSurface.ActualWidth <= 0.0 || ViewportSurface.ActualHeight <= 0.0)
            {
                return;
            }

            hasView = true;
            var fitZoom = Math.Min(ViewportSurface.ActualWidth / viewedImage.Width, ViewportSurface.ActualHeight / viewedImage.Height);
            zoom = Math.Min(1.0, fitZoom);
            offset = new Point(
                (ViewportSurface.ActualWidth - viewedImage.Width * zoom) / 2.0,
                (ViewportSurface.ActualHeight - viewedImage.Height * zoom) / 2.0);
        }

        /// <summary>
        /// Sizes the window to the image: the width gets 16 units more than the view, the height
        /// gets the chrome height, and both are capped by the working area and floored by MinWidth
        /// and MinHeight before the window is centered.
        /// </summary>
        private void SetSizeForImage()
        {
            var workingArea = GetWorkingArea();
            var maximumViewHeight = Math.Max(MinimumViewSize, workingArea.Height - WindowChromeHeight);
            var viewWidth = GetViewSize(viewedImage.Width, workingArea.Width);
            var viewHeight = GetViewSize(viewedImage.Height, maximumViewHeight);

            Width = Math.Max(MinWidth, Math.Min(workingArea.Width, viewWidth + 16.0));
            Height = Math.Max(MinHeight, Math.Min(workingArea.Height, viewHeight + WindowChromeHeight));
            SetCenteredPosition(workingArea);
        }

        /// <summary>
        /// The Max with 0 keeps the top-left corner inside the working area when the window is
        /// larger than it.
        /// </summary>
        private void SetCenteredPosition(Rect workingArea)
        {
            Left = workingArea.Left + Math.Max(0.0, (workingArea.Width - Width) / 2.0);
            Top = workingArea.Top + Math.Max(0.0, (workingArea.Height - Height) / 2.0);
        }

        /// <summary>
        /// Screen.WorkingArea is in device pixels, so its corners go through the HWND's
        /// TransformFromDevice to get WPF units on high-DPI monitors. Without a handle it falls
        /// back to SystemParameters.WorkArea.
        /// </summary>
        private Rect GetWorkingArea()
        {
            var handle = GetScreenReferenceHandle();
            if (handle == IntPtr.Zero)
            {
                return SystemParameters.WorkArea;
            }

            var workingArea = WinFormsScreen.FromHandle(handle).WorkingArea;
            var transform = GetTransformFromDevice(handle);
            var topLeft = transform.Transform(new Point(workingArea.Left, workingArea.Top));
            var bottomRight = transform.Transform(new Point(workingArea.Right, workingArea.Bottom));
            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Prefers the owner's monitor so the viewer opens on the same screen as its owner, and
        /// uses this window's own handle otherwise.
        /// </summary>
        private IntPtr GetScreenReferenceHandle()
        {
            if (Owner != null)
            {
                var ownerHandle = new WindowInteropHelper(Owner).Handle;
                if (ownerHandle != IntPtr.Zero)
                {
                    return ownerHandle;
                }
            }

            return new WindowInteropHelper(this).Handle;
        }

        /// <summary>
        /// Falls back to the identity matrix, meaning no DPI scaling, when the handle has no
        /// HwndSource or composition target.
        /// </summary>
        private static Matrix GetTransformFromDevice(IntPtr handle)
        {
            var source = HwndSource.FromHwnd(handle);
            return source != null && source.CompositionTarget != null
                ? source.CompositionTarget.TransformFromDevice
                : Matrix.Identity;
        }

        /// <summary>
        /// Example: an image 3000 wide on a 1920-wide working area is limited to 1920 - 80 = 1840;
        /// an image 100 wide is raised to 160.
        /// </summary>
        private static double GetViewSize(double imageSize, double workingAreaSize)
        {
            var maximumSize = Math.Max(MinimumViewSize, workingAreaSize - WorkingAreaMargin);
            return Math.Max(MinimumViewSize, Math.Min(imageSize, maximumSize));
        }

        /// <summary>
        /// Converts screen to image pixels with the inverse of the view mapping; the right and
        /// bottom edges count as inside the image.
        /// </summary>
        private bool TryGetImagePoint(Point location, out DrawingPointF imagePoint)
        {
            imagePoint = new DrawingPointF((float)((location.X - offset.X) / zoom), (float)((location.Y - offset.Y) / zoom));
            return imagePoint.X >= 0f && imagePoint.Y >= 0f && imagePoint.X <= viewedImage.Width && imagePoint.Y <= viewedImage.Height;
        }

        private DrawingPointF GetClampedImagePoint(Point location)
        {
            return new DrawingPointF(
                (float)Clamp((location.X - offset.X) / zoom, 0.0, viewedImage.Width),
                (float)Clamp((location.Y - offset.Y) / zoom, 0.0, viewedImage.Height));
        }

        /// <summary>
        /// Converts the image to a WPF bitmap through an in-memory PNG. OnLoad decodes the whole
        /// stream during EndInit, so the stream can be disposed on return, and Freeze makes the
        /// bitmap read-only.
        /// </summary>
        private static WpfMedia.Imaging.BitmapSource CreateBitmapSource(DrawingImage image)
        {
            using (var memory = new MemoryStream())
            {
                image.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                var bitmap = new WpfMedia.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = WpfMedia.Imaging.BitmapCacheOption.OnLoad;
                bitmap.StreamSource = memory;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        private void ClampOffset()
        {
            offset = new Point(ClampAxis(offset.X, viewedImage.Width * zoom, ViewportSurface.ActualWidth), ClampAxis(offset.Y, viewedImage.Height * zoom, ViewportSurface.ActualHeight));
        }

        /// <summary>
        /// When the image is smaller than the view on an axis, it stays fully visible (offset from
        /// 0 to view - image). When it is larger, no gap may open at either edge. Example: view 800
        /// and image 1200 allow offsets from -400 to 0.
        /// </summary>
        private static double ClampAxis(double value, double imageLength, double viewLength)
        {
            if (imageLength <= viewLength)
            {
                return Clamp(value, 0.0, viewLength - imageLength);
            }

            return Clamp(value, viewLength - imageLength, 0.0);
        }

        /// <summary>
        /// Assumes min &lt;= max; if both tests could fail, min wins. ClampAxis always passes the
        /// bounds in order.
        /// </summary>
        private static double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// Reads the combo text in the current culture. Unparsable text gives 3, and parsed values
        /// are limited to 1..100.
        /// </summary>
        private float GetStrokeWidth()
        {
            float width;
            if (!float.TryParse(StrokeWidthComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out width))
            {
                return 3.0f;
            }

            return Math.Max(1f, Math.Min(100f, width));
        }

        /// <summary>
        /// Unparsable text gives 5 sides; the parsed value goes to the annotation service
        /// unchanged.
        /// </summary>
        private int GetPolygonSideCount()
        {
            int sides;
            return int.TryParse(PolygonSidesComboBox.Text, out sides) ? sides : 5;
        }

        private static bool IsControlPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        }

        private static bool IsShiftPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        }

        private static string GetEditorHint()
        {
            return "Right-drag: pan. Wheel: zoom. Ctrl: draw from corner. Shift: equal sides.";
        }

        /// <summary>
        /// A null message, such as a missing error text, clears the status line instead of failing.
        /// </summary>
        private void SetStatus(string text)
        {
            StatusTextBlock.Text = text ?? "";
        }

        private void UpdateColorSwatch()
        {
            ColorSwatch.Background = CreateBrush(annotationColor);
            UpdateFillIcon();
        }

        private void UpdateFillIcon()
        {
            FillIcon.Fill = FillButton.IsChecked == true ? CreateBrush(annotationColor) : Brushes.Transparent;
        }

        private void PanButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            SetActiveTool(ImageAnnotationKind.Pan);
        }

        private void ArrowButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            SetActiveTool(ImageAnnotationKind.Arrow);
        }

        private void EllipseButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            SetActiveTool(ImageAnnotationKind.Ellipse);
        }

        private void RectangleButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            SetActiveTool(ImageAnnotationKind.Rectangle);
        }

        private void PolygonButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            SetActiveTool(ImageAnnotationKind.RegularPolygon);
        }

        /// <summary>
        /// Without a native handle the dialog is not shown. The handle is wrapped in WindowHandle
        /// so the WinForms color dialog is owned by, and modal to, this WPF window.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            var ownerHandle = new WindowInteropHelper(this).Handle;
            if (ownerHandle == IntPtr.Zero)
            {
                return;
            }

            using (var dialog = new WinFormsColorDialog { Color = annotationColor })
            {
                if (dialog.ShowDialog(new WindowHandle(ownerHandle)) != WinFormsDialogResult.OK)
                {
                    return;
                }
                annotationColor = dialog.Color;
            }

            UpdateColorSwatch();
            // Refreshes any drag in progress with the new color; it does nothing when no drag is
            // active.
            UpdateDrawingPreview();
        }

        private void FillButton_CheckedChanged(object sender, RoutedEventArgs eventArgs)
        {
            UpdateFillIcon();
            UpdateDrawingPreview();
        }

        private void UndoButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            UndoLastAnnotation();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            RedoLastAnnotation();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            ClearAnnotations();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            CopyEditedImage();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            SaveEditedImage();
        }

        private void AttachButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            AttachEditedImage();
        }

        /// <summary>
        /// A null or empty list selects attach mode: the send button is hidden and the attach
        /// button shown. Any action switches to send mode.
        /// </summary>
        internal void SetSendMode(IReadOnlyList<ImageEditorSendAction> actions)
        {
            sendActions = actions ?? new ImageEditorSendAction[0];
            var sendMode = sendActions.Count > 0;
            SendEditedImageButton.Visibility = sendMode ? Visibility.Visible : Visibility.Collapsed;
            AttachEditedImageButton.Visibility = sendMode ? Visibility.Collapsed : Visibility.Visible;
            if (sendMode)
            {
                // In send mode the arrow tool is preselected; the Pan tool remains available.
                SetActiveTool(ImageAnnotationKind.Arrow);
            }
        }

        /// <summary>
        /// A single action is run at once; with more than one, a context menu opens below the send
        /// button with one item per action, and each item carries its action in Tag.
        /// </summary>
        private void ShowSendChoices()
        {
            if (sendActions.Count == 1)
            {
                SendEditedImage(sendActions[0]);
                return;
            }

            var menu = new ContextMenu { PlacementTarget = SendEditedImageButton, Placement = PlacementMode.Bottom };
            foreach (var action in sendActions)
            {
                var item = new MenuItem { Header = action.Text, Tag = action };
                item.Click += SendMenuItem_Click;
                menu.Items.Add(item);
            }

            menu.IsOpen = true;
        }

        /// <summary>
        /// The bitmap is disposed right after Send returns. The window closes only if sending
        /// succeeded, and otherwise stays open with its annotations.
        /// </summary>
        private void SendEditedImage(ImageEditorSendAction action)
        {
            var image = CreateEditedImage();
            if (!image.IsSuccessful)
            {
                SetStatus(image.ErrorMessage);
                return;
            }

            bool sent;
            using (image.Value)
            {
                sent = action.Send(image.Value);
            }

            if (!sent)
            {
                SetStatus(GetText("SendFailedStatus", "Unable to send the edited image."));
                return;
            }

            Close();
        }

        private void SendButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            ShowSendChoices();
        }

        /// <summary>
        /// The action comes from the clicked item's Tag, where ShowSendChoices stored it; anything
        /// else is ignored.
        /// </summary>
        private void SendMenuItem_Click(object sender, RoutedEventArgs eventArgs)
        {
            var action = (sender as MenuItem)?.Tag as ImageEditorSendAction;
            if (action != null)
            {
                SendEditedImage(action);
            }
        }


        /// <summary>
        /// Minimal IWin32Window wrapper so a raw HWND can be passed as the owner of WinForms
        /// dialogs.
        /// </summary>
        private sealed class WindowHandle : WinFormsIWin32Window
        {
            public WindowHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
