namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Which spring diameter a value refers to: outer, mean or inner.
    /// </summary>
    internal enum SpringDiameterKind
    {
        Outer,
        Mean,
        Inner
    }
}
