/*
 * Three kinds of surface finish symbol: any process, material removal required, or removal
 * prohibited.
 */
namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal enum SurfaceFinishSymbolKind
    {
        AnyProcess,
        MaterialRemovalRequired,
        MaterialRemovalProhibited
    }
}
