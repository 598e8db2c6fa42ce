// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// This interface has no COM import or GUID attributes, unlike the interop's ModelDocExtension,
    /// so the extension object SolidWorks returns cannot be cast to it. Saving, selection and
    /// preference calls declared here only take effect through whatever ordinary class implements
    /// them.
    /// </summary>
    public interface ModelDocExtension
    {
        bool AddDisplayStateSpecificRenderMaterial(RenderMaterial Material, int Option, object DisplayStateNames, out int[] Ids, out int Errors);
        MassProperty CreateMassProperty();
        RenderMaterial CreateRenderMaterial(string FileName);
        CustomPropertyManagers CustomPropertyManager { get; }
        bool DeleteSelection2(int Options);
        bool FinishRecordingUndoObject2(string Name, bool Hidden);
        Feature GetLastFeatureAdded();
        object GetNamedViewRotation(string ViewName);
        object GetObjectByPersistReference3(object PersistId, out int ErrorCode);
        object GetPersistReference3(object Object);
        object GetRenderMaterials2(int Option, object ConfigurationNames);
        Texture GetTexture(string ConfigurationName);
        bool GetWhatsWrong(out object Features, out object ErrorCodes, out object Warnings);
        int GetWhatsWrongCount();
        object InsertGeneralToleranceTableAnnotation(string TableTemplate, int Anchor, int AnchorType);
        SFSymbol InsertSurfaceFinishSymbol3(int SymbolType, int LeaderType, double LocX, double LocY, double LocZ, int LaySymbol, int ArrowType, string MachAllowance, string OtherVals, string ProdMethod, string SampleLen, string MaxRoughness, string MinRoughness, string RoughnessSpacing);
        object InsertTitleBlockTable(string TableTemplate, int Anchor, int AnchorType);
        int IsSamePersistentID(object PersistId1, object PersistId2);
        bool RemoveMaterialProperty(int ConfigurationOption, object ConfigurationNames);
        bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);
        bool SaveAs3(string Name, int Version, int Options, object ExportData, object AdvancedSaveAsOptions, ref int Errors, ref int Warnings);
        void StartRecordingUndoObject();
        int ToolboxPartType { get; }
        CustomPropertyManager get_CustomPropertyManager(string Configuration);
        double GetUserPreferenceDouble(int UserPreference, int UserPreferenceOption);
        int GetUserPreferenceInteger(int UserPreference, int UserPreferenceOption);
        string GetUserPreferenceString(int UserPreference, int UserPreferenceOption);
        TextFormat GetUserPreferenceTextFormat(int UserPreference, int UserPreferenceOption);
        bool GetUserPreferenceToggle(int UserPreference, int UserPreferenceOption);
        bool LoadDraftingStandard(string FileName);
        bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption);
        bool SetUserPreferenceDouble(int UserPreference, int UserPreferenceOption, double Value);
        bool SetUserPreferenceInteger(int UserPreference, int UserPreferenceOption, int Value);
        bool SetUserPreferenceString(int UserPreference, int UserPreferenceOption, string Value);
        bool SetUserPreferenceTextFormat(int UserPreference, int UserPreferenceOption, TextFormat Value);
        bool SetUserPreferenceToggle(int UserPreference, int UserPreferenceOption, bool OnFlag);
    }
}
