namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Five rounded rectangle shape cases, from sharp corners to circle.
    /// </summary>
    internal enum RoundedRectangleShape
    {
        SharpCorners,
        Rounded,
        NoStraightWidth,
        NoStraightHeight,
        Circle
    }
}
