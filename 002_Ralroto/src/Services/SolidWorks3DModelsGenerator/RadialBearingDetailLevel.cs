/*
 * Eight detail levels for a radial bearing model, with AllConfigurations listed alongside the
 * single levels.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal enum RadialBearingDetailLevel
    {
        Envelope,
        Rings,
        RollingElements,
        SimplifiedIso,
        SimplifiedGost,
        SimplifiedIsoSolid,
        SimplifiedGostSolid,
        AllConfigurations
    }
}
