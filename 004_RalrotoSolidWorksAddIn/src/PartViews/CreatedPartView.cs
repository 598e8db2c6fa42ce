/*
 * Carries one created drawing view and its label note, together with the sheet regions, scale and
 * origin that the layout code reads and updates while sizing and placing the view.
 */
namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class CreatedPartView
    {
        public SolidWorks.Interop.sldworks.View View { get; set; }
        public SolidWorks.Interop.sldworks.Note Label { get; set; }
        public SheetRegion Geometry { get; set; }
        public SheetRegion Bounds { get; set; }
        public double Scale { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
    }
}
