/*
 * Keeps preview pictures over a BOM table in step with the table's rows. It finds or adds a
 * preview column, reads the table into a snapshot of slots, and compares the picture each slot
 * should show with the pictures already on the sheets. Images are rendered only for pictures that
 * must be created, and then pictures are deleted, inserted and moved into their cells inside edit
 * scopes. Pictures are matched by name, built from a table prefix, a slot id and an image code, so
 * a picture whose code still matches is kept as it is. The update, delete and refresh entry points
 * hold IsBusy for their whole run.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolidWorks.Interop.sldworks;

    internal sealed class BomPreviewService
    {
        private readonly SldWorks _application;

        public BomPreviewService(SldWorks application)
        {
            this._application = application;
        }

        /// <summary>
        /// Set by UpdateImages, DeleteImages and RefreshPositions and reset in their finally
        /// blocks; the watcher's idle check reads it so it does not refresh while one of them is
        /// changing the drawing.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// The document must be a drawing, because it is cast to DrawingDoc and a wrong type
        /// throws. Existing pictures are found by this table's name prefix, so pictures of other
        /// tables are never planned for deletion.
        /// </summary>
        public BomPreviewReport UpdateImages(ModelDoc2 document, BomTableAnnotation table, BomPreviewOptions options, string columnTitle)
        {
            this.IsBusy = true;
            try
            {
                int columnIndex = BomPreviewColumn.Find(table);
                // Find returns a negative index when the table has no preview column, and only
                // then is one added with columnTitle, so repeated runs reuse the same column.
                if (columnIndex < 0)
                {
                    columnIndex = BomPreviewColumn.Add(table, columnTitle);
                }

                DrawingDoc drawing = (DrawingDoc)document;
                BomTableSnapshot snapshot = BomTableReader.Read(drawing, table, columnIndex);
                string prefix = BomPictureName.GetTablePrefix(snapshot.TableId);
                List<BomPictureState> existing = BomPicturePlacer.GetPictures(drawing, prefix)
                    .Select(GetState)
                    .ToList();

                return this.UpdatePictures(document, snapshot, existing, options);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Desired states are built from the slots in the same order, so an index means the same
        /// slot in desired and snapshot.Slots. A first plan is made only to learn which slots need
        /// new images. Slots whose rendering failed are passed to KeepExistingForFailed, and the
        /// plan is created again from that list before anything in the drawing changes.
        /// </summary>
        private BomPreviewReport UpdatePictures(
            ModelDoc2 document,
            BomTableSnapshot snapshot,
            List<BomPictureState> existing,
            BomPreviewOptions options)
        {
            Dictionary<int, string> imagePaths;
            List<BomPictureState> desired;
            List<int> failed;
            BomPicturePlan finalPlan;

            // The image provider stays in scope only while codes are computed and images are
            // rendered; the drawing edits run after it is disposed and use the saved path strings.
            using (BomPreviewImageProvider images = new BomPreviewImageProvider(this._application, options))
            {
                desired = snapshot.Slots
                    .Select(slot => new BomPictureState(slot.SlotId, images.GetImageCode(slot.ModelPath, slot.Configuration), slot.SheetName))
                    .ToList();

                List<int> initialCreated = BomPicturePlan.Create(desired, existing).Created;
                imagePaths = PrepareImages(images, snapshot.Slots, initialCreated);
                // A created index is failed when no path was stored for it, either because
                // rendering threw or because the provider returned null. For example, Created [2,
                // 5] with only slot 2 rendered gives failed [5], and the report shows one failure.
                failed = initialCreated.Where(index => !imagePaths.ContainsKey(index)).ToList();
            }

            desired = BomPicturePlan.KeepExistingForFailed(desired, existing, failed);
            finalPlan = BomPicturePlan.Create(desired, existing);
            BomPreviewReport report = this.ApplyPlan(document, snapshot, existing, finalPlan, desired, imagePaths);
            // Failed counts slots whose image could not be rendered; insertion failures are only
            // logged, and they lower Added.
            report.Failed = failed.Count;
            return report;
        }

        /// <summary>
        /// Renders one image per requested index and leaves out indexes that yield no path, so a
        /// single failure does not stop the others.
        /// </summary>
        private static Dictionary<int, string> PrepareImages(BomPreviewImageProvider images, List<BomPreviewSlot> slots, List<int> indexes)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (int index in indexes)
            {
                string path = TryGetImagePath(images, slots[index]);
                if (path != null)
                {
                    result[index] = path;
                }
            }

            return result;
        }

        /// <summary>
        /// Any exception is logged with the model path and turned into null, so one broken model
        /// cannot abort the whole update.
        /// </summary>
        private static string TryGetImagePath(BomPreviewImageProvider images, BomPreviewSlot slot)
        {
            try
            {
                return images.GetImagePath(slot.ModelPath, slot.Configuration);
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError(
                    "BOMSYNC-001",
                    "Image of " + slot.ModelPath + " was not created. " + exception);
                return null;
            }
        }

        /// <summary>
        /// Pictures are looked up by name once, before any edit. Deletion, insertion and removal of
        /// helper lines share one edit scope. Deleted indexes point into existing, and a picture
        /// that can no longer be found is skipped rather than failing.
        /// </summary>
        private BomPreviewReport ApplyPlan(
            ModelDoc2 document,
            BomTableSnapshot snapshot,
            List<BomPictureState> existing,
            BomPicturePlan plan,
            List<BomPictureState> desired,
            Dictionary<int, string> imagePaths)
        {
            BomPreviewReport report = new BomPreviewReport();
            DrawingDoc drawing = (DrawingDoc)document;
            Dictionary<string, SheetPicture> pictures = GetPicturesByName(drawing, snapshot.TableId);

            using (BomDrawingEditScope edit = new BomDrawingEditScope(document, true))
            {
                report.Removed = BomPicturePlacer.Delete(
                    document,
                    plan.Deleted
                        .Select(index => FindPicture(pictures, existing[index]))
                        .Where(picture => picture != null)
                        .ToList());
                report.Added = this.InsertPictures(edit, document, snapshot, desired, plan, imagePaths);
                BomPictureHelperLines.Delete(document);
            }

            // Kept pictures are reported as updated even if they are not moved afterwards.
            report.Updated = plan.Kept.Count;
            // Runs after the edit scope closes and reads the pictures again, so newly inserted
            // ones are found and placed in their cells; null means all sheets.
            FitPictures(document, snapshot, null);
            // Marks the document as modified, so the changes are offered for saving.
            document.SetSaveFlag();
            return report;
        }

        /// <summary>
        /// Returns the number of pictures actually inserted; inserts that fail are logged as
        /// warnings and not counted.
        /// </summary>
        private int InsertPictures(
            BomDrawingEditScope edit,
            ModelDoc2 document,
            BomTableSnapshot snapshot,
            List<BomPictureState> desired,
            BomPicturePlan plan,
            Dictionary<int, string> imagePaths)
        {
            int inserted = 0;
            document.ClearSelection2(true);
            // Created indexes are ordered by sheet name, so sheets are activated in groups and not
            // switched back and forth.
            foreach (int index in plan.Created.OrderBy(item => desired[item].SheetName))
            {
                string image;
                if (!imagePaths.TryGetValue(index, out image))
                {
                    // No path means rendering failed, and that slot is already counted in Failed.
                    continue;
                }

                BomPreviewSlot slot = snapshot.Slots[index];
                edit.ActivateSheet(slot.SheetName);
                // The name carries the slot id and image code, so GetState can parse it on the
                // next run and the picture can be kept when its code matches.
                string name = BomPictureName.Create(slot.SlotId, desired[index].ImageCode);
                if (BomPicturePlacer.Insert(this._application, document, image, name))
                {
                    inserted++;
                }
                else
                {
                    AddInDiagnosticsLog.WriteWarning(
                        "BOMSYNC-002",
                        "The picture of " + slot.ModelPath + " was not inserted.");
                }
            }

            return inserted;
        }

        /// <summary>
        /// Returns the number of pictures moved. A slot is moved only when its picture exists, sits
        /// on the slot's own sheet and is not already in place. With a non-null onlySheetName, only
        /// slots on that sheet are considered. Example: three slots, one without a picture and one
        /// already in place, give one move.
        /// </summary>
        private static int FitPictures(ModelDoc2 document, BomTableSnapshot snapshot, string onlySheetName)
        {
            Dictionary<string, SheetPicture> pictures = GetPicturesByName((DrawingDoc)document, snapshot.TableId);
            var moves = snapshot.Slots
                .Where(slot => onlySheetName == null || slot.SheetName == onlySheetName)
                .Select(slot => new { Cell = slot.Cell, Sheet = slot.SheetName, Picture = FindPictureBySlot(pictures, slot.SlotId) })
                .Where(move => move.Picture != null && move.Picture.SheetName == move.Sheet)
                .Where(move => !BomPicturePlacer.IsInPlace(move.Picture.Picture, move.Cell))
                .OrderBy(move => move.Sheet)
                .ToList();
            // With nothing to move, no edit scope is opened and the drawing is left untouched.
            if (moves.Count == 0)
            {
                return 0;
            }

            using (BomDrawingEditScope edit = new BomDrawingEditScope(document, false))
            {
                foreach (var move in moves)
                {
                    edit.ActivateSheet(move.Sheet);
                    BomPicturePlacer.SetBounds(move.Picture.Picture, move.Cell);
                }
            }

            return moves.Count;
        }

        /// <summary>
        /// A null table removes preview pictures of every table through the general prefix;
        /// otherwise only pictures with that table's prefix are removed, taken from its BOM feature
        /// name. Helper lines are always removed. Only the picture count is returned.
        /// </summary>
        public int DeleteImages(ModelDoc2 document, BomTableAnnotation table)
        {
            this.IsBusy = true;
            try
            {
                string prefix = table == null
                    ? BomPictureName.Prefix
                    : BomPictureName.GetTablePrefix(BomPictureName.GetTableId(table.BomFeature.Name));
                List<SheetPicture> pictures = BomPicturePlacer.GetPictures((DrawingDoc)document, prefix);
                int deleted;
                int helperLines;

                using (BomDrawingEditScope edit = new BomDrawingEditScope(document, true))
                {
                    deleted = BomPicturePlacer.Delete(document, pictures);
                    helperLines = BomPictureHelperLines.Delete(document);
                }

                if (helperLines > 0)
                {
                    AddInDiagnosticsLog.WriteInfo("Picture helper lines deleted: " + helperLines.ToString());
                }

                // The save flag is set only when pictures or helper lines were actually removed.
                if (deleted + helperLines > 0)
                {
                    document.SetSaveFlag();
                }

                return deleted;
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Joins "columnIndex:tableFingerprint" for each table that has a preview column, separated
        /// by '#'. For example, tables with preview columns 5 and 3 give "5:…#3:…". The result is
        /// empty when no table has a preview column, and the watcher compares whole strings to
        /// detect a change.
        /// </summary>
        public string GetFingerprint(ModelDoc2 document)
        {
            DrawingDoc drawing = (DrawingDoc)document;
            List<string> values = new List<string>();
            foreach (BomTableAnnotation table in BomTableReader.GetTables(drawing))
            {
                int columnIndex = BomPreviewColumn.Find(table);
                if (columnIndex >= 0)
                {
                    values.Add(columnIndex.ToString() + ":" + BomTableReader.GetFingerprint(drawing, table));
                }
            }

            return string.Join("#", values);
        }

        /// <summary>
        /// Moves pictures only on the current sheet. If the current sheet cannot be read,
        /// currentSheetName is null and FitPictures then checks every sheet.
        /// </summary>
        public int RefreshPositions(ModelDoc2 document)
        {
            this.IsBusy = true;
            try
            {
                DrawingDoc drawing = (DrawingDoc)document;
                string currentSheetName = (drawing.GetCurrentSheet() as Sheet)?.GetName();
                int moved = 0;
                foreach (BomTableAnnotation table in BomTableReader.GetTables(drawing))
                {
                    int columnIndex = BomPreviewColumn.Find(table);
                    if (columnIndex >= 0)
                    {
                        BomTableSnapshot snapshot = BomTableReader.Read(drawing, table, columnIndex);
                        moved += FitPictures(document, snapshot, currentSheetName);
                    }
                }

                if (moved > 0)
                {
                    document.SetSaveFlag();
                }

                return moved;
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// A name that cannot be parsed becomes a state with the whole name as slot id and an empty
        /// image code, so FindPicture can still find that picture by its raw name.
        /// </summary>
        private static BomPictureState GetState(SheetPicture picture)
        {
            string slotId;
            string imageCode;
            if (!BomPictureName.TryParse(picture.Name, out slotId, out imageCode))
            {
                return new BomPictureState(picture.Name, string.Empty, picture.SheetName);
            }

            return new BomPictureState(slotId, imageCode, picture.SheetName);
        }

        private static Dictionary<string, SheetPicture> GetPicturesByName(DrawingDoc drawing, string tableId)
        {
            Dictionary<string, SheetPicture> result = new Dictionary<string, SheetPicture>(StringComparer.Ordinal);
            foreach (SheetPicture picture in BomPicturePlacer.GetPictures(drawing, BomPictureName.GetTablePrefix(tableId)))
            {
                // The first picture with a given name wins and later duplicates are ignored, so
                // Add never throws on a repeated name.
                if (!result.ContainsKey(picture.Name))
                {
                    result.Add(picture.Name, picture);
                }
            }

            return result;
        }

        /// <summary>
        /// An empty image code means the state came from an unparsed name, so the slot id already
        /// holds the full picture name.
        /// </summary>
        private static SheetPicture FindPicture(Dictionary<string, SheetPicture> pictures, BomPictureState state)
        {
            SheetPicture picture;
            string name = string.IsNullOrEmpty(state.ImageCode)
                ? state.SlotId
                : BomPictureName.Create(state.SlotId, state.ImageCode);
            return pictures.TryGetValue(name, out picture) ? picture : null;
        }

        /// <summary>
        /// Matches names that start with Prefix plus slotId plus "_" and have no further
        /// underscore. For slot "12", "…12_abc" matches and "…12_abc_x" does not. "…123_abc" does
        /// not match either, because the underscore must follow right after the id.
        /// </summary>
        private static SheetPicture FindPictureBySlot(Dictionary<string, SheetPicture> pictures, string slotId)
        {
            string prefix = BomPictureName.Prefix + slotId + "_";
            return pictures.Values.FirstOrDefault(picture =>
                picture.Name.StartsWith(prefix, StringComparison.Ordinal) &&
                picture.Name.IndexOf('_', prefix.Length) < 0);
        }
    }
}
