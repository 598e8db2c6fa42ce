/*
 * Saves the Windows shell thumbnail of a model file as a PNG through IShellItemImageFactory. A
 * shell item is created from the path, and the image is requested first from the thumbnail cache
 * only and then with creation allowed. The returned GDI bitmap handle is saved and then freed.
 * Failures are logged as warnings and reported as false rather than thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// Saves the thumbnail that Windows shows for a model file.
    /// </summary>
    internal static class ShellThumbnailReader
    {
        /// <summary>
        /// These are flag bits for GetImage: accept a larger image, insist on a real thumbnail,
        /// and, for the first attempt, use the cache only.
        /// </summary>
        private const int BiggerSizeOkFlag = 0x01;
        private const int ThumbnailOnlyFlag = 0x08;
        private const int InCacheOnlyFlag = 0x10;

        /// <summary>
        /// Reads a cached thumbnail before allowing Windows to create one.
        /// </summary>
        public static bool TrySave(string modelPath, string pngPath, int size)
        {
            try
            {
                IShellItemImageFactory factory;
                // PreserveSig is false on this import, so a failing HRESULT arrives as an
                // exception and lands in the catch below.
                SHCreateItemFromParsingName(
                    modelPath, IntPtr.Zero, typeof(IShellItemImageFactory).GUID, out factory);

                int baseFlags = BiggerSizeOkFlag | ThumbnailOnlyFlag;
                // The cache-only request comes first; Windows is asked to create a thumbnail only
                // when the cache yields nothing.
                IntPtr image = GetImage(factory, size, baseFlags | InCacheOnlyFlag);
                if (image == IntPtr.Zero)
                {
                    image = GetImage(factory, size, baseFlags);
                }

                if (image != IntPtr.Zero)
                {
                    return SaveBitmap(image, pngPath);
                }

                AddInDiagnosticsLog.WriteWarning("BOMTHUMB-001",
                    "Windows has no thumbnail for " + Path.GetFileName(modelPath) + ".");
                return false;
            }
            catch (Exception ex)
            {
                AddInDiagnosticsLog.WriteWarning("BOMTHUMB-002",
                    "The thumbnail of " + Path.GetFileName(modelPath)
                    + " was not read. " + ex.Message);
                return false;
            }
        }

        private static IntPtr GetImage(IShellItemImageFactory factory, int size, int flags)
        {
            NativeSize nativeSize = new NativeSize { Width = size, Height = size };
            IntPtr bitmap;
            int result = factory.GetImage(nativeSize, flags, out bitmap);
            // Only an HRESULT of 0 counts as success; anything else becomes a zero handle, which
            // TrySave treats as no image.
            return result == 0 ? bitmap : IntPtr.Zero;
        }

        private static bool SaveBitmap(IntPtr bitmapHandle, string pngPath)
        {
            try
            {
                using (Bitmap bitmap = Image.FromHbitmap(bitmapHandle))
                {
                    bitmap.Save(pngPath, ImageFormat.Png);
                    return true;
                }
            }
            finally
            {
                // Image.FromHbitmap leaves the GDI handle owned by the caller, so it is deleted
                // here even if saving throws.
                DeleteObject(bitmapHandle);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            IntPtr bindContext,
            [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceId,
            [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory factory);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr handle);

        [ComImport]
        [Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(NativeSize size, int flags, out IntPtr bitmapHandle);
        }

        /// <summary>
        /// The sequential layout of two ints matches the native SIZE that GetImage takes by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }
    }
}
