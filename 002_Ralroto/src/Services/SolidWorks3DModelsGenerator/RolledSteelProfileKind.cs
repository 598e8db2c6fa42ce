namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Channel, I-beam or angle rolled steel profile.
    /// </summary>
    internal enum RolledSteelProfileKind
    {
        Channel,
        IBeam,
        Angle
    }
}
