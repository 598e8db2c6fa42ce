namespace ralroto.Services.Tables
{
    // Chooses how a selected range of table cells is filled.
    public enum SeriesFillMode
    {
        /// <summary>
        /// Series is value 0 and therefore the default mode.
        /// </summary>
        Series,
        Alternate,
        CopyValues
    }
}
