/*
 * Plain data carriers for reading and changing a document's custom properties. Read properties are
 * grouped by configuration, and a report gathers document details, configuration names and one
 * outcome record per attempted change. The report's totals come from each outcome's Status text,
 * so they never need to be kept by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralroto.Models.SolidWorks
{
    /// <summary>One property to set or rename. HasValue tells an empty value from one not sent.</summary>
    internal sealed class FilePropertyItem
    {
        public string Name { get; set; }
        public string NewName { get; set; }
        public string Value { get; set; }
        public bool HasValue { get; set; }
        public string Type { get; set; }
    }

    internal sealed class FilePropertyInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string ResolvedValue { get; set; }
    }

    internal sealed class FileConfigurationProperties
    {
        public string Name { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Get-only and created empty, so callers add to the list rather than replace it.
        /// </summary>
        public List<FilePropertyInfo> Properties { get; } = new List<FilePropertyInfo>();
    }

    /// <summary>
    /// The outcome for one property: added, updated, cleared, deleted, renamed, unchanged or failed.
    /// </summary>
    internal sealed class FilePropertyChange
    {
        public string Configuration { get; set; }
        public string Name { get; set; }
        public string NewName { get; set; }
        public string Value { get; set; }
        public string Status { get; set; }
        public string Message { get; set; } = "";

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so only the exact lower-case "failed"
        /// counts; "Failed" or a null Status is not a failure.
        /// </summary>
        public bool IsFailed => string.Equals(Status, "failed", StringComparison.Ordinal);

        /// <summary>
        /// Every status except "failed" and "unchanged" counts as a change, including "added" or
        /// "renamed", and also null or unknown text.
        /// </summary>
        public bool IsChanged => !IsFailed && !string.Equals(Status, "unchanged", StringComparison.Ordinal);
    }

    internal sealed class FilePropertyReport
    {
        public string Action { get; set; }
        public string Target { get; set; }
        public string Configuration { get; set; }
        public string DocumentName { get; set; }
        public string DocumentPath { get; set; }
        public string DocumentType { get; set; }
        public string ActiveConfiguration { get; set; }
        public List<string> ConfigurationNames { get; } = new List<string>();
        public List<FilePropertyInfo> SummaryValues { get; } = new List<FilePropertyInfo>();
        public List<FilePropertyInfo> DocumentProperties { get; } = new List<FilePropertyInfo>();
        public List<FileConfigurationProperties> Configurations { get; } = new List<FileConfigurationProperties>();
        public List<FilePropertyChange> Changes { get; } = new List<FilePropertyChange>();
        public bool IsDocumentSaved { get; set; }
        public string SaveMessage { get; set; } = "";

        /// <summary>
        /// Recounted from Changes on every read. No change can be both changed and failed, so
        /// ChangedCount plus FailedCount never exceeds Changes.Count.
        /// </summary>
        public int ChangedCount => Changes.Count(change => change.IsChanged);

        public int FailedCount => Changes.Count(change => change.IsFailed);
    }
}
