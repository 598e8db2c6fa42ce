// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swArrowStyle_e
    {
        swOPEN_ARROWHEAD,
        swCLOSED_ARROWHEAD,
        swSLASH_ARROWHEAD,
        swDOT_ARROWHEAD,
        swORIGIN_ARROWHEAD,
        swWIDE_ARROWHEAD,
        swISOWIDE_ARROWHEAD,
        swRUS_ARROWHEAD,
        swCLOSETOP_ARROWHEAD,
        swCLOSEBOT_ARROWHEAD,
        swNO_ARROWHEAD,
        swSHOULDER_ARROWHEAD,
        swSMART_ARROWHEAD,
    }
}
