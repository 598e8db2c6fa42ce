/*
 * Mutable counters, all starting at zero, that the processing code fills in.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    // 変更点と失敗件数を 1 回の処理から返す。
    internal sealed class BomPreviewReport
    {
        public int Added { get; set; }
        public int Updated { get; set; }
        public int Removed { get; set; }
        public int Failed { get; set; }
    }
}
