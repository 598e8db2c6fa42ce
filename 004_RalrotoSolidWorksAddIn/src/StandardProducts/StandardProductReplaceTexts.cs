/*
 * Supplies the localized strings of the Replace command. Each is looked up under the
 * StandardProductReplace. prefix, with its English text as the fallback, and read anew on every
 * access.
 */
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.StandardProducts
{
    /// <summary>
    /// Texts of the Replace command.
    /// </summary>
    internal static class StandardProductReplaceTexts
    {
        private const string Prefix = "StandardProductReplace.";

        public static string MenuItem { get { return Get("MenuItem", "Replace"); } }
        public static string MenuHint { get { return Get("MenuHint", "Replace with another size of the same standard"); } }
        public static string MixedSelection { get { return Get("MixedSelection", "Select instances of one standard product only."); } }
        public static string NestedComponent { get { return Get("NestedComponent", "Open the subassembly that contains this component and replace it there."); } }
        public static string RequestNotSaved { get { return Get("RequestNotSaved", "The replace request could not be passed to RALROTO. See the RALROTO Add-in diagnostics log."); } }

        private static string Get(string name, string fallback)
        {
            // For example, MenuItem looks up StandardProductReplace.MenuItem and falls back to
            // "Replace".
            return AddInText.Get(Prefix + name, fallback);
        }
    }
}
