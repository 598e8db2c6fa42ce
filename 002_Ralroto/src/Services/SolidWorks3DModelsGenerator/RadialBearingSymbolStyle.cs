namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Surface or thin solid body for a radial bearing symbol.
    /// </summary>
    internal enum RadialBearingSymbolStyle
    {
        Surface,
        ThinSolid
    }
}
