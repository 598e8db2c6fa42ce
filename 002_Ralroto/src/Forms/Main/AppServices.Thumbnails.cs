/*
 * Draws a file's thumbnail or icon through the Windows shell. SHCreateItemFromParsingName makes a
 * shell item for the path. The item is cast to IShellItemImageFactory, whose GetImage returns a
 * native HBITMAP. The bitmap is copied into a managed Bitmap, and the native bitmap and the COM
 * item are released in finally. ThumbnailOptions flags go to GetImage unchanged.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ralroto.Forms.Main
{
    internal static partial class AppServices
    {
        /// <summary>Flags of IShellItemImageFactory.GetImage (SIIGBF).</summary>
        [Flags]
        internal enum ThumbnailOptions
        {
            /// <summary>
            /// Bit flags that can be combined, e.g. ThumbnailOnly | InCacheOnly is 0x18.
            /// </summary>
            None = 0x00,
            BiggerSizeOk = 0x01,
            MemoryOnly = 0x02,
            IconOnly = 0x04,
            ThumbnailOnly = 0x08,
            InCacheOnly = 0x10
        }

        /// <summary>Thumbnails and icons of files through the Windows shell image factory.</summary>
        internal static class WindowsThumbnailProvider
        {
            /// <summary>
            /// HRESULT codes of GetImage; unchecked keeps the 0x8... failure codes as negative
            /// ints.
            /// </summary>
            internal enum HResult
            {
                Ok = 0x0000,
                False = 0x0001,
                AccessDenied = unchecked((int)0x80030005),
                InvalidArguments = unchecked((int)0x80070057),
                OutOfMemory = unchecked((int)0x8007000E)
            }

            /// <summary>
            /// The bitmap of the file as the shell draws it; the caller disposes it. A file the shell
            /// cannot draw raises COMException.
            /// </summary>
            public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
            {
                // The IID asked for is read from the Guid attribute on IShellItem below.
                Guid shellItemId = typeof(IShellItem).GUID;
                IShellItem shellItem;
                int created = SHCreateItemFromParsingName(fileName, IntPtr.Zero, ref shellItemId, out shellItem);
                // A negative HRESULT is a failure.
                if (created < 0)
                {
                    throw new COMException("The shell could not open " + fileName + ".", created);
                }

                IntPtr bitmap = IntPtr.Zero;
                try
                {
                    // The cast makes the runtime query the COM object for the image factory
                    // interface. PreserveSig returns GetImage's HRESULT instead of throwing.
                    HResult result = ((IShellItemImageFactory)shellItem).GetImage(
                        new NativeSize { Width = width, Height = height }, options, out bitmap);
                    // Only Ok passes; False and every error code throw.
                    if (result != HResult.Ok)
                    {
                        throw new COMException("The shell has no image for " + fileName + ".", (int)result);
                    }

                    // FromHbitmap copies the pixels, so the native handle can be deleted in
                    // finally.
                    return Image.FromHbitmap(bitmap);
                }
                finally
                {
                    // The handle is deleted and the COM reference released even when GetImage
                    // throws.
                    if (bitmap != IntPtr.Zero) DeleteObject(bitmap);
                    Marshal.ReleaseComObject(shellItem);
                }
            }

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern int SHCreateItemFromParsingName(
                [MarshalAs(UnmanagedType.LPWStr)] string path,
                IntPtr bindContext,
                ref Guid interfaceId,
                [MarshalAs(UnmanagedType.Interface)] out IShellItem shellItem);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool DeleteObject(IntPtr handle);

            /// <summary>
            /// No methods are declared; the item is only held to be cast to the image factory.
            /// </summary>
            [ComImport]
            [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            internal interface IShellItem
            {
            }

            [ComImport]
            [Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            internal interface IShellItemImageFactory
            {
                [PreserveSig]
                HResult GetImage(NativeSize size, ThumbnailOptions flags, out IntPtr bitmapHandle);
            }

            /// <summary>
            /// Sequential layout of two ints, matching the native SIZE passed by value.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct NativeSize
            {
                public int Width;
                public int Height;
            }
        }
    }
}
