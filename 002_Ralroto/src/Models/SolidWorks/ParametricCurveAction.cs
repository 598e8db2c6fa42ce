/*
 * Actions for parametric curves: list, create, edit or delete.
 */
namespace ralroto.Models.SolidWorks;

internal enum ParametricCurveAction
{
    List,
    Create,
    Edit,
    Delete
}
