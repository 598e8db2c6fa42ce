namespace ralroto.Services.Tables
{
    // Separates flat file collections by the SolidWorks object that produced them.
    internal enum MainTableFileKind
    {
        /// <summary>
        /// Model is value 0, so a default-initialized kind reads as Model.
        /// </summary>
        Model,
        Drawing
    }
}
