namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Hot-rolled or cold-formed rolled steel profile.
    /// </summary>
    internal enum RolledSteelProfileForm
    {
        HotRolled,
        ColdFormed
    }
}
