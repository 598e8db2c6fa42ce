/*
 * Sources for model properties, and the kinds of parts that make up a name pattern.
 */
namespace ralroto.Models.Windows;

internal enum ModelPropertySourceKind
{
    Model,
    ActiveDrawing,
    SheetFormat
}

internal enum NamePartKind
{
    Text,
    Column,
    Counter,
    OutsideConfiguration
}
