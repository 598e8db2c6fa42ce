/*
 * Connects the add-in's menu commands to BomPreviewService. Each handler acts only when the active
 * document is a drawing. It reads the selected BOM table and asks the user for input, through the
 * options dialog for updates or a Yes/No question for deletes. It then calls the service and
 * reports the counts in a SOLIDWORKS message box. Exceptions from the service are logged and shown
 * as a stop message instead of propagating to SOLIDWORKS.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Windows.Forms;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// メニュー操作を BOM 処理へ渡します。
    /// </summary>
    internal sealed class BomPreviewCommand
    {
        private readonly SldWorks _application;
        private readonly BomPreviewService _service;

        public BomPreviewCommand(SldWorks application, BomPreviewService service)
        {
            _application = application;
            _service = service;
        }

        /// <summary>アクティブな文書が図面のときだけ使えます。</summary>
        public bool IsAvailable()
        {
            // A null active document also gives false.
            return _application.IActiveDoc2 is DrawingDoc;
        }

        /// <summary>選択した BOM 表の画像を更新します。</summary>
        public void UpdateImages()
        {
            ModelDoc2 document = _application.IActiveDoc2;
            if (!(document is DrawingDoc))
            {
                return;
            }
            // An update needs a selected table; without one the user is told to select it.
            BomTableAnnotation bomTable = BomTableReader.GetSelectedTable(document);
            if (bomTable == null)
            {
                ShowMessage(BomPreviewTexts.SelectTable, swMessageBoxIcon_e.swMbInformation);
                return;
            }
            // The dialog is seeded with the stored options; null means the user cancelled.
            BomPreviewOptions options = BomPreviewOptionsForm.GetOptions(
                BomPreviewOptionsStore.Load());
            if (options == null)
            {
                return;
            }
            // Options are saved before the update runs, so the choice persists even if the update
            // fails.
            BomPreviewOptionsStore.Save(options);
            RunUpdate(document, bomTable, options);
        }

        /// <summary>待機カーソルを表示して画像を更新し、結果を表示します。</summary>
        private void RunUpdate(
            ModelDoc2 document,
            BomTableAnnotation table,
            BomPreviewOptions options)
        {
            try
            {
                // The finally block restores the default cursor on both success and failure.
                Cursor.Current = Cursors.WaitCursor;
                BomPreviewReport report = _service.UpdateImages(
                    document,
                    table,
                    options,
                    BomPreviewTexts.ColumnTitle);
                ShowMessage(GetReportText(report), swMessageBoxIcon_e.swMbInformation);
            }
            catch (Exception exception)
            {
                // The log gets the full exception text including the stack; the user sees only the
                // message.
                AddInDiagnosticsLog.WriteError("BOMCMD-001", exception.ToString());
                ShowMessage(
                    "[BOMCMD-001] The BOM images were not updated. " + exception.Message,
                    swMessageBoxIcon_e.swMbStop);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private static readonly string LineBreak = Environment.NewLine;

        private static string GetReportText(BomPreviewReport report)
        {
            // Added, updated and removed lines always appear; the failed line is appended only
            // when Failed is not zero.
            string text = BomPreviewTexts.ReportTitle + LineBreak + LineBreak
                + string.Format(BomPreviewTexts.ReportAddedFormat, report.Added) + LineBreak
                + string.Format(BomPreviewTexts.ReportUpdatedFormat, report.Updated) + LineBreak
                + string.Format(BomPreviewTexts.ReportRemovedFormat, report.Removed);
            if (report.Failed == 0)
            {
                return text;
            }
            return text + LineBreak + string.Format(BomPreviewTexts.ReportFailedFormat, report.Failed);
        }

        /// <summary>画像削除前に確認メッセージを表示する。</summary>
        public void DeleteImages()
        {
            ModelDoc2 document = _application.IActiveDoc2;
            if (!(document is DrawingDoc))
            {
                return;
            }
            BomTableAnnotation table = BomTableReader.GetSelectedTable(document);
            // With no selected table the question switches to ConfirmDeleteAll, and the null table
            // is passed on to DeleteImages.
            string question = table == null
                ? BomPreviewTexts.ConfirmDeleteAll
                : BomPreviewTexts.ConfirmDeleteSelected;
            if (!IsDeleteConfirmed(question))
            {
                return;
            }
            try
            {
                int deleted = _service.DeleteImages(document, table);
                ShowMessage(
                    string.Format(BomPreviewTexts.DeletedFormat, deleted),
                    swMessageBoxIcon_e.swMbInformation);
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("BOMCMD-002", exception.ToString());
                ShowMessage(
                    "[BOMCMD-002] The BOM images were not deleted. " + exception.Message,
                    swMessageBoxIcon_e.swMbStop);
            }
        }

        private bool IsDeleteConfirmed(string question)
        {
            int answer = _application.SendMsgToUser2(
                question,
                (int)swMessageBoxIcon_e.swMbQuestion,
                (int)swMessageBoxBtn_e.swMbYesNo);
            // Only Yes confirms; any other result cancels.
            return answer == (int)swMessageBoxResult_e.swMbHitYes;
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            // The result of the OK-only box is ignored.
            _application.SendMsgToUser2(
                message,
                (int)icon,
                (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
