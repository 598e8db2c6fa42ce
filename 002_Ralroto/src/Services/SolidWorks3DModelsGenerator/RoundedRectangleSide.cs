namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Four rounded rectangle sides, listed counterclockwise from the right.
    /// </summary>
    internal enum RoundedRectangleSide
    {
        Right,
        Top,
        Left,
        Bottom
    }
}
