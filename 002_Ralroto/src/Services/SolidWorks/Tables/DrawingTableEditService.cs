/*
 * Runs one drawing-table request and returns a report, or null with an error. Listing templates
 * and updating a template never open a drawing. Every other action opens a drawing session, then
 * listing, creating or editing fills the same report object. Failure at any step returns null with
 * the error text. On success, the document is flagged as modified and then saved, or a warning is
 * added before the session is disposed and may close the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Tables
{
    internal sealed class DrawingTableEditService
    {
        /// <summary>
        /// Added only when the session closes the document, the request changes it, something was
        /// changed and saving was not requested, so the edits are lost.
        /// </summary>
        private const string DiscardedChangesWarning = "changes discarded: save_document was false";
        private readonly DrawingTableFactory factory = new DrawingTableFactory();
        private readonly DrawingTableTemplateService templateService = new DrawingTableTemplateService();
        private readonly DrawingTableTemplateUpdateService templateUpdateService = new DrawingTableTemplateUpdateService();
        private readonly SolidWorksDocumentSaveService saveService = new SolidWorksDocumentSaveService();

        /// <summary>
        /// Templates and UpdateTemplate return before any session opens, so DrawingPath, CloseAfter
        /// and SaveDocument play no part in them. For every other action the outcome is applied
        /// inside the using block, so saving happens before disposal can close the document.
        /// </summary>
        public DrawingTableEditReport Execute(SldWorks application, DrawingTableRequest request, out string error)
        {
            if (request.Action == DrawingTableAction.Templates)
            {
                error = "";
                return CreateTemplatesReport(application, request);
            }

            if (request.Action == DrawingTableAction.UpdateTemplate)
            {
                return CreateTemplateUpdateReport(application, request, out error);
            }

            // A null session means opening failed; the error text is whatever Open wrote to the
            // out parameter.
            using (var session = DrawingDocumentSession.Open(application, request.DrawingPath, request.IsDocumentChange, out error))
            {
                if (session == null)
                {
                    return null;
                }

                if (session.Drawing == null)
                {
                    error = "[DRAWTABEDIT-001] The active document is not a SolidWorks drawing.";
                    return null;
                }

                // Set before the edit runs so that SetDocumentOutcome can read IsClosedOnDispose
                // from the session and report whether the document will be closed.
                session.CloseOnDispose = request.CloseAfter;
                var report = Execute(application, session, request, out error);
                // Failed edits return null and skip this step, so they are neither saved nor given
                // the discarded-changes warning.
                if (report != null)
                {
                    SetDocumentOutcome(session, request, report);
                }
                return report;
            }
        }

        /// <summary>
        /// Builds the report before dispatching. List always succeeds, Create goes to the factory,
        /// and every other action edits one found table. A null result drops the report and any
        /// warnings already collected in it.
        /// </summary>
        private DrawingTableEditReport Execute(SldWorks application, DrawingDocumentSession session, DrawingTableRequest request, out string error)
        {
            var report = CreateReport(session, request);
            if (request.Action == DrawingTableAction.List)
            {
                SetListResult(session.Drawing, request, report);
                error = "";
                return report;
            }

            var edited = request.Action == DrawingTableAction.Create
                ? SetCreateResult(application, session, request, report, out error)
                : SetEditResult(session, request, report, out error);
            if (!edited)
            {
                return null;
            }

            MarkDocumentModified(session.Document, request, report);
            return report;
        }

        /// <summary>
        /// SaveAsTemplate sets ChangedCount to 1 for the template file it writes, so it is excluded
        /// here and the drawing is not flagged as modified by it. A zero count leaves the flag
        /// untouched.
        /// </summary>
        private static void MarkDocumentModified(ModelDoc2 document, DrawingTableRequest request, DrawingTableEditReport report)
        {
            if (report.ChangedCount == 0 || request.Action == DrawingTableAction.SaveAsTemplate)
            {
                return;
            }

            DrawingTableComAccess.Change(document.SetSaveFlag);
        }

        private static DrawingTableEditReport CreateReport(DrawingDocumentSession session, DrawingTableRequest request)
        {
            return new DrawingTableEditReport
            {
                Action = DrawingTableRequest.GetActionName(request.Action),
                DrawingPath = session.FilePath,
                DrawingName = DrawingTableComAccess.ReadText(session.Document.GetTitle),
                ActiveSheetName = GetActiveSheetName(session.Drawing)
            };
        }

        /// <summary>
        /// Returns an empty name when there is no current sheet, so reports on such drawings still
        /// build.
        /// </summary>
        private static string GetActiveSheetName(DrawingDoc drawing)
        {
            return DrawingTableComAccess.ReadText(() =>
            {
                var sheet = drawing.GetCurrentSheet() as Sheet;
                return sheet == null ? "" : sheet.GetName();
            });
        }

        /// <summary>
        /// Saving takes precedence: when SaveDocument is requested, the discarded-changes warning
        /// is never added, even if the save then fails.
        /// </summary>
        private void SetDocumentOutcome(DrawingDocumentSession session, DrawingTableRequest request, DrawingTableEditReport report)
        {
            report.OpenedTemporarily = session.WasOpenedByTool;
            report.DocumentClosed = session.IsClosedOnDispose;
            if (request.SaveDocument)
            {
                SaveDocument(session.Document, report);
                return;
            }

            if (report.DocumentClosed && request.IsDocumentChange && report.ChangedCount > 0)
            {
                report.Warnings.Add(DiscardedChangesWarning);
            }
        }

        /// <summary>
        /// A failed save is not an error for the request. The report is still returned, with
        /// DocumentSaved false, the service's warnings and one extra warning carrying its error
        /// text.
        /// </summary>
        private void SaveDocument(ModelDoc2 document, DrawingTableEditReport report)
        {
            var result = saveService.SaveDocument(document, false);
            report.DocumentSaved = result.Saved;
            report.Warnings.AddRange(result.Warnings);
            if (!result.Saved)
            {
                report.Warnings.Add("[DRAWTABEDIT-002] The drawing was not saved: " + result.Error);
            }
        }

        /// <summary>
        /// Needs no open drawing. MatchedCount equals the number of table types reported, one entry
        /// per type name.
        /// </summary>
        private DrawingTableEditReport CreateTemplatesReport(SldWorks application, DrawingTableRequest request)
        {
            var report = new DrawingTableEditReport
            {
                Action = DrawingTableRequest.GetActionName(request.Action),
                TemplatesFolder = DrawingCreationSettingsService.GetTemplatesFolder()
            };

            foreach (var tableType in GetTemplateTypes(request))
            {
                report.TemplateTypes.Add(templateService.GetTemplateInfo(application, tableType));
            }

            report.MatchedCount = report.TemplateTypes.Count;
            return report;
        }

        /// <summary>
        /// An empty TableType means every table type name; a non-empty one is passed through as
        /// given, even if it is not a known name.
        /// </summary>
        private static List<string> GetTemplateTypes(DrawingTableRequest request)
        {
            if (request.TableType.Length > 0)
            {
                return new List<string> { request.TableType };
            }

            return DrawingElementTypeNames.GetTableTypeNames();
        }

        /// <summary>
        /// The update service fills the report. A false result discards the report and returns null
        /// with the service's error.
        /// </summary>
        private DrawingTableEditReport CreateTemplateUpdateReport(SldWorks application, DrawingTableRequest request, out string error)
        {
            var report = new DrawingTableEditReport
            {
                Action = DrawingTableRequest.GetActionName(request.Action)
            };
            return templateUpdateService.Update(application, request, report, out error) ? report : null;
        }

        /// <summary>
        /// MatchedCount counts every match, while Tables holds at most Limit entries. For example,
        /// 7 matches with Limit 5 give MatchedCount 7, five entries and IsTruncated true. With
        /// Limit 0 no entries are listed, and IsTruncated is true whenever anything matched.
        /// </summary>
        private static void SetListResult(DrawingDoc drawing, DrawingTableRequest request, DrawingTableEditReport report)
        {
            var tables = DrawingTableFinder.Find(drawing, request);
            report.MatchedCount = tables.Count;
            report.IsTruncated = tables.Count > request.Limit;
            for (var index = 0; index < tables.Count && index < request.Limit; index++)
            {
                report.Tables.Add(DrawingTableInfoReader.Read(tables[index], request));
            }
        }

        /// <summary>
        /// Factory warnings go straight into the report's list. A created table counts as one match
        /// and one change, and its details are read back after insertion.
        /// </summary>
        private bool SetCreateResult(SldWorks application, DrawingDocumentSession session, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            var match = factory.Create(application, session.Document, session.Drawing, request, report.Warnings, out error);
            if (match == null)
            {
                return false;
            }

            report.ChangedCount = 1;
            report.MatchedCount = 1;
            report.Tables.Add(DrawingTableInfoReader.Read(match, request));
            Redraw(session.Document);
            return true;
        }

        /// <summary>
        /// Needs exactly the single table that FindSingle returns. SaveAsTemplate and Delete branch
        /// off before ApplyChange. A deleted table is not read back, because it no longer exists.
        /// </summary>
        private static bool SetEditResult(DrawingDocumentSession session, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            var match = DrawingTableFinder.FindSingle(session.Drawing, request, out error);
            if (match == null)
            {
                return false;
            }

            report.MatchedCount = 1;
            if (request.Action == DrawingTableAction.SaveAsTemplate)
            {
                return SetTemplateSaveResult(match, request, report, out error);
            }

            if (request.Action == DrawingTableAction.Delete)
            {
                return SetDeleteResult(session, match, report, out error);
            }

            if (!ApplyChange(match, request, report, out error))
            {
                return false;
            }

            report.Tables.Add(DrawingTableInfoReader.Read(match, request));
            Redraw(session.Document);
            return true;
        }

        /// <summary>
        /// SolidWorks returning false is turned into the given failure text by ChangeChecked.
        /// Success is also verified on disk, because a true result without the file still counts as
        /// failure (DRAWTABSAVE-005).
        /// </summary>
        private static bool SetTemplateSaveResult(DrawingTableMatch match, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            if (!IsTemplateDestinationAvailable(request, out error))
            {
                return false;
            }

            var failure = DrawingTableComAccess.ChangeChecked(() => match.Table.SaveAsTemplate(request.TemplatePath), "SolidWorks returned false.");
            if (failure.Length > 0)
            {
                error = "[DRAWTABSAVE-004] SolidWorks could not save the table template. " + failure;
                return false;
            }

            if (!File.Exists(request.TemplatePath))
            {
                error = "[DRAWTABSAVE-005] SolidWorks reported success, but the table template file was not created.";
                return false;
            }

            report.ChangedCount = 1;
            report.Tables.Add(DrawingTableInfoReader.Read(match, request));
            error = "";
            return true;
        }

        private static bool IsTemplateDestinationAvailable(DrawingTableRequest request, out string error)
        {
            error = "";
            // Checked first, so a path naming an existing folder reports DRAWTABSAVE-001 rather
            // than being treated as a missing or existing file.
            if (Directory.Exists(request.TemplatePath))
            {
                error = "[DRAWTABSAVE-001] The template path points to a directory.";
                return false;
            }

            if (!Directory.Exists(Path.GetDirectoryName(request.TemplatePath)))
            {
                error = "[DRAWTABSAVE-002] The template destination directory does not exist.";
                return false;
            }

            // An existing file blocks the save unless Overwrite is true. The write itself is left
            // to SolidWorks.
            if (!request.Overwrite && File.Exists(request.TemplatePath))
            {
                error = "[DRAWTABSAVE-003] The table template file already exists. Pass 'overwrite': true to replace it.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success one change is counted and the view is redrawn. No table info is added to the
        /// report.
        /// </summary>
        private static bool SetDeleteResult(DrawingDocumentSession session, DrawingTableMatch match, DrawingTableEditReport report, out string error)
        {
            if (!DrawingTablePropertyEditor.Delete(session.Document, match.Table, out error))
            {
                return false;
            }

            report.ChangedCount = 1;
            Redraw(session.Document);
            return true;
        }

        /// <summary>
        /// Three groups. Merge, unmerge and move count one change on success and can fail.
        /// SetFormat lets the format editor write the report itself and always succeeds. Batch
        /// actions always succeed, and their count may be 0 with the reasons left as warnings.
        /// </summary>
        private static bool ApplyChange(DrawingTableMatch match, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            error = "";
            if (IsSingleResultAction(request.Action))
            {
                return ApplySingleChange(match, request, report, out error);
            }

            if (request.Action == DrawingTableAction.SetFormat)
            {
                DrawingTableFormatEditor.SetFormat(match.Table, request, report);
                return true;
            }

            report.ChangedCount = GetBatchChangeCount(match, request, report.Warnings);
            return true;
        }

        /// <summary>
        /// Checked in order. Any action not matched by the earlier tests falls through to SetLines.
        /// </summary>
        private static int GetBatchChangeCount(DrawingTableMatch match, DrawingTableRequest request, List<string> warnings)
        {
            if (request.Action == DrawingTableAction.SetTable)
            {
                return DrawingTablePropertyEditor.SetProperties(match.Table, request.Properties, warnings);
            }

            if (request.Action == DrawingTableAction.SetCells)
            {
                return DrawingTableContentEditor.SetCells(match.Table, request.Cells, warnings);
            }

            if (IsInsertAction(request.Action))
            {
                return DrawingTableStructureEditor.InsertLines(match.Table, request, warnings);
            }

            if (IsDeleteLinesAction(request.Action))
            {
                return DrawingTableStructureEditor.DeleteLines(match.Table, request, warnings);
            }

            return DrawingTableStructureEditor.SetLines(match.Table, request, warnings);
        }

        private static bool ApplySingleChange(DrawingTableMatch match, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            var changed = GetSingleChangeResult(match, request, out error);
            if (changed)
            {
                report.ChangedCount = 1;
            }
            return changed;
        }

        /// <summary>
        /// Any single-result action other than merge or unmerge, that is MoveRows or MoveColumns,
        /// goes to MoveLine.
        /// </summary>
        private static bool GetSingleChangeResult(DrawingTableMatch match, DrawingTableRequest request, out string error)
        {
            if (request.Action == DrawingTableAction.MergeCells)
            {
                return DrawingTableContentEditor.MergeCells(match.Table, request.Range, out error);
            }

            if (request.Action == DrawingTableAction.UnmergeCells)
            {
                return DrawingTableContentEditor.UnmergeCells(match.Table, request.Range, out error);
            }

            return DrawingTableStructureEditor.MoveLine(match.Table, request, out error);
        }

        private static bool IsSingleResultAction(DrawingTableAction action)
        {
            return action == DrawingTableAction.MergeCells
                || action == DrawingTableAction.UnmergeCells
                || action == DrawingTableAction.MoveRows
                || action == DrawingTableAction.MoveColumns;
        }

        private static bool IsInsertAction(DrawingTableAction action)
        {
            return action == DrawingTableAction.InsertRows || action == DrawingTableAction.InsertColumns;
        }

        private static bool IsDeleteLinesAction(DrawingTableAction action)
        {
            return action == DrawingTableAction.DeleteRows || action == DrawingTableAction.DeleteColumns;
        }

        /// <summary>
        /// Called after edits that change the table's appearance. Any COM failure is absorbed by
        /// Change and does not fail the request.
        /// </summary>
        private static void Redraw(ModelDoc2 document)
        {
            DrawingTableComAccess.Change(() => document.GraphicsRedraw2());
        }
    }
}
