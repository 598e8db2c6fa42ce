/*
 * Plain data read from a BOM table: its id and the preview slots, each with its sheet, cell
 * rectangle, model path and configuration; the service addresses slots by their position in Slots.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    using System.Collections.Generic;

    internal sealed class BomPreviewSlot
    {
        public string SlotId { get; set; }
        public string SheetName { get; set; }
        public SheetRectangle Cell { get; set; }
        public string ModelPath { get; set; }
        public string Configuration { get; set; }
    }

    internal sealed class BomTableSnapshot
    {
        public string TableId { get; set; }
        public List<BomPreviewSlot> Slots { get; set; }
    }
}
