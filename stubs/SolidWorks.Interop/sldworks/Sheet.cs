// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Unlike the interop's Sheet, this has no COM import or GUID attributes, so a live drawing
    /// sheet cannot be cast to it.
    /// </summary>
    public interface Sheet
    {
        TableAnchor get_TableAnchor(int Type);
        string CustomPropertyView { get; }
        bool SheetFormatVisible { get; set; }
        TitleBlock TitleBlock { get; }
        string GetName();
        object GetProperties();
        object GetProperties2();
        bool SetProperties(int paperSize, int templateIn, double scale1, double scale2, bool firstAngle, double width, double height);
        bool SetScale(double scale1, double scale2, bool firstAngle, bool updateViews);
        int GetSize(ref double width, ref double height);
        string GetSheetFormatName();
        string GetTemplateName();
        void SetTemplateName(string name);
        int ReloadTemplate(bool keepModifications);
        bool SaveFormat(string path);
        Sketch GetTemplateSketch();
        object InsertRevisionTable2(bool useAnchorPoint, double x, double y, int anchorType, string tableTemplate, int symbolShape, bool autoUpdateZoneCells);
    }
}
