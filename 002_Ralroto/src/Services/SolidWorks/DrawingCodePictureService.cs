/*
 * Places one code picture on the active drawing sheet and replaces earlier copies of it. Pictures
 * are found in the sheet view's sketch by a feature-name prefix built from the code id. Apply
 * inserts the new image and deletes the construction lines added with it. It then names, sizes and
 * positions the picture, and only after that deletes the previous pictures. Any failure removes
 * the new picture and rethrows; given no image path, Apply just deletes the existing pictures of
 * that code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;
using SolidSketch = SolidWorks.Interop.sldworks.Sketch;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingCodePictureService
    {
        internal static string GetFeaturePrefix(Guid id)
        {
            // Builds the id as 32 hex digits plus a trailing underscore; ConfigurePicture appends
            // a random 8-character suffix, giving names like RALROTO_CODE_<id>_1a2b3c4d.
            return "RALROTO_CODE_" + id.ToString("N") + "_";
        }

        private static SolidSketch GetSheetSketch(global::SolidWorks.Interop.sldworks.DrawingDoc drawing)
        {
            // GetFirstView's sketch is the one searched for and holding the code pictures; if it
            // cannot be read, the operation stops rather than risk duplicates.
            var view = drawing.GetFirstView() as global::SolidWorks.Interop.sldworks.View;
            var sketch = view?.GetSketch() as SolidSketch;
            if (sketch == null)
                throw new InvalidOperationException("[CODEPIC-001] Cannot read the sheet sketch to identify existing codes.");
            return sketch;
        }

        private static List<global::SolidWorks.Interop.sldworks.Feature> GetPictures(
            SolidSketch sketch, Guid id)
        {
            // A null array from SolidWorks is treated as no pictures, and the prefix match ignores
            // case.
            return (sketch.GetSketchPictures() as object[] ?? new object[0])
                .OfType<global::SolidWorks.Interop.sldworks.SketchPicture>()
                .Select(picture => picture.GetFeature())
                .Where(feature => feature != null
                    && (feature.Name ?? "").StartsWith(GetFeaturePrefix(id),
                        StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        public static void Apply(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            DrawingCodeDefinition code, string imagePath, PointF origin)
        {
            var sketch = GetSheetSketch((global::SolidWorks.Interop.sldworks.DrawingDoc)document);
            // Previous pictures are collected before insertion, so the new picture is never among
            // those deleted afterwards.
            var previous = GetPictures(sketch, code.Id);
            if (imagePath == null)
            {
                foreach (var old in previous)
                    Delete(document, old);
                return;
            }
            // Keys of the construction segments that exist before insertion let
            // DeleteScaleToolLines pick out only the lines that appear with the new picture.
            var previousLines = new HashSet<string>(GetConstructionSegments(sketch)
                .Select(GetSegmentKey));
            var picture = document.SketchManager.InsertSketchPicture(imagePath);
            if (picture == null)
                throw new InvalidOperationException("[CODEPIC-002] SolidWorks could not insert the code picture.");
            var feature = picture.GetFeature();
            try
            {
                // Runs before configuring the picture and before deleting old pictures; if any
                // step throws, the new picture is removed and the old ones remain.
                DeleteScaleToolLines(document, sketch, previousLines);
                ConfigurePicture(picture, feature, code, origin);
                foreach (var old in previous)
                    Delete(document, old);
            }
            catch
            {
                TryDeleteInsertedPicture(document, feature);
                throw;
            }
            finally
            {
                document.ClearSelection2(true);
            }
        }

        private static IEnumerable<global::SolidWorks.Interop.sldworks.SketchSegment> GetConstructionSegments(SolidSketch sketch)
        {
            return (sketch.GetSketchSegments() as object[] ?? new object[0])
                .OfType<global::SolidWorks.Interop.sldworks.SketchSegment>()
                .Where(segment => segment.ConstructionGeometry);
        }

        private static string GetSegmentKey(global::SolidWorks.Interop.sldworks.SketchSegment segment)
        {
            // The two-element id plus the runtime type name forms a key such as "TypeName:3:17";
            // an id of any other shape aborts instead of guessing which line to delete.
            var id = segment.GetID() as int[];
            if (id == null || id.Length != 2)
                throw new InvalidOperationException("[CODEPIC-010] Cannot identify the picture's scale-tool geometry.");
            return ((global::SolidWorks.Interop.sldworks.ISketchSegment)segment).GetType().ToString()
                + ":" + id[0] + ":" + id[1];
        }

        private static void DeleteScaleToolLines(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            SolidSketch sketch, HashSet<string> previousLines)
        {
            // ToList snapshots the segments before deletions change the sketch.
            foreach (var segment in GetConstructionSegments(sketch).ToList())
            {
                if (previousLines.Contains(GetSegmentKey(segment)))
                    continue;
                // Selection is cleared before each non-appending Select4, so exactly this segment
                // is deleted.
                document.ClearSelection2(true);
                if (!segment.Select4(false, null))
                    throw new InvalidOperationException("[CODEPIC-011] Cannot select the picture's scale-tool line.");
                if (!document.Extension.DeleteSelection2(0))
                    throw new InvalidOperationException("[CODEPIC-012] Cannot remove the picture's scale-tool line.");
            }
            document.ClearSelection2(true);
        }

        private static void ConfigurePicture(global::SolidWorks.Interop.sldworks.SketchPicture picture,
            global::SolidWorks.Interop.sldworks.Feature feature,
            DrawingCodeDefinition code, PointF origin)
        {
            if (feature == null)
                throw new InvalidOperationException("[CODEPIC-003] Cannot attach the code to its saved settings.");
            // The name is read back after assignment, because a name that did not stick would
            // leave the picture unfindable by GetPictures on the next run.
            string name = GetFeaturePrefix(code.Id) + Guid.NewGuid().ToString("N").Substring(0, 8);
            feature.Name = name;
            if (!string.Equals(feature.Name, name, StringComparison.Ordinal))
                throw new InvalidOperationException("[CODEPIC-004] SolidWorks did not save the code identifier.");
            // Layout sizes are in millimetres and are converted to metres here, e.g. 25 x 25 mm
            // becomes 0.025 x 0.025.
            var size = DrawingCodeLayoutService.GetSizeMm(code);
            if (!picture.SetSize(size.Width / 1000d, size.Height / 1000d, false))
                throw new InvalidOperationException("[CODEPIC-005] SolidWorks rejected the code dimensions.");
            // The origin is converted from millimetres to metres in the same way, e.g. (180, 10)
            // becomes (0.18, 0.01).
            if (!picture.SetOrigin(origin.X / 1000d, origin.Y / 1000d))
                throw new InvalidOperationException("[CODEPIC-006] SolidWorks rejected the code position.");
        }

        private static void Delete(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            global::SolidWorks.Interop.sldworks.Feature feature)
        {
            document.ClearSelection2(true);
            // Any selection or delete failure throws; inside Apply, this causes the newly inserted
            // picture to be removed again.
            if (!feature.Select2(false, 0))
                throw new InvalidOperationException("[CODEPIC-007] Cannot select the previous code for replacement.");
            if (!document.Extension.DeleteSelection2(0))
                throw new InvalidOperationException("[CODEPIC-008] Cannot remove the previous code picture.");
        }

        private static void TryDeleteInsertedPicture(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            global::SolidWorks.Interop.sldworks.Feature feature)
        {
            if (feature == null)
                return;
            try
            {
                Delete(document, feature);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[CODEPIC-009] Cannot remove an incomplete code picture: " + exception.GetType().Name);
            }
        }
    }
}
