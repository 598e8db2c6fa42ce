// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// What ModelDoc2.CustomInfo gives: callers read it by field name, CustomInfo[name].
    /// </summary>
    public interface CustomInfoValues
    {
        string this[string FieldName] { get; }
    }
}
