/*
 * Declares the P/Invoke surface for the PDFium native library, covering library start-up, loading
 * and creating documents, importing pages, saving, rendering pages into bitmaps, page geometry and
 * transforms, editing page objects, path segments and text objects. Handles come back as IntPtr
 * and follow PDFium ownership: documents, pages, text pages, bitmaps and fonts each pair with a
 * close or destroy call, and an object inserted into a page belongs to that page. Bytes move
 * through two callback structs, FileAccess for reading and FileWrite for saving.
 * FPDF_InitLibraryWithConfig has to run before the other PDFium entry points.
 */
using System;
using System.Runtime.InteropServices;

namespace ralroto.Services.Pdf
{
    internal static class PdfiumNative
    {
        /// <summary>
        /// Every PDFium import binds to this module name, so a pdfium.dll already loaded into the
        /// process through LoadLibrary serves these calls.
        /// </summary>
        private const string LibraryName = "pdfium.dll";

        /// <summary>
        /// These values mirror PDFium's own constants and must not change. BGRA uses four bytes per
        /// pixel, so a tightly packed 800-pixel row has a stride of 3200 bytes.
        /// </summary>
        public const int BitmapFormatBgra = 4;
        /// <summary>
        /// Render flag for FPDF_RenderPageBitmap that draws annotations as well as page content.
        /// </summary>
        public const int RenderAnnotations = 1;
        /// <summary>
        /// Save flag that writes a complete file rather than appending an incremental update.
        /// </summary>
        public const uint SaveWithoutIncrement = 2;
        /// <summary>
        /// Codes that FPDF_GetLastError can report after a failed load; ErrorPassword means a
        /// password is required or the given one is wrong.
        /// </summary>
        public const uint ErrorFile = 2;
        public const uint ErrorFormat = 3;
        public const uint ErrorPassword = 4;
        public const uint ErrorSecurity = 5;
        /// <summary>
        /// Results of FPDFPageObj_GetType. A form object (5) contains nested objects, which are
        /// reached through the FPDFFormObj_* calls.
        /// </summary>
        public const int ObjectText = 1;
        public const int ObjectPath = 2;
        public const int ObjectImage = 3;
        public const int ObjectShading = 4;
        public const int ObjectForm = 5;
        /// <summary>
        /// Results of FPDFPathSegment_GetType; a straight line segment reports 0, which has no
        /// constant here.
        /// </summary>
        public const int SegmentBezierTo = 1;
        public const int SegmentMoveTo = 2;
        /// <summary>
        /// Fill mode returned by FPDFPath_GetDrawMode for a path that is not filled.
        /// </summary>
        public const int FillModeNone = 0;
        /// <summary>
        /// fontType argument for FPDFText_LoadFont.
        /// </summary>
        public const int FontTrueType = 2;

        /// <summary>
        /// Initialises PDFium once per process, before any other FPDF call.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_InitLibraryWithConfig(ref LibraryConfig config);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint FPDF_GetLastError();

        /// <summary>
        /// Returns IntPtr.Zero on failure, and FPDF_GetLastError then gives the reason. PDFium
        /// reads the buffer lazily, so data must stay valid and unmoved (pinned or unmanaged) until
        /// FPDF_CloseDocument. The password is marshalled as ANSI, and null means none.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern IntPtr FPDF_LoadMemDocument64(IntPtr data, UIntPtr size, string password);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_CreateNewDocument();

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_GetPageCount(IntPtr document);

        /// <summary>
        /// A null pageIndexes imports every source page, length is the number of indexes, and
        /// insertIndex is the zero-based position in the destination; returns nonzero on success.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_ImportPagesByIndex(IntPtr destination, IntPtr source, int[] pageIndexes, uint length, int insertIndex);

        /// <summary>
        /// PDFium calls fileWrite.WriteBlock repeatedly with consecutive chunks, so the delegate
        /// behind that pointer must stay reachable until this call returns.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_SaveAsCopy(IntPtr document, ref FileWrite fileWrite, uint flags);

        /// <summary>
        /// pageIndex is zero-based and the result is IntPtr.Zero when it is out of range; each
        /// loaded page needs FPDF_ClosePage.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_ClosePage(IntPtr page);

