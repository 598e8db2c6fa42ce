// Stand-in for a SolidWorks model document (SolidWorks is not on this machine): a model with the
// configurations its caller gives it, for the main table's load. Other members are not called there.
using System;
using System.Collections.Generic;

namespace SolidWorks.Interop.sldworks
{
    public sealed class StandInModelDoc : ModelDoc2
    {
        /// <summary>The model's configuration names, in the order SolidWorks lists them.</summary>
        public List<string> Configurations { get; } = new List<string>();

        public object GetConfigurationNames() => Configurations.ToArray();
        int IModelDoc2.GetType() => throw new NotImplementedException();

        public bool SaveBMP(string FileNameIn, int WidthIn, int HeightIn) => throw new NotImplementedException();
        public object ActiveView => throw new NotImplementedException();
        public object AddConfiguration3(string Name, string Comment, string AlternateName, int Options) => throw new NotImplementedException();
        public bool AddCustomInfo2(string FieldName, int FieldType, string FieldValue) => throw new NotImplementedException();
        public bool AddCustomInfo3(string Configuration, string FieldName, int FieldType, string FieldValue) => throw new NotImplementedException();
        public object AddDiameterDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddHorizontalDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddRadialDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddVerticalDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public void BlankRefGeom() => throw new NotImplementedException();
        public void BlankSketch() => throw new NotImplementedException();
        public void ClearSelection() => throw new NotImplementedException();
        public void ClearSelection2(bool All) => throw new NotImplementedException();
        public ConfigurationManager ConfigurationManager => throw new NotImplementedException();
        public object CreatePlanePerCurveAndPassPoint3(bool CurveTangent, bool LockToCurve) => throw new NotImplementedException();
        public object CreatePlaneThruLineAndPt(bool Normal) => throw new NotImplementedException();
        public CustomInfoValues CustomInfo => throw new NotImplementedException();
        public CustomInfo2Values CustomInfo2 => throw new NotImplementedException();
        public bool DeleteCustomInfo(string FieldName) => throw new NotImplementedException();
        public bool DeleteCustomInfo2(string Configuration, string FieldName) => throw new NotImplementedException();
        public void EditDelete() => throw new NotImplementedException();
        public bool EditRebuild3() => throw new NotImplementedException();
        public void EditSketch() => throw new NotImplementedException();
        public ModelDocExtension Extension => throw new NotImplementedException();
        public string this[int FieldId] { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public object FeatureByPositionReverse(int Position) => throw new NotImplementedException();
        public FeatureManager FeatureManager => throw new NotImplementedException();
        public object FirstFeature() => throw new NotImplementedException();
        public bool ForceRebuild3(bool TopOnly) => throw new NotImplementedException();
        public object GetConfigurationByName(string Name) => throw new NotImplementedException();
        public object GetCustomInfoNames() => throw new NotImplementedException();
        public object GetCustomInfoNames2(string Configuration) => throw new NotImplementedException();
        public string GetCustomInfoValue(string Configuration, string FieldName) => throw new NotImplementedException();
        public object GetDependencies2(bool Traverse, bool SearchFlag, bool AddReadOnlyInfo) => throw new NotImplementedException();
        public EquationMgr GetEquationMgr() => throw new NotImplementedException();
        public int GetFeatureCount() => throw new NotImplementedException();
        public object GetModelViewNames() => throw new NotImplementedException();
        public string GetPathName() => throw new NotImplementedException();
        public bool GetSaveFlag() => throw new NotImplementedException();
        public object GetStandardViewRotation(int ViewId) => throw new NotImplementedException();
        public string GetTitle() => throw new NotImplementedException();
        public int GetUserPreferenceIntegerValue(int UserPreferenceValue) => throw new NotImplementedException();
        public void GraphicsRedraw2() => throw new NotImplementedException();
        public Feature IFirstFeature() => throw new NotImplementedException();
        public bool InsertAxis2(bool AutoSize) => throw new NotImplementedException();
        public void InsertHelix(bool Reversed, bool Clockwise, bool Tapered, bool Outward, int HelixDef, double Height, double Pitch, double Revolution, double TaperAngle, double StartAngle) => throw new NotImplementedException();
        public object InsertNote(string Text) => throw new NotImplementedException();
        public bool IsOpenedReadOnly() => throw new NotImplementedException();
        public bool IsOpenedViewOnly() => throw new NotImplementedException();
        public object MaterialPropertyValues { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public object Parameter(string Name) => throw new NotImplementedException();
        public void Rebuild(int Options) => throw new NotImplementedException();
        public void Save() => throw new NotImplementedException();
        public int Save2(bool Silent) => throw new NotImplementedException();
        public bool Save3(int Options, ref int Errors, ref int Warnings) => throw new NotImplementedException();
        public int SaveAsSilent(string NewName, bool SaveAsCopy) => throw new NotImplementedException();
        public bool SelectByRay(double[] RayParameters, int SelectionType) => throw new NotImplementedException();
        public SelectionMgr SelectionManager => throw new NotImplementedException();
        public void SetSaveFlag() => throw new NotImplementedException();
        public bool SetTitle2(string NewTitle) => throw new NotImplementedException();
        public bool ShowConfiguration2(string ConfigurationName) => throw new NotImplementedException();
        public void ShowNamedView2(string ViewName, int ViewId) => throw new NotImplementedException();
        public void SketchAddConstraints(string IdStr) => throw new NotImplementedException();
        public SketchManager SketchManager => throw new NotImplementedException();
        public void SketchMirror() => throw new NotImplementedException();
        public void ViewZoomtofit() => throw new NotImplementedException();
        public void ViewZoomtofit2() => throw new NotImplementedException();
        public bool Visible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string get_CustomInfo(string FieldName) => throw new NotImplementedException();
        public string get_CustomInfo2(string Configuration, string FieldName) => throw new NotImplementedException();
    }
}
