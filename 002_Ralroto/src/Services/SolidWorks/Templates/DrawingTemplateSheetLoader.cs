/*
 * Applies a sheet format file to a drawing sheet at a resolved size, then checks the size
 * SolidWorks reports. The size comes from the request's millimetre values when both are positive.
 * Otherwise it comes from the format recognized in the file path and the orientation written in
 * the file name. The sheet's current orientation flag is kept.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Templates
{
    static class DrawingTemplateSheetLoader
    {
        public static bool Apply(DrawingDoc drawing, Sheet sheet, DrawingTemplateRequest request, out string error)
        {
            // The size is resolved before anything changes, so an unresolvable size leaves the
            // sheet untouched.
            if (!TryGetSize(request.FilePath, request.SheetWidthMm, request.SheetHeightMm,
                out double width, out double height, out error))
                return false;

            double[] properties = sheet.GetProperties() as double[];
            // A nonzero fifth entry of the sheet properties is passed on as true; a missing or
            // shorter array gives false.
            bool orientation = properties != null && properties.Length > 4 && properties[4] != 0;
            // SetupSheet5 takes meters, so the millimetre sizes are divided by 1000; for example,
            // 420 becomes 0.42.
            bool loaded = drawing.SetupSheet5(sheet.GetName(), 12, 12, 1.0, 1.0, orientation,
                request.FilePath, width / 1000.0, height / 1000.0, "Default", true);
            if (!loaded)
            {
                error = "[DRAWTPLLOAD-001] SolidWorks could not load the requested sheet format.";
                return false;
            }
            double[] size = new double[2];
            sheet.GetSize(ref size[0], ref size[1]);
            // Read-back check with a 0.01 mm tolerance. For a 420 mm request, 0.42 m gives 420 and
            // passes, while 0.4201 m gives 420.1 and fails.
            if (Math.Abs(size[0] * 1000.0 - width) > 0.01 ||
                Math.Abs(size[1] * 1000.0 - height) > 0.01)
            {
                error = "[DRAWTPLLOAD-002] Loaded sheet dimensions do not match the requested format.";
                return false;
            }
            return true;
        }

        internal static bool TryGetSize(string path, double? requestedWidth, double? requestedHeight,
            out double width, out double height, out string error)
        {
            width = requestedWidth ?? 0;
            height = requestedHeight ?? 0;
            error = "";
            // Both requested values must be positive to be used. If either is missing or not
            // positive, both come from the format and the file-name orientation instead.
            if (width > 0 && height > 0) return true;

            if (!DrawingResourceFolderDiscoveryService.TryGetFormat(path, out var format))
            {
                error = "[DRAWTPLLOAD-003] Supply sheet_width_mm and sheet_height_mm for an unrecognized format.";
                return false;
            }
            if (!TryGetOrientation(path, out bool isPortrait))
            {
                error = "[DRAWTPLLOAD-004] Supply sheet dimensions when orientation is not explicit in the format name.";
                return false;
            }

            double[] size = GetOrientedSize(format, isPortrait);
            width = size[0] * 1000.0;
            height = size[1] * 1000.0;
            return true;
        }

        /// <summary>
        /// Matches anywhere in the file name, ignoring case, and portrait wins when both patterns
        /// match. "A3_PORT" gives portrait, "A3_HOR" gives landscape, and a name with neither
        /// returns false.
        /// </summary>
        internal static bool TryGetOrientation(string path, out bool isPortrait)
        {
            string name = Path.GetFileNameWithoutExtension(path ?? "") ?? "";
            isPortrait = Regex.IsMatch(name, "PORT|PORTRAIT", RegexOptions.IgnoreCase);
            return isPortrait || Regex.IsMatch(name, "HOR|LANDSCAPE", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Sorts the two sides, so the order returned by the geometry does not matter. Both {0.297,
        /// 0.21} and {0.21, 0.297} give {0.21, 0.297} for portrait and {0.297, 0.21} for landscape.
        /// </summary>
        internal static double[] GetOrientedSize(DrawingSheetFormat format, bool isPortrait)
        {
            double[] landscape = DrawingSheetFormatGeometry.GetSize(format);
            double longSide = Math.Max(landscape[0], landscape[1]);
            double shortSide = Math.Min(landscape[0], landscape[1]);
            return isPortrait ? new[] { shortSide, longSide } : new[] { longSide, shortSide };
        }
    }
}
