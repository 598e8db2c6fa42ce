/*
 * Builds a cut map on the active drawing, with one relative drawing view and one text label for
 * each weldment cut list item of the part that the drawing references. CreateViews checks that a
 * drawing is active, finds a referenced part and requires it to be saved, then reads the cut list.
 * It sizes a grid from the current sheet and hands each item, together with the next free cell, to
 * CutMapViewBuilder. Items fill cells in list order, and a failed item does not use up a cell. The
 * drawing is then activated again, rebuilt and redrawn, and a summary reports how many views were
 * created and how many items were skipped.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn {
    internal sealed class CutMapCommand {
        private static readonly string LineBreak = System.Environment.NewLine;

        private readonly SldWorks _application;

        public CutMapCommand(SldWorks application) {
            _application = application;
        }

        /// <summary>
        /// This only checks the document type. CreateViews can still stop with a message when there
        /// is no referenced part or no cut list.
        /// </summary>
        public bool IsAvailable() {
            return _application.IActiveDoc2 is DrawingDoc;
        }

        public void CreateViews() {
            DrawingDoc drawing = _application.IActiveDoc2 as DrawingDoc;

            if (drawing == null) {
                ShowMessage("[CUTMAP-001] Open a drawing before building the cut map.", swMessageBoxIcon_e.swMbStop);
                return;
            }

            // GetSavedPart has already shown its own message, so a null result just ends the
            // command.
            ModelDoc2 part = GetSavedPart(drawing);

            if (part == null) {
                return;
            }

            CreateViewsForPart(drawing, part);
        }

        private void CreateViewsForPart(DrawingDoc drawing, ModelDoc2 part) {
            List<WeldmentCutListItem> items = WeldmentCutListReader.GetItems(part);

            if (items.Count == 0) {
                ShowMessage("[CUTMAP-004] The part has no weldment cut list.", swMessageBoxIcon_e.swMbInformation);
                return;
            }

            AddInDiagnosticsLog.WriteInfo("Cut list items found: " + items.Count);

            CutMapLayout layout = CreateLayout(drawing);

            // CreateLayout returns null both when there is no current sheet and when the sheet
            // reports a width or height that is zero or less.
            if (layout == null) {
                ShowMessage("[CUTMAP-006] The active sheet size is not available.", swMessageBoxIcon_e.swMbStop);
                return;
            }

            ModelDoc2 drawingModel = (ModelDoc2)drawing;
            int createdCount = SetViews(drawingModel, part, items, layout);
            SetDrawingUpdated(drawingModel);
            ShowMessage(GetReportText(createdCount, items.Count, layout.CellCount), swMessageBoxIcon_e.swMbInformation);
        }

        private ModelDoc2 GetSavedPart(DrawingDoc drawing) {
            ModelDoc2 part = DrawingReferenceReader.GetReferencedPart(drawing);

            if (part == null) {
                ShowMessage("[CUTMAP-002] The sheet has no drawing view that references a part.", swMessageBoxIcon_e.swMbStop);
                return null;
            }

            // A saved path is required because CutMapViewBuilder creates every relative view from
            // the part's path name.
            if (string.IsNullOrWhiteSpace(part.GetPathName())) {
                ShowMessage("[CUTMAP-003] Save the part before building the cut map.", swMessageBoxIcon_e.swMbStop);
                return null;
            }

            return part;
        }

        private static CutMapLayout CreateLayout(DrawingDoc drawing) {
            Sheet sheet = drawing.GetCurrentSheet() as Sheet;

            if (sheet == null) {
                return null;
            }

            double sheetWidth = 0;
            double sheetHeight = 0;
            // Both values start at zero, so a call that writes nothing fails the check below.
            sheet.GetSize(ref sheetWidth, ref sheetHeight);

            if (sheetWidth <= 0 || sheetHeight <= 0) {
                return null;
            }

            return new CutMapLayout(sheetWidth, sheetHeight);
        }

        /// <summary>
        /// createdCount also serves as the next cell index, so a failed item leaves no gap in the
        /// grid. Example: with 10 items, 3 cells and item 2 failing, items 1, 3 and 4 take cells 0
        /// to 2, and the loop stops before item 5 is tried.
        /// </summary>
        private int SetViews(ModelDoc2 drawingModel, ModelDoc2 part, List<WeldmentCutListItem> items, CutMapLayout layout) {
            CutMapViewBuilder builder = new CutMapViewBuilder(_application, drawingModel, part);
            int createdCount = 0;

            foreach (WeldmentCutListItem item in items) {
                if (createdCount >= layout.CellCount) {
                    break;
                }

                if (TryCreateView(builder, item, createdCount, layout)) {
                    createdCount++;
                }
            }

            return createdCount;
        }

        /// <summary>
        /// Any exception from one item is logged under CUTMAP-005 and counted as a skip, so the
        /// remaining items are still processed.
        /// </summary>
        private static bool TryCreateView(
            CutMapViewBuilder builder,
            WeldmentCutListItem item,
            int cellIndex,
            CutMapLayout layout) {
            try {
                return builder.TryCreateView(item, cellIndex, layout.GetCell(cellIndex));
            } catch (System.Exception error) {
                AddInDiagnosticsLog.WriteError("CUTMAP-005", "Cut list item was skipped. " + error);
                return false;
            }
        }

        /// <summary>
        /// The builder activates the part for every item, so the drawing is activated again before
        /// the final rebuild and redraw.
        /// </summary>
        private void SetDrawingUpdated(ModelDoc2 drawingModel) {
            DocumentActivator.ActivateDocument(_application, drawingModel);
            drawingModel.EditRebuild3();
            drawingModel.GraphicsRedraw2();
        }

        /// <summary>
        /// The skipped count covers both failed items and items that never got a cell. Example: 12
        /// items, 8 cells and 7 created views give "Skipped items: 5" plus the line about the sheet
        /// capacity.
        /// </summary>
        private static string GetReportText(int createdCount, int itemCount, int cellCount) {
            string report = "Cut map is ready." + LineBreak + LineBreak +
                "Created views: " + createdCount + LineBreak +
                "Skipped items: " + (itemCount - createdCount);

            if (itemCount > cellCount) {
                report += LineBreak + "The active sheet fits only " + cellCount + " views.";
            }

            return report;
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon) {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
