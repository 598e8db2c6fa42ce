namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Cross-section of a nail shank: round, square or oval.
    /// </summary>
    internal enum NailShankSection
    {
        Round,
        Square,
        Oval
    }
}
