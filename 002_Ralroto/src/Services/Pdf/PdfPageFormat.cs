/*
 * Lists a fixed set of named paper sizes, stored in portrait orientation, with the landscape size
 * derived on demand. Find maps a page size back to its named format.
 */
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfPageFormat
    {
        private PdfPageFormat(string name, double widthMillimeters, double heightMillimeters)
        {
            Name = name;
            PortraitSize = PdfPageSize.FromMillimeters(widthMillimeters, heightMillimeters);
        }

        public static readonly IReadOnlyList<PdfPageFormat> All = new[]
        {
            new PdfPageFormat("A0", 841, 1189),
            new PdfPageFormat("A1", 594, 841),
            new PdfPageFormat("A2", 420, 594),
            new PdfPageFormat("A3", 297, 420),
            new PdfPageFormat("A4", 210, 297),
            new PdfPageFormat("A5", 148, 210),
            new PdfPageFormat("Letter", 215.9, 279.4),
            new PdfPageFormat("Legal", 215.9, 355.6)
        };

        public static PdfPageFormat A4
        {
            // Searches All on every access. Single throws if "A4" is missing or listed twice.
            get { return All.Single(format => format.Name == "A4"); }
        }

        public string Name { get; }
        public PdfPageSize PortraitSize { get; }

        public PdfPageSize GetSize(bool isLandscape)
        {
            return PortraitSize.WithOrientation(isLandscape);
        }

        public static PdfPageFormat Find(PdfPageSize size)
        {
            // Each format is compared in the same orientation as the given size. The first match
            // wins, and null is returned when no format matches, for example for a custom size.
            return All.FirstOrDefault(format => format.GetSize(size.IsLandscape).IsSameSize(size));
        }
    }
}
