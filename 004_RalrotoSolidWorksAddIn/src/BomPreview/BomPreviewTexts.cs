/*
 * Provides the localized texts for the BOM preview commands and report, each looked up under the
 * key "BomPreview." plus the property name.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    using Ralroto.SolidWorksAddIn.Localization;

    internal static class BomPreviewTexts
    {
        private const string Prefix = "BomPreview.";

        public static string SelectTable { get { return Get("SelectTable"); } }
        public static string ColumnTitle { get { return Get("ColumnTitle"); } }
        public static string ReportTitle { get { return Get("ReportTitle"); } }
        public static string ReportAddedFormat { get { return Get("ReportAddedFormat"); } }
        public static string ReportUpdatedFormat { get { return Get("ReportUpdatedFormat"); } }
        public static string ReportRemovedFormat { get { return Get("ReportRemovedFormat"); } }
        public static string ReportFailedFormat { get { return Get("ReportFailedFormat"); } }
        public static string ConfirmDeleteAll { get { return Get("ConfirmDeleteAll"); } }
        public static string ConfirmDeleteSelected { get { return Get("ConfirmDeleteSelected"); } }
        public static string DeletedFormat { get { return Get("DeletedFormat"); } }

        /// <summary>
        /// Every read calls AddInText.Get again with the full key and the bare name; nothing is
        /// cached here.
        /// </summary>
        private static string Get(string name)
        {
            return AddInText.Get(Prefix + name, name);
        }
    }
}