        /// <summary>
        /// Sizes are in points (1/72 inch); a 595 pt page rendered at 150 dpi needs 595 × 150 / 72
        /// ≈ 1240 pixels.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern float FPDF_GetPageWidthF(IntPtr page);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern float FPDF_GetPageHeightF(IntPtr page);

        /// <summary>
        /// Passing IntPtr.Zero for firstScan lets PDFium allocate the pixels itself; an external
        /// buffer needs a stride of at least width × 4 bytes for BGRA.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

        /// <summary>
        /// The colour is 0xAARRGGBB, for example 0xFFFFFFFF for opaque white. Rendering draws over
        /// the existing pixels, so a background is filled here first.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        /// <summary>
        /// sizeX and sizeY in pixels set the scale; rotate counts clockwise quarter turns from 0 to
        /// 3, and flags takes RenderAnnotations.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

        /// <summary>
        /// Reads a page's size without loading the page; returns zero on failure.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_GetPageSizeByIndexF(IntPtr document, int pageIndex, out SizeF size);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_GetPageBoundingBox(IntPtr page, out RectangleF rectangle);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPage_GetRotation(IntPtr page);

        /// <summary>
        /// Arguments run left, bottom, right, top, unlike the Left, Top, Right, Bottom field order
        /// of RectangleF.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPage_SetMediaBox(IntPtr page, float left, float bottom, float right, float top);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPage_SetCropBox(IntPtr page, float left, float bottom, float right, float top);

        /// <summary>
        /// Transforms the page content and clips it to the rectangle but leaves annotations in
        /// place, so FPDFPage_TransformAnnots with the same coefficients keeps them aligned.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPage_TransFormWithClip(IntPtr page, ref MatrixF matrix, ref RectangleF clip);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPage_TransformAnnots(IntPtr page, double a, double b, double c, double d, double e, double f);

        /// <summary>
        /// Inserts a blank page of the given size in points at pageIndex; the returned handle still
        /// needs FPDF_ClosePage.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFPage_New(IntPtr document, int pageIndex, double width, double height);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFPageObj_NewImageObj(IntPtr document);

        /// <summary>
        /// Only for objects that have not been inserted into a page, because once inserted the page
        /// owns them.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPageObj_Destroy(IntPtr pageObject);

        /// <summary>
        /// pages and count list loaded pages that already use this image object; the JPEG bytes
        /// come through fileAccess.GetBlock.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFImageObj_LoadJpegFileInline(IntPtr pages, int count, IntPtr imageObject, ref FileAccess fileAccess);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFImageObj_SetBitmap(IntPtr pages, int count, IntPtr imageObject, IntPtr bitmap);

        /// <summary>
        /// The image fills a unit square mapped through this matrix, so (200, 0, 0, 100, 50, 50)
        /// draws it 200 × 100 points with its lower-left corner at (50, 50).
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFImageObj_SetMatrix(IntPtr imageObject, double a, double b, double c, double d, double e, double f);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPage_InsertObject(IntPtr page, IntPtr pageObject);

        /// <summary>
        /// Must run after objects are inserted, removed or changed, or the saved file keeps the old
        /// content stream.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPage_GenerateContent(IntPtr page);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPage_CountObjects(IntPtr page);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);

        /// <summary>
        /// After removal the caller owns the object again and must destroy it or insert it
        /// elsewhere.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPage_RemoveObject(IntPtr page, IntPtr pageObject);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPage_InsertObjectAtIndex(IntPtr page, IntPtr pageObject, UIntPtr index);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFFormObj_CountObjects(IntPtr formObject);

        /// <summary>
        /// The index is an unsigned long in PDFium, hence uint here, while FPDFPage_GetObject takes
        /// an int.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFFormObj_GetObject(IntPtr formObject, uint index);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFFormObj_RemoveObject(IntPtr formObject, IntPtr pageObject);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_GetType(IntPtr pageObject);

