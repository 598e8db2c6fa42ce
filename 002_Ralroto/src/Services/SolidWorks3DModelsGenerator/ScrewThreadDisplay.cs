namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Thread display: cosmetic, helix curve, full thread, or all configurations.
    /// </summary>
    internal enum ScrewThreadDisplay
    {
        Cosmetic,
        HelixCurve,
        FullThread,
        AllConfigurations
    }
}
