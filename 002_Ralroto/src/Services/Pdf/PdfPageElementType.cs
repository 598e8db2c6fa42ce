/*
 * Kinds of elements found on a PDF page.
 */
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal enum PdfPageElementType
    {
        Text,
        Path,
        Image,
        Shading
    }
}
