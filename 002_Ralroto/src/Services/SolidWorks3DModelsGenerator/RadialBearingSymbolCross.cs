namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Upright or diagonal cross in a radial bearing symbol.
    /// </summary>
    internal enum RadialBearingSymbolCross
    {
        Upright,
        Diagonal
    }
}
