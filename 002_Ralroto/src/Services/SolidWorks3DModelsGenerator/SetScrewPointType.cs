namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Set screw point types: cone, flat, dog and cup.
    /// </summary>
    internal enum SetScrewPointType
    {
        Cone,
        Flat,
        Dog,
        Cup
    }
}
