namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Ball or roller as the rolling element of a radial bearing.
    /// </summary>
    internal enum RadialBearingRollingElement
    {
        Ball,
        Roller
    }
}
