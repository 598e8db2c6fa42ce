/*
 * Bundles one equation spline found by ParametricCurveFinder with its SolidWorks objects,
 * read-back data and its sketch's segment total.
 */
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.Curves
{
    internal sealed class ParametricCurveMatch
    {
        public Feature Feature { get; set; }
        public SketchSegment Segment { get; set; }
        public SketchSpline Spline { get; set; }
        public ParametricCurveInfo Info { get; set; }
        public ParametricCurveOptions Options { get; set; }
        public int SegmentCount { get; set; }
    }
}
