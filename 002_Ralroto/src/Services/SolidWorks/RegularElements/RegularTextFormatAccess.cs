/*
 * Copies annotation text formatting between a SOLIDWORKS TextFormat and the saved
 * RegularTextFormat. Read converts character height and line spacing from metres to millimetres.
 * Apply reverses that conversion, edits the format of text index 0 and writes it back with
 * SetTextFormat. In Apply, an empty font name or a size of zero or less means "keep the current
 * value", while bold, italic, underline, strikeout and oblique angle are always overwritten.
 */
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.RegularElements
{
    /// <summary>The annotation text format a regular drawing element was saved with.</summary>
    internal static class RegularTextFormatAccess
    {
        private const double MetersToMillimeters = 1000;

        public static RegularTextFormat Read(global::SolidWorks.Interop.sldworks.TextFormat format)
        {
            // A null format gives null, which Apply then treats as nothing to apply.
            if (format == null)
            {
                return null;
            }
            return new RegularTextFormat
            {
                TypeFaceName = format.TypeFaceName ?? "",
                CharHeightMm = format.CharHeight * MetersToMillimeters,
                Bold = format.Bold,
                Italic = format.Italic,
                Underline = format.Underline,
                Strikeout = format.Strikeout,
                WidthFactor = format.WidthFactor,
                CharSpacingFactor = format.CharSpacingFactor,
                LineSpacingMm = format.LineSpacing * MetersToMillimeters,
                ObliqueAngle = format.ObliqueAngle
            };
        }

        /// <summary>Applies a saved format onto an annotation.</summary>
        public static void Apply(global::SolidWorks.Interop.sldworks.Annotation annotation, RegularTextFormat source)
        {
            global::SolidWorks.Interop.sldworks.TextFormat format = annotation.GetTextFormat(0) as global::SolidWorks.Interop.sldworks.TextFormat;
            // If either the annotation has no format or nothing was saved, the annotation is left
            // untouched.
            if (format == null || source == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(source.TypeFaceName))
            {
                format.TypeFaceName = source.TypeFaceName;
            }
            // A saved height of zero or less leaves the current height; 3.5 mm is written as
            // 0.0035.
            if (source.CharHeightMm > 0)
            {
                format.CharHeight = source.CharHeightMm / MetersToMillimeters;
            }
            format.Bold = source.Bold;
            format.Italic = source.Italic;
            format.Underline = source.Underline;
            format.Strikeout = source.Strikeout;
            if (source.WidthFactor > 0)
            {
                format.WidthFactor = source.WidthFactor;
            }
            if (source.CharSpacingFactor > 0)
            {
                format.CharSpacingFactor = source.CharSpacingFactor;
            }
            if (source.LineSpacingMm > 0)
            {
                format.LineSpacing = source.LineSpacingMm / MetersToMillimeters;
            }
            // Unlike the size fields, the oblique angle is written even when it is 0.
            format.ObliqueAngle = source.ObliqueAngle;
            // The edited format is written back to text index 0, the same index it was read from.
            annotation.SetTextFormat(0, false, format);
        }
    }
}
