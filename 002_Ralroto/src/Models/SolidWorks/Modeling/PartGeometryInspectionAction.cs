/*
 * Kinds of geometry inspection to run on a part.
 */
namespace ralroto.Models.SolidWorks.Modeling;

internal enum PartGeometryInspectionAction
{
    Summary,
    Check,
    Edges,
    Faces
}
