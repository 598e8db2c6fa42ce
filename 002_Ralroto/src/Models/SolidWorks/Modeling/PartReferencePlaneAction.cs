/*
 * Actions on part reference planes: list, create or delete.
 */
namespace ralroto.Models.SolidWorks.Modeling;

internal enum PartReferencePlaneAction
{
    List,
    Create,
    Delete
}
