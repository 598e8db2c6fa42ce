namespace ralroto.Models.Windows
{
    /// <summary>
    /// One line of a table dictionary: the menu text and the value it puts into the cell.
    /// </summary>
    internal sealed class TableDictionaryEntry
    {
        public TableDictionaryEntry()
        {
        }

        public TableDictionaryEntry(string text, string value)
        {
            Text = text ?? "";
            Value = value ?? "";
        }

        public string Text { get; set; } = "";
        public string Value { get; set; } = "";
    }
}
