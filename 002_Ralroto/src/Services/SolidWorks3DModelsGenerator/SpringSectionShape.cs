namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Round or rectangular wire section of a spring.
    /// </summary>
    internal enum SpringSectionShape
    {
        Round,
        Rectangular
    }
}
