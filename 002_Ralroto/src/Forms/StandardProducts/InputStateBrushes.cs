/*
 * Builds each input-state brush once, as a static field, from fixed RGB bytes through Create, so
 * every use shares one frozen instance.
 */
using System.Windows.Media;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>
    /// Colours of input fields and notes: red for an error, blue for information.
    /// </summary>
    internal static class InputStateBrushes
    {
        public static readonly Brush ErrorAccent = Create(196, 43, 28);
        public static readonly Brush ErrorBackground = Create(253, 236, 234);
        public static readonly Brush InfoText = Create(23, 32, 51);
        public static readonly Brush InfoBackground = Create(234, 242, 251);
        public static readonly Brush InfoBorder = Create(168, 196, 230);

        private static Brush Create(byte red, byte green, byte blue)
        {
            var brush = new SolidColorBrush(Color.FromRgb(red, green, blue));
            // A frozen brush is read-only and can be used from any thread, so the shared static
            // instances work in every window, and any change to one throws.
            brush.Freeze();
            return brush;
        }
    }
}
