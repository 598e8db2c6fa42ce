/*
 * Records the sheet rectangle, its free area, and the occupied regions that new views must keep
 * clear of.
 */
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewSheetSnapshot
    {
        public SheetRegion Sheet { get; set; }
        public double FreeArea { get; set; }
        public List<SheetRegion> Occupied { get; } = new List<SheetRegion>();
    }
}
