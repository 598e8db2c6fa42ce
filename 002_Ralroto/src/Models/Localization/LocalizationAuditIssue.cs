/*
 * Holds one localization audit finding: an issue type plus the neutral resource path, culture name
 * and resource key it concerns, all set once in the constructor.
 */
namespace ralroto.Models.Localization
{
    /// <summary>
    /// Describes a deterministic localization coverage issue.
    /// </summary>
    public sealed class LocalizationAuditIssue
    {
        public LocalizationAuditIssue(
            LocalizationAuditIssueType issueType,
            string neutralResourcePath,
            string cultureName,
            string resourceKey)
        {
            IssueType = issueType;
            // Null strings become empty strings, so readers of the three text properties never see
            // null.
            NeutralResourcePath = neutralResourcePath ?? "";
            CultureName = cultureName ?? "";
            ResourceKey = resourceKey ?? "";
        }

        public LocalizationAuditIssueType IssueType { get; private set; }

        public string NeutralResourcePath { get; private set; }

        public string CultureName { get; private set; }

        public string ResourceKey { get; private set; }
    }
}
