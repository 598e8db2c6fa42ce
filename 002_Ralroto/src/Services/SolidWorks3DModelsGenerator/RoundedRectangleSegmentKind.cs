namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Line, arc or circle segment of a rounded rectangle outline.
    /// </summary>
    internal enum RoundedRectangleSegmentKind
    {
        Line,
        Arc,
        Circle
    }
}
