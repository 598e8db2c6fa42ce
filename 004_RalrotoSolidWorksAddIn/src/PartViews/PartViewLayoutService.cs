/*
 * Creates one view per part through a writer and scales each view to a share of the free sheet
 * area. It then adds labels and searches for a layout, shrinking all views by a factor of 0.8 each
 * round until every footprint fits, no view can shrink further, or the round limit is reached.
 * Placed views are moved, borders are drawn if requested, and the writer is completed; the report
 * counts created and placed views. The public overload disposes the writer it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewLayoutService
    {
        private const int MaximumScaleAttempts = 24;
        private const double ScaleReduction = 0.8;
        private const double MinimumGeometrySize = 0.001;

        public PartViewLayoutReport CreateViews(SolidWorks.Interop.sldworks.ModelDoc2 drawing, IReadOnlyList<PartViewSource> parts, PartViewOptions options, PartViewSheetSnapshot snapshot)
        {
            using (var writer = new PartViewWriter(drawing))
                return CreateViews(writer, parts, options, snapshot);
        }

        internal PartViewLayoutReport CreateViews(IPartViewWriter writer, IReadOnlyList<PartViewSource> parts, PartViewOptions options, PartViewSheetSnapshot snapshot)
        {
            foreach (var value in parts) writer.CreateView(value);
            // With no minimum sizes, the largest preferred free region is chosen. The area used is
            // the smaller of that region's area and the snapshot's free area.
            var areaRegion = GetLayoutRegion(snapshot, new SheetRegion[0]);
            var regionAvailableArea = Math.Min(snapshot.FreeArea, areaRegion?.Area ?? snapshot.FreeArea);
            foreach (var item in writer.Views)
            {
                // Each view gets an equal share, since the count is the total number of views.
                var areaScale = PartViewLayoutPlanner.GetAreaScale(regionAvailableArea, writer.Views.Count, item.Geometry, item.Scale, areaRegion ?? snapshot.Sheet);
                writer.SetScale(item, areaScale);
                writer.CreateLabel(item, options);
            }
            var layout = GetLayout(writer, snapshot);
            for (var index = 0; index < layout.Length; index++)
            {
                if (layout[index] != null)
                    writer.PlaceView(writer.Views[index], layout[index]);
            }
            if (options.DrawBorders) writer.CreateBorders();
            writer.Complete();
            return new PartViewLayoutReport { Created = writer.Views.Count, Placed = layout.Count(region => region != null) };
        }

        private static SheetRegion[] GetLayout(IPartViewWriter writer, PartViewSheetSnapshot snapshot)
        {
            // With no free area nothing is placed, but the views and labels are still created and
            // the writer still completes.
            if (snapshot.FreeArea <= 0) return new SheetRegion[writer.Views.Count];
            var minimumSizes = writer.Views.Select(item => GetMinimumFootprint(writer, item)).ToArray();
            // Minimum sizes treat each geometry as shrunk to MinimumGeometrySize, so the chosen
            // region can at least hold every label.
            var region = GetLayoutRegion(snapshot, minimumSizes);
            if (region == null) return new SheetRegion[writer.Views.Count];
            var placements = new SheetRegion[writer.Views.Count];
            for (var attempt = 0; attempt < MaximumScaleAttempts; attempt++)
            {
                // Footprints are rebuilt each round, because SetScale changes geometry and label
                // bounds.
                var footprints = writer.Views.Select(item => PartViewLayoutPlanner.GetFootprint(item.Geometry, writer.GetLabelBounds(item))).ToArray();
                placements = PartViewLayoutPlanner.GetPlacements(region, new List<SheetRegion>(), footprints);
                if (placements.All(item => item != null)) return placements;
                // When no view can shrink further, the partial placement is returned.
                if (!ReduceScales(writer)) return placements;
            }

            // After the last round, the final reduction has not been planned yet, so planning runs
            // once more at the latest scales.
            return PartViewLayoutPlanner.GetPlacements(region, new List<SheetRegion>(), writer.Views.Select(item => PartViewLayoutPlanner.GetFootprint(item.Geometry, writer.GetLabelBounds(item))).ToArray());
        }

        private static SheetRegion GetLayoutRegion(PartViewSheetSnapshot snapshot, IReadOnlyList<SheetRegion> minimumSizes)
        {
            var margin = PartViewLayoutPlanner.Gap;
            // A sheet no wider or taller than two margins yields null.
            if (snapshot.Sheet.Width <= 2 * margin || snapshot.Sheet.Height <= 2 * margin) return null;
            var region = new SheetRegion(snapshot.Sheet.Left + margin, snapshot.Sheet.Bottom + margin,
                snapshot.Sheet.Width - 2 * margin, snapshot.Sheet.Height - 2 * margin);
            return PartViewLayoutPlanner.GetPreferredRegion(region, snapshot.Occupied, minimumSizes);
        }

        private static SheetRegion GetMinimumFootprint(IPartViewWriter writer, CreatedPartView item)
        {
            var label = writer.GetLabelBounds(item);
            return PartViewLayoutPlanner.GetFootprint(new SheetRegion(0, 0, MinimumGeometrySize, MinimumGeometrySize), label);
        }

        private static bool ReduceScales(IPartViewWriter writer)
        {
            var reduced = false;
            foreach (var item in writer.Views)
            {
                // Views whose geometry is already at most MinimumGeometrySize keep their scale.
                // For the others, rounding applies: scale 1 × 0.8 rounds to 1:1.3, about 0.769.
                if (Math.Max(item.Geometry.Width, item.Geometry.Height) <= MinimumGeometrySize) continue;
                var target = PartViewLayoutPlanner.GetRoundedScale(item.Scale * ScaleReduction);
                if (target >= item.Scale) continue;
                writer.SetScale(item, target);
                reduced = true;
            }
            return reduced;
        }
    }
}
