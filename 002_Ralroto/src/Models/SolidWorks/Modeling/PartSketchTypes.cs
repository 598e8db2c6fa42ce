/*
 * Enums that describe part sketch requests: the action to take, and the entity, dimension and
 * relation types a sketch can use.
 */
namespace ralroto.Models.SolidWorks.Modeling;

internal enum PartSketchAction
{
    List,
    Read,
    Create,
    Edit,
    Delete,
    Frame
}

internal enum PartSketchDimensionType
{
    Length,
    Distance,
    HorizontalDistance,
    VerticalDistance,
    Radius,
    Diameter,
    Angle
}

internal enum PartSketchEntityType
{
    Line,
    Arc,
    Circle,
    Rectangle,
    Point
}

internal enum PartSketchRelationType
{
    Horizontal,
    Vertical,
    Coincident,
    Collinear,
    Parallel,
    Perpendicular,
    Tangent,
    Equal,
    Concentric,
    Midpoint,
    Fix,
    Coradial,
    Symmetric
}
