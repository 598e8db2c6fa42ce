namespace ralroto.Models
{
    /// <summary>
    /// Holds the settings for an automatic numbering counter that starts counting from StartText.
    /// </summary>
    internal sealed class PropertyCounterSettings
    {
        public bool CountByFile { get; set; }

        /// <summary>
        /// Первое значение — строка, обычно с ведущими нулями.
        /// </summary>
        public string StartText { get; set; } = "0001";
    }
}
