/*
 * Handles BOM pictures inside the sketches of a drawing's sheet views. GetPictures finds pictures
 * whose feature name starts with a prefix. Insert adds a picture from a file through the
 * document's SketchManager, names it and closes its property page. SetBounds and IsInPlace compare
 * a picture's current origin and size with the rectangle PictureFitter computes for a table cell.
 * Delete removes a list of pictures in one selection delete. Positions and sizes are in the
 * drawing's sheet coordinates as SketchPicture reports them.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// シート上に配置された BOM 画像と、その表示名とシート名。
    /// </summary>
    internal sealed class SheetPicture
    {
        public SketchPicture Picture { get; set; }
        public string Name { get; set; }
        public string SheetName { get; set; }
    }

    /// <summary>
    /// BOM 画像の検索、挿入、配置、削除を行います。
    /// </summary>
    internal static class BomPicturePlacer
    {
        /// <summary>
        /// Passed to SheetRectangle.IsCloseTo when comparing a picture's current bounds with its
        /// target.
        /// </summary>
        private const double PositionTolerance = 0.000001d;

        /// <summary>名前が接頭辞で始まる配置済み画像をシート上のビューから探します。</summary>
        public static List<SheetPicture> GetPictures(DrawingDoc drawing, string namePrefix)
        {
            List<SheetPicture> found = new List<SheetPicture>();
            foreach (View view in BomTableReader.GetSheetViews(drawing))
            {
                // Views without a sketch or without a picture array are skipped.
                if ((((view.GetSketch() as Sketch)?.GetSketchPictures()) is object[] raw))
                {
                    foreach (SketchPicture picture in raw.OfType<SketchPicture>())
                    {
                        // Pictures whose feature cannot be read have a null name and are ignored.
                        string name = picture.GetFeature()?.Name;
                        if (name != null && name.StartsWith(namePrefix, StringComparison.Ordinal))
                        {
                            found.Add(new SheetPicture
                            {
                                Picture = picture,
                                Name = name,
                                SheetName = view.GetName2(),
                            });
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>画像を挿入して名前を付け、画像のプロパティページを閉じます。</summary>
        public static bool Insert(
            SldWorks application,
            ModelDoc2 document,
            string imagePath,
            string name)
        {
            SketchPicture picture = document.SketchManager.InsertSketchPicture(imagePath);
            if (picture == null)
            {
                return false;
            }
            Feature feature = picture.GetFeature();
            feature.Name = name;
            // The rename is read back because it may not be accepted. A mismatch is only logged,
            // and the insert still counts as successful.
            if (feature.Name != name)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMPIC-001",
                    "The picture keeps the name " + feature.Name + " instead of " + name + ".");
            }
            ClosePicturePage(application, document);
            return true;
        }

        /// <summary>SOLIDWORKS のプロパティページを完了し、完了操作が使えない場合だけ再構築します。</summary>
        private static void ClosePicturePage(SldWorks application, ModelDoc2 document)
        {
            // Only the command name is used; an empty name means no command is running, so there
            // is no page to close.
            application.GetRunningCommandInfo(
                out int _,
                out string commandName,
                out bool _);
            if (string.IsNullOrEmpty(commandName))
            {
                return;
            }
            // Presses OK on the running property page.
            if (application.RunCommand((int)swCommands_e.swCommands_PmOK, string.Empty))
            {
                return;
            }
            AddInDiagnosticsLog.WriteWarning(
                "BOMPIC-004",
                "The picture page was not closed with OK; the drawing is rebuilt instead.");
            // Fallback when OK could not be run.
            document.EditRebuild3();
        }

        /// <summary>画像の枠と位置を理想値と比べ、差がある場合だけ更新します。</summary>
        public static bool SetBounds(
            SketchPicture picture,
            SheetRectangle cell)
        {
            // Pictures whose pixel size is unknown are left untouched and reported as not changed.
            if (!TryGetTarget(picture, cell, out SheetRectangle bounds))
            {
                return false;
            }
            // Skips the writes when the picture is already within tolerance; false tells the
            // caller nothing moved.
            if (GetBounds(picture).IsCloseTo(bounds, PositionTolerance))
            {
                return false;
            }
            picture.SetSize(bounds.Width, bounds.Height, false);
            picture.SetOrigin(bounds.X, bounds.Y);
            return true;
        }

        /// <summary>画像が枠内の理想位置にあるかを調べます。大きさが分からない画像は配置済みとみなします。</summary>
        public static bool IsInPlace(SketchPicture picture, SheetRectangle cell)
        {
            if (TryGetTarget(picture, cell, out SheetRectangle bounds))
            {
                // Uses the same target and tolerance as SetBounds, so a picture SetBounds would
                // leave alone counts as in place.
                return GetBounds(picture).IsCloseTo(bounds, PositionTolerance);
            }
            // An unknown pixel size counts as in place, so such pictures are not treated as
            // misplaced.
            return true;
        }

        /// <summary>枠全体に収まり、画像の縦横比を保つ場所だけを計算します。</summary>
        private static bool TryGetTarget(
            SketchPicture picture,
            SheetRectangle cell,
            out SheetRectangle target)
        {
            int pixelWidth = 0;
            int pixelHeight = 0;
            // Both values stay 0 if the call fills nothing, which the next check rejects.
            picture.GetPixelmapSize(ref pixelWidth, ref pixelHeight);
            target = default;
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                return false;
            }
            // PictureFitter receives the cell and the pixel dimensions and returns the placement
            // rectangle.
            target = PictureFitter.Fit(cell, pixelWidth, pixelHeight);
            return true;
        }

        /// <summary>画像の現在位置と大きさを図面のメートル座標で返します。</summary>
        private static SheetRectangle GetBounds(SketchPicture picture)
        {
            double left = 0.0d;
            double bottom = 0.0d;
            double width = 0.0d;
            double height = 0.0d;
            picture.GetOrigin(ref left, ref bottom);
            picture.GetSize(ref width, ref height);
            // The origin pair is stored as left and bottom, followed by width and height.
            return new SheetRectangle(left, bottom, width, height);
        }

        /// <summary>選択した BOM 画像だけを一つの操作で削除します。</summary>
        public static int Delete(ModelDoc2 document, IList<SheetPicture> pictures)
        {
            if (pictures.Count == 0)
            {
                return 0;
            }
            // Clearing first keeps the user's earlier selection out of the delete.
            document.ClearSelection2(true);
            int selected = 0;
            foreach (SheetPicture picture in pictures)
            {
                // Select2 with append true adds each feature to the selection built so far.
                bool isSelected = picture.Picture.GetFeature().Select2(true, 0);
                if (isSelected)
                {
                    selected++;
                }
            }
            if (selected == 0)
            {
                AddInDiagnosticsLog.WriteWarning("BOMPIC-002", "No BOM picture could be selected for deletion.");
                return 0;
            }
            // On a failed delete the method logs and returns 0, whatever was selected.
            if (!document.Extension.DeleteSelection2(0))
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMPIC-003",
                    "Selected BOM pictures were not deleted. Selected: " + selected);
                return 0;
            }
            return selected;
        }
    }
}
