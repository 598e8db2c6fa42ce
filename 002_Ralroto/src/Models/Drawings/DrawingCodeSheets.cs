/*
 * Which drawing sheets a code goes on: the first, all, or from the second onward.
 */
namespace ralroto.Models.Drawings;

internal enum DrawingCodeSheets
{
    First,
    All,
    FromSecond
}
