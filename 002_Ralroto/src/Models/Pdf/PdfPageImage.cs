namespace ralroto.Models.Pdf
{
    /// <summary>A rendered page: 32-bit BGRA pixel rows and the page size they were drawn from.</summary>
    public sealed class PdfPageImage
    {
        public PdfPageImage(int width, int height, int stride, byte[] pixels, PdfPageSize pageSize)
        {
            Width = width;
            Height = height;
            Stride = stride;
            Pixels = pixels;
            PageSize = pageSize;
        }

        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public byte[] Pixels { get; }
        public PdfPageSize PageSize { get; }
    }
}
