/*
 * Value types an expression can produce: number, text or Boolean.
 */
namespace ralroto.Models.Tables;

internal enum ExpressionValueKind
{
    Number,
    Text,
    Boolean
}
