/*
 * Runs one chain selection on a drawing. It finds the seed in the current selection, reads every
 * candidate link from the seed's sketch or drawing view, traces the chain through them and selects
 * it. The result is NoLineSelected, LineNotFound, or Selected with the number of traced links.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class LineChainService
    {
        private readonly SldWorks _application;

        public LineChainService(SldWorks application)
        {
            _application = application;
        }

        public LineChainResult SelectChain(ModelDoc2 drawing)
        {
            var selection = (SelectionMgr)drawing.SelectionManager;
            var seed = LineChainSeed.GetLastSelected(selection);
            if (seed == null)
            {
                return new LineChainResult(LineChainStatus.NoLineSelected, 0);
            }

            var linkSet = ReadLinks(seed);
            // No seeds means the selected entity matched no link read from its sketch or view, so
            // nothing is traced.
            if (linkSet.Seeds.Count == 0)
            {
                return new LineChainResult(LineChainStatus.LineNotFound, 0);
            }

            var chain = LineChainTracer.Trace(linkSet);
            LineChainSelector.Select(_application, selection, seed.View, chain);
            return new LineChainResult(LineChainStatus.Selected, chain.Count);
        }

        private ChainLinkSet ReadLinks(LineChainSeed seed)
        {
            // Edges go to the view reader together with the seed's view, while sketch segments
            // carry no view and are read from their own sketch.
            var segment = seed.Entity as SketchSegment;
            if (segment == null)
            {
                return ViewChainReader.Read(_application, seed.View, seed.Entity);
            }

            return SketchChainReader.Read(_application, segment);
        }
    }
}
