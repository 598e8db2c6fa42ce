/*
 * Creates and arranges one front drawing view per part on the current drawing sheet. CreateView
 * inserts a 1:1 view, CreateLabel adds its linked note, SetScale and PlaceView resize and move it,
 * and CreateBorders draws a rectangle around each placed view. Every change is followed by a
 * rebuild and redraw and then read back from SolidWorks, and a mismatch throws. Each
 * CreatedPartView keeps the view's origin, scale and outline, which later steps update by
 * calculation. PlaceView needs the label, and borders are drawn only for views PlaceView has given
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewWriter : IPartViewWriter, IDisposable
    {
        /// <summary>
        /// 3.5 mm in metres, the length unit of the SolidWorks API.
        /// </summary>
        private const double LabelHeight = 3.5 / 1000;
        private readonly ModelDoc2 _model;
        private readonly DrawingDoc _drawing;

        private readonly ModelView _displayView;
        private readonly bool _wasGraphicsUpdateEnabled;
        private readonly List<CreatedPartView> _views = new List<CreatedPartView>();
        private bool _completed;

        public PartViewWriter(ModelDoc2 drawing)
        {
            _model = drawing;
            _drawing = (DrawingDoc)drawing;
            _displayView = drawing.ActiveView as ModelView;
            // With no active model view there is nothing to restore, so true is recorded.
            _wasGraphicsUpdateEnabled = _displayView == null || _displayView.EnableGraphicsUpdate;
            if (_displayView != null)
            {
                _displayView.EnableGraphicsUpdate = true;
            }
        }

        public IReadOnlyList<CreatedPartView> Views => _views;

        public void CreateView(PartViewSource part)
        {
            _model.ClearSelection2(true);
            // The view is inserted at the sheet origin; PlaceView sets its final position later.
            var view = _drawing.CreateDrawViewFromModelView3(
                part.Path,
                PartViewOrientation.GetFrontViewName(part.Model),
                0,
                0,
                0);
            if (view == null) throw new InvalidOperationException("[PARTWRITE-001] A front view could not be created.");
            var created = new CreatedPartView { View = view };
            // The view is recorded before the remaining checks, so it stays in Views even if a
            // later step throws.
            _views.Add(created);
            view.ReferencedConfiguration = part.Configuration;
            // Sheet and parent scaling are turned off so the view keeps the 1:1 ratio set next.
            view.UseSheetScale = 0;
            view.UseParentScale = false;
            view.ScaleRatio = new[] { 1.0, 1.0 };
            view.Position = new double[] { 0, 0 };
            RefreshDrawing();
            // Read back after the rebuild; a configuration SolidWorks did not take throws rather
            // than leaving the wrong configuration shown.
            if (!string.Equals(view.ReferencedConfiguration, part.Configuration, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("[PARTWRITE-002] The part view configuration was not applied.");
            }
            // These recorded values are the baseline that SetScale and PlaceView later adjust by
            // calculation.
            var position = GetViewPosition(view);
            created.OriginX = position[0];
            created.OriginY = position[1];
            created.Scale = view.ScaleDecimal;
            created.Geometry = SheetRegion.FromOutline(view.GetOutline());
        }

        public void CreateLabel(CreatedPartView created, PartViewOptions options)
        {
            _model.ClearSelection2(true);
            // The view is activated so the note is inserted into it; the check against the view's
            // notes below confirms this.
            if (!_drawing.ActivateView(created.View.GetName2()))
            {
                throw new InvalidOperationException("[PARTWRITE-003] The part view could not be activated for its label.");
            }
            var note = _model.InsertNote(options.GetLabelText()) as Note;
            // Assigned before the null check, so a failed insert leaves Label null.
            created.Label = note;
            if (note == null) throw new InvalidOperationException("[PARTWRITE-004] A linked part view label could not be created.");
            note.PropertyLinkedText = options.GetLabelText();
            note.SetHeight(LabelHeight);
            var annotation = note.GetAnnotation() as Annotation;
            if (annotation == null) throw new InvalidOperationException("[PARTWRITE-005] The new label has no annotation.");
            annotation.SetLeader2(false, 0, false, false, false, false);
            // The label starts at the view origin; PlaceLabel then moves it to its final place.
            if (!annotation.SetPosition2(created.OriginX, created.OriginY, 0))
            {
                throw new InvalidOperationException("[PARTWRITE-006] The new label could not be positioned.");
            }
            RefreshDrawing();
            var notes = created.View.GetNotes() as Array;
            // Notes are matched by annotation name.
            if (notes == null || !notes.Cast<object>().OfType<Note>().Any(item => ((Annotation)item.GetAnnotation()).GetName() == annotation.GetName()))
            {
                throw new InvalidOperationException("[PARTWRITE-007] The label could not be attached to its part view.");
            }
            PlaceLabel(created);
        }

        /// <summary>
        /// A note's extent has x, y and z for each corner, so the region is read as
        /// three-dimensional.
        /// </summary>
        public SheetRegion GetLabelBounds(CreatedPartView item) =>
            SheetRegion.FromOutline(item.Label.GetExtent(), true);

        public void SetScale(CreatedPartView item, double scale)
        {
            if (!SheetRegion.IsFinite(scale) || scale <= 0)
            {
                throw new InvalidOperationException("[PARTWRITE-008] The part view scale is invalid.");
            }
            item.View.ScaleRatio = PartViewLayoutPlanner.GetScaleRatio(scale);
            RefreshDrawing();
            var position = GetViewPosition(item.View);
            // The scale SolidWorks reports is used, not the requested one.
            var actualScale = item.View.ScaleDecimal;
            // With a label, the stored outline is scaled about the old origin by the actual change
            // in scale, then shifted by the origin's move. Without a label it is read fresh from
            // the view. Going from scale 1 to 0.5 with the outline's left edge 0.1 right of the
            // origin puts that edge 0.05 right of it.
            item.Geometry = item.Label == null
                ? SheetRegion.FromOutline(item.View.GetOutline())
                : item.Geometry.ScaleAround(item.OriginX, item.OriginY, actualScale / item.Scale)
                    .Translate(position[0] - item.OriginX, position[1] - item.OriginY);
            item.OriginX = position[0];
            item.OriginY = position[1];
            item.Scale = actualScale;
            if (item.Label != null) PlaceLabel(item);
        }

        public void PlaceView(CreatedPartView item, SheetRegion bounds)
        {
            // The planner receives the current origin, outline and label bounds, so Label must
            // already exist.
            var calculatedPosition = PartViewLayoutPlanner.GetViewPosition(
                item.OriginX,
                item.OriginY,
                item.Geometry,
                bounds,
                GetLabelBounds(item));
            item.View.Position = calculatedPosition;
            RefreshDrawing();
            var appliedPosition = GetViewPosition(item.View);
            // The position read back must match the calculated one within SheetRegion.Tolerance,
            // 1e-7.
            if (Math.Abs(appliedPosition[0] - calculatedPosition[0]) > SheetRegion.Tolerance ||
                Math.Abs(appliedPosition[1] - calculatedPosition[1]) > SheetRegion.Tolerance)
            {
                throw new InvalidOperationException("[PARTWRITE-018] SolidWorks did not apply the calculated view coordinates.");
            }
            // The stored outline moves with the view by the applied offset, then the label
            // follows.
            item.Geometry = item.Geometry.Translate(appliedPosition[0] - item.OriginX, appliedPosition[1] - item.OriginY);
            item.OriginX = appliedPosition[0];
            item.OriginY = appliedPosition[1];
            PlaceLabel(item);
            // Bounds is set only after a successful placement; CreateBorders draws only views that
            // have it.
            item.Bounds = bounds;
        }

        private static double[] GetViewPosition(View view)
        {
            // Position must be an array of at least two finite numbers, x then y.
            if (!(view.Position is double[] position) ||
                position.Length < 2 ||
                !SheetRegion.IsFinite(position[0]) ||
                !SheetRegion.IsFinite(position[1]))
            {
                throw new InvalidOperationException("[PARTWRITE-010] The part view position is unavailable.");
            }
            return position;
        }

        private void PlaceLabel(CreatedPartView item)
        {
            var annotation = (Annotation)item.Label.GetAnnotation();
            // The positioner gets callbacks to read the label's bounds and position, to move it
            // and to refresh the drawing. A false result throws.
            if (!PartViewLabelPositioner.TryPlace(
                item.Geometry,
                () => GetLabelBounds(item),
                () => annotation.GetPosition() as double[],
                (x, y) => SetLabelPosition(annotation, x, y),
                RefreshDrawing))
            {
                throw new InvalidOperationException("[PARTWRITE-021] SolidWorks did not apply the calculated label coordinates.");
            }
        }

        private static void SetLabelPosition(Annotation annotation, double x, double y)
        {
            if (!annotation.SetPosition2(x, y, 0))
            {
                throw new InvalidOperationException("[PARTWRITE-012] A label could not be placed below its part view.");
            }
        }

        private void RefreshDrawing()
        {
            // Rebuild then redraw, so values read afterwards reflect the latest change.
            _model.EditRebuild3();
            _model.GraphicsRedraw2();
        }

        public void CreateBorders()
        {
            var sheet = (Sheet)_drawing.GetCurrentSheet();
            var properties = sheet.GetProperties() as double[];
            // Elements 2 and 3 of the sheet properties form the sheet scale as a ratio, so 1 and 2
            // give 0.5. Zero or missing values throw.
            if (properties == null || properties.Length < 4 || properties[2] <= 0 || properties[3] <= 0)
            {
                throw new InvalidOperationException("[PARTWRITE-013] The sheet scale is unavailable for view borders.");
            }
            // The sheet itself must be in edit mode so the border lines are sketched on the sheet
            // rather than inside a view.
            if (!TryActivateDrawingSheet(sheet))
            {
                throw new InvalidOperationException("[PARTWRITE-014] The drawing sheet could not be activated for view borders.");
            }
            var sheetScale = properties[2] / properties[3];
            var sketchManager = _model.SketchManager;
            var previousAddToDatabase = sketchManager.AddToDB;
            try
            {
                // AddToDB writes sketch entities straight to the model, skipping snapping and
                // inference. The earlier value is restored in finally even if a line fails.
                sketchManager.AddToDB = true;
                foreach (CreatedPartView item in _views.Where(view => view.Bounds != null))
                {
                    CreateBorder(item.Bounds, sheetScale);
                }
            }
            finally
            {
                sketchManager.AddToDB = previousAddToDatabase;
            }
        }

        private bool TryActivateDrawingSheet(Sheet sheet)
        {
            _model.ClearSelection2(true);
            // EditSheet leaves any view edit, and GetEditSheet reports whether the sheet is now
            // being edited.
            if (!_drawing.ActivateSheet(sheet.GetName())) return false;
            _drawing.EditSheet();
            return _drawing.GetEditSheet();
        }

        private void CreateBorder(SheetRegion bounds, double sheetScale)
        {
            // Each border sits 1.5 mm inside the view's bounds, and each coordinate is divided by
            // the sheet scale to get sketch coordinates. A left bound of 0.1 at scale 0.5 gives
            // (0.1 + 0.0015) / 0.5 = 0.203.
            const double inset = 0.0015;
            var left = (bounds.Left + inset) / sheetScale;
            var right = (bounds.Right - inset) / sheetScale;
            var bottom = (bounds.Bottom + inset) / sheetScale;
            var top = (bounds.Top - inset) / sheetScale;
            // Four lines traced counterclockwise from the bottom-left corner close the rectangle.
            CreateBorderLine(left, bottom, right, bottom);
            CreateBorderLine(right, bottom, right, top);
            CreateBorderLine(right, top, left, top);
            CreateBorderLine(left, top, left, bottom);
        }

        private void CreateBorderLine(double x1, double y1, double x2, double y2)
        {
            if (_model.SketchManager.CreateLine(x1, y1, 0, x2, y2, 0) == null)
            {
                throw new InvalidOperationException("[PARTWRITE-015] A view border line could not be created.");
            }
        }

        public void Complete()
        {
            var sheet = (Sheet)_drawing.GetCurrentSheet();
            if (!TryActivateDrawingSheet(sheet))
            {
                throw new InvalidOperationException("[PARTWRITE-022] The drawing sheet could not be activated after placing part views.");
            }
            RefreshDrawing();
            // Set only after success, so Dispose retries Complete if it was never reached or
            // failed.
            _completed = true;
        }

        public void Dispose()
        {
            try
            {
                // Failures here are logged rather than thrown, and the display is restored in
                // every case.
                if (!_completed) Complete();
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "PARTWRITE-019",
                    "The drawing could not be refreshed. Created views were retained. " + exception.GetType().Name);
            }
            finally
            {
                RestoreDrawingDisplay();
            }
        }

        private void RestoreDrawingDisplay()
        {
            try
            {
                if (_displayView != null)
                {
                    // Puts back the graphics-update state seen when the writer was created.
                    _displayView.EnableGraphicsUpdate = _wasGraphicsUpdateEnabled;
                }
                _model.GraphicsRedraw2();
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "PARTWRITE-020",
                    "The drawing display could not be restored. " + exception.GetType().Name);
            }
        }
    }
}
