/*
 * Describes one part to draw: its path, configuration, open model and IsStandard flag.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewSource
    {
        public string Path { get; set; }
        public string Configuration { get; set; }
        public ModelDoc2 Model { get; set; }
        public bool IsStandard { get; set; }
    }
}
