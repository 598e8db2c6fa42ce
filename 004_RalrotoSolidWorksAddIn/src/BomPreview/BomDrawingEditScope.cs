/*
 * Saves a drawing's current sheet and several display settings, turns off view redraws, and puts
 * everything back on Dispose. Redraws are always suspended. The feature tree and sketch display
 * settings are changed only for a bulk edit. Callers create the scope, call ActivateSheet for each
 * sheet they draw on, and then dispose it. Disposing returns the user to the sheet they started on
 * and redraws the document once.
 */
using SolidWorks.Interop.sldworks;
using System;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// 図面編集の表示状態を管理します。
    /// </summary>
    internal sealed class BomDrawingEditScope : IDisposable
    {
        private readonly ModelDoc2 _document;
        private readonly DrawingDoc _drawing;
        private readonly ModelView _view;
        private readonly bool _isBulkEdit;
        /// <summary>
        /// Null when no current sheet could be read. Dispose then leaves the active sheet as it is.
        /// </summary>
        private readonly string _originalSheet;
        private readonly bool _wasFeatureTreeEnabled;
        private readonly bool _wasGraphicsUpdateEnabled;
        private readonly bool _wasAddedToDatabase;
        private readonly bool _wasDisplayedWhenAdded;

        /// <summary>図面の編集状態と表示状態を記録します。</summary>
        public BomDrawingEditScope(ModelDoc2 document, bool isBulkEdit)
        {
            _document = document;
            // The cast throws InvalidCastException when the document is not a drawing, so only
            // drawings can be passed in.
            _drawing = (DrawingDoc)document;
            _view = document.ActiveView as ModelView;
            _isBulkEdit = isBulkEdit;
            _originalSheet = GetCurrentSheetName();
            // With no active view there is nothing to restore, so true is recorded here and
            // Dispose skips the view anyway.
            _wasGraphicsUpdateEnabled = _view == null || _view.EnableGraphicsUpdate;
            _wasFeatureTreeEnabled = document.FeatureManager.EnableFeatureTree;
            _wasAddedToDatabase = document.SketchManager.AddToDB;
            _wasDisplayedWhenAdded = document.SketchManager.DisplayWhenAdded;
            if (_view != null)
            {
                _view.EnableGraphicsUpdate = false;
            }
            // A non-bulk scope stops here, having suspended only graphics updates.
            if (!isBulkEdit)
            {
                return;
            }
            document.FeatureManager.EnableFeatureTree = false;
            // Sketch entities are added straight to the sketch database and not displayed one by
            // one, so many inserts run without inference or redraw.
            document.SketchManager.AddToDB = true;
            document.SketchManager.DisplayWhenAdded = false;
        }

        /// <summary>描画対象のシートを編集状態で表示します。</summary>
        public void ActivateSheet(string sheetName)
        {
            // Ordinal comparison: the sheet is switched only when its name differs exactly, which
            // avoids a needless sheet activation.
            if (!string.Equals(GetCurrentSheetName(), sheetName, StringComparison.Ordinal))
            {
                _drawing.ActivateSheet(sheetName);
            }
            // The sheet must be in sheet editing mode rather than sheet format editing, so that
            // entities added afterwards land on the sheet.
            if (!_drawing.GetEditSheet())
            {
                _drawing.EditSheet();
            }
        }

        /// <summary>元の表示状態へ戻します。</summary>
        public void Dispose()
        {
            // Settings are restored in the reverse order they were changed.
            if (_isBulkEdit)
            {
                _document.SketchManager.DisplayWhenAdded = _wasDisplayedWhenAdded;
                _document.SketchManager.AddToDB = _wasAddedToDatabase;
                _document.FeatureManager.EnableFeatureTree = _wasFeatureTreeEnabled;
            }
            if (_originalSheet != null && GetCurrentSheetName() != _originalSheet)
            {
                _drawing.ActivateSheet(_originalSheet);
            }
            if (_view != null)
            {
                _view.EnableGraphicsUpdate = _wasGraphicsUpdateEnabled;
            }
            // One redraw at the end shows everything that changed while updates were off.
            _document.GraphicsRedraw2();
        }

        private string GetCurrentSheetName()
        {
            // The as cast plus ?. returns null instead of throwing when there is no current sheet.
            return (_drawing.GetCurrentSheet() as Sheet)?.GetName();
        }
    }
}
