/*
 * Holds a PDFium document handle, either loaded from a file or created as a blank one-page
 * document. Open reads the whole file into managed memory and copies it into an unmanaged buffer.
 * It then loads the document from that buffer, which must stay allocated while the handle is open.
 * All native calls run through PdfiumLibrary.Run, so they are serialized and the engine is
 * initialized first. Dispose closes the handle and frees the buffer; a zero handle marks the
 * object as disposed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfSourceDocument : IDisposable
    {
        /// <summary>
        /// Unmanaged copy of the file bytes that the loaded document reads from. It is freed only
        /// after the document is closed, and it is zero for blank documents.
        /// </summary>
        private IntPtr _buffer;
        private IntPtr _handle;

        private PdfSourceDocument(string filePath, IntPtr buffer, IntPtr handle, int pageCount)
        {
            FilePath = filePath;
            _buffer = buffer;
            _handle = handle;
            PageCount = pageCount;
        }

        public string FilePath { get; }
        public int PageCount { get; }
        public bool IsDisposed => _handle == IntPtr.Zero;
        public IntPtr Handle
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(PdfSourceDocument));
                }

                return _handle;
            }
        }

        public static PdfSourceDocument Open(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path is empty.", "filePath");
            }

            // The file is read before entering PdfiumLibrary.Run, so slow I/O does not hold the
            // engine lock.
            byte[] content = ReadFile(filePath);
            return PdfiumLibrary.Run(delegate { return Load(filePath, content); });
        }

        private static byte[] ReadFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                exception is SecurityException || exception is NotSupportedException || exception is ArgumentException)
            {
                // Listed read failures become PdfDocumentException with FileUnreadable and code
                // PDFSOURCE-001; any other exception propagates unchanged.
                throw new PdfDocumentException(PdfFailureReason.FileUnreadable, "PDFSOURCE-001", "Could not read the PDF file. " + exception.Message, exception);
            }
        }

        private static PdfSourceDocument Load(string filePath, byte[] content)
        {
            // Math.Max(1, ...) ensures an empty file still gets a nonzero allocation.
            IntPtr buffer = Marshal.AllocHGlobal(Math.Max(1, content.Length));
            Marshal.Copy(content, 0, buffer, content.Length);
            IntPtr handle = PdfiumNative.FPDF_LoadMemDocument64(buffer, (UIntPtr)content.Length, null);
            // The engine error is read before the buffer is freed. The buffer is freed here
            // because no document object will own it.
            if (handle == IntPtr.Zero)
            {
                uint error = PdfiumNative.FPDF_GetLastError();
                Marshal.FreeHGlobal(buffer);
                throw CreateLoadException(error);
            }

            return new PdfSourceDocument(filePath, buffer, handle, PdfiumNative.FPDF_GetPageCount(handle));
        }

        /// <summary>
        /// Maps the engine's error number to a failure reason and code. Values 4, 5 and 2 get
        /// specific messages; any other value becomes InvalidFormat, with the number included in
        /// the message.
        /// </summary>
        private static PdfDocumentException CreateLoadException(uint error)
        {
            switch (error)
            {
                case 4:
                    return new PdfDocumentException(PdfFailureReason.PasswordProtected, "PDFSOURCE-002", "The PDF file is protected with a password.");
                case 5:
                    return new PdfDocumentException(PdfFailureReason.UnsupportedSecurity, "PDFSOURCE-003", "The PDF file uses an unsupported security scheme.");
                case 2:
                    return new PdfDocumentException(PdfFailureReason.FileUnreadable, "PDFSOURCE-004", "The PDF engine could not read the file content.");
                default:
                    return new PdfDocumentException(PdfFailureReason.InvalidFormat, "PDFSOURCE-005", "The file is not a PDF document or it is damaged. PDF engine error " + error + ".");
            }
        }

        public static PdfSourceDocument CreateBlank(string filePath, PdfPageSize size)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path is empty.", "filePath");
            }

            return PdfiumLibrary.Run(delegate { return CreateBlankDocument(filePath, size); });
        }

        private static PdfSourceDocument CreateBlankDocument(string filePath, PdfPageSize size)
        {
            IntPtr handle = PdfiumNative.FPDF_CreateNewDocument();
            if (handle == IntPtr.Zero)
            {
                throw new PdfDocumentException(PdfFailureReason.WriteFailed, "PDFSOURCE-006", "The PDF engine could not create a new document.");
            }

            // Inserts one page of the requested size at index 0. The page handle is closed right
            // after, and the document reports one page.
            IntPtr page = PdfiumNative.FPDFPage_New(handle, 0, size.Width, size.Height);
            if (page == IntPtr.Zero)
            {
                // The document is closed before throwing, so the handle created above does not
                // leak.
                PdfiumNative.FPDF_CloseDocument(handle);
                throw new PdfDocumentException(PdfFailureReason.WriteFailed, "PDFSOURCE-007", "The PDF engine could not create a new page.");
            }

            PdfiumNative.FPDF_ClosePage(page);
            // No buffer is passed, since the engine built this document in its own memory.
            return new PdfSourceDocument(filePath, IntPtr.Zero, handle, 1);
        }

        public void Dispose()
        {
            // Runs under the engine lock. Calls after the first return early through IsDisposed.
            PdfiumLibrary.Run(CloseDocument);
        }

        private void CloseDocument()
        {
            if (IsDisposed)
            {
                return;
            }

            // The document is closed before its buffer is freed, because the document reads from
            // that buffer.
            PdfiumNative.FPDF_CloseDocument(_handle);
            _handle = IntPtr.Zero;
            Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }
    }
}
