// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface CustomPropertyManager
    {
        int Add2(string FieldName, int FieldType, string FieldValue);
        int Add3(string FieldName, int FieldType, string FieldValue, int OverwriteExisting);
        int Delete(string FieldName);
        void Get2(string FieldName, out string ValOut, out string ResolvedValOut);
        void Get4(string FieldName, bool UseCached, out string ValOut, out string ResolvedValOut);
        object GetNames();
        int GetType2(string FieldName);
        int Set(string FieldName, string FieldValue);
    }
}
