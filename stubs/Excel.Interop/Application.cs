// Stand-in for Excel's interop (Excel is not on this machine): the members of Excel.Application that the program calls.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        [DispId(572)]
        Workbooks Workbooks { get; }

        [DispId(343)]
        bool DisplayAlerts { get; set; }

        [DispId(558)]
        bool Visible { get; set; }

        [DispId(1210)]
        bool UserControl { get; set; }

        [DispId(302)]
        void Quit();
    }
}
