/*
 * Deletes a set of sketch lines and at most one point, given by lookup keys, in a single
 * DeleteSelection2 call. It clears the selection, appends each entity it can find, and deletes
 * only if something was selected. It returns the count of selected entities, or 0 when nothing was
 * selected, deletion failed or an exception was logged. The finally block clears the selection
 * again, so nothing stays selected afterwards.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal static class SketchEntityRemover
    {
        private const int DeleteSelectedEntitiesOnly = 0;

        public static int DeleteEntities(ModelDoc2 document, Sketch sketch, IEnumerable<string> segmentKeys, string pointKey)
        {
            try
            {
                // Start empty so the appending Select4 calls build exactly this set.
                document.ClearSelection2(true);
                int selected = SelectSegments(sketch, segmentKeys);
                selected += SelectPoint(sketch, pointKey);
                if (selected == 0)
                {
                    return 0;
                }

                // The return is the number selected, not a count confirmed as deleted.
                return document.Extension.DeleteSelection2(DeleteSelectedEntitiesOnly) ? selected : 0;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so callers only see 0.
                AddInDiagnosticsLog.WriteWarning("SKREMOVE-001", "Could not delete the native rectangle extras. " + exception.Message);
                return 0;
            }
            finally
            {
                document.ClearSelection2(true);
            }
        }

        private static int SelectSegments(Sketch sketch, IEnumerable<string> segmentKeys)
        {
            int selected = 0;
            foreach (string segmentKey in segmentKeys)
            {
                SketchLine line = SketchEntityLookup.FindLineByKey(sketch, segmentKey);
                SketchSegment segment = line as SketchSegment;
                // Passing true appends to the current selection. Keys that do not resolve to a
                // line, or whose selection fails, are not counted.
                if (segment != null && segment.Select4(true, null))
                {
                    selected++;
                }
            }

            return selected;
        }

        private static int SelectPoint(Sketch sketch, string pointKey)
        {
            // A null or empty key makes the lookup return null, so the point adds 0.
            SketchPoint point = SketchEntityLookup.FindPointByKey(sketch, pointKey);
            if (point == null)
            {
                return 0;
            }

            return point.Select4(true, null) ? 1 : 0;
        }
    }
}
