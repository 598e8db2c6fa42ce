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
            None = 0,
            BiggerSizeOk = 0x1,
            InMemoryOnly = 0x2,
            IconOnly = 0x4,
            ThumbnailOnly = 0x8,
            InCacheOnly = 0x10
        }

        /// <summary>The thumbnail Windows Explorer shows for a file, through the shell.</summary>
            None = 0x00,
            BiggerSizeOk = 0x01,
            MemoryOnly = 0x02,
            IconOnly = 0x04,
            ThumbnailOnly = 0x08,
        /// <summary>Thumbnails and icons of files through the Windows shell image factory.</summary>
        internal static class WindowsThumbnailProvider
        {
            internal enum HResult
            {
                Ok = 0,
                False = 1,
                InvalidArguments = unchecked((int)0x80070057),
                OutOfMemory = unchecked((int)0x8007000E),
                NoInterface = unchecked((int)0x80004002),
                Fail = unchecked((int)0x80004005),
                AccessDenied = unchecked((int)0x80030005)
                Ok = 0x0000,
                False = 0x0001,
                AccessDenied = unchecked((int)0x80030005),
                OutOfMemory = unchecked((int)0x8007000E)
            }

            /// <summary>
            /// The bitmap of the file as the shell draws it; the caller disposes it. A file the shell
            /// cannot draw raises COMException.
            /// </summary>
            public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
            {
                Guid shellItemId = typeof(IShellItem).GUID;
                IShellItem shellItem;
                int created = SHCreateItemFromParsingName(fileName, IntPtr.Zero, ref shellItemId, out shellItem);
                if (created < 0)
                {
                    throw new COMException("The shell could not open " + fileName + ".", created);
                }

                IntPtr bitmap = IntPtr.Zero;
                try
                {
                    HResult result = ((IShellItemImageFactory)shellItem).GetImage(
                        new NativeSize { Width = width, Height = height }, options, out bitmap);
                    if (result != HResult.Ok)
                    {
                        throw new COMException("The shell has no image for " + fileName + ".", (int)result);
                    }

                    return Image.FromHbitmap(bitmap);
                }
                finally
                {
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

            [StructLayout(LayoutKind.Sequential)]
            internal struct NativeSize
            {
                public int Width;
                public int Height;
            }

            [ComImport]
            [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            internal interface IShellItem
            {
                void BindToHandler(IntPtr bindContext, [MarshalAs(UnmanagedType.LPStruct)] Guid handler, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceId, out IntPtr result);
                void GetParent(out IShellItem parent);
                void GetDisplayName(uint nameType, out IntPtr name);
                void GetAttributes(uint mask, out uint attributes);
                void Compare(IShellItem item, uint hint, out int order);
            }

            [ComImport]
            [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            internal interface IShellItemImageFactory
            {
                [PreserveSig]
                HResult GetImage([In, MarshalAs(UnmanagedType.Struct)] NativeSize size, [In] ThumbnailOptions options, [Out] out IntPtr bitmap);
            }

            [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
            internal static extern int SHCreateItemFromParsingName(
                [MarshalAs(UnmanagedType.LPWStr)] string path, IntPtr bindContext, ref Guid interfaceId,
                [MarshalAs(UnmanagedType.Interface)] out IShellItem item);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool DeleteObject(IntPtr handle);

            /// <summary>The file's thumbnail as a bitmap the caller disposes; throws when the shell has none.</summary>
            internal static Bitmap GetThumbnail(string path, int width, int height, ThumbnailOptions options)
            {
                Guid shellItemId = typeof(IShellItem).GUID;
                IShellItem item;
                int created = SHCreateItemFromParsingName(path, IntPtr.Zero, ref shellItemId, out item);
                if (created < 0) throw new ExternalException("The shell could not read the file.", created);
                IntPtr handle = IntPtr.Zero;
                try
                {
                    HResult result = ((IShellItemImageFactory)item).GetImage(new NativeSize { Width = width, Height = height }, options, out handle);
                    if (result != HResult.Ok) throw new ExternalException("The shell has no thumbnail of the file.", (int)result);
                    return Image.FromHbitmap(handle);
                }
                finally
                {
                    if (handle != IntPtr.Zero) DeleteObject(handle);
                    Marshal.ReleaseComObject(item);
                }
            }
        }
    }
}
