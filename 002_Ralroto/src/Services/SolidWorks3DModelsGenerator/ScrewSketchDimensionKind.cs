namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Five kinds of dimension placed in a screw sketch.
    /// </summary>
    internal enum ScrewSketchDimensionKind
    {
        AxisDiameter,
        PointDiameter,
        Length,
        AxisAngle,
        Distance
    }
}
