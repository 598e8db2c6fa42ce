namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Parallel flanges or one of three sloped-flange modes.
    /// </summary>
    internal enum RolledSteelFlangeMode
    {
        Parallel,
        SlopeGauge,
        SlopeAtRoot,
        SlopeAtToe
    }
}
