/*
 * Holds the COM and ClosedXML Excel tool names and forwards status queries to the Excel Office COM
 * profile, optionally with a supplied installed flag.
 */
using System.Collections.Generic;

namespace ralroto.Services.Excel
{
internal static class ExcelToolSelection
{
    /// <summary>
    /// Same text as ApiToolsExcel.Tool; ApiToolsExcel routes on ClosedXmlTool.
    /// </summary>
    public const string ComTool = "desktop_excel_com";
    public const string ClosedXmlTool = "desktop_excel_closedxml";

    public static Dictionary<string, object> GetStatus() { return ralroto.Services.Office.OfficeComProfile.Excel.GetStatus(); }
    internal static Dictionary<string, object> GetStatus(bool excelInstalled) { return ralroto.Services.Office.OfficeComProfile.Excel.GetStatus(excelInstalled); }
}
}
