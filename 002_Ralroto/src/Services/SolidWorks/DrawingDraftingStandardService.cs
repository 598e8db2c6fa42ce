/*
 * Applies a drafting standard from a .sldstd file to a batch of drawings, or to one already-open
 * drawing through ReplaceActive. The batch path deduplicates targets by path and checks for
 * cancellation around each progress report. For each drawing it opens and activates the document
 * through DrawingProcessingContext and confirms it is writable. It then loads the standard, saves
 * the drawing, and records a per-drawing result, forwarding failures to the context. Every
 * processed drawing gets a CloseDocument call in a finally block, and a drawing whose change could
 * not be applied or saved is first marked to stay open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    /// <summary>Replaces drawing drafting standards from an explicitly chosen file.</summary>
    internal sealed class DrawingDraftingStandardService
    {
        /// <summary>Replaces the drafting standard in each drawing document.</summary>
        public List<DrawingDraftingStandardResult> Replace(
            DrawingProcessingContext context,
            IEnumerable<DrawingProcessingTarget> targets,
            string draftingStandardPath)
        {
            // A null context returns an empty list without touching any target.
            List<DrawingDraftingStandardResult> results = new List<DrawingDraftingStandardResult>();

            if (context == null)
            {
                return results;
            }

            List<DrawingProcessingTarget> normalized = NormalizeTargets(targets);
            // Results hold only the processed drawings, so after a cancellation the remaining
            // targets are missing from the list rather than marked failed.
            for (int index = 0; index < normalized.Count; index++)
            {
                if (context.IsCancelled())
                {
                    break;
                }

                // Progress is reported with the zero-based index before work starts. For five
                // targets the first report is (5, 0).
                context.ReportProgress(normalized.Count, index);
                // The second check catches a cancellation that arrived during the progress report,
                // before the drawing is opened.
                if (context.IsCancelled())
                {
                    break;
                }

                DrawingDraftingStandardResult result = ReplaceDrawing(context, normalized[index], draftingStandardPath);
                // Failures are both forwarded to the context and kept in the returned list.
                if (!result.IsUpdated)
                {
                    context.ReportFailure(result.FilePath, result.ErrorMessage);
                }

                results.Add(result);
            }

            return results;
        }

        /// <summary>Removes empty targets and keeps one target per drawing path.</summary>
        internal static List<DrawingProcessingTarget> NormalizeTargets(IEnumerable<DrawingProcessingTarget> targets)
        {
            // Null targets and empty paths are removed, and duplicates are grouped
            // case-insensitively, keeping the first. For example, C:\D\a.slddrw, null and
            // c:\d\A.SLDDRW become a single target. GroupBy keeps first-occurrence order, so the
            // processing order follows the input.
            return (targets ?? Enumerable.Empty<DrawingProcessingTarget>())
                .Where(item => item != null && item.FilePath.Length > 0)
                .GroupBy(item => item.FilePath, StringComparer.OrdinalIgnoreCase)
                .Select(group => group.First())
                .ToList();
        }

        private static DrawingDraftingStandardResult ReplaceDrawing(
            DrawingProcessingContext context,
            DrawingProcessingTarget target,
            string draftingStandardPath)
        {
            // The flag separates failures that happen before the drawing is confirmed writable
            // from those after. Only the latter mark the drawing to stay open.
            bool hasOpenedDocument = false;

            try
            {
                // The standard file is opened before the drawing and held until the replacement
                // ends. If opening it throws a file exception, the drawing is never opened and the
                // catch reports STANDARDREPL-006.
                using (FileStream standardStream = DrawingResourceFileService.OpenRead(draftingStandardPath, ".sldstd"))
                {
                    ModelDoc2 opened = context.OpenDocument(target.FilePath);
                    if (opened == null)
                    {
                        return DrawingDraftingStandardResult.CreateFailed(
                            target,
                            "[STANDARDREPL-004] Cannot open drawing.");
                    }

                    // Activation may return a different document object, so writability is checked
                    // on the returned one and all later calls use it.
                    ModelDoc2 document = context.ActivateDocument(opened, target.FilePath);
                    if (!DrawingProcessingContext.IsWritableDrawing(document))
                    {
                        return DrawingDraftingStandardResult.CreateFailed(
                            target,
                            "[STANDARDREPL-005] Drawing is unavailable, read-only, or unsaved.");
                    }

                    hasOpenedDocument = true;
                    string error;
                    if (!ApplyStandard(document, draftingStandardPath, out error))
                    {
                        // The drawing is marked to stay open before the CloseDocument call in
                        // finally runs. This matches the STANDARDREPL-009 message that the drawing
                        // remains open with unsaved changes.
                        context.KeepDocumentOpen(target.FilePath);
                        return DrawingDraftingStandardResult.CreateFailed(target, error);
                    }

                    return DrawingDraftingStandardResult.CreateUpdated(
                        target,
                        GetDraftingStandardName(document));
                }
            }
            catch (Exception exception) when (
                exception is COMException
                || DrawingResourceFileService.IsFileException(exception))
            {
                if (hasOpenedDocument)
                {
                    context.KeepDocumentOpen(target.FilePath);
                }

                return DrawingDraftingStandardResult.CreateFailed(
                    target,
                    "[STANDARDREPL-006] Replacement failed: " + exception.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns for an unopened or
                // unwritable drawing.
                context.CloseDocument(target.FilePath);
            }
        }

        /// <summary>Replaces the drafting standard in the active drawing.</summary>
        public static bool ReplaceActive(ModelDoc2 document, string draftingStandardPath)
        {
            string error;
            return ReplaceActive(document, draftingStandardPath, out error);
        }

        /// <summary>Replaces the drafting standard in the active drawing and reports why it failed.</summary>
        public static bool ReplaceActive(ModelDoc2 document, string draftingStandardPath, out string error)
        {
            // The error is preset so the early return carries a message. ApplyStandard overwrites
            // it once the drawing passes the check.
            error = "[STANDARDREPL-007] Drawing is unavailable, read-only, or unsaved.";
            if (!DrawingProcessingContext.IsWritableDrawing(document))
            {
                return false;
            }

            // The stream is only held open while the standard loads. Unlike the batch path, a file
            // exception from opening it is not caught here and reaches the caller.
            using (DrawingResourceFileService.OpenRead(draftingStandardPath, ".sldstd"))
            {
                return ApplyStandard(document, draftingStandardPath, out error);
            }
        }

        private static bool ApplyStandard(ModelDoc2 document, string path, out string error)
        {
            error = "";
            ModelDocExtension extension = document.Extension;
            // If there is no extension object or the load returns false, no save is attempted.
            if (extension == null || !extension.LoadDraftingStandard(path))
            {
                error = "[STANDARDREPL-008] SolidWorks did not apply the drafting standard. The drawing was not saved.";
                return false;
            }

            int saveError;
            // The drawing is saved only after the standard has loaded successfully.
            if (DrawingProcessingContext.SaveDocument(document, out saveError))
            {
                return true;
            }

            error = "[STANDARDREPL-009] SolidWorks could not save the drafting standard (error "
                    + saveError + "). The drawing remains open with unsaved changes.";
            return false;
        }

        /// <summary>Reads the currently assigned drafting standard name.</summary>
        internal static string GetDraftingStandardName(ModelDoc2 document)
        {
            try
            {
                // A null document or extension, or a COM failure, yields an empty name. In the
                // batch path this name is read after the save and stored in the success result.
                return document?.Extension?.GetUserPreferenceString(65, 0) ?? "";
            }
            catch (COMException)
            {
                return "";
            }
        }
    }

    internal sealed class DrawingProcessingTarget
    {
        public DrawingProcessingTarget(string filePath)
        {
            // A null path becomes empty, so the Length check in NormalizeTargets never meets null.
            FilePath = filePath ?? "";
        }

        public string FilePath { get; private set; }
    }

    internal sealed class DrawingDraftingStandardResult
    {
        /// <summary>
        /// Every string is null-coalesced, so consumers of a result never need to null-check.
        /// </summary>
        private DrawingDraftingStandardResult(string filePath, bool isUpdated, string draftingStandardName, string errorMessage = "")
        {
            FilePath = filePath ?? "";
            IsUpdated = isUpdated;
            DraftingStandardName = draftingStandardName ?? "";
            ErrorMessage = errorMessage ?? "";
        }

        public string FilePath { get; private set; }
        public bool IsUpdated { get; private set; }
        public string DraftingStandardName { get; private set; }
        public string ErrorMessage { get; private set; }

        public static DrawingDraftingStandardResult CreateUpdated(
            DrawingProcessingTarget target,
            string draftingStandardName)
        {
            return new DrawingDraftingStandardResult(
                target.FilePath,
                true,
                draftingStandardName,
                "");
        }

        public static DrawingDraftingStandardResult CreateFailed(
            DrawingProcessingTarget target,
            string errorMessage = "")
        {
            // A failed result always has an empty standard name, and IsUpdated is false.
            return new DrawingDraftingStandardResult(
                target.FilePath,
                false,
                "",
                errorMessage);
        }
    }
}
