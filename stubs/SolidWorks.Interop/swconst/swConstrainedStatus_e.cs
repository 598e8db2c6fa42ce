// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swConstrainedStatus_e
    {
        swFullyConstrained = 3,
        swUnderConstrained = 4,
        swOverConstrained = 5,
        swNoSolution = 6,
        swInvalidSolution = 7,
    }
}
