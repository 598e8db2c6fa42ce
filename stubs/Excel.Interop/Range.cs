// Stand-in for Excel's interop (Excel is not on this machine): the range type, which the program only tests values against.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [Guid("00020846-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
    }
}
