// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Declares part of SolidWorks' drawing View interface: naming, scale, annotations and table
    /// insertion. The real one has more members, and nothing here inserts a table or returns
    /// annotations without an implementing object.
    /// </summary>
    public interface View
    {
        string Name { get; }
        int Type { get; }
        double Angle { get; set; }
        object Position { get; set; }
        double ScaleDecimal { get; set; }
        object ScaleRatio { get; set; }
        int UseSheetScale { get; set; }
        bool UseParentScale { get; set; }
        string ReferencedConfiguration { get; set; }
        ModelDoc2 ReferencedDocument { get; }
        string GetName2();
        bool SetName2(string name);
        object GetNextView();
        object GetOutline();
        Sketch GetSketch();
        string GetReferencedModelName();
        int GetAnnotationCount();
        object GetAnnotations();
        object GetFirstAnnotation3();
        object GetNotes();
        int GetTableAnnotationCount();
        object GetTableAnnotations();
        object GetFaceHatches();
        object GetPolylines7(short crossHatchOption, out object data);
        bool SelectEntity(object entity, bool append);
        bool SetDisplayMode4(bool useParent, int mode, bool facetedHlr, bool edgesInShaded, bool tangentEdges);
        object InsertBomTable3(bool useAnchorPoint, double x, double y, int anchorType, int bomType, string configuration, string tableTemplate, bool hidden);
        object InsertBomTable4(bool useAnchorPoint, double x, double y, int anchorType, int bomType, string configuration, string tableTemplate, bool hidden, int indentedNumbering, bool detailedCutList);
        object InsertHoleTable3(bool useAnchorPoint, double x, double y, int anchorType, string startValue, string tableTemplate, int tagOrder, int tagStyle, object datums);
        object InsertWeldmentTable(bool useAnchorPoint, double x, double y, int anchorType, string configuration, string tableTemplate);
        object InsertWeldTable(bool useAnchorPoint, bool includeAnnotations, bool combineSameType, double x, double y, int anchorType, string configuration, string tableTemplate);
        object InsertPunchTable(bool useAnchorPoint, double x, double y, int anchorType, string startValue, string tableTemplate);
        object InsertBendTable(bool useAnchorPoint, double x, double y, int anchorType, string startValue, string tableTemplate);
    }
}
