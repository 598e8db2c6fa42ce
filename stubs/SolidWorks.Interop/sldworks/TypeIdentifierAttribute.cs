// Stand-in for SolidWorks' interop (SolidWorks is not on this machine).
// The embedded interop file (002_Ralroto/src/SolidWorks/Interop/sldworks) marks IAnnotation, IBody2
// and IDimension as embedded copies of a primary interop assembly. Built into this assembly, which
// is their only definition, that mark makes every project that references it look for the primary
// assembly and fail (CS1748). Declared in their namespace, this attribute is the one the embedded
// file binds to instead of System.Runtime.InteropServices.TypeIdentifierAttribute, so the
// interfaces build as ordinary COM interfaces; their GUIDs and DispIds stay as written.
namespace SolidWorks.Interop.sldworks
{
    internal sealed class TypeIdentifierAttribute : System.Attribute
    {
    }
}
