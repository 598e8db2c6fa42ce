// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Unlike the real interop interface, this one has no COM import or GUID attributes, so a live
    /// SolidWorks drawing object cannot be cast to it; here it only lets callers compile.
    /// </summary>
    public interface DrawingDoc
    {
        Sheet get_Sheet(string Name);
        bool ActivateSheet(string name);
        bool ActivateView(string name);
        object GetCurrentSheet();
        object GetSheetNames();
        object GetViews();
        object GetFirstView();
        bool GetEditSheet();
        void EditSheet();
        void EditTemplate();
        void ForceRebuild();
        bool SetupSheet4(string name, int paperSize, int templateIn, double scale1, double scale2, bool firstAngle, string templateName, double width, double height, string propertyViewName);
        bool SetupSheet5(string name, int paperSize, int templateIn, double scale1, double scale2, bool firstAngle, string templateName, double width, double height, string propertyViewName, bool removeModifiedNotes);
        View CreateDrawViewFromModelView3(string modelName, string viewName, double x, double y, double z);
        View CreateUnfoldedViewAt3(double x, double y, double z, bool notAligned);
        View CreateRelativeView(string modelName, double x, double y, int frontDirection, int rightDirection);
        object CreateText2(string text, double x, double y, double z, double height, double angle);
        TableAnnotation InsertTableAnnotation2(bool useAnchorPoint, double x, double y, int anchorType, string tableTemplate, int rows, int columns);
        object InsertModelAnnotations3(int option, int types, bool allViews, bool duplicateDims, bool hiddenFeatureDims, bool usePlacementInSketch);
        int AutoDimension(int entities, int horizontalScheme, int horizontalOrigin, int verticalScheme, int verticalOrigin);
    }
}
