// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// What ModelDoc2.CustomInfo2 gives: callers read it by configuration and field name.
    /// </summary>
    public interface CustomInfo2Values
    {
        string this[string Configuration, string FieldName] { get; }
    }
}
