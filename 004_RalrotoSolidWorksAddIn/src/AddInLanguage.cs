/*
 * Names the two interface languages the add-in can use.
 */
namespace Ralroto.SolidWorksAddIn
{
    internal enum AddInLanguage
    {
        English,
        Ukrainian
    }
}
