// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    /// <summary>
    /// Values here are positions from 0, not set to the interop's numbers.
    /// </summary>
    public enum swConstraintType_e
    {
        swConstraintType_DISTANCE,
        swConstraintType_ANGLE,
        swConstraintType_RADIUS,
        swConstraintType_DIAMETER,
        swConstraintType_HORIZONTAL,
        swConstraintType_HORIZPOINTS,
        swConstraintType_VERTICAL,
        swConstraintType_VERTPOINTS,
        swConstraintType_COINCIDENT,
        swConstraintType_COLINEAR,
        swConstraintType_PARALLEL,
        swConstraintType_PERPENDICULAR,
        swConstraintType_TANGENT,
        swConstraintType_SAMELENGTH,
        swConstraintType_CONCENTRIC,
        swConstraintType_ATMIDDLE,
        swConstraintType_FIXED,
        swConstraintType_CORADIAL,
        swConstraintType_SYMMETRIC,
    }
}
