/*
 * Feeds an in-memory JPEG to PDFium's inline JPEG loader through a block-read callback, so the
 * original compressed bytes are embedded.
 */
using System;
using System.Runtime.InteropServices;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfiumJpegReader
    {
        private readonly byte[] _content;
        private readonly PdfiumNative.GetBlockCallback _callback;

        public PdfiumJpegReader(byte[] content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
            // The delegate is kept in a field because a function pointer made from a delegate does
            // not stop the delegate itself from being garbage-collected.
            _callback = GetBlock;
        }

        public bool LoadInto(IntPtr imageObject)
        {
            var access = new PdfiumNative.FileAccess
            {
                FileLength = (uint)_content.Length,
                GetBlock = Marshal.GetFunctionPointerForDelegate(_callback)
            };
            bool loaded = PdfiumNative.FPDFImageObj_LoadJpegFileInline(
                IntPtr.Zero, 0, imageObject, ref access) != 0;
            // This keeps the delegate alive until after the native call has returned, since PDFium
            // calls back into it during the load.
            GC.KeepAlive(_callback);
            return loaded;
        }

        private int GetBlock(IntPtr parameter, uint position, IntPtr buffer, uint size)
        {
            // The sum is computed as a long so a large position plus size cannot wrap around as a
            // uint. A block past the end returns 0, which tells PDFium the read failed.
            if ((long)position + size > _content.Length)
            {
                return 0;
            }
            Marshal.Copy(_content, (int)position, buffer, (int)size);
            return 1;
        }
    }
}
