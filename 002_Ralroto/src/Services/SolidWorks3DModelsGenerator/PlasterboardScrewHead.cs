namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Four head types for a plasterboard screw.
    /// </summary>
    internal enum PlasterboardScrewHead
    {
        Trumpet,
        Countersunk,
        Wafer,
        Pan
    }
}
