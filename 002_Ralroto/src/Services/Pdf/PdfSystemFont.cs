/*
 * Supplies a TrueType font for replacement text in one PDFium document. The Arial file is read
 * from the Windows fonts folder once and kept in a static field shared by all instances. Each
 * instance loads its own font handle into its document on first use and closes that handle on
 * Dispose.
 */
using System;
using System.IO;
using System.Security;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfSystemFont : IDisposable
    {
        private const string FontFileName = "arial.ttf";
        /// <summary>
        /// Shared across instances and kept for as long as the process runs once it has been read.
        /// </summary>
        private static byte[] _fontData;
        private readonly IntPtr _document;
        private IntPtr _font;

        public PdfSystemFont(IntPtr document)
        {
            _document = document;
        }

        public IntPtr Document
        {
            get { return _document; }
        }

        public IntPtr GetFont()
        {
            if (_font != IntPtr.Zero)
            {
                return _font;
            }

            byte[] data = GetFontData();
            // The handle is cached, so later calls return the same font for this document.
            _font = PdfiumNative.FPDFText_LoadFont(
                _document,
                data,
                (uint)data.Length,
                PdfiumNative.FontTrueType,
                1);
            if (_font == IntPtr.Zero)
            {
                throw new PdfDocumentException(
                    Models.Pdf.PdfFailureReason.FontUnavailable,
                    "PDFFONT-002",
                    "The PDF engine could not load the Arial font.");
            }

            return _font;
        }

        public void Dispose()
        {
            // Calling Dispose twice does nothing the second time, and calling GetFont after
            // Dispose loads a new handle.
            if (_font == IntPtr.Zero)
            {
                return;
            }

            PdfiumNative.FPDFFont_Close(_font);
            _font = IntPtr.Zero;
        }

        private static byte[] GetFontData()
        {
            if (_fontData != null)
            {
                return _fontData;
            }

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), FontFileName);
            try
            {
                _fontData = File.ReadAllBytes(path);
                return _fontData;
            }
            catch (Exception error) when (error is IOException || error is UnauthorizedAccessException || error is SecurityException || error is NotSupportedException || error is ArgumentException)
            {
                // File errors of the listed kinds are wrapped as FontUnavailable, with the
                // original error as the inner exception; other exceptions pass through unchanged.
                throw new PdfDocumentException(
                    Models.Pdf.PdfFailureReason.FontUnavailable,
                    "PDFFONT-001",
                    "Could not read the Arial font from Windows. " + error.Message,
                    error);
            }
        }
    }
}
