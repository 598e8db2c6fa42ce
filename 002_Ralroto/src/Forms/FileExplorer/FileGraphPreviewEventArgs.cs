/*
 * Event data that carries a file path and a preview image, both fixed when it is constructed.
 */
using System;
using System.Windows.Media.Imaging;

namespace ralroto.Forms.FileExplorer
{
    internal sealed class FileGraphPreviewEventArgs : EventArgs
    {
        internal FileGraphPreviewEventArgs(string path, BitmapSource image)
        {
            Path = path;
            Image = image;
        }

        internal string Path { get; }
        internal BitmapSource Image { get; }
    }
}
