/*
 * Holds the chosen preview style and view. Code turns the pair into a string for cache keys and
 * log text, leaving out View for thumbnails.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// BOM 画像作成の選択項目。
    /// </summary>
    internal sealed class BomPreviewOptions
    {
        public BomPreviewOptions(BomPreviewStyle style, BomPreviewView view)
        {
            Style = style;
            View = view;
        }

        /// <summary>
        /// Each read returns a new instance.
        /// </summary>
        public static BomPreviewOptions Default
        {
            get { return new BomPreviewOptions(BomPreviewStyle.Thumbnail, BomPreviewView.Isometric); }
        }

        public BomPreviewStyle Style { get; }
        public BomPreviewView View { get; }

        public string Code
        {
            get
            {
                // Example: Lines with Isometric gives "Lines-Isometric"; any Thumbnail gives
                // "thumbnail".
                return Style == BomPreviewStyle.Thumbnail
                    ? "thumbnail"
                    : Style.ToString() + "-" + View.ToString();
            }
        }
    }
}
