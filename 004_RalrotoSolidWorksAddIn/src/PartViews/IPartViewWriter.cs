/*
 * Declares a disposable writer that creates part views, scales them, adds labels, measures label
 * bounds, places each view in a sheet region, draws borders and completes.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal interface IPartViewWriter : IDisposable
    {
        IReadOnlyList<CreatedPartView> Views { get; }

        void CreateView(PartViewSource part);

        void SetScale(CreatedPartView item, double scale);

        void CreateLabel(CreatedPartView item, PartViewOptions options);

        SheetRegion GetLabelBounds(CreatedPartView item);

        void PlaceView(CreatedPartView item, SheetRegion bounds);

        void CreateBorders();

        void Complete();
    }
}
