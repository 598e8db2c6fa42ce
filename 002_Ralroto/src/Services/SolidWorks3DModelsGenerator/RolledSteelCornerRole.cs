namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Four roles a corner can take in a rolled steel profile.
    /// </summary>
    internal enum RolledSteelCornerRole
    {
        Sharp,
        Root,
        Toe,
        OuterBend
    }
}
