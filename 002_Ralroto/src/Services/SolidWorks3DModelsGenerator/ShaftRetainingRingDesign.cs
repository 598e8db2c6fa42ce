namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Tapered or stepped shaft retaining ring design.
    /// </summary>
    internal enum ShaftRetainingRingDesign
    {
        Tapered,
        Stepped
    }
}
