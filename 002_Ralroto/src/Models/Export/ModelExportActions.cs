namespace ralroto.Models.Export;

internal enum ExportFileType
{
    Assembly,
    Part,
    Drawing
}

/// <summary>
/// Named needs sheet names given along with it.
/// </summary>
internal enum ExportSheetScope
{
    All,
    Current,
    Named
}

internal enum TableExportFormat
{
    Excel,
    LibreOfficeCalc,
    Csv,
    Pdf
}
