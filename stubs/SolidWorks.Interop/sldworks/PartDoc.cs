// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Lacks the interop's COM import and GUID attributes, so a live SolidWorks part cannot be cast
    /// to it.
    /// </summary>
    public interface PartDoc
    {
        object FeatureByName(string Name);
        object GetBodies2(int BodyType, bool BVisibleOnly);
        string GetEntityName(object Entity);
        string GetMaterialPropertyName2(string ConfigName, out string Database);
        MaterialVisualPropertiesData GetMaterialVisualProperties();
        object GetPartBox(bool NoUpdate);
        string MaterialUserName { get; set; }
        bool SetEntityName(object Entity, string EntityName);
        void SetMaterialPropertyName2(string ConfigName, string Database, string Name);
        bool SetMaterialVisualProperties(MaterialVisualPropertiesData MaterialVisualProperties, int ConfigurationOption, object ConfigurationNames);
    }
}
