/*
 * Pairs one PartViewLinkKind with its list of names for the settings window.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewLabelSource
    {
        public PartViewLinkKind Kind { get; set; }
        public IReadOnlyList<string> Names { get; set; }
    }
}
