namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Selects the nominal or core body of a plasterboard screw.
    /// </summary>
    internal enum PlasterboardScrewBodyKind
    {
        Nominal,
        Core
    }
}
