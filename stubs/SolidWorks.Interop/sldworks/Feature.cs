// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// This plain interface carries no COM import or GUID attributes, unlike the interop's Feature,
    /// so a feature object returned by SolidWorks cannot be cast to it.
    /// </summary>
    public interface Feature
    {
        CustomPropertyManager CustomPropertyManager { get; }
        object GetChildren();
        object GetDefinition();
        int GetErrorCode2(out bool IsWarning);
        object GetFaces();
        object GetFirstDisplayDimension();
        Feature GetFirstSubFeature();
        int GetID();
        object GetMaterialPropertyValues2(int ConfigurationOption, object ConfigurationNames);
        object GetNextDisplayDimension(object DisplayDimension);
        Feature GetNextFeature();
        Feature GetNextSubFeature();
        object GetSpecificFeature2();
        Texture GetTexture(string ConfigurationName);
        string GetTypeName();
        string GetTypeName2();
        bool IsSuppressed();
        object IsSuppressed2(int ConfigurationOption, object ConfigurationNames);
        bool ModifyDefinition(object Definition, ModelDoc2 TopDoc, object Component);
        string Name { get; set; }
        object Parameter(string Name);
        bool RemoveMaterialProperty2(int ConfigurationOption, object ConfigurationNames);
        bool Select2(bool Append, int Mark);
        bool SetSuppression2(int SuppressionState, int ConfigurationOption, object ConfigurationNames);
        int Visible { get; }
    }
}
