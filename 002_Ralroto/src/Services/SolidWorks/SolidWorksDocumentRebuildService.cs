/*
 * Forces a rebuild of one SolidWorks document and then redraws its graphics. The outcome of each
 * step is reported in a SolidWorksDocumentRebuildResult rather than thrown. The COM calls go
 * through DrawingTableComAccess helpers, and an empty returned message from a helper is taken as
 * success.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Performs a complete SolidWorks document rebuild and graphics refresh.
    /// </summary>
    internal static class SolidWorksDocumentRebuildService
    {
        public static SolidWorksDocumentRebuildResult Rebuild(ModelDoc2 document)
        {
            SolidWorksDocumentRebuildResult result = new SolidWorksDocumentRebuildResult();
            if (document == null)
            {
                result.Errors.Add("[SWREBUILD-001] No active SolidWorks document is open.");
                return result;
            }

            result.DocumentTitle = DrawingTableComAccess.ReadText(document.GetTitle);
            result.DocumentPath = DrawingTableComAccess.ReadText(document.GetPathName);
            string rebuildError = DrawingTableComAccess.ChangeChecked(
                () => document.ForceRebuild3(false),
                "SolidWorks reported an incomplete rebuild.");
            result.Rebuilt = rebuildError.Length == 0;
            if (!result.Rebuilt) result.Errors.Add("[SWREBUILD-002] " + rebuildError);

            // The redraw runs even when the rebuild failed, so both outcomes are always reported
            // and Errors can hold two entries.
            string refreshError = DrawingTableComAccess.Change(document.GraphicsRedraw2);
            result.GraphicsRedrawn = refreshError.Length == 0;
            if (!result.GraphicsRedrawn) result.Errors.Add("[SWREBUILD-003] " + refreshError);

            return result;
        }
    }

    /// <summary>
    /// Defaults keep title and path as empty strings and Errors non-null, so the early result for a
    /// null document can be read without null checks.
    /// </summary>
    internal sealed class SolidWorksDocumentRebuildResult
    {
        public bool Rebuilt { get; set; }
        public bool GraphicsRedrawn { get; set; }
        public string DocumentTitle { get; set; } = "";
        public string DocumentPath { get; set; } = "";
        public List<string> Errors { get; } = new List<string>();
    }
}
