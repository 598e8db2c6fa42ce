using System;
using System.Runtime.InteropServices;

namespace ralroto.Services.Windows
{
    /// <summary>The Windows folder picker (IFileOpenDialog with the pick-folders option).</summary>
    internal sealed class NativeFolderPickerService
    {
        private const uint PickFolders = 0x00000020;
        private const uint ForceFileSystem = 0x00000040;
        private const uint PathMustExist = 0x00000800;
        private const uint FileSystemPath = 0x80058000;
        /// <summary>
        /// The HRESULT Show returns when the user closes the dialog without choosing.
        /// </summary>
        private const int Cancelled = unchecked((int)0x800704C7);

        /// <summary>The chosen folder, or "" when the user cancels.</summary>
        public string SelectFolder(IntPtr owner, string title, string initialFolder, string okButtonLabel)
        {
            // ComImport lets new create the COM object registered under FileOpenDialog's class
            // GUID.
            var dialog = (IFileOpenDialog)new FileOpenDialog();
            try
            {
                uint options;
                // The current options are read and combined, so the dialog's defaults are kept.
                dialog.GetOptions(out options);
                dialog.SetOptions(options | PickFolders | ForceFileSystem | PathMustExist);
                if (!string.IsNullOrEmpty(title)) dialog.SetTitle(title);
                if (!string.IsNullOrEmpty(okButtonLabel)) dialog.SetOkButtonLabel(okButtonLabel);
                SetFolder(dialog, initialFolder);

                // Show keeps its HRESULT, so a cancel arrives as a value. Any other failure is
                // thrown on the next line.
                int result = dialog.Show(owner);
                if (result == Cancelled) return "";
                Marshal.ThrowExceptionForHR(result);

                IShellItem item;
                dialog.GetResult(out item);
                try
                {
                    string path;
                    // Asks for a file-system path; ForceFileSystem allows only items that have
                    // one.
                    item.GetDisplayName(FileSystemPath, out path);
                    return path ?? "";
                }
                finally
                {
                    // Released in finally blocks, so the COM objects are freed even when a call
                    // throws.
                    Marshal.ReleaseComObject(item);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        private static void SetFolder(IFileOpenDialog dialog, string folder)
        {
            // A blank or missing folder lets the dialog open where it would by default.
            if (string.IsNullOrWhiteSpace(folder) || !System.IO.Directory.Exists(folder)) return;
            Guid shellItemId = typeof(IShellItem).GUID;
            IShellItem item;
            // A negative HRESULT is a failure; the initial folder is then skipped without error.
            if (SHCreateItemFromParsingName(folder, IntPtr.Zero, ref shellItemId, out item) < 0) return;
            try
            {
                dialog.SetFolder(item);
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            IntPtr bindContext,
            ref Guid interfaceId,
            [MarshalAs(UnmanagedType.Interface)] out IShellItem item);

        [ComImport]
        [Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }

        // Vtable order of IModalWindow, IFileDialog and IFileOpenDialog; unused slots are kept as
        // placeholders.
        [ComImport]
        [Guid("D57C7288-D4AD-4768-BE02-9D969532D960")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            /// <summary>
            /// Returns the HRESULT instead of throwing.
            /// </summary>
            [PreserveSig]
            int Show(IntPtr owner);
            void SetFileTypes();
            void SetFileTypeIndex();
            void GetFileTypeIndex();
            void Advise();
            void Unadvise();
            void SetOptions(uint options);
            void GetOptions(out uint options);
            void SetDefaultFolder(IShellItem item);
            void SetFolder(IShellItem item);
            void GetFolder();
            void GetCurrentSelection();
            void SetFileName();
            void GetFileName();
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
            void SetFileNameLabel();
            void GetResult(out IShellItem item);
        }

        [ComImport]
        [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            /// <summary>
            /// Placeholders that keep GetDisplayName in the third slot.
            /// </summary>
            void BindToHandler();
            void GetParent();
            void GetDisplayName(uint type, [MarshalAs(UnmanagedType.LPWStr)] out string name);
        }
    }
}
