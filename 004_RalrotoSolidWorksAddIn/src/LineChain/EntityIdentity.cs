/*
 * Asks SolidWorks whether two objects refer to the same entity, treating only a result of 1 as a
 * match and any COM exception as no match.
 */
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class EntityIdentity
    {
        public static bool IsSame(SldWorks application, object first, object second)
        {
            try
            {
                return application.IsSame(first, second) == 1;
            }
            catch (COMException)
            {
                return false;
            }
        }
    }
}
