/*
 * Supplies the user-facing line chain messages. Each one is looked up through AddInText under the
 * LineChain. prefix (SelectLine becomes LineChain.SelectLine) every time the property is read.
 */
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class LineChainTexts
    {
        private const string Prefix = "LineChain.";

        public static string SelectLine => Get("SelectLine");

        public static string LineNotFound => Get("LineNotFound");

        public static string SelectFailed => Get("SelectFailed");

        private static string Get(string name)
        {
            return AddInText.Get(Prefix + name, name);
        }
    }
}
