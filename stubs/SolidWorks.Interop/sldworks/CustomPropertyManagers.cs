// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// What ModelDocExtension.CustomPropertyManager gives: callers read it by configuration name
    /// ("" for the document).
    /// </summary>
    public interface CustomPropertyManagers
    {
        CustomPropertyManager this[string Configuration] { get; }
    }
}
