/*
 * Finds or adds the picture column of a BOM table. The column is recognised by a custom property
 * equal to MarkerProperty, not by its title, so a changed title still matches. Add inserts the
 * column after column 0, then marks it, titles it and sets its width.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// BOM 画像列の検出と挿入を行います。
    /// </summary>
    internal static class BomPreviewColumn
    {
        public const string MarkerProperty = "RALROTO_BOM_PREVIEW";
        /// <summary>
        /// In SOLIDWORKS sheet units, which the API gives in metres, so 20 mm.
        /// </summary>
        private const double DefaultWidth = 0.02d;

        /// <summary>識別子付きの既存列があれば列番号を返します。</summary>
        public static int Find(BomTableAnnotation bom)
        {
            // The cast exposes ColumnCount, which BomTableAnnotation does not provide.
            TableAnnotation table = (TableAnnotation)bom;
            for (int index = 0; index < table.ColumnCount; index++)
            {
                // The marker is compared ignoring case.
                if (string.Equals(
                    bom.GetColumnCustomProperty(index),
                    MarkerProperty,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
            }
            // -1 means no column carries the marker.
            return -1;
        }

        /// <summary>画像列を挿入し、識別子と見出しと幅を設定します。</summary>
        public static int Add(BomTableAnnotation bom, string title)
        {
            TableAnnotation table = (TableAnnotation)bom;
            if (!table.InsertColumn2(
                (int)swTableItemInsertPosition_e.swTableItemInsertPosition_After,
                0,
                title,
                0))
            {
                throw new InvalidOperationException("[BOMCOL-001] The image column was not added to the BOM table.");
            }
            // Inserting after column 0 puts the new column at index 1.
            int index = 1;
            if (!bom.SetColumnCustomProperty(index, MarkerProperty))
            {
                // The column stays in the table even though this throws.
                throw new InvalidOperationException("[BOMCOL-002] The image column was added but could not be marked.");
            }
            table.SetColumnTitle2(index, title, false);
            table.SetColumnWidth(index, DefaultWidth, 0);
            return index;
        }
    }
}
