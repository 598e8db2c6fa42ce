/*
 * Draws the add-in's toolbar icons as PNG strips in an Images folder beside the assembly, and
 * deletes every other file found there. EnsureIcons asks CreateIconSet for a one-cell main set and
 * a command set with one cell per command, each at every size in IconSizes. CreateIconStrip reuses
 * a file whose build-stamped name already exists. Otherwise it paints each cell left to right
 * through DrawIcon, which picks a drawing routine by the cell's index. Only after both sets exist
 * does ClearOutdatedIcons compare the folder against the returned paths, so strips from an older
 * assembly build are removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Provides flat icon strips for the Ralroto toolbar and command buttons.
    /// </summary>
    internal static class AddInIconService
    {
        private const string CommandIconPrefix = "ralroto-commands";
        private const string MainIconPrefix = "ralroto-group";
        private const string ApplicationIconResourcePrefix = "Ralroto.SolidWorksAddIn.AppIcon.app-";
        /// <summary>
        /// Each index is a cell position in a strip, and DrawIcon chooses the drawing by it. The
        /// main set has one cell, so it only ever shows index 0, the application icon.
        /// </summary>
        private const int OpenApplicationIconIndex = 0;
        private const int ScreenshotShareIconIndex = 1;
        private const int CenterRectangleIconIndex = 2;
        private const int CornerRectangleIconIndex = 3;
        private const int CutMapIconIndex = 4;
        private const int OriginMateIconIndex = 5;
        private const int ComponentMateIconIndex = 6;
        private const int ThreadIconIndex = 7;
        private const int OrganizeTreeIconIndex = 8;
        private const int OrganizeProjectIconIndex = 9;
        private const int PackageIconIndex = 10;
        private const int SurfaceFinishIconIndex = 11;
        private const int GeometricToleranceIconIndex = 12;
        private const int StandardProductsIconIndex = 13;
        private const int PartViewsIconIndex = 14;
        private const int BomImagesIconIndex = 15;
        private const int DeleteBomImagesIconIndex = 16;
        private const int LineChainIconIndex = 17;
        /// <summary>
        /// Counts of repeated parts inside single drawings, such as rows, bars, teeth, folders and
        /// nut sides. The layout maths divides spacing by these counts.
        /// </summary>
        private const int BomIconRowCount = 3;
        private const int BarCount = 3;
        private const int SurfaceHatchCount = 3;
        private const int ThreadToothCount = 4;
        private const int ProjectFolderCount = 3;
        private const int TreeRowCount = 4;
        private const int NutSideCount = 6;
        private const int BoltThreadCount = 3;
        /// <summary>
        /// Pixel heights of the strips, one file per size. CreateIconSet returns paths in this same
        /// order, so index 0 of each returned array is always the 20-pixel strip.
        /// </summary>
        private static readonly int[] IconSizes = { 20, 32, 40, 64, 96, 128 };

        /// <summary>
        /// Returns paths for both sets. A commandCount of zero or less gives a zero or negative
        /// bitmap width, which makes the Bitmap constructor throw before any cleanup runs.
        /// </summary>
        public static AddInIconPaths EnsureIcons(int commandCount)
        {
            string folder = Path.Combine(GetAssemblyFolder(), "Images");
            // CreateDirectory does nothing when the folder already exists, so this is safe to
            // repeat on every call.
            Directory.CreateDirectory(folder);

            AddInIconPaths paths = new AddInIconPaths
            {
                MainIcons = CreateIconSet(folder, MainIconPrefix, 1),
                CommandIcons = CreateIconSet(folder, CommandIconPrefix, commandCount)
            };

            // Cleanup must come after both sets are created. Any file in the folder that is not in
            // either list is treated as outdated, including strips whose stamp or cell count
            // differs.
            ClearOutdatedIcons(folder, paths);
            return paths;
        }

        /// <summary>
        /// The name carries the cell count, the size and the build stamp, for example
        /// "ralroto-commands-18x32-&lt;stamp&gt;.png". A change to any of them gives a new file
        /// instead of reusing a stale one.
        /// </summary>
        private static string GetIconPath(string folder, string namePrefix, int size, int iconCount)
        {
            // The folder is absolute, so this gives a full path. ClearOutdatedIcons compares these
            // full paths with the full paths returned by Directory.GetFiles.
            return Path.Combine(
                folder,
                namePrefix + "-" + iconCount + "x" + size + "-" + GetBuildStamp() + ".png");
        }

        private static string GetBuildStamp()
        {
            // The stamp is the assembly file's last write time in UTC, to the second, written as
            // 14 digits. Rebuilding or copying the assembly changes it, so every strip is redrawn
            // under a new name. The filesystem is read again on each call.
            return File.GetLastWriteTimeUtc(typeof(AddInIconService).Assembly.Location)
                .ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private static void ClearOutdatedIcons(string folder, AddInIconPaths paths)
        {
            // Case-insensitive comparison matches how Windows treats paths, so a file whose name
            // differs only in letter case is not deleted.
            HashSet<string> current = new HashSet<string>(paths.MainIcons, StringComparer.OrdinalIgnoreCase);
            foreach (string iconPath in paths.CommandIcons)
            {
                current.Add(iconPath);
            }

            // GetFiles lists only top-level files, not subfolders. Because the folder is absolute,
            // each entry is a full path comparable with the set.
            string[] existingIcons = Directory.GetFiles(folder);
            foreach (string existingIcon in existingIcons)
            {
                // Deletion is based only on membership in the set, not on the file name prefix.
                // Any unrelated file placed in Images is removed as well.
                if (!current.Contains(existingIcon))
                {
                    DeleteIcon(existingIcon);
                }
            }
        }

        /// <summary>
        /// Only I/O and access errors are swallowed. A file that cannot be removed stays and is
        /// tried again on the next EnsureIcons call. Any other exception propagates to the caller.
        /// </summary>
        private static void DeleteIcon(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
                // Leave unused icon files alone if they cannot be deleted.
            }
        }

        /// <summary>
        /// Produces one strip per entry in IconSizes, with the same iconCount in every strip.
        /// </summary>
        private static string[] CreateIconSet(string folder, string namePrefix, int iconCount)
        {
            string[] paths = new string[IconSizes.Length];
            for (int index = 0; index < IconSizes.Length; index++)
            {
                paths[index] = CreateIconStrip(folder, namePrefix, IconSizes[index], iconCount);
            }

            return paths;
        }

        private static string GetAssemblyFolder()
        {
            return Path.GetDirectoryName(typeof(AddInIconService).Assembly.Location);
        }

        /// <summary>
        /// The strip is iconCount square cells placed side by side. For example, 18 cells at size
        /// 32 give a 576×32 bitmap.
        /// </summary>
        private static string CreateIconStrip(string folder, string namePrefix, int size, int iconCount)
        {
            string path = GetIconPath(folder, namePrefix, size, iconCount);
            // An existing file is reused without checking its contents. A strip is therefore drawn
            // only once per build stamp, size and cell count.
            if (File.Exists(path))
            {
                return path;
            }

            using (Bitmap bitmap = new Bitmap(size * iconCount, size))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    for (int index = 0; index < iconCount; index++)
                    {
                        // Cell n starts at x = n × size. Every drawing routine works inside the
                        // square from offsetX to offsetX + size and from 0 to size.
                        DrawIcon(graphics, index * size, size, index);
                    }
                }

                // PNG keeps the alpha channel, so pixels no routine touched stay transparent.
                bitmap.Save(path, ImageFormat.Png);
            }

            return path;
        }

        /// <summary>
        /// There is no default case. An index past the last constant leaves its cell blank rather
        /// than failing.
        /// </summary>
        private static void DrawIcon(Graphics graphics, int offsetX, int size, int iconIndex)
        {
            switch (iconIndex)
            {
                case OpenApplicationIconIndex:
                    DrawApplicationIcon(graphics, offsetX, size);
                    break;
                case ScreenshotShareIconIndex:
                    DrawScreenshotShareIcon(graphics, offsetX, size);
                    break;
                case CenterRectangleIconIndex:
                    DrawRectangleIcon(graphics, offsetX, size, true);
                    break;
                case CornerRectangleIconIndex:
                    DrawRectangleIcon(graphics, offsetX, size, false);
                    break;
                case CutMapIconIndex:
                    DrawCutMapIcon(graphics, offsetX, size);
                    break;
                case OriginMateIconIndex:
                    DrawOriginMateIcon(graphics, offsetX, size);
                    break;
                case ComponentMateIconIndex:
                    DrawComponentMateIcon(graphics, offsetX, size);
                    break;
                case ThreadIconIndex:
                    DrawThreadIcon(graphics, offsetX, size);
                    break;
                case OrganizeTreeIconIndex:
                    DrawOrganizeTreeIcon(graphics, offsetX, size);
                    break;
                case OrganizeProjectIconIndex:
                    DrawOrganizeProjectIcon(graphics, offsetX, size);
                    break;
                case PackageIconIndex:
                    DrawPackageIcon(graphics, offsetX, size);
                    break;
                case SurfaceFinishIconIndex:
                    DrawSurfaceFinishIcon(graphics, offsetX, size);
                    break;
                case GeometricToleranceIconIndex:
                    DrawGeometricToleranceIcon(graphics, offsetX, size);
                    break;
                case StandardProductsIconIndex:
                    DrawStandardProductsIcon(graphics, offsetX, size);
                    break;
                case PartViewsIconIndex:
                    DrawPartViewsIcon(graphics, offsetX, size);
                    break;
                case BomImagesIconIndex:
                    DrawBomImagesIcon(graphics, offsetX, size, false);
                    break;
                case DeleteBomImagesIconIndex:
                    DrawBomImagesIcon(graphics, offsetX, size, true);
                    break;
                case LineChainIconIndex:
                    DrawLineChainIcon(graphics, offsetX, size);
                    break;
            }
        }

        private static void DrawApplicationIcon(Graphics graphics, int offsetX, int size)
        {
            // The resource name follows the cell size. For size 40 it is the prefix followed by
            // "40x40.png", so one embedded image is needed for each entry in IconSizes.
            string resourceName = ApplicationIconResourcePrefix + size + "x" + size + ".png";
            using (Stream stream = typeof(AddInIconService).Assembly.GetManifestResourceStream(resourceName))
            {
                // A missing resource only logs a warning. The cell stays transparent and the strip
                // is still saved, and because of the existing-file check it is not redrawn until
                // the build stamp changes.
                if (stream == null)
                {
                    AddInDiagnosticsLog.WriteWarning("ADDINICON-001", "The application icon " + resourceName + " is not embedded in the add-in.");
                    return;
                }

                using (Image appIcon = Image.FromStream(stream))
                {
                    // The image is placed at the cell's top-left corner without being scaled to
                    // the cell, so it fits only when the resource matches the cell size.
                    graphics.DrawImageUnscaled(appIcon, offsetX, 0);
                }
            }
        }

        /// <summary>
        /// Draws a window outline with a title bar line, plus an arrow built from two triangles
        /// that share the edge from topArrow to notch. The two blues give the arrow a folded look.
        /// </summary>
        private static void DrawScreenshotShareIcon(Graphics graphics, int offsetX, int size)
        {
            PointF topArrow = new PointF(offsetX + size * 0.94f, size * 0.42f);
            PointF lowerTip = new PointF(offsetX + size * 0.46f, size * 0.66f);
            PointF lowerCorner = new PointF(offsetX + size * 0.74f, size * 0.94f);
            PointF notch = new PointF(offsetX + size * 0.66f, size * 0.72f);

            using (Pen pen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 16f)))
            using (Brush topBrush = new SolidBrush(Color.FromArgb(255, 0, 114, 198)))
            using (Brush lowerBrush = new SolidBrush(Color.FromArgb(255, 0, 84, 150)))
            {
                // The frame spans 0.08 to 0.74 of the width and 0.12 to 0.64 of the height. The
                // arrow tip at 0.94 sticks out to its right.
                graphics.DrawRectangle(pen, offsetX + size * 0.08f, size * 0.12f, size * 0.66f, size * 0.52f);
                graphics.DrawLine(pen, offsetX + size * 0.08f, size * 0.26f, offsetX + size * 0.74f, size * 0.26f);
                graphics.FillPolygon(topBrush, new[] { topArrow, lowerTip, notch });
                graphics.FillPolygon(lowerBrush, new[] { topArrow, notch, lowerCorner });
            }
        }

        /// <summary>
        /// Draws a 2×2 grid of small part rectangles inside a grey border, each with an underline.
        /// At size 32 the columns start 7.36 and 17.92 pixels into the cell, and each part is 6.72
        /// pixels wide.
        /// </summary>
        private static void DrawPartViewsIcon(Graphics graphics, int offsetX, int size)
        {
            using (Pen outlinePen = new Pen(Color.FromArgb(120, 120, 120), Math.Max(1f, size / 22f)))
            using (Pen partPen = new Pen(Color.FromArgb(0, 114, 198), Math.Max(1f, size / 20f)))
            {
                graphics.DrawRectangle(outlinePen, offsetX + size * 0.12f, size * 0.12f, size * 0.76f, size * 0.76f);
                for (int row = 0; row < 2; row++)
                {
                    for (int column = 0; column < 2; column++)
                    {
                        float x = offsetX + size * (0.23f + column * 0.33f);
                        float y = size * (0.23f + row * 0.33f);
                        float partSize = size * 0.21f;
                        graphics.DrawRectangle(partPen, x, y, partSize, size * 0.17f);
                        // The underline sits 0.23 of the size below the part's top, which is just
                        // beneath its 0.17-high rectangle.
                        graphics.DrawLine(outlinePen, x, y + size * 0.23f, x + partSize, y + size * 0.23f);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a closed five-point chain with white knots at its vertices, plus a grey preview
        /// segment from the fourth point into the middle.
        /// </summary>
        private static void DrawLineChainIcon(Graphics graphics, int offsetX, int size)
        {
            PointF[] points =
            {
                new PointF(offsetX + size * 0.14f, size * 0.84f),
                new PointF(offsetX + size * 0.14f, size * 0.38f),
                new PointF(offsetX + size * 0.46f, size * 0.16f),
                new PointF(offsetX + size * 0.86f, size * 0.32f),
                new PointF(offsetX + size * 0.7f, size * 0.84f)
            };
            // The 1.5 floor matters only at the smallest size. At size 20, 0.07 × 20 is 1.4, so
            // the knot radius becomes 1.5.
            float knotSize = Math.Max(1.5f, size * 0.07f);

            using (Pen previewPen = new Pen(Color.FromArgb(255, 150, 150, 150), Math.Max(1f, size / 20f)))
            using (Pen chainPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1.5f, size / 11f)))
            using (Brush knotBrush = new SolidBrush(Color.White))
            {
                // The preview line is drawn first so that the chain and knots paint over its ends.
                graphics.DrawLine(
                    previewPen,
                    points[3],
                    new PointF(offsetX + size * 0.48f, size * 0.56f));
                graphics.DrawPolygon(chainPen, points);
                foreach (PointF point in points)
                {
                    RectangleF knot = new RectangleF(
                        point.X - knotSize,
                        point.Y - knotSize,
                        knotSize * 2f,
                        knotSize * 2f);
                    // The white fill hides the chain lines under each knot, and the outline is
                    // then redrawn on top.
                    graphics.FillEllipse(knotBrush, knot);
                    graphics.DrawEllipse(chainPen, knot);
                }
            }
        }

        /// <summary>
        /// Draws a square inset 16 % from each edge, with axis lines from the cell centre to the
        /// right and top edges. A red marker sits at the centre, or at the top-left corner when
        /// isCenterRectangle is false.
        /// </summary>
        private static void DrawRectangleIcon(Graphics graphics, int offsetX, int size, bool isCenterRectangle)
        {
            // DrawOriginMarker recomputes this same 0.16 margin. Changing one without the other
            // moves the corner marker off the square's corner.
            float margin = size * 0.16f;
            float side = size - margin * 2f;
            float originX = offsetX + size / 2f;
            float originY = size / 2f;

            using (Pen rectanglePen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 16f)))
            using (Pen axisPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 20f)))
            using (Brush markerBrush = new SolidBrush(Color.FromArgb(255, 214, 60, 40)))
            {
                graphics.DrawRectangle(rectanglePen, offsetX + margin, margin, side, side);
                graphics.DrawLine(axisPen, originX, originY, offsetX + size - margin, originY);
                graphics.DrawLine(axisPen, originX, originY, originX, margin);
                DrawOriginMarker(graphics, markerBrush, offsetX, size, isCenterRectangle);
            }
        }

        private static void DrawCutMapIcon(Graphics graphics, int offsetX, int size)
        {
            float boardSize = size * 0.72f;
            float left = offsetX + size * 0.14f;
            float top = size * 0.14f;
            float barHeight = boardSize * 0.2f;
            // The gaps are whatever board height the bars leave, split into BarCount + 1 equal
            // parts. At size 40 the board is 28.8, each bar 5.76, and each gap (28.8 − 17.28) / 4
            // = 2.88.
            float barGap = (boardSize - barHeight * BarCount) / (BarCount + 1);

            using (Pen boardPen = new Pen(Color.FromArgb(255, 120, 120, 120), Math.Max(1f, size / 22f)))
            using (Pen barPen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 20f)))
            using (Pen cutPen = new Pen(Color.FromArgb(255, 214, 60, 40), Math.Max(1f, size / 20f)))
            {
                graphics.DrawRectangle(boardPen, left, top, boardSize, boardSize);

                for (int index = 0; index < BarCount; index++)
                {
                    // Each bar is inset by one gap on both sides. Bars stack downward with one gap
                    // between them, so the last bar ends exactly one gap above the board's bottom.
                    DrawCutBar(
                        graphics,
                        barPen,
                        cutPen,
                        left + barGap,
                        top + barGap + index * (barHeight + barGap),
                        boardSize - barGap * 2f,
                        barHeight);
                }
            }
        }

        /// <summary>
        /// Draws crossing blue axes, a face square whose bottom-left corner sits on their
        /// intersection, and a red dot on that intersection.
        /// </summary>
        private static void DrawOriginMateIcon(Graphics graphics, int offsetX, int size)
        {
            float margin = size * 0.14f;
            float originX = offsetX + size * 0.42f;
            float originY = size * 0.58f;
            float faceSize = size * 0.36f;

            using (Pen axisPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 20f)))
            using (Pen facePen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 16f)))
            using (Brush markerBrush = new SolidBrush(Color.FromArgb(255, 214, 60, 40)))
            {
                graphics.DrawLine(axisPen, offsetX + margin, originY, offsetX + size - margin, originY);
                graphics.DrawLine(axisPen, originX, margin, originX, size - margin);
                // The square's top is originY − faceSize, so the face rises up and to the right
                // from the origin.
                graphics.DrawRectangle(facePen, originX, originY - faceSize, faceSize, faceSize);

                float markerRadius = Math.Max(1.5f, size / 9f);
                graphics.FillEllipse(
                    markerBrush,
                    originX - markerRadius,
                    originY - markerRadius,
                    markerRadius * 2f,
                    markerRadius * 2f);
            }
        }

        /// <summary>
        /// Draws two overlapping panels on either side of a red vertical centre line. The dark
        /// panel ends at the line, and the blue panel starts there and sits 0.18 of the size lower.
        /// </summary>
        private static void DrawComponentMateIcon(Graphics graphics, int offsetX, int size)
        {
            float margin = size * 0.12f;
            float centerX = offsetX + size * 0.5f;
            float panelWidth = size * 0.34f;
            float panelHeight = size * 0.42f;
            float top = size * 0.18f;

            using (Pen movingPen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 16f)))
            using (Pen fixedPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 16f)))
            using (Pen referencePen = new Pen(Color.FromArgb(255, 214, 60, 40), Math.Max(1f, size / 20f)))
            {
                graphics.DrawRectangle(movingPen, centerX - panelWidth, top, panelWidth, panelHeight);
                graphics.DrawRectangle(fixedPen, centerX, top + size * 0.18f, panelWidth, panelHeight);
                graphics.DrawLine(referencePen, centerX, margin, centerX, size - margin);
            }
        }

        /// <summary>
        /// Draws a thread profile with vertical end lines and zigzag top and bottom edges, crossed
        /// by a dashed axis.
        /// </summary>
        private static void DrawThreadIcon(Graphics graphics, int offsetX, int size)
        {
            float margin = size * 0.13f;
            float left = offsetX + margin;
            float right = offsetX + size - margin;
            float centerY = size / 2f;
            // The teeth run between the outer offset (0.26) and the inner offset (0.14) from the
            // centre line, so their points face inward.
            float outerOffset = size * 0.26f;
            float innerOffset = size * 0.14f;

            using (Pen outlinePen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 18f)))
            using (Pen dashedPen = new Pen(Color.FromArgb(255, 214, 60, 40), Math.Max(1f, size / 24f)))
            {
                dashedPen.DashStyle = DashStyle.Dash;
                graphics.DrawLine(outlinePen, left, centerY - outerOffset, left, centerY + outerOffset);
                graphics.DrawLine(outlinePen, right, centerY - outerOffset, right, centerY + outerOffset);
                DrawThreadEdge(graphics, outlinePen, left, right, centerY - outerOffset, centerY - innerOffset);
                DrawThreadEdge(graphics, outlinePen, left, right, centerY + outerOffset, centerY + innerOffset);
                // The dashed axis reaches half a margin past each end line.
                graphics.DrawLine(dashedPen, offsetX + margin / 2f, centerY, offsetX + size - margin / 2f, centerY);
            }
        }

        /// <summary>
        /// Draws a parent box at the top left with three children hanging off a red connector. The
        /// last child is drawn as a folder instead of a box.
        /// </summary>
        private static void DrawOrganizeTreeIcon(Graphics graphics, int offsetX, int size)
        {
            float margin = size * 0.09f;
            float parentHeight = size * 0.16f;
            float connectorX = offsetX + margin + size * 0.08f;
            float childLeft = connectorX + size * 0.15f;
            float childWidth = offsetX + size - margin - childLeft;
            // The gap spreads three rows below the parent so the last child ends at the bottom
            // margin. At size 32 this is (32 − 5.76 − 5.12) / 3 = 7.04, and the last child spans
            // 24.0 to 29.12.
            float rowGap = (size - margin * 2f - parentHeight) / (TreeRowCount - 1);

            using (Pen parentPen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 20f)))
            using (Pen childPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 22f)))
            using (Pen connectorPen = new Pen(Color.FromArgb(255, 214, 60, 40), Math.Max(1f, size / 26f)))
            {
                graphics.DrawRectangle(parentPen, offsetX + margin, margin, size * 0.3f, parentHeight);

                for (int row = 1; row < TreeRowCount; row++)
                {
                    float childTop = margin + row * rowGap;
                    float childCenter = childTop + parentHeight / 2f;
                    // Each row redraws the vertical connector from under the parent down to its
                    // own centre. The segments overlap, and the longest one comes from the last
                    // row.
                    graphics.DrawLine(connectorPen, connectorX, margin + parentHeight, connectorX, childCenter);
                    graphics.DrawLine(connectorPen, connectorX, childCenter, childLeft, childCenter);
                    if (row == TreeRowCount - 1)
                    {
                        DrawFolder(graphics, childPen, childLeft, childTop, childWidth, parentHeight);
                    }
                    else
                    {
                        graphics.DrawRectangle(childPen, childLeft, childTop, childWidth, parentHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a root folder and two child folders joined by red connectors, using the same
        /// spacing rule as the tree icon but with taller rows.
        /// </summary>
        private static void DrawOrganizeProjectIcon(Graphics graphics, int offsetX, int size)
        {
            float margin = size * 0.09f;
            float folderHeight = size * 0.24f;
            float connectorX = offsetX + margin + size * 0.11f;
            float childLeft = connectorX + size * 0.15f;
            float childWidth = offsetX + size - margin - childLeft;
            // Dividing by ProjectFolderCount − 1 puts the last child folder's bottom on the bottom
            // margin.
            float rowGap = (size - margin * 2f - folderHeight) / (ProjectFolderCount - 1);

            using (Pen folderPen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 20f)))
            using (Pen partPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 22f)))
            using (Pen connectorPen = new Pen(Color.FromArgb(255, 214, 60, 40), Math.Max(1f, size / 26f)))
            {
                DrawFolder(graphics, folderPen, offsetX + margin, margin, size * 0.44f, folderHeight);

                for (int row = 1; row < ProjectFolderCount; row++)
                {
                    float partCenter = margin + row * rowGap + folderHeight / 2f;
                    graphics.DrawLine(connectorPen, connectorX, margin + folderHeight, connectorX, partCenter);
                    graphics.DrawLine(connectorPen, connectorX, partCenter, childLeft, partCenter);
                    // partCenter − folderHeight / 2 is just margin + row × rowGap, the row's top.
                    DrawFolder(graphics, partPen, childLeft, partCenter - folderHeight / 2f, childWidth, folderHeight);
                }
            }
        }

        /// <summary>
        /// Draws a box with a lid line at 28 % of its height, a vertical blue seam, and a red label
        /// square centred on the seam.
        /// </summary>
        private static void DrawPackageIcon(Graphics graphics, int offsetX, int size)
        {
            float margin = size * 0.14f;
            float left = offsetX + margin;
            float top = margin;
            float boxSize = size - margin * 2f;
            float middleX = offsetX + size / 2f;

            using (Pen boxPen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 16f)))
            using (Pen seamPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 18f)))
            using (Brush labelBrush = new SolidBrush(Color.FromArgb(255, 214, 60, 40)))
            {
                graphics.DrawRectangle(boxPen, left, top, boxSize, boxSize);
                graphics.DrawLine(boxPen, left, top + boxSize * 0.28f, left + boxSize, top + boxSize * 0.28f);
                graphics.DrawLine(seamPen, middleX, top, middleX, top + boxSize);
                // The floor of 2 pixels keeps the label visible at small sizes. The 0.16 factor
                // already gives 3.2 at size 20, so the floor applies only below that.
                float labelSize = Math.Max(2f, size * 0.16f);
                graphics.FillRectangle(
                    labelBrush,
                    middleX - labelSize / 2f,
                    top + boxSize * 0.44f,
                    labelSize,
                    labelSize);
            }
        }

        /// <summary>
        /// Draws a checkmark-shaped symbol whose vertex rests on a horizontal surface line, with
        /// hatching below the line.
        /// </summary>
        private static void DrawSurfaceFinishIcon(Graphics graphics, int offsetX, int size)
        {
            float surfaceY = size * 0.8f;
            float symbolX = offsetX + size * 0.4f;

            using (Pen symbolPen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 14f)))
            using (Pen checkPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 20f)))
            {
                graphics.DrawLine(symbolPen, offsetX + size * 0.2f, size * 0.46f, symbolX, surfaceY);
                graphics.DrawLine(symbolPen, symbolX, surfaceY, offsetX + size * 0.84f, size * 0.08f);
                graphics.DrawLine(checkPen, offsetX + size * 0.08f, surfaceY, offsetX + size * 0.92f, surfaceY);
                DrawSurfaceHatch(graphics, checkPen, offsetX, size, surfaceY);
            }
        }

        /// <summary>
        /// Draws three short strokes that start on the surface line and run down to the left, at
        /// 0.3, 0.54 and 0.78 of the size.
        /// </summary>
        private static void DrawSurfaceHatch(Graphics graphics, Pen pen, int offsetX, int size, float surfaceY)
        {
            float toothGap = size * 0.24f;
            float toothLength = size * 0.12f;
            float firstX = offsetX + size * 0.3f;
            for (int index = 0; index < SurfaceHatchCount; index++)
            {
                float x = firstX + index * toothGap;
                graphics.DrawLine(pen, x, surfaceY, x - toothLength, surfaceY + toothLength);
            }
        }

        /// <summary>
        /// Draws a one-row frame, 0.88 wide and 0.52 tall and centred vertically (0.24 to 0.76),
        /// split at 46 % of its width. The left part holds a perpendicular symbol and the right
        /// part a value line.
        /// </summary>
        private static void DrawGeometricToleranceIcon(Graphics graphics, int offsetX, int size)
        {
            float left = offsetX + size * 0.06f;
            float top = size * 0.24f;
            float frameSize = size * 0.88f;
            float rowHeight = size * 0.52f;
            float divider = left + frameSize * 0.46f;

            using (Pen framePen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 16f)))
            using (Pen symbolPen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 14f)))
            {
                graphics.DrawRectangle(framePen, left, top, frameSize, rowHeight);
                graphics.DrawLine(framePen, divider, top, divider, top + rowHeight);
                DrawPerpendicularSymbol(graphics, symbolPen, left, divider, top, rowHeight);

                // The value line is inset 0.12 of the frame width from the divider and from the
                // right edge.
                float textX = divider + frameSize * 0.12f;
                float valueY = top + rowHeight / 2f;
                graphics.DrawLine(
                    framePen,
                    textX,
                    valueY,
                    left + frameSize - frameSize * 0.12f,
                    valueY);
            }
        }

        /// <summary>
        /// Draws an upside-down T inside the given compartment. The base and the stem top are both
        /// inset by 22 % of the height, and the stem is centred between left and right.
        /// </summary>
        private static void DrawPerpendicularSymbol(
            Graphics graphics,
            Pen pen,
            float left,
            float right,
            float top,
            float height)
        {
            float inset = height * 0.22f;
            float bottom = top + height - inset;
            float stemX = (left + right) / 2f;
            graphics.DrawLine(pen, left + inset, bottom, right - inset, bottom);
            graphics.DrawLine(pen, stemX, top + inset, stemX, bottom);
        }

        /// <summary>
        /// Draws a three-row list with a thumbnail column taking 42 % of its width and a filled
        /// blue thumbnail in each row. When isDelete is true, a cross is added on top of the list.
        /// </summary>
        private static void DrawBomImagesIcon(Graphics graphics, int offsetX, int size, bool isDelete)
        {
            float left = offsetX + size * 0.08f;
            float right = left + size * 0.84f;
            float top = size * 0.12f;
            float rowHeight = size * 0.25f;
            float thumbnailWidth = (right - left) * 0.42f;
            // Three rows of 0.25 run from 0.12 to 0.87 of the size.
            float listBottom = top + rowHeight * BomIconRowCount;

            using (Pen outlinePen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 18f)))
            using (Brush thumbnailBrush = new SolidBrush(Color.FromArgb(255, 0, 114, 198)))
            {
                graphics.DrawRectangle(outlinePen, left, top, right - left, listBottom - top);
                graphics.DrawLine(outlinePen, left + thumbnailWidth, top, left + thumbnailWidth, listBottom);

                for (int row = 0; row < BomIconRowCount; row++)
                {
                    float rowTop = top + row * rowHeight;
                    // Row 0 has no separator because the outer rectangle already draws its top
                    // edge.
                    if (row > 0)
                    {
                        graphics.DrawLine(outlinePen, left, rowTop, right, rowTop);
                    }

                    // The inset is based on the smaller of the two dimensions so the thumbnail
                    // never turns negative. At size 40 the column is 14.11 wide and the row 10
                    // high, giving an inset of 2.2 and a 9.71×5.6 thumbnail.
                    float thumbnailInset = Math.Min(thumbnailWidth, rowHeight) * 0.22f;
                    graphics.FillRectangle(
                        thumbnailBrush,
                        left + thumbnailInset,
                        rowTop + thumbnailInset,
                        thumbnailWidth - thumbnailInset * 2f,
                        rowHeight - thumbnailInset * 2f);
                }
            }

            if (isDelete)
            {
                // The cross is drawn after the list so that its white disc covers the lines
                // beneath it. It creates its own brush and pen.
                DrawDeleteCross(graphics, offsetX, size);
            }
        }

        private static void DrawDeleteCross(Graphics graphics, int offsetX, int size)
        {
            float centerX = offsetX + size * 0.72f;
            float centerY = size * 0.68f;
            float crossSize = size * 0.18f;
            // The white disc is 1.45 times the cross's half-size, which leaves a margin around the
            // strokes.
            float backgroundRadius = crossSize * 1.45f;

            using (Brush backgroundBrush = new SolidBrush(Color.White))
            using (Pen crossPen = new Pen(Color.FromArgb(255, 214, 60, 40), Math.Max(1.5f, size / 9f)))
            {
                graphics.FillEllipse(
                    backgroundBrush,
                    centerX - backgroundRadius,
                    centerY - backgroundRadius,
                    backgroundRadius * 2f,
                    backgroundRadius * 2f);
                graphics.DrawLine(crossPen, centerX - crossSize, centerY - crossSize, centerX + crossSize, centerY + crossSize);
                graphics.DrawLine(crossPen, centerX - crossSize, centerY + crossSize, centerX + crossSize, centerY - crossSize);
            }
        }

        /// <summary>
        /// Draws a hexagon nut at the upper right and a bolt at the lower left. The blue pen is
        /// used both for the nut hole and for the bolt's thread lines.
        /// </summary>
        private static void DrawStandardProductsIcon(Graphics graphics, int offsetX, int size)
        {
            using (Pen outlinePen = new Pen(Color.FromArgb(255, 45, 45, 45), Math.Max(1f, size / 18f)))
            using (Pen holePen = new Pen(Color.FromArgb(255, 0, 114, 198), Math.Max(1f, size / 20f)))
            {
                DrawNut(graphics, outlinePen, holePen, offsetX, size);
                DrawBolt(graphics, outlinePen, holePen, offsetX, size);
            }
        }

        private static void DrawNut(Graphics graphics, Pen outlinePen, Pen holePen, int offsetX, int size)
        {
            float centerX = offsetX + size * 0.64f;
            float centerY = size * 0.31f;
            float radius = size * 0.28f;
            graphics.DrawPolygon(outlinePen, GetNutPoints(centerX, centerY, radius));
            float holeRadius = radius * 0.46f;
            graphics.DrawEllipse(holePen, centerX - holeRadius, centerY - holeRadius, holeRadius * 2f, holeRadius * 2f);
        }

        private static PointF[] GetNutPoints(float centerX, float centerY, float radius)
        {
            PointF[] points = new PointF[NutSideCount];
            for (int index = 0; index < NutSideCount; index++)
            {
                // The angle steps by π / 3, giving 0°, 60° … 300°. One vertex points straight
                // right, so the top and bottom edges come out horizontal.
                double angle = index * Math.PI / (NutSideCount / 2d);
                points[index] = new PointF(
                    centerX + (float)(radius * Math.Cos(angle)),
                    centerY + (float)(radius * Math.Sin(angle)));
            }

            return points;
        }

        private static void DrawBolt(Graphics graphics, Pen outlinePen, Pen threadPen, int offsetX, int size)
        {
            float headLeft = offsetX + size * 0.09f;
            float headWidth = size * 0.16f;
            float bodyLeft = headLeft + headWidth;
            float bodyRight = offsetX + size * 0.7f;
            float top = size * 0.66f;
            float height = size * 0.18f;

            // The head starts 0.09 above the body and is 0.18 taller than it, so it sticks out by
            // 0.09 above and below.
            graphics.DrawRectangle(outlinePen, headLeft, top - size * 0.09f, headWidth, height + size * 0.18f);
            graphics.DrawRectangle(outlinePen, bodyLeft, top, bodyRight - bodyLeft, height);
            DrawBoltThreads(graphics, threadPen, bodyLeft, bodyRight, top, height);
        }

        private static void DrawBoltThreads(Graphics graphics, Pen pen, float left, float right, float top, float height)
        {
            // The body is divided into BoltThreadCount + 1 equal parts, and lines are drawn only
            // at the inner divisions, so no thread line lands on the body's ends.
            float gap = (right - left) / (BoltThreadCount + 1);
            for (int index = 1; index <= BoltThreadCount; index++)
            {
                float x = left + gap * index;
                graphics.DrawLine(pen, x, top, x, top + height);
            }
        }

        /// <summary>
        /// Draws a folder as a small tab, 42 % of the width and 28 % of the height, on top of a
        /// body rectangle. The tab has no bottom line of its own because it shares the body's top
        /// edge.
        /// </summary>
        private static void DrawFolder(Graphics graphics, Pen pen, float left, float top, float width, float height)
        {
            float tabWidth = width * 0.42f;
            float tabHeight = height * 0.28f;

            graphics.DrawLine(pen, left, top, left + tabWidth, top);
            graphics.DrawLine(pen, left + tabWidth, top, left + tabWidth, top + tabHeight);
            graphics.DrawLine(pen, left, top, left, top + tabHeight);
            graphics.DrawRectangle(pen, left, top + tabHeight, width, height - tabHeight);
        }

        private static void DrawThreadEdge(Graphics graphics, Pen pen, float left, float right, float outerY, float innerY)
        {
            // Each tooth is a V from outerY to innerY at its midpoint and back to outerY. The
            // teeth together cover the full span from left to right.
            float segmentWidth = (right - left) / ThreadToothCount;
            for (int index = 0; index < ThreadToothCount; index++)
            {
                float startX = left + index * segmentWidth;
                graphics.DrawLine(pen, startX, outerY, startX + segmentWidth / 2f, innerY);
                graphics.DrawLine(pen, startX + segmentWidth / 2f, innerY, startX + segmentWidth, outerY);
            }
        }

        private static void DrawCutBar(
            Graphics graphics,
            Pen barPen,
            Pen cutPen,
            float left,
            float top,
            float width,
            float height)
        {
            // The cut is the bar's height, but at most a quarter of its width. At size 40 both are
            // 5.76.
            float cutWidth = Math.Min(height, width * 0.25f);
            // The top edge stops where the slanted cut begins. The bottom edge runs the full
            // width, and the red diagonal closes the right end, so no vertical right edge is
            // drawn.
            graphics.DrawLine(barPen, left, top, left + width - cutWidth, top);
            graphics.DrawLine(barPen, left, top + height, left + width, top + height);
            graphics.DrawLine(barPen, left, top, left, top + height);
            graphics.DrawLine(cutPen, left + width - cutWidth, top, left + width, top + height);
        }

        private static void DrawOriginMarker(
            Graphics graphics,
            Brush brush,
            int offsetX,
            int size,
            bool isCenterRectangle)
        {
            float markerRadius = Math.Max(1.5f, size / 9f);
            float margin = size * 0.16f;
            // The centre case uses the cell centre. The corner case uses the square's top-left
            // corner, which is correct only while this margin matches DrawRectangleIcon's.
            float markerX = isCenterRectangle ? offsetX + size / 2f : offsetX + margin;
            float markerY = isCenterRectangle ? size / 2f : margin;
            graphics.FillEllipse(
                brush,
                markerX - markerRadius,
                markerY - markerRadius,
                markerRadius * 2f,
                markerRadius * 2f);
        }
    }
}
