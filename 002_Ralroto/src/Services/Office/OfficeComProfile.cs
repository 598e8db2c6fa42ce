/*
 * Describes the Office applications this code supports, Excel and Word, as the only two instances.
 * Each carries a short code used in result keys, a display name that forms the COM ProgID, the
 * property holding its open documents, a fallback engine name and the tool names. GetStatus
 * reports whether the application is installed and picks the COM tool if it is, else the fallback
 * tool. For Word when not installed, it yields word_installed false, openxml_available true,
 * preferred_tool desktop_word_openxml and preferred_engine openxml.
 */
using System.Collections.Generic;

namespace ralroto.Services.Office;

internal sealed class OfficeComProfile {
    public const string ExcelComTool = "desktop_excel_com";
    public const string ExcelClosedXmlTool = "desktop_excel_closedxml";
    public const string WordComTool = "desktop_word_com";
    public const string WordOpenXmlTool = "desktop_word_openxml";

    public static readonly OfficeComProfile Excel =
        new("excel", "Excel", "Workbooks", "closedxml", ExcelComTool, ExcelClosedXmlTool);

    public static readonly OfficeComProfile Word =
        new("word", "Word", "Documents", "openxml", WordComTool, WordOpenXmlTool);

    /// <summary>
    /// The constructor is private, so Excel and Word are the only profiles that can exist.
    /// </summary>
    private OfficeComProfile(
        string code,
        string name,
        string documentsProperty,
        string fallbackEngine,
        string comTool,
        string fallbackTool) {
        Code = code; Name = name; DocumentsProperty = documentsProperty;
        FallbackEngine = fallbackEngine; ComTool = comTool; FallbackTool = fallbackTool;
    }
    public string Code { get; }
    public string Name { get; }
    /// <summary>
    /// For Excel this gives "Excel.Application".
    /// </summary>
    public string ProgramId => Name + ".Application";
    public string DocumentsProperty { get; }
    public string FallbackEngine { get; }
    public string ComTool { get; }
    public string FallbackTool { get; }
    /// <summary>
    /// Builds a new application factory on every call to check installation.
    /// </summary>
    public Dictionary<string, object?> GetStatus() =>
        GetStatus(new OfficeComApplicationFactory(this).IsInstalled());
    public Dictionary<string, object?> GetStatus(bool installed) => new()
    {
        [Code + "_installed"] = installed,
        [FallbackEngine + "_available"] = true,
        ["preferred_tool"] = installed ? ComTool : FallbackTool,
        ["preferred_engine"] = installed ? "com" : FallbackEngine
    };
}
