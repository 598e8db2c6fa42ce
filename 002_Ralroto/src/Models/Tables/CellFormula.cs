namespace ralroto.Models.Tables
{
    /// <summary>A formula stored for one cell: the model file key, the column key and the formula.</summary>
    public sealed class CellFormula
    {
        public CellFormula(string file, string column, string formula)
        {
            File = file ?? "";
            Column = column ?? "";
            Formula = formula ?? "";
        }

        public string File { get; }
        public string Column { get; }
        public string Formula { get; }
    }
}
