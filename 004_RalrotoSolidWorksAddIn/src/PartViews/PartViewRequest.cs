/*
 * Pairs the part sources to lay out with the label and border options used for them.
 */
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewRequest
    {
        public IReadOnlyList<PartViewSource> Parts { get; set; }
        public PartViewOptions Options { get; set; }
    }
}
