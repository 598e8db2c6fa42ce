namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Sharp or drill point for a plasterboard screw.
    /// </summary>
    internal enum PlasterboardScrewPoint
    {
        Sharp,
        Drill
    }
}
