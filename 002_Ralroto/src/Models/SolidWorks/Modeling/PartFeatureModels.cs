/*
 * Options for part features: extrude end conditions, loft tangency, boss or cut operations, and
 * create or delete actions.
 */
namespace ralroto.Models.SolidWorks.Modeling;

internal enum ExtrudeEndCondition
{
    Blind,
    MidPlane,
    ThroughAll,
    UpToNext
}

internal enum LoftTangency
{
    None,
    NormalToProfile
}

internal enum PartFeatureAction
{
    Create,
    Delete
}

internal enum PartFeatureOperation
{
    Boss,
    Cut
}

internal enum PartFilletAction
{
    Create,
    Delete
}
