namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Spring end treatment: none, ground, or closed and ground.
    /// </summary>
    internal enum SpringEndForm
    {
        None,
        Ground,
        ClosedAndGround
    }
}
