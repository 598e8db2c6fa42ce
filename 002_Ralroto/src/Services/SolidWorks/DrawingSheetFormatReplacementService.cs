/*
 * Replaces the sheet formats of SolidWorks drawings, either for a batch of drawings opened through
 * a processing context or for one sheet of a drawing the caller already has open. The batch path
 * normalizes targets and groups them by drawing path. For each drawing it opens the file, expands
 * whole-drawing targets to every sheet and builds a plan that validates each sheet and opens each
 * template file once. It then applies the plan sheet by sheet and saves only if every sheet
 * succeeded. The originally active sheet is restored after planning and after applying, and
 * per-drawing failures are reported to the context once per distinct message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Replaces drawing sheet formats through SolidWorks sheet APIs.
    /// </summary>
    internal sealed class DrawingSheetFormatReplacementService
    {
        /// <summary>
        /// Replaces formats for selected targets and reports progress/failures.
        /// </summary>
        public List<DrawingSheetReplacementResult> Replace(
            DrawingProcessingContext context,
            IEnumerable<DrawingSheetTarget> targets,
            DrawingSheetFormatResources resources)
        {
            List<DrawingSheetReplacementResult> results = new List<DrawingSheetReplacementResult>();
            // Without a context or resources nothing is processed and the list comes back empty.
            if (context == null || resources == null)
            {
                return results;
            }

            // Paths differing only in case fall into one group, so each drawing is opened once.
            List<IGrouping<string, DrawingSheetTarget>> groups = NormalizeTargets(targets)
                .GroupBy(item => item.DrawingPath, StringComparer.OrdinalIgnoreCase)
                .ToList();
            for (int i = 0; i < groups.Count; i++)
            {
                if (context.IsCancelled())
                {
                    break;
                }

                // Progress is reported as (total, index) before each drawing, so the first report
                // is (n, 0). Cancellation is checked again afterwards so a cancel raised during
                // the report stops the loop before the drawing is opened.
                context.ReportProgress(groups.Count, i);
                if (context.IsCancelled())
                {
                    break;
                }
                // Results are only ever appended, so the count before this drawing marks where its
                // own results start, and ReportFailures sees just those.
                int failureCount = results.Count;
                ReplaceDrawing(context, groups[i].Key, groups[i].ToList(), resources, results);
                ReportFailures(context, groups[i].Key, results.Skip(failureCount));
            }

            return results;
        }

        private static void ReportFailures(
            DrawingProcessingContext context,
            string path,
            IEnumerable<DrawingSheetReplacementResult> results)
        {
            // Sheets that failed together carry the same message (see ApplyPlan), so each distinct
            // message is reported once per drawing.
            foreach (string error in results
                .Where(result => !result.IsUpdated)
                .Select(result => result.ErrorMessage)
                .Distinct())
            {
                context.ReportFailure(path, error);
            }
        }

        /// <summary>
        /// A target with an empty sheet name stands for the whole drawing and replaces any sheet
        /// targets of the same path. Otherwise sheet names are deduplicated case-insensitively,
        /// keeping the first, and null or empty-path targets are dropped. Example: (a.slddrw,
        /// Sheet1), (A.SLDDRW, sheet1) and (a.slddrw, Sheet2) give Sheet1 and Sheet2; adding
        /// (a.slddrw, "") gives only that one.
        /// </summary>
        internal static List<DrawingSheetTarget> NormalizeTargets(
            IEnumerable<DrawingSheetTarget> targets)
        {
            List<DrawingSheetTarget> result = new List<DrawingSheetTarget>();
            var groups = (targets ?? Enumerable.Empty<DrawingSheetTarget>())
                .Where(item => item != null && item.DrawingPath.Length > 0)
                .GroupBy(item => item.DrawingPath, StringComparer.OrdinalIgnoreCase);
            foreach (var group in groups)
            {
                DrawingSheetTarget drawingTarget = group.FirstOrDefault(
                    item => item.SheetName.Length == 0);
                if (drawingTarget != null)
                {
                    result.Add(drawingTarget);
                    continue;
                }

                result.AddRange(group
                    .GroupBy(item => item.SheetName, StringComparer.OrdinalIgnoreCase)
                    .Select(sheets => sheets.First()));
            }

            return result;
        }

        /// <summary>
        /// Opens, activates and checks the drawing, then plans and applies. Exceptions from
        /// expanding or planning, such as SHEETREPL-009 to 013 or template-file errors, become one
        /// SHEETREPL-005 result per target. If ExpandTargets had already run, those targets are the
        /// expanded sheet targets.
        /// </summary>
        private static void ReplaceDrawing(
            DrawingProcessingContext context,
            string path,
            List<DrawingSheetTarget> targets,
            DrawingSheetFormatResources resources,
            ICollection<DrawingSheetReplacementResult> results)
        {
            // This is set only once the plan is built and not cancelled. A failure while applying
            // therefore keeps the drawing open for review, while a failure before any edit does
            // not.
            bool openedForWrite = false;
            try
            {
                ModelDoc2 opened = context.OpenDocument(path);
                ModelDoc2 document = context.ActivateDocument(opened, path);
                if (!DrawingProcessingContext.IsWritableDrawing(document))
                {
                    AddFailedResults(targets, results, "[SHEETREPL-004] Drawing is unavailable, read-only, or unsaved.");
                    return;
                }

                DrawingDoc drawing = (DrawingDoc)document;
                targets = ExpandTargets(drawing, path, targets);
                var plan = CreatePlan(drawing, targets, resources);
                using (plan)
                {
                    // Cancelling here leaves the drawing unchanged and adds no results for its
                    // targets.
                    if (context.IsCancelled())
                    {
                        return;
                    }
                    openedForWrite = true;
                    ApplyPlan(context, document, plan, results);
                }
            }
            catch (Exception exception) when (
                exception is COMException || DrawingResourceFileService.IsFileException(exception))
            {
                if (openedForWrite)
                {
                    context.KeepDocumentOpen(path);
                }
                AddFailedResults(targets, results, "[SHEETREPL-005] Replacement failed: " + exception.Message);
            }
            finally
            {
                // CloseDocument runs on every exit path, including success, cancellation and
                // errors. Where the drawing must stay open, KeepDocumentOpen has been called
                // before it.
                context.CloseDocument(path);
            }
        }

        /// <summary>
        /// Captures one sheet's validated settings before editing: the target, the chosen resource,
        /// the sheet's GetProperties array, its custom property view and its template path at
        /// planning time.
        /// </summary>
        private sealed class SheetPlan
        {
            public DrawingSheetTarget Target;
            public DrawingSheetFormatResource Resource;
            public double[] Properties;
            public string PropertyViewName;
            public string OriginalTemplatePath;
        }

        /// <summary>
        /// Holds the sheet plans and one read stream per distinct template path (case-insensitive),
        /// kept open until disposal. It also records the sheet that was active when planning began.
        /// </summary>
        private sealed class ReplacementPlan : IDisposable
        {
            public readonly List<SheetPlan> Sheets = new List<SheetPlan>();
            public readonly Dictionary<string, FileStream> Files =
                new Dictionary<string, FileStream>(StringComparer.OrdinalIgnoreCase);
            public string OriginalSheetName;

            public void Dispose()
            {
                foreach (FileStream file in Files.Values)
                {
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// The plan succeeds or fails as a whole. One error from any sheet, from cancellation or
        /// from saving marks every sheet failed, even sheets already changed. Example: with three
        /// sheets and a failure on the second, all three results are failures with the same
        /// message.
        /// </summary>
        private static void ApplyPlan(
            DrawingProcessingContext context,
            ModelDoc2 document,
            ReplacementPlan plan,
            ICollection<DrawingSheetReplacementResult> results)
        {
            string error = ApplyPlanSheets(context, (DrawingDoc)document, plan);
            int saveError;
            // Saving is attempted only when all sheets applied without error.
            if (error.Length == 0 && !DrawingProcessingContext.SaveDocument(document, out saveError))
            {
                error = "[SHEETREPL-008] Cannot save drawing (SolidWorks error " + saveError + ").";
            }

            if (error.Length > 0)
            {
                context.KeepDocumentOpen(document.GetPathName());
            }
            foreach (SheetPlan sheet in plan.Sheets)
            {
                results.Add(new DrawingSheetReplacementResult(
                    sheet.Target,
                    error.Length == 0,
                    error.Length == 0 ? sheet.Resource.TemplatePath : "",
                    error.Length == 0 ? "" : error + " The drawing remains open for review."));
            }
        }

        private static string ApplyPlanSheets(
            DrawingProcessingContext context, DrawingDoc drawing, ReplacementPlan plan)
        {
            try
            {
                // Stops at the first sheet that fails or at cancellation, leaving later sheets
                // untouched.
                foreach (SheetPlan item in plan.Sheets)
                {
                    if (context.IsCancelled())
                    {
                        return "[SHEETREPL-006] Replacement canceled. The drawing was not saved.";
                    }
                    if (!ApplySheet(drawing, item))
                    {
                        return "[SHEETREPL-007] SolidWorks did not apply the format to sheet: " +
                            item.Target.SheetName;
                    }
                }

                // A cancel arriving during the last sheet is still caught here, before the save in
                // ApplyPlan.
                return context.IsCancelled()
                    ? "[SHEETREPL-018] Replacement canceled. The drawing was not saved."
                    : "";
            }
            finally
            {
                // The original sheet is restored even after an exception. If that activation
                // fails, its IOException supersedes the return value and reaches the catch in
                // ReplaceDrawing.
                RestoreSheet(drawing, plan.OriginalSheetName);
            }
        }

        /// <summary>
        /// Sheet targets pass through unchanged. A whole-drawing target becomes one target per
        /// sheet name and carries its selected template.
        /// </summary>
        private static List<DrawingSheetTarget> ExpandTargets(
            DrawingDoc drawing,
            string path,
            IEnumerable<DrawingSheetTarget> targets)
        {
            List<DrawingSheetTarget> result = new List<DrawingSheetTarget>();
            foreach (DrawingSheetTarget target in targets)
            {
                if (target.SheetName.Length > 0)
                {
                    result.Add(target);
                    continue;
                }

                // A result from GetSheetNames that is not a string array is treated as no sheets.
                string[] sheets = drawing.GetSheetNames() as string[] ?? new string[0];
                result.AddRange(sheets.Select(
                    name => new DrawingSheetTarget(path, name, target.SelectedTemplate)));
            }
            // An empty result throws, so ReplaceDrawing records SHEETREPL-005 for the original
            // targets instead of producing no results.
            if (result.Count == 0)
            {
                throw new IOException("[SHEETREPL-009] No drawing sheets were found.");
            }
            return result;
        }

        /// <summary>
        /// Gives each target the same failed result with an empty template path.
        /// </summary>
        private static void AddFailedResults(
            IEnumerable<DrawingSheetTarget> targets, ICollection<DrawingSheetReplacementResult> results, string error)
        {
            foreach (DrawingSheetTarget target in targets)
            {
                results.Add(new DrawingSheetReplacementResult(target, false, "", error));
            }
        }

        /// <summary>
        /// Validates every sheet and opens every needed template file before anything is edited, so
        /// a bad sheet or an unreadable template aborts with the drawing untouched. The original
        /// active sheet is read first because CreateSheetPlan activates each target in turn.
        /// </summary>
        private static ReplacementPlan CreatePlan(
            DrawingDoc drawing, IEnumerable<DrawingSheetTarget> targets, DrawingSheetFormatResources resources)
        {
            ReplacementPlan result = new ReplacementPlan();
            result.OriginalSheetName = (drawing.GetCurrentSheet() as Sheet)?.GetName() ?? "";
            try
            {
                foreach (DrawingSheetTarget target in targets)
                {
                    SheetPlan item = CreateSheetPlan(drawing, target, resources);
                    // Sheets that share one template reuse the stream opened for the first of
                    // them.
                    if (!result.Files.ContainsKey(item.Resource.TemplatePath))
                    {
                        result.Files.Add(item.Resource.TemplatePath,
                            DrawingResourceFileService.OpenRead(
                                item.Resource.TemplatePath, ".slddrt"));
                    }
                    result.Sheets.Add(item);
                }

                RestoreSheet(drawing, result.OriginalSheetName);
                return result;
            }
            catch
            {
                // On any failure, the streams opened so far are closed and the sheet is restored
                // before rethrowing. If the restore itself throws, that exception replaces the
                // original one.
                result.Dispose();
                RestoreSheet(drawing, result.OriginalSheetName);
                throw;
            }
        }

        /// <summary>
        /// Activates the sheet to read its properties and size, then picks a resource. The choice
        /// is made by size code and measured dimensions, and is overridden by the target's selected
        /// template if there is one.
        /// </summary>
        private static SheetPlan CreateSheetPlan(
            DrawingDoc drawing, DrawingSheetTarget target, DrawingSheetFormatResources resources)
        {
            if (!drawing.ActivateSheet(target.SheetName))
            {
                throw new IOException("[SHEETREPL-010] Cannot activate sheet: " + target.SheetName);
            }
            Sheet sheet = drawing.GetCurrentSheet() as Sheet;
            if (sheet == null)
            {
                throw new IOException("[SHEETREPL-011] Drawing sheet is unavailable.");
            }
            double[] properties = sheet.GetProperties() as double[];
            // At least seven values are required. Indices 2 and 3 are passed unchanged to
            // SetupSheet5 and must be positive.
            if (properties == null || properties.Length < 7 ||
                !IsPositiveNumber(properties[2]) || !IsPositiveNumber(properties[3]))
            {
                throw new IOException("[SHEETREPL-012] Invalid sheet properties: " +
                    target.SheetName);
            }

            double width = 0.0;
            double height = 0.0;
            // GetSize returns a size code and fills width and height. Get uses these as the
            // resource size when both are positive, so the sheet keeps its measured dimensions.
            int size = sheet.GetSize(ref width, ref height);
            if (!IsPositiveNumber(width) || !IsPositiveNumber(height))
            {
                throw new IOException("[SHEETREPL-019] Invalid sheet dimensions: " +
                    target.SheetName);
            }
            DrawingSheetFormatResource resource = resources.Get(size, width, height);
            // A selected template replaces the size-based resource. GetSelected returns null for a
            // disabled template or an unknown format, and that fails below even if a size-based
            // resource existed.
            if (target.SelectedTemplate != null)
            {
                resource = resources.GetSelected(target.SelectedTemplate, resource);
            }
            if (resource == null)
            {
                throw new IOException("[SHEETREPL-013] Select a template for sheet: " +
                    target.SheetName);
            }
            return new SheetPlan
            {
                Target = target,
                Resource = resource,
                Properties = properties,
                PropertyViewName = sheet.CustomPropertyView ?? "",
                OriginalTemplatePath = sheet.GetTemplateName() ?? ""
            };
        }

        /// <summary>
        /// Rejects zero, negatives, NaN and both infinities; positive infinity would otherwise pass
        /// the first test.
        /// </summary>
        private static bool IsPositiveNumber(double value)
        {
            return value > 0.0 && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Replaces the selected or active sheet format in an already opened drawing.
        /// </summary>
        public DrawingSheetReplacementResult ReplaceActiveSheet(
            ModelDoc2 document,
            DrawingSheetFormatResources resources,
            DrawingSheetTemplateDefinition selectedTemplate = null,
            string sheetName = null)
        {
            // Handles one sheet of a drawing the caller already has open, so no document is
            // opened, closed or kept open here. The target is built before validation so a failure
            // result still carries the path and sheet name. A null or empty sheetName means the
            // current sheet.
            DrawingDoc drawing = document as DrawingDoc;
            Sheet currentSheet = drawing?.GetCurrentSheet() as Sheet;
            var target = new DrawingSheetTarget(
                document != null ? document.GetPathName() : null,
                string.IsNullOrEmpty(sheetName) ? currentSheet?.GetName() : sheetName,
                selectedTemplate);
            if (!DrawingProcessingContext.IsWritableDrawing(document) ||
                currentSheet == null ||
                resources == null)
            {
                return new DrawingSheetReplacementResult(target, false, "",
                    "[SHEETREPL-014] Drawing is unavailable, read-only, or unsaved.");
            }

            // CreatePlan validates the sheet and opens its template before anything is edited. The
            // using block closes the stream after saving.
            using (var plan = CreatePlan(drawing, new[] { target }, resources))
            {
                bool applied;
                try
                {
                    applied = ApplySheet(drawing, plan.Sheets[0]);
                }
                finally
                {
                    // The original active sheet is restored whether or not applying succeeded,
                    // before the result is checked or the drawing saved.
                    RestoreSheet(drawing, plan.OriginalSheetName);
                }
                if (!applied)
                {
                    return new DrawingSheetReplacementResult(target, false, "",
                        "[SHEETREPL-015] SolidWorks did not apply the sheet format. The drawing was not saved.");
                }

                int saveError;
                if (!DrawingProcessingContext.SaveDocument(document, out saveError))
                {
                    return new DrawingSheetReplacementResult(target, false, "",
                        "[SHEETREPL-016] Cannot save drawing (SolidWorks error " + saveError + ").");
                }

                return new DrawingSheetReplacementResult(target, true,
                    plan.Sheets[0].Resource.TemplatePath, "");
            }
        }

        /// <summary>
        /// Activates the sheet, enters sheet editing and applies the planned settings. For a
        /// different template file, SetupSheet alone decides success. When the new template is the
        /// same file the sheet used at planning, the sheet is also reloaded from it, and
        /// ReloadTemplate returning 0 counts as success.
        /// </summary>
        private static bool ApplySheet(DrawingDoc drawing, SheetPlan item)
        {
            if (!drawing.ActivateSheet(item.Target.SheetName))
            {
                return false;
            }

            drawing.EditSheet();
            if (!SetupSheet(drawing, item))
            {
                return false;
            }
            if (!string.Equals(
                item.OriginalTemplatePath, item.Resource.TemplatePath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            Sheet sheet = drawing.GetCurrentSheet() as Sheet;
            if (sheet == null)
            {
                return false;
            }
            // For the three listed COM error codes from ReloadTemplate, the format is applied
            // through ApplyWithoutReload instead; other COM errors propagate.
            try
            {
                return sheet.ReloadTemplate(false) == 0;
            }
            catch (COMException exception)
            when (exception.ErrorCode == unchecked((int)0x80020003) ||
                exception.ErrorCode == unchecked((int)0x80020006) ||
                exception.ErrorCode == unchecked((int)0x80004001))
            {
                return ApplyWithoutReload(drawing, sheet, item);
            }
        }

        /// <summary>
        /// Clears the template name and runs SetupSheet again with the same settings. If that fails
        /// or throws, the name recorded at planning is put back.
        /// </summary>
        private static bool ApplyWithoutReload(DrawingDoc drawing, Sheet sheet, SheetPlan item)
        {
            bool applied = false;
            sheet.SetTemplateName("");
            try
            {
                applied = SetupSheet(drawing, item);
                return applied;
            }
            finally
            {
                if (!applied)
                {
                    sheet.SetTemplateName(item.OriginalTemplatePath);
                }
            }
        }

        private static bool SetupSheet(DrawingDoc drawing, SheetPlan item)
        {
            // Passes the sheet's own values from planning: properties 2 and 3, and property 4 as a
            // flag that is true when non-zero. These go with the resource's template path and
            // size, and the sheet name comes from the target, so the name is unchanged.
            double[] properties = item.Properties;
            return drawing.SetupSheet5(
                item.Target.SheetName,
                12,
                12,
                properties[2],
                properties[3],
                properties[4] != 0.0,
                item.Resource.TemplatePath,
                item.Resource.Width,
                item.Resource.Height,
                item.PropertyViewName,
                true);
        }

        private static void RestoreSheet(DrawingDoc drawing, string sheetName)
        {
            // An empty name means no sheet was active at planning time, so nothing is restored; a
            // failed activation throws.
            if (sheetName.Length > 0 && !drawing.ActivateSheet(sheetName))
            {
                throw new IOException("[SHEETREPL-017] Cannot restore the original active sheet: " +
                    sheetName);
            }
        }
    }
}
