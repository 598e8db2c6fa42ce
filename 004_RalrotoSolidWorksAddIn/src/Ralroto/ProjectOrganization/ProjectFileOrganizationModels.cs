/*
 * Carries data between the steps of reorganising a project's files: a preparation outcome holding
 * either a plan or an error, the plan of moves and reference changes, the final result with reopen
 * errors, a snapshot of an open document, the set of models read from dependencies, and a record
 * of completed steps. Constructors turn null strings and lists into empty ones, so readers do not
 * need null checks.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.ProjectOrganization
{
    internal sealed class ProjectFileOrganizationPreparation
    {
        /// <summary>
        /// The constructor is private, so instances come only from Success or Failure.
        /// </summary>
        private ProjectFileOrganizationPreparation(
            ProjectFileOrganizationPlan plan,
            string errorMessage)
        {
            Plan = plan;
            ErrorMessage = errorMessage ?? "";
        }

        public ProjectFileOrganizationPlan Plan { get; private set; }
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Success needs both a plan and an empty message. Success(null) therefore reports failure,
        /// and so does Failure with a null or empty message, because it has no plan.
        /// </summary>
        public bool IsSuccessful { get { return Plan != null && ErrorMessage.Length == 0; } }

        public static ProjectFileOrganizationPreparation Success(ProjectFileOrganizationPlan plan)
        {
            return new ProjectFileOrganizationPreparation(plan, "");
        }

        public static ProjectFileOrganizationPreparation Failure(string errorMessage)
        {
            return new ProjectFileOrganizationPreparation(null, errorMessage);
        }
    }

    /// <summary>
    /// The properties cannot be reassigned after construction, but the lists are the instances
    /// passed in and can still be changed by anyone holding them.
    /// </summary>
    internal sealed class ProjectFileOrganizationPlan
    {
        public ProjectFileOrganizationPlan(
            string mainAssemblyPath,
            string projectFolder,
            List<ProjectFileMove> moves,
            List<SolidWorksReferenceChange> referenceChanges,
            int skippedExternalCount,
            int skippedVirtualCount)
        {
            MainAssemblyPath = mainAssemblyPath ?? "";
            ProjectFolder = projectFolder ?? "";
            Moves = moves ?? new List<ProjectFileMove>();
            ReferenceChanges = referenceChanges ?? new List<SolidWorksReferenceChange>();
            SkippedExternalCount = skippedExternalCount;
            SkippedVirtualCount = skippedVirtualCount;
        }

        public string MainAssemblyPath { get; private set; }
        public string ProjectFolder { get; private set; }
        public List<ProjectFileMove> Moves { get; private set; }
        public List<SolidWorksReferenceChange> ReferenceChanges { get; private set; }
        public int SkippedExternalCount { get; private set; }
        public int SkippedVirtualCount { get; private set; }
    }

    internal sealed class ProjectFileOrganizationResult
    {
        private ProjectFileOrganizationResult(
            bool isSuccessful,
            ProjectFileOrganizationPlan plan,
            string errorMessage,
            List<string> reopenErrors)
        {
            // Unlike the preparation outcome, success here is a stored flag, so Success(null)
            // still reports IsSuccessful as true.
            IsSuccessful = isSuccessful;
            Plan = plan;
            ErrorMessage = errorMessage ?? "";
            ReopenErrors = reopenErrors ?? new List<string>();
        }

        public bool IsSuccessful { get; private set; }
        public ProjectFileOrganizationPlan Plan { get; private set; }
        public string ErrorMessage { get; private set; }
        public List<string> ReopenErrors { get; private set; }

        public static ProjectFileOrganizationResult Success(
            ProjectFileOrganizationPlan plan,
            List<string> reopenErrors = null)
        {
            // A success may carry reopen errors, and their presence does not change IsSuccessful.
            return new ProjectFileOrganizationResult(true, plan, "", reopenErrors);
        }

        public static ProjectFileOrganizationResult Failure(string errorMessage)
        {
            return new ProjectFileOrganizationResult(false, null, errorMessage, null);
        }
    }

    /// <summary>
    /// Snapshot of one open document's path, title, raw integer type, visibility, active state and
    /// unsaved-changes flag.
    /// </summary>
    internal sealed class ProjectOpenDocument
    {
        public ProjectOpenDocument(
            string filePath,
            string title,
            int documentType,
            bool wasVisible,
            bool wasActive,
            bool hasUnsavedChanges)
        {
            FilePath = filePath ?? "";
            Title = title ?? "";
            DocumentType = documentType;
            WasVisible = wasVisible;
            WasActive = wasActive;
            HasUnsavedChanges = hasUnsavedChanges;
        }

        public string FilePath { get; private set; }
        public string Title { get; private set; }
        public int DocumentType { get; private set; }
        public bool WasVisible { get; private set; }
        public bool WasActive { get; private set; }
        public bool HasUnsavedChanges { get; private set; }
    }

    internal sealed class DependencyReadResult
    {
        public DependencyReadResult()
        {
            // The set ignores case, so two paths that differ only in letter case count as one
            // model.
            ProjectModels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> ProjectModels { get; private set; }
        public int SkippedExternalCount { get; set; }
        public int SkippedVirtualCount { get; set; }
    }

    /// <summary>
    /// Holds created folders, completed moves, applied reference changes and rollback errors, each
    /// list starting empty; callers can add to the lists but cannot replace them.
    /// </summary>
    internal sealed class ProjectFileOrganizationTransaction
    {
        public ProjectFileOrganizationTransaction()
        {
            CreatedFolders = new List<string>();
            CompletedMoves = new List<ProjectFileMove>();
            AppliedReferenceChanges = new List<SolidWorksReferenceChange>();
            RollbackErrors = new List<string>();
        }

        public List<string> CreatedFolders { get; private set; }
        public List<ProjectFileMove> CompletedMoves { get; private set; }
        public List<SolidWorksReferenceChange> AppliedReferenceChanges { get; private set; }
        public List<string> RollbackErrors { get; private set; }
    }

    /// <summary>
    /// Carries only a message, with no inner exception attached.
    /// </summary>
    internal sealed class ProjectFileOrganizationException : Exception
    {
        public ProjectFileOrganizationException(string message)
            : base(message)
        {
        }
    }
}
