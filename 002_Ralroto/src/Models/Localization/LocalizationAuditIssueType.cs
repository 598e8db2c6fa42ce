/*
 * Issue kinds that a localization audit reports about culture files, keys and values.
 */
namespace ralroto.Models.Localization;

public enum LocalizationAuditIssueType
{
    MissingCultureFile,
    MissingKey,
    EmptyValue,
    ExtraKey,
    UnexpectedCultureFile,
    FormatMismatch,
    InconsistentTranslation
}
