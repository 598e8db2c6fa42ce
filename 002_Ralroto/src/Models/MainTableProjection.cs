/*
 * String reason codes for main table actions, such as an empty table or no selected rows, and the
 * modes for selecting rows.
 */
namespace ralroto.Models;

public static class MainTableActionReason
{
    public const string EmptyTable = "empty_table";
    public const string NoRowsSelected = "no_rows_selected";
    public const string ResponsiblePersonsNotConfigured = "responsible_persons_not_configured";
    public const string DateTemplateNotConfigured = "date_template_not_configured";
}

public enum MainTableSelectionMode
{
    All,
    None,
    Parts,
    Assemblies,
    Rows
}
