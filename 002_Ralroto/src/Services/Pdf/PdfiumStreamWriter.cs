/*
 * Adapts a .NET Stream to PDFium's file-write callback so FPDF_SaveAsCopy can stream a document
 * into it. Each block that PDFium passes is copied into a reusable managed buffer and written to
 * the stream. An exception is kept in WriteError and makes the callback return 0, and Save then
 * reports failure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    // Sequential stream writer used by FPDF_SaveAsCopy.
    internal sealed class PdfiumStreamWriter
    {
        private readonly Stream _stream;
        /// <summary>
        /// Held in a field so the delegate behind the native function pointer is not collected
        /// while the writer exists.
        /// </summary>
        private readonly PdfiumNative.WriteBlockCallback _callback;
        /// <summary>
        /// Grows to the largest block seen and is reused: blocks of 4096 and then 1024 bytes share
        /// one 4096-byte array.
        /// </summary>
        private byte[] _chunk = Array.Empty<byte>();

        public PdfiumStreamWriter(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _callback = WriteBlock;
        }

        public Exception WriteError { get; private set; }

        // The callback must stay alive until SaveAsCopy has returned: PDFium pushes data through it.
        public bool Save(IntPtr document)
        {
            var fileWrite = new PdfiumNative.FileWrite
            {
                Version = 1,
                WriteBlock = Marshal.GetFunctionPointerForDelegate(_callback)
            };
            // Success needs both a nonzero PDFium result and no exception from any block.
            var result = PdfiumNative.FPDF_SaveAsCopy(document, ref fileWrite, 2u) != 0;
            GC.KeepAlive(_callback);
            return result && WriteError == null;
        }

        private int WriteBlock(IntPtr fileWrite, IntPtr data, uint size)
        {
            try
            {
                // checked turns a block size above int.MaxValue into an OverflowException, which
                // is caught below and reported as a failed write.
                var count = checked((int)size);

                if (_chunk.Length < count)
                    _chunk = new byte[count];

                Marshal.Copy(data, _chunk, 0, count);
                _stream.Write(_chunk, 0, count);
                return 1;
            }
            catch (Exception ex)
            {
                WriteError = ex;
                return 0;
            }
        }
    }
}
