/*
 * Holds an edge's curve, a bounds array and a type name as one value.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal sealed class PartEdgeShape
    {
        public Curve Curve { get; set; }
        public double[] Bounds { get; set; }
        public string Type { get; set; }
    }
}
