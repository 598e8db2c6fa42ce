namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Spring type: compression or extension.
    /// </summary>
    internal enum SpringType
    {
        Compression,
        Extension
    }
}
