/*
 * Applies file reference changes through SolidWorks, one referencing document at a time. Changes
 * are grouped by referencing document path, ignoring case, and an optional callback is asked
 * before each group. If it returns false, the run stops and the result is marked cancelled, while
 * groups already processed keep their outcomes. Each change calls ReplaceReferencedDocument and
 * ends up in exactly one list: applied, declined (the call returned false), or failures (a COM
 * error with its message). Reverse builds the opposite change by swapping source and destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace Ralroto.ProjectOrganization
{
    internal sealed class SolidWorksReferenceUpdateService
    {
        public SolidWorksReferenceUpdateResult UpdateReferences(
            SldWorks application,
            IEnumerable<SolidWorksReferenceChange> changes,
            Func<string, bool> beginDocument = null)
        {
            // A null change list is treated as empty, but the application is required.
            if (application == null)
                throw new ArgumentNullException("application");

            var result = new SolidWorksReferenceUpdateResult();
            IEnumerable<SolidWorksReferenceChange> allChanges =
                changes ?? Enumerable.Empty<SolidWorksReferenceChange>();

            // LINQ GroupBy yields groups in the order of each key's first change and keeps the
            // original order within each group.
            foreach (IGrouping<string, SolidWorksReferenceChange> group in
                allChanges.GroupBy(
                    delegate (SolidWorksReferenceChange change)
                    {
                        return change.ReferencingDocumentPath;
                    },
                    StringComparer.OrdinalIgnoreCase))
            {
                // The callback sees the document path before any of its changes run. A refused
                // group is not touched at all, and no later group runs.
                if (beginDocument != null && !beginDocument(group.Key))
                {
                    result.IsCancelled = true;
                    break;
                }
                UpdateDocumentReferences(application, group, result);
            }
            return result;
        }

        private static void UpdateDocumentReferences(
            SldWorks application,
            IEnumerable<SolidWorksReferenceChange> changes,
            SolidWorksReferenceUpdateResult result)
        {
            foreach (SolidWorksReferenceChange change in changes)
            {
                try
                {
                    // A false return means SolidWorks declined the replacement; it is recorded in
                    // FailedChanges, separately from thrown COM errors.
                    bool replaced = application.ReplaceReferencedDocument(
                        change.ReferencingDocumentPath,
                        change.SourcePath,
                        change.DestinationPath);

                    if (replaced)
                        result.AppliedChanges.Add(change);
                    else
                        result.FailedChanges.Add(change);
                }
                catch (COMException error)
                {
                    // Only COM exceptions are caught for each change. Any other exception
                    // propagates out of UpdateReferences, and the partly filled result is lost.
                    result.Failures.Add(
                        new SolidWorksReferenceUpdateFailure(change, error.Message));
                }
            }
        }
    }

    internal sealed class SolidWorksReferenceChange
    {
        /// <summary>
        /// Null paths become empty strings.
        /// </summary>
        public SolidWorksReferenceChange(
            string referencingDocumentPath,
            string sourcePath,
            string destinationPath)
        {
            ReferencingDocumentPath = referencingDocumentPath ?? "";
            SourcePath = sourcePath ?? "";
            DestinationPath = destinationPath ?? "";
        }

        public string ReferencingDocumentPath { get; private set; }
        public string SourcePath { get; private set; }
        public string DestinationPath { get; private set; }

        /// <summary>
        /// Example: (A, old.sldprt, new.sldprt).Reverse() gives (A, new.sldprt, old.sldprt).
        /// Passing a path uses it as the referencing document in place of A.
        /// </summary>
        public SolidWorksReferenceChange Reverse(string referencingDocumentPath = null)
        {
            return new SolidWorksReferenceChange(
                referencingDocumentPath ?? ReferencingDocumentPath,
                DestinationPath,
                SourcePath);
        }
    }

    internal sealed class SolidWorksReferenceUpdateResult
    {
        public SolidWorksReferenceUpdateResult()
        {
            AppliedChanges = new List<SolidWorksReferenceChange>();
            FailedChanges = new List<SolidWorksReferenceChange>();
            Failures = new List<SolidWorksReferenceUpdateFailure>();
        }

        public List<SolidWorksReferenceChange> AppliedChanges { get; private set; }
        public List<SolidWorksReferenceChange> FailedChanges { get; private set; }
        public List<SolidWorksReferenceUpdateFailure> Failures { get; private set; }
        public bool IsCancelled { get; set; }
        /// <summary>
        /// True only when the run was not cancelled and no change was declined or threw, so an
        /// empty change list counts as success.
        /// </summary>
        public bool IsSuccessful
        {
            get { return !IsCancelled && FailedChanges.Count == 0 && Failures.Count == 0; }
        }
    }

    internal sealed class SolidWorksReferenceUpdateFailure
    {
        public SolidWorksReferenceUpdateFailure(
            SolidWorksReferenceChange change,
            string errorMessage)
        {
            Change = change;
            ErrorMessage = errorMessage ?? "";
        }

        public SolidWorksReferenceChange Change { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