        /// <summary>
        /// Gives an axis-aligned box in page coordinates; FPDFPageObj_GetRotatedBounds returns the
        /// four corners of a rotated object instead.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_GetBounds(IntPtr pageObject, out float left, out float bottom, out float right, out float top);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_GetRotatedBounds(IntPtr pageObject, out QuadPointsF quadPoints);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_GetMatrix(IntPtr pageObject, out MatrixF matrix);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_SetMatrix(IntPtr pageObject, ref MatrixF matrix);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPageObj_Transform(IntPtr pageObject, double a, double b, double c, double d, double e, double f);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFPageObj_TransformClipPath(IntPtr pageObject, double a, double b, double c, double d, double e, double f);

        /// <summary>
        /// Each colour component runs from 0 to 255.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_GetFillColor(IntPtr pageObject, out uint red, out uint green, out uint blue, out uint alpha);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPageObj_SetFillColor(IntPtr pageObject, uint red, uint green, uint blue, uint alpha);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPath_CountSegments(IntPtr path);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFPath_GetPathSegment(IntPtr path, int index);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPathSegment_GetPoint(IntPtr segment, out float x, out float y);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPathSegment_GetType(IntPtr segment);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPathSegment_GetClose(IntPtr segment);

        /// <summary>
        /// A fillMode equal to FillModeNone means the path is not filled; a nonzero stroke means it
        /// is stroked.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFPath_GetDrawMode(IntPtr path, out int fillMode, out int stroke);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFText_LoadPage(IntPtr page);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFText_ClosePage(IntPtr textPage);

        /// <summary>
        /// Returns the byte length of the UTF-16LE text including its terminating NUL, so a first
        /// call with a null buffer and length 0 sizes the array; "AB" needs 6 bytes.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint FPDFTextObj_GetText(IntPtr textObject, IntPtr textPage, byte[] buffer, uint length);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDFTextObj_GetFontSize(IntPtr textObject, out float size);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int FPDFText_SetText(IntPtr textObject, [MarshalAs(UnmanagedType.LPWStr)] string text);

        /// <summary>
        /// A nonzero cid loads the font as a CID font; when no more text objects are to be created
        /// from it, the handle is released with FPDFFont_Close.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFText_LoadFont(IntPtr document, byte[] data, uint size, int fontType, int cid);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDFFont_Close(IntPtr font);

        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDFPageObj_CreateTextObj(IntPtr document, IntPtr font, float fontSize);

        /// <summary>
        /// With SetLastError, a zero result can be explained through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Copies size bytes starting at byte offset position into buffer and returns nonzero on
        /// success; parameter is the FileAccess.Parameter value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GetBlockCallback(IntPtr parameter, uint position, IntPtr buffer, uint size);

        /// <summary>
        /// fileWrite points at the FileWrite struct that was passed to FPDF_SaveAsCopy; returning
        /// nonzero tells PDFium the chunk was written.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int WriteBlockCallback(IntPtr fileWrite, IntPtr data, uint size);

        /// <summary>
        /// Fields end at V8EmbedderSlot, so Version must not announce a config layout with further
        /// fields, or PDFium would read past this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LibraryConfig
        {
            public int Version;
            public IntPtr UserFontPaths;
            public IntPtr Isolate;
            public uint V8EmbedderSlot;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SizeF
        {
            public float Width;
            public float Height;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RectangleF
        {
            public float Left;
            public float Top;
            public float Right;
            public float Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct QuadPointsF
        {
            public float X1;
            public float Y1;
            public float X2;
            public float Y2;
            public float X3;
            public float Y3;
            public float X4;
            public float Y4;
        }

        /// <summary>
        /// Maps (x, y) to (A·x + C·y + E, B·x + D·y + F); with A = D = 0.5, E = 10 and the rest 0,
        /// the point (100, 200) becomes (60, 100).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MatrixF
        {
            public float A;
            public float B;
            public float C;
            public float D;
            public float E;
            public float F;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FileAccess
        {
            /// <summary>
            /// FileLength is the total byte count, and GetBlock is a function pointer made from a
            /// GetBlockCallback that must stay reachable while PDFium reads.
            /// </summary>
            public uint FileLength;
            public IntPtr GetBlock;
            public IntPtr Parameter;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FileWrite
        {
            /// <summary>
            /// PDFium expects version 1 here.
            /// </summary>
            public int Version;
            public IntPtr WriteBlock;
        }
    }
}
