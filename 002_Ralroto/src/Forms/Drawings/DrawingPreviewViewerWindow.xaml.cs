using System.Windows.Media.Imaging;
using ralroto.Forms.Common;

namespace ralroto.Forms.Drawings
{
    /// <summary>Shows a model or drawing preview at full size.</summary>
    internal partial class DrawingPreviewViewerWindow : DesktopWindow
    {
        public DrawingPreviewViewerWindow(BitmapSource image)
        {
            InitializeComponent();
            PreviewImage.Source = image;
        }
    }
}
