/*
 * Creates one drawing view for a cut list item and fills it in. TubeOrientationAnalyzer supplies a
 * front face and a top face on the item's body. The part is activated, those faces and the body
 * are selected with separate marks, and the drawing is then activated so that CreateRelativeView
 * can build a view of the saved part from that selection at the cell center. After a rebuild, the
 * view is renamed, its label is built, the view is scaled and moved into the cell, and the label
 * note is inserted. Every step is logged before it runs, so the last log entry shows where work
 * stopped.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Runtime.InteropServices;

namespace Ralroto.SolidWorksAddIn {
    internal sealed class CutMapViewBuilder {
        private const int FrontFaceMark = 1;
        private const int TopFaceMark = 2;
        private const int BodyMark = 4;
        private const int FrontViewDirection = 1;
        private const int TopViewDirection = 5;
        private const string DefaultItemName = "ITEM";

        /// <summary>
        /// Each of these characters, including the space, is replaced by an underscore in view
        /// names.
        /// </summary>
        private static readonly char[] ForbiddenNameCharacters =
            { '\\', '/', ':', '*', '?', '"', '<', '>', '|', ' ' };

        private readonly SldWorks _application;
        private readonly ModelDoc2 _drawingModel;
        private readonly DrawingDoc _drawing;
        private readonly ModelDoc2 _part;

        public CutMapViewBuilder(SldWorks application, ModelDoc2 drawingModel, ModelDoc2 part) {
            _application = application;
            _drawingModel = drawingModel;
            _drawing = (DrawingDoc)drawingModel;
            _part = part;
        }

        /// <summary>
        /// Returns false when no view could be made. Once a view exists, a failed rename or fit is
        /// only logged and the item still counts as created.
        /// </summary>
        public bool TryCreateView(WeldmentCutListItem item, int index, CutMapCell cell) {
            View view = CreateViewFromOrientation(item, cell);

            if (view == null) {
                return false;
            }

            WriteStep(item, "rebuild the drawing");
            // The rebuild runs before SetViewContent, which reads the view's outline and scale in
            // order to fit it.
            _drawingModel.EditRebuild3();
            SetViewContent(view, item, index, cell);
            WriteStep(item, "done");
            return true;
        }

        private View CreateViewFromOrientation(WeldmentCutListItem item, CutMapCell cell) {
            WriteStep(item, "analyze orientation");

            if (!TubeOrientationAnalyzer.TryGetOrientation(
                    item.Body,
                    out Face2 frontFace,
                    out Face2 topFace)) {
                return null;
            }

            // The faces are selected in the part document, so the part has to be active. The
            // drawing is activated again afterwards because the view is created there.
            if (!TrySelectOrientation(item, frontFace, topFace)) {
                return null;
            }

            WriteStep(item, "activate the drawing");

            if (!DocumentActivator.ActivateDocument(_application, _drawingModel)) {
                return null;
            }

            WriteStep(item, "create the relative view");
            View view = CreateRelativeView(cell);

            if (view != null) {
                return view;
            }

            AddInDiagnosticsLog.WriteWarning("CUTVIEW-003", "CreateRelativeView returned no view for a cut list item.");
            return null;
        }

        private void SetViewContent(View view, WeldmentCutListItem item, int index, CutMapCell cell) {
            WriteStep(item, "rename the view");
            SetViewName(view, item, index);
            WriteStep(item, "read cut list properties");
            CutMapLabel label = CutMapLabel.Create(item, cell);
            WriteStep(item, "fit the view into its cell");
            CutMapViewFitter.SetFitToCell(view, cell, label.ReservedHeight);
            WriteStep(item, "insert the label");
            CutMapLabelWriter.SetLabel(_drawingModel, label, cell);
        }

        /// <summary>Remembers cut map progress so a frozen drawing can still be traced.</summary>
        private static void WriteStep(WeldmentCutListItem item, string step) {
            AddInDiagnosticsLog.WriteInfo("Cut map [" + item.Name + "]: " + step);
        }

        private View CreateRelativeView(CutMapCell cell) {
            // The view is created from the part's file path, and it is first placed at the cell
            // center. CutMapViewFitter moves it later.
            return _drawing.CreateRelativeView(_part.GetPathName(), cell.CenterX, cell.CenterY, FrontViewDirection, TopViewDirection);
        }

        private bool TrySelectOrientation(
            WeldmentCutListItem item,
            Face2 frontFace,
            Face2 topFace) {
            WriteStep(item, "activate the part");

            if (!DocumentActivator.ActivateDocument(_application, _part)) {
                return false;
            }

            // The part starts with an empty selection so that only the marked entities are present
            // when the view is created.
            _part.ClearSelection2(true);
            SelectionMgr selectionManager = _part.SelectionManager as SelectionMgr;

            if (selectionManager == null) {
                return false;
            }

            WriteStep(item, "select the orientation faces");

            if (SetSelection(selectionManager, item, frontFace, topFace)) {
                return true;
            }

            // A partial selection is cleared so it does not remain in the part after a failure.
            _part.ClearSelection2(true);
            AddInDiagnosticsLog.WriteWarning("CUTVIEW-001", "Orientation faces of a cut list item were not selected.");
            return false;
        }

        private static bool SetSelection(
            SelectionMgr selectionManager,
            WeldmentCutListItem item,
            Face2 frontFace,
            Face2 topFace) {
            // The front face replaces the current selection because it is not appended. The top
            // face and the body are appended, and each of the three carries its own mark.
            if (!TrySelectFace(selectionManager, frontFace, false, FrontFaceMark)) {
                return false;
            }

            if (!TrySelectFace(selectionManager, topFace, true, TopFaceMark)) {
                return false;
            }

            SelectData bodyData = CreateSelectData(selectionManager, BodyMark);
            return bodyData != null && item.Body.Select2(true, bodyData);
        }

        private static bool TrySelectFace(
            SelectionMgr selectionManager,
            Face2 face,
            bool isAppended,
            int mark) {
            SelectData selectData = CreateSelectData(selectionManager, mark);

            if (selectData == null) {
                return false;
            }

            return ((Entity)face).Select4(isAppended, selectData);
        }

        /// <summary>
        /// A fresh SelectData is made for each entity so that each one can carry a different mark.
        /// </summary>
        private static SelectData CreateSelectData(SelectionMgr selectionManager, int mark) {
            SelectData selectData = selectionManager.CreateSelectData();

            if (selectData == null) {
                return null;
            }

            selectData.Mark = mark;
            return selectData;
        }

        private static void SetViewName(View view, WeldmentCutListItem item, int index) {
            // Example: the third view, for an item named "Pipe 40x2", is named CUT_003_Pipe_40x2.
            string viewName = string.Format("CUT_{0:000}_{1}", index + 1, GetSafeName(item.Name));

            try {
                view.SetName2(viewName);
            } catch (COMException error) {
                AddInDiagnosticsLog.WriteWarning(
                    "CUTVIEW-002",
                    "Drawing view was not renamed to " + viewName + ". " + error.Message);
            }
        }

        private static string GetSafeName(string value) {
            // A null or empty name becomes ITEM.
            if (string.IsNullOrEmpty(value)) {
                return DefaultItemName;
            }

            foreach (char forbiddenCharacter in ForbiddenNameCharacters) {
                value = value.Replace(forbiddenCharacter, '_');
            }

            return value;
        }
    }
}
