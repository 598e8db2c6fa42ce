// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swMateType_e
    {
        swMateCOINCIDENT,
        swMateCONCENTRIC,
        swMatePERPENDICULAR,
        swMatePARALLEL,
        swMateTANGENT,
        swMateDISTANCE,
        swMateANGLE,
    }
}
