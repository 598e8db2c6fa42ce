namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Round, square or RoundSquare ends for a parallel key.
    /// </summary>
    internal enum ParallelKeyEnds
    {
        Round,
        Square,
        RoundSquare
    }
}
