// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Unlike the real interop ModelDoc2, this interface has no COM import or GUID attributes, so a
    /// document object from running SolidWorks cannot be cast to it. Its members have no behaviour
    /// unless an ordinary class implements them.
    /// </summary>
    public interface ModelDoc2 : IModelDoc2
    {
        bool SaveBMP(string FileNameIn, int WidthIn, int HeightIn);
        object ActiveView { get; }
        object AddConfiguration3(string Name, string Comment, string AlternateName, int Options);
        bool AddCustomInfo2(string FieldName, int FieldType, string FieldValue);
        bool AddCustomInfo3(string Configuration, string FieldName, int FieldType, string FieldValue);
        object AddDiameterDimension2(double X, double Y, double Z);
        object AddDimension2(double X, double Y, double Z);
        object AddHorizontalDimension2(double X, double Y, double Z);
        object AddRadialDimension2(double X, double Y, double Z);
        object AddVerticalDimension2(double X, double Y, double Z);
        void BlankRefGeom();
        void BlankSketch();
        void ClearSelection();
        void ClearSelection2(bool All);
        ConfigurationManager ConfigurationManager { get; }
        object CreatePlanePerCurveAndPassPoint3(bool CurveTangent, bool LockToCurve);
        object CreatePlaneThruLineAndPt(bool Normal);
        CustomInfoValues CustomInfo { get; }
        CustomInfo2Values CustomInfo2 { get; }
        bool DeleteCustomInfo(string FieldName);
        bool DeleteCustomInfo2(string Configuration, string FieldName);
        void EditDelete();
        bool EditRebuild3();
        void EditSketch();
        ModelDocExtension Extension { get; }
        object FeatureByPositionReverse(int Position);
        FeatureManager FeatureManager { get; }
        object FirstFeature();
        bool ForceRebuild3(bool TopOnly);
        object GetConfigurationByName(string Name);
        object GetConfigurationNames();
        object GetCustomInfoNames();
        object GetCustomInfoNames2(string Configuration);
        string GetCustomInfoValue(string Configuration, string FieldName);
        object GetDependencies2(bool Traverse, bool SearchFlag, bool AddReadOnlyInfo);
        EquationMgr GetEquationMgr();
        int GetFeatureCount();
        object GetModelViewNames();
        string GetPathName();
        bool GetSaveFlag();
        object GetStandardViewRotation(int ViewId);
        string GetTitle();
        int GetUserPreferenceIntegerValue(int UserPreferenceValue);
        void GraphicsRedraw2();
        Feature IFirstFeature();
        bool InsertAxis2(bool AutoSize);
        void InsertHelix(bool Reversed, bool Clockwise, bool Tapered, bool Outward, int HelixDef, double Height, double Pitch, double Revolution, double TaperAngle, double StartAngle);
        object InsertNote(string Text);
        bool IsOpenedReadOnly();
        bool IsOpenedViewOnly();
        object MaterialPropertyValues { get; set; }
        object Parameter(string Name);
        void Rebuild(int Options);
        void Save();
        int Save2(bool Silent);
        bool Save3(int Options, ref int Errors, ref int Warnings);
        int SaveAsSilent(string NewName, bool SaveAsCopy);
        bool SelectByRay(double[] RayParameters, int SelectionType);
        SelectionMgr SelectionManager { get; }
        void SetSaveFlag();
        bool SetTitle2(string NewTitle);
        bool ShowConfiguration2(string ConfigurationName);
        void ShowNamedView2(string ViewName, int ViewId);
        void SketchAddConstraints(string IdStr);
        SketchManager SketchManager { get; }
        void SketchMirror();
        void ViewZoomtofit();
        void ViewZoomtofit2();
        bool Visible { get; set; }
        string get_CustomInfo(string FieldName);
        string get_CustomInfo2(string Configuration, string FieldName);
        string get_SummaryInfo(int FieldId);
        void set_SummaryInfo(int FieldId, string Text);
    }
}
