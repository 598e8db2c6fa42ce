/*
 * LibreOffice application kinds and the UNO call types used to automate them.
 */
namespace ralroto.Models.LibreOffice;

internal enum LibreOfficeApplicationKind
{
    Writer,
    Calc
}

internal enum LibreOfficeUnoOperation
{
    Dispatch,
    Invoke,
    GetProperty,
    SetProperty
}
