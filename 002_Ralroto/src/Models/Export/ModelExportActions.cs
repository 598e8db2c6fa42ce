/*
 * Export options. ExportFileType is a flags enum, so Assembly | Drawing combines to 5.
 */
namespace ralroto.Models.Export;

[System.Flags]
internal enum ExportFileType
{
    Assembly = 1,
    Part = 2,
    Drawing = 4
}

internal enum ExportSheetScope
{
    All,
    Current,
    Named,
    NotApplicable
}

internal enum TableExportFormat
{
    Excel,
    LibreOfficeCalc,
    Csv,
    Pdf
}
