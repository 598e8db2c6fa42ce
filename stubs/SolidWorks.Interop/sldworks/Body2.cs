// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Lacks the interop's ComImport and Guid, so COM objects cannot cast.
    /// </summary>
    public interface Body2
    {
        int GetFaceCount();

        object GetMassProperties(double Density);

        bool GetExtremePoint(
            double X,
            double Y,
            double Z,
            out double Outx,
            out double Outy,
            out double Outz);

        int GetType();

        object GetBodyBox();

        int GetEdgeCount();

        object GetEdges();

        object MaterialPropertyValues2
        {
            get;
            set;
        }

        FaultEntity Check3
        {
            get;
        }

        Texture GetTexture(string Config_name);

        string Name
        {
            get;
            set;
        }

        bool Select2(
            bool Append,
            SelectData Data);

        object GetVertices();

        bool RemoveMaterialProperty(
            int Config_opt,
            object Config_names);

        object GetFaces();

        bool IsSheetMetal();

        string GetMaterialPropertyName(
            string ConfigName,
            out string Database);

        object GetFeatures();
    }
}
