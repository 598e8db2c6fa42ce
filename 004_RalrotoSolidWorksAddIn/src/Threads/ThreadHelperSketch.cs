/*
 * Bundles a helper sketch feature with its line, point and optional lead-in segment. IsComplete
 * checks only the feature and the point, so a helper with a null line or lead-in still counts as
 * complete.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Groups the feature and entities used when inserting a helper sketch.
    /// </summary>
    internal sealed class ThreadHelperSketch
    {
        public ThreadHelperSketch(Feature feature, SketchSegment line, SketchPoint point,
                                  SketchSegment leadIn = null)
        {
            Feature = feature;
            Line = line;
            Point = point;
            LeadIn = leadIn;
        }

        public Feature Feature { get; }
        public SketchSegment Line { get; }
        public SketchPoint Point { get; }
        public SketchSegment LeadIn { get; }

        public bool IsComplete()
        {
            return Feature != null && Point != null;
        }
    }
}
