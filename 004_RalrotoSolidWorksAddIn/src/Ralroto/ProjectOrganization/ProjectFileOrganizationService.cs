/*
 * Plans and carries out the reorganization of the files in the active SolidWorks assembly's
 * folder, in two separate calls. Prepare reads the saved assembly's dependency tree, the drawings
 * and the companion files, then has the planner choose destination paths. It also finds every
 * assembly or drawing in the folder that references a moved file, giving a plan of file moves and
 * reference changes. Organize checks that plan again against the current state, closes open
 * project documents, rewrites references, moves the files and reopens the documents. Each
 * completed step is recorded in a transaction object, so a failure can be undone: files are moved
 * back, references reversed and created empty folders removed. The expected exception types become
 * failure results with coded messages.
 */
namespace Ralroto.ProjectOrganization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SolidWorks.Interop.sldworks;
    using SolidWorks.Interop.swconst;

    /// <summary>
    /// Coordinates preparation, execution, transaction handling, and rollback for project organization.
    /// </summary>
    internal sealed class ProjectFileOrganizationService
    {
        /// <summary>
        /// Null after the parameterless constructor, in which case GetApplication attaches to the
        /// running SolidWorks instance on every call instead of reusing one.
        /// </summary>
        private readonly SldWorks providedApplication;
        private readonly ProjectFileOrganizationPlanner planner = new ProjectFileOrganizationPlanner();
        /// <summary>
        /// Used both for the forward reference update and for the reversed changes applied during
        /// rollback.
        /// </summary>
        private readonly SolidWorksReferenceUpdateService referenceUpdateService = new SolidWorksReferenceUpdateService();

        /// <summary>
        /// Initializes a service that connects to the running SolidWorks instance.
        /// </summary>
        public ProjectFileOrganizationService()
        {
        }

        /// <summary>
        /// Initializes a service that uses the already connected SolidWorks instance.
        /// </summary>
        /// <param name="application">The hosting SolidWorks application.</param>
        public ProjectFileOrganizationService(SldWorks application)
        {
            // Passing null here behaves the same as the parameterless constructor, since
            // GetApplication only checks this field for null.
            providedApplication = application;
        }

        /// <summary>
        /// Prepares project file organization for the active assembly.
        /// </summary>
        /// <returns>Preparation data, including the plan and non-blocking warnings.</returns>
        public ProjectFileOrganizationPreparation Prepare()
        {
            return Prepare(ProjectFileOrganizationOptions.CreateDefault());
        }

        /// <summary>
        /// Prepares project file organization using the supplied user options.
        /// </summary>
        /// <param name="options">The user-selected organization options.</param>
        /// <returns>Preparation data, including the plan and non-blocking warnings.</returns>
        public ProjectFileOrganizationPreparation Prepare(ProjectFileOrganizationOptions options)
        {
            // Only the four caught exception types become failure results; any other exception
            // reaches the caller. ProjectFileOrganizationException messages already carry their
            // own code and are passed through unchanged, while the others get a code prefix.
            try
            {
                SldWorks application = GetApplication();
                ModelDoc2 assembly = GetActiveSavedAssembly(application);
                // A null options argument falls back to the defaults, so the helpers can read
                // options without null checks.
                return CreatePreparation(application, assembly, options ?? ProjectFileOrganizationOptions.CreateDefault());
            }
            catch (ProjectFileOrganizationException exception)
            {
                return ProjectFileOrganizationPreparation.Failure(exception.Message);
            }
            catch (COMException exception)
            {
                return ProjectFileOrganizationPreparation.Failure("[PROJORGAN-011] SolidWorks could not prepare the operation: " + exception.Message);
            }
            catch (IOException exception)
            {
                return ProjectFileOrganizationPreparation.Failure("[PROJORGAN-012] Project files could not be inspected: " + exception.Message);
            }
            catch (UnauthorizedAccessException exception)
            {
                return ProjectFileOrganizationPreparation.Failure("[PROJORGAN-023] Project files could not be accessed: " + exception.Message);
            }
        }

        private ProjectFileOrganizationPreparation CreatePreparation(SldWorks application, ModelDoc2 assembly, ProjectFileOrganizationOptions options)
        {
            // The normalized full path fixes the project folder; every later scope check
            // (IsInsideFolder, folder searches, open-document filtering) is measured against this
            // directory.
            string mainPath = NormalizePath(assembly.GetPathName());
            string projectFolder = Path.GetDirectoryName(mainPath);
            // Collected first so that ReadProjectDependencies can count virtual components as
            // skipped rather than treating them as project files.
            HashSet<string> virtualPaths = GetVirtualComponentPaths(assembly);
            DependencyReadResult dependencies = ReadProjectDependencies(
                application, mainPath, projectFolder, virtualPaths);
            // Child lists are built only for project models that IsStandardAssembly accepts; each
            // list holds only paths that are themselves project models.
            Dictionary<string, HashSet<string>> assemblyDependencies =
                GetStandardAssemblyDependencies(application, dependencies.ProjectModels);
            // Drawings come from a file search of the project folder rather than from the
            // assembly's dependency list, so each drawing found there is included with its direct
            // references.
            Dictionary<string, HashSet<string>> drawings = GetDrawingReferences(application, projectFolder);
            // Companion files are looked up for both the project models and the drawing paths,
            // combined into one sequence.
            ProjectFileMovePlan filePlan = planner.CreatePlan(
                projectFolder, dependencies.ProjectModels, assemblyDependencies, drawings,
                GetSubassemblyFolders(assembly, projectFolder, options),
                GetCompanionFiles(dependencies.ProjectModels, drawings.Keys));
            if (!filePlan.IsSuccessful)
            {
                return ProjectFileOrganizationPreparation.Failure(filePlan.ErrorMessage);
            }

            // CreatePlan throws ProjectFileOrganizationException when reference validation fails;
            // Prepare catches it and returns it as a failure.
            ProjectFileOrganizationPlan plan = CreatePlan(
                application, mainPath, projectFolder, filePlan.Moves, dependencies);
            // Any open project document with unsaved changes rejects the preparation. The same
            // check is repeated in ValidateExecutionState because documents can be edited between
            // Prepare and Organize.
            string validationError = GetOpenDocumentValidationError(application, projectFolder);
            if (validationError.Length > 0)
            {
                return ProjectFileOrganizationPreparation.Failure(validationError);
            }

            return ProjectFileOrganizationPreparation.Success(plan);
        }

        /// <summary>
        /// With the option off, an empty case-insensitive map is returned instead of null, so the
        /// planner always receives a dictionary.
        /// </summary>
        private static Dictionary<string, string> GetSubassemblyFolders(
            ModelDoc2 assembly,
            string projectFolder,
            ProjectFileOrganizationOptions options)
        {
            if (!options.UseSubassemblyFolders)
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            return ProjectSubassemblyFolderPlanner.GetFolders(
                ProjectAssemblyTreeReader.GetTree(assembly), projectFolder);
        }

        private static Dictionary<string, List<string>> GetCompanionFiles(
            IEnumerable<string> modelPaths,
            IEnumerable<string> drawingPaths)
        {
            return ProjectCompanionFileReader.GetCompanionFiles(modelPaths.Concat(drawingPaths));
        }

        /// <summary>
        /// Pairs each planned move with every assembly or drawing in the project folder that
        /// directly references the moved file. The plan is rejected if a model move has no
        /// referencing document, or if any referencing document is read-only. The skipped external
        /// and virtual counts from the dependency read are carried into the plan.
        /// </summary>
        private ProjectFileOrganizationPlan CreatePlan(
            SldWorks application,
            string mainAssemblyPath,
            string projectFolder,
            List<ProjectFileMove> moves,
            DependencyReadResult dependencies)
        {
            List<SolidWorksReferenceChange> changes = GetReferenceChanges(application, projectFolder, moves);
            string referenceError = GetReferenceValidationError(moves, changes);
            if (referenceError.Length > 0)
            {
                throw new ProjectFileOrganizationException(referenceError);
            }

            return new ProjectFileOrganizationPlan(
                mainAssemblyPath, projectFolder, moves, changes,
                dependencies.SkippedExternalCount, dependencies.SkippedVirtualCount);
        }

        /// <summary>
        /// Executes a previously prepared organization plan.
        /// </summary>
        /// <param name="plan">The confirmed organization plan.</param>
        /// <returns>The execution result and document reopen warnings when available.</returns>
        public ProjectFileOrganizationResult Organize(ProjectFileOrganizationPlan plan)
        {
            if (plan == null)
            {
                return ProjectFileOrganizationResult.Failure("[PROJORGAN-013] The organization plan is unavailable.");
            }

            // An empty move list succeeds immediately, without contacting SolidWorks, validating
            // the active assembly or closing any documents.
            if (plan.Moves.Count == 0)
            {
                return ProjectFileOrganizationResult.Success(plan, null);
            }

            try
            {
                SldWorks application = GetApplication();
                // The plan is checked again here because the user can change the active document,
                // edit files or create destination files after Prepare returned.
                ValidateExecutionState(application, plan);
                // Captured before anything changes, so the same documents can be reopened
                // afterwards with their earlier visibility and active state.
                List<ProjectOpenDocument> openDocuments = GetOpenProjectDocuments(application, plan.ProjectFolder);
                return ExecutePlan(application, plan, openDocuments);
            }
            catch (ProjectFileOrganizationException exception)
            {
                return ProjectFileOrganizationResult.Failure(exception.Message);
            }
            catch (Exception exception) when (exception is COMException || exception is IOException || exception is UnauthorizedAccessException)
            {
                return ProjectFileOrganizationResult.Failure("[PROJORGAN-014] Project files could not be organized: " + exception.Message);
            }
        }

        /// <summary>
        /// The step order matters. Target folders exist before any move, and project documents are
        /// closed before their references are rewritten and their files moved. References are
        /// updated while the referencing documents still sit at their source paths, which is why
        /// RollbackReferences has to work out where each document currently is.
        /// </summary>
        private ProjectFileOrganizationResult ExecutePlan(
            SldWorks application,
            ProjectFileOrganizationPlan plan,
            List<ProjectOpenDocument> documents)
        {
            // Records created folders, applied reference changes and completed moves; rollback
            // undoes only what was recorded here.
            ProjectFileOrganizationTransaction transaction = new ProjectFileOrganizationTransaction();
            try
            {
                CreateTargetFolders(plan, transaction);
                CloseDocuments(application, documents);
                ApplyReferenceChanges(application, plan, transaction);
                MoveFiles(plan, transaction);
            }
            catch (Exception exception) when (exception is ProjectFileOrganizationException || exception is COMException || exception is IOException || exception is UnauthorizedAccessException)
            {
                // On failure, state is rolled back and the closed documents are reopened at their
                // original paths. The error text combines the triggering message, rollback errors
                // and reopen errors.
                Rollback(application, plan, transaction);
                List<string> reopenErrors = ReopenDocuments(application, documents, plan, false);
                return ProjectFileOrganizationResult.Failure(GetTransactionError(exception, transaction, reopenErrors));
            }

            // After success, documents reopen at their destination paths; a reopen failure becomes
            // a warning and does not fail the operation.
            List<string> warnings = ReopenDocuments(application, documents, plan, true);
            return ProjectFileOrganizationResult.Success(plan, warnings);
        }

        private void ApplyReferenceChanges(
            SldWorks application,
            ProjectFileOrganizationPlan plan,
            ProjectFileOrganizationTransaction transaction)
        {
            SolidWorksReferenceUpdateResult result = referenceUpdateService.UpdateReferences(application, plan.ReferenceChanges, null);
            // Applied changes are recorded before the success check, so a partial update is still
            // reversed by rollback.
            transaction.AppliedReferenceChanges.AddRange(result.AppliedChanges);
            if (!result.IsSuccessful)
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-015] Not all SolidWorks references could be updated.");
            }
        }

        /// <summary>
        /// Each move is recorded only after File.Move returns, so a move that throws is never
        /// reversed. The first failure stops the loop and the exception reaches ExecutePlan.
        /// </summary>
        private static void MoveFiles(ProjectFileOrganizationPlan plan, ProjectFileOrganizationTransaction transaction)
        {
            foreach (ProjectFileMove move in plan.Moves)
            {
                File.Move(move.SourcePath, move.DestinationPath);
                transaction.CompletedMoves.Add(move);
            }
        }

        private void Rollback(
            SldWorks application,
            ProjectFileOrganizationPlan plan,
            ProjectFileOrganizationTransaction transaction)
        {
            // Files are restored before references so that GetCurrentPath finds most referencing
            // documents back at their source paths. Folders are cleared last, once the moved files
            // have left them.
            RollbackFiles(transaction);
            RollbackReferences(application, plan, transaction);
            DeleteCreatedEmptyFolders(transaction);
        }

        /// <summary>
        /// Walks completed moves newest first; with moves A and B done and C failed, B is restored
        /// before A. A file is moved back only when it is at the destination and the source is
        /// free, so nothing is overwritten. Failures are recorded and the loop continues.
        /// </summary>
        private static void RollbackFiles(ProjectFileOrganizationTransaction transaction)
        {
            for (int index = transaction.CompletedMoves.Count - 1; index >= 0; index--)
            {
                ProjectFileMove move = transaction.CompletedMoves[index];
                try
                {
                    if (File.Exists(move.DestinationPath) && !File.Exists(move.SourcePath))
                    {
                        File.Move(move.DestinationPath, move.SourcePath);
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    transaction.RollbackErrors.Add("[PROJORGAN-024] Failed to restore a moved file: " + move.SourcePath + ". " + exception.Message);
                }
            }
        }

        private void RollbackReferences(
            SldWorks application,
            ProjectFileOrganizationPlan plan,
            ProjectFileOrganizationTransaction transaction)
        {
            // Each applied change is reversed against the referencing document's present location:
            // its source path if that file exists, otherwise its planned destination. For example,
            // if restoring Sub\X.SLDASM failed, the reversal targets Sub\X.SLDASM rather than the
            // original X.SLDASM.
            List<SolidWorksReferenceChange> rollbackChanges = transaction.AppliedReferenceChanges.Select(
                change => change.Reverse(GetCurrentPath(change.ReferencingDocumentPath, plan.Moves))).ToList();
            if (!referenceUpdateService.UpdateReferences(application, rollbackChanges, null).IsSuccessful)
            {
                transaction.RollbackErrors.Add("[PROJORGAN-025] Some SolidWorks references could not be restored.");
            }
        }

        /// <summary>
        /// Longest paths first, so a nested folder is removed before its parent. With P\A and P\A\B
        /// created, P\A\B goes first, which can leave P\A empty. Only empty folders are deleted,
        /// non-recursively, so any leftover file keeps its folder.
        /// </summary>
        private static void DeleteCreatedEmptyFolders(ProjectFileOrganizationTransaction transaction)
        {
            foreach (string folder in transaction.CreatedFolders.OrderByDescending(path => path.Length))
            {
                try
                {
                    if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
                    {
                        Directory.Delete(folder, false);
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    transaction.RollbackErrors.Add("[PROJORGAN-026] Failed to remove an empty target folder: " + folder + ". " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Joins the triggering message, the rollback errors and the reopen errors with spaces,
        /// leaving out blank entries.
        /// </summary>
        private static string GetTransactionError(
            Exception exception,
            ProjectFileOrganizationTransaction transaction,
            List<string> reopenErrors)
        {
            List<string> parts = new List<string>();
            parts.Add(exception.Message);
            parts.AddRange(transaction.RollbackErrors);
            parts.AddRange(reopenErrors);
            return string.Join(" ", parts.Where(value => !string.IsNullOrWhiteSpace(value)));
        }

        /// <summary>
        /// Traverses the main assembly's whole dependency tree and classifies each path in order.
        /// Virtual components are counted even when no file exists, missing files are dropped
        /// silently, and files outside the project folder are counted as external. Of the rest,
        /// only parts and assemblies are kept; other files inside the folder are dropped without
        /// being counted.
        /// </summary>
        private static DependencyReadResult ReadProjectDependencies(
            SldWorks application,
            string mainAssemblyPath,
            string projectFolder,
            HashSet<string> virtualComponentPaths)
        {
            DependencyReadResult result = new DependencyReadResult();
            foreach (string dependencyPath in ReadDependencyPaths(application, mainAssemblyPath, true))
            {
                if (virtualComponentPaths.Contains(dependencyPath))
                {
                    result.SkippedVirtualCount++;
                }
                else if (!File.Exists(dependencyPath))
                {
                    continue;
                }
                else if (!IsInsideFolder(dependencyPath, projectFolder))
                {
                    result.SkippedExternalCount++;
                }
                else if (IsModel(dependencyPath))
                {
                    result.ProjectModels.Add(dependencyPath);
                }
            }

            return result;
        }

        /// <summary>
        /// Keys and child sets compare case-insensitively. Only standard assemblies get an entry,
        /// and each one's children are its full dependency tree restricted to project models.
        /// </summary>
        private static Dictionary<string, HashSet<string>> GetStandardAssemblyDependencies(
            SldWorks application,
            IEnumerable<string> modelPaths)
        {
            HashSet<string> models = new HashSet<string>(modelPaths, StringComparer.OrdinalIgnoreCase);
            Dictionary<string, HashSet<string>> dependencies = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string assembly in models.Where(IsStandardAssembly))
            {
                HashSet<string> children = new HashSet<string>(
                    ReadDependencyPaths(application, assembly, true).Where(models.Contains),
                    StringComparer.OrdinalIgnoreCase);
                dependencies.Add(assembly, children);
            }

            return dependencies;
        }

        /// <summary>
        /// Reads components from every level of the assembly tree, not only the top level. Virtual
        /// component paths are resolved against the assembly's folder, and paths that cannot be
        /// resolved are left out.
        /// </summary>
        private static HashSet<string> GetVirtualComponentPaths(ModelDoc2 assembly)
        {
            HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AssemblyDoc assemblyDoc = assembly as AssemblyDoc;
            Array components = assemblyDoc == null ? null : assemblyDoc.GetComponents(false) as Array;
            if (components == null)
            {
                return paths;
            }

            foreach (object item in components)
            {
                Component2 component = item as Component2;
                if (component != null && component.IsVirtual)
                {
                    string componentPath = TryNormalizeDependencyPath(
                        component.GetPathName(), assembly.GetPathName());
                    if (componentPath.Length > 0)
                    {
                        paths.Add(componentPath);
                    }
                }
            }

            return paths;
        }

        /// <summary>
        /// GetDocumentDependencies2 returns a flat array of alternating file names and paths, so
        /// only the odd indexes are read. For [name0, path0, name1, path1], indexes 1 and 3 give
        /// the paths. A null result yields an empty list.
        /// </summary>
        private static List<string> ReadDependencyPaths(SldWorks application, string documentPath, bool traverse)
        {
            Array dependencies = application.GetDocumentDependencies2(documentPath, traverse, true, false) as Array;
            List<string> paths = new List<string>();
            if (dependencies == null)
            {
                return paths;
            }

            for (int index = 1; index < dependencies.Length; index += 2)
            {
                string dependencyPath = Convert.ToString(dependencies.GetValue(index));
                string normalized = TryNormalizeDependencyPath(dependencyPath, documentPath);
                if (normalized.Length > 0)
                {
                    paths.Add(normalized);
                }
            }

            // Duplicates are removed case-insensitively, keeping the first occurrence in its
            // original order.
            return paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Returns an empty string for blank or malformed paths instead of throwing; callers treat
        /// an empty result as "no path".
        /// </summary>
        private static string TryNormalizeDependencyPath(string dependencyPath, string documentPath)
        {
            if (string.IsNullOrWhiteSpace(dependencyPath))
            {
                return "";
            }

            try
            {
                // Relative dependency paths are resolved against the referencing document's folder
                // rather than the process's current directory.
                string source = Path.IsPathRooted(dependencyPath) ? dependencyPath
                    : Path.Combine(Path.GetDirectoryName(documentPath), dependencyPath);
                return NormalizePath(source);
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException || exception is PathTooLongException)
            {
                return "";
            }
        }

        private static List<SolidWorksReferenceChange> GetReferenceChanges(
            SldWorks application,
            string projectFolder,
            List<ProjectFileMove> moves)
        {
            // Keyed by normalized source path so that lookups match the normalized paths returned
            // by ReadDependencyPaths.
            Dictionary<string, ProjectFileMove> movesBySource = moves.ToDictionary(
                move => NormalizePath(move.SourcePath), StringComparer.OrdinalIgnoreCase);
            List<SolidWorksReferenceChange> changes = new List<SolidWorksReferenceChange>();
            // Every assembly and drawing in the project folder is scanned for direct references
            // only (no traversal), whether or not that document is being moved.
            foreach (string documentPath in GetReferenceDocuments(projectFolder))
            {
                foreach (string dependencyPath in ReadDependencyPaths(application, documentPath, false))
                {
                    ProjectFileMove move;
                    if (movesBySource.TryGetValue(dependencyPath, out move))
                    {
                        // The change keeps the move's own source and destination strings, not the
                        // normalized dictionary key.
                        changes.Add(new SolidWorksReferenceChange(documentPath, move.SourcePath, move.DestinationPath));
                    }
                }
            }

            return changes;
        }

        private static List<string> GetReferenceDocuments(string projectFolder)
        {
            List<string> documents = ProjectDocumentSearch.GetFiles(projectFolder, "*.SLDASM");
            documents.AddRange(GetDrawingDocuments(projectFolder));
            // Sorted case-insensitively so the list of reference changes comes out in a fixed
            // order for the same folder contents.
            return documents.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(path => path, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static Dictionary<string, HashSet<string>> GetDrawingReferences(SldWorks application, string projectFolder)
        {
            Dictionary<string, HashSet<string>> references = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string drawingPath in GetDrawingDocuments(projectFolder))
            {
                references[drawingPath] = new HashSet<string>(
                    ReadDependencyPaths(application, drawingPath, false), StringComparer.OrdinalIgnoreCase);
            }

            return references;
        }

        private static List<string> GetDrawingDocuments(string projectFolder)
        {
            return ProjectDocumentSearch.GetFiles(projectFolder, "*.SLDDRW");
        }

        /// <summary>
        /// Moves of drawings and companion files are exempt from the first check. Every other move
        /// must appear as the source of at least one reference change, and the first move without
        /// one fails the plan. An empty string means success, which callers test with Length &gt;
        /// 0.
        /// </summary>
        private static string GetReferenceValidationError(List<ProjectFileMove> moves, List<SolidWorksReferenceChange> changes)
        {
            foreach (ProjectFileMove move in moves.Where(item => !item.IsDrawing && !item.IsCompanion))
            {
                if (!changes.Any(change => PathsEqual(change.SourcePath, move.SourcePath)))
                {
                    return "[PROJORGAN-016] No project reference was found for: " + move.SourcePath;
                }
            }

            // Only the first read-only referencing document is reported.
            string readOnly = changes.Select(change => change.ReferencingDocumentPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(path => new FileInfo(path).IsReadOnly);
            return readOnly == null ? "" : "[PROJORGAN-017] A referencing document is read-only: " + readOnly;
        }

        /// <summary>
        /// Collects the state needed to restore each open document later: normalized path, title
        /// (CloseDoc works by title), document type, visibility, whether it was active, and its
        /// unsaved-changes flag. Documents without a path on disk are skipped.
        /// </summary>
        private static List<ProjectOpenDocument> GetOpenProjectDocuments(SldWorks application, string projectFolder)
        {
            List<ProjectOpenDocument> documents = new List<ProjectOpenDocument>();
            ModelDoc2 active = application.ActiveDoc as ModelDoc2;
            Array openDocuments = application.GetDocuments() as Array;
            if (openDocuments == null)
            {
                return documents;
            }

            foreach (object value in openDocuments)
            {
                ModelDoc2 document = value as ModelDoc2;
                string path = document == null ? "" : document.GetPathName();
                // IsInsideFolder matches files anywhere below the project folder, including
                // subfolders created by an earlier run.
                if (path.Length > 0 && IsInsideFolder(path, projectFolder))
                {
                    documents.Add(new ProjectOpenDocument(
                        NormalizePath(path), document.GetTitle(), document.GetType(),
                        document.Visible, active != null && PathsEqual(active.GetPathName(), path),
                        document.GetSaveFlag()));
                }
            }

            return documents;
        }

        private static string GetOpenDocumentValidationError(SldWorks application, string projectFolder)
        {
            ProjectOpenDocument unsaved = GetOpenProjectDocuments(application, projectFolder)
                .FirstOrDefault(document => document.HasUnsavedChanges);
            return unsaved == null ? "" : "[PROJORGAN-018] Save project documents before organizing files: " + unsaved.FilePath;
        }

        private static void CloseDocuments(SldWorks application, List<ProjectOpenDocument> documents)
        {
            // Sorting on the boolean puts false before true, so the previously active document is
            // closed last.
            foreach (ProjectOpenDocument document in documents.OrderBy(item => item.WasActive))
            {
                application.CloseDoc(document.Title);
            }

            // Closing is confirmed by comparing normalized paths still open. The first document
            // that remains open throws, which sends ExecutePlan into rollback.
            List<string> stillOpen = GetOpenDocumentPaths(application);
            string unclosed = documents.Select(item => item.FilePath).FirstOrDefault(item => stillOpen.Contains(item, StringComparer.OrdinalIgnoreCase));
            if (unclosed != null)
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-019] SolidWorks could not close: " + unclosed);
            }
        }

        private static List<string> ReopenDocuments(
            SldWorks application,
            List<ProjectOpenDocument> documents,
            ProjectFileOrganizationPlan plan,
            bool useDestinationPaths)
        {
            List<string> errors = new List<string>();
            Dictionary<ProjectOpenDocument, ModelDoc2> reopened = new Dictionary<ProjectOpenDocument, ModelDoc2>();
            // Only documents that were visible before are reopened; hidden ones stay closed.
            foreach (ProjectOpenDocument document in documents.Where(item => item.WasVisible))
            {
                // On success each path is mapped to its destination; a document that was not moved
                // keeps its original path.
                string path = useDestinationPaths ? GetDestinationPath(document.FilePath, plan.Moves) : document.FilePath;
                ModelDoc2 opened = OpenDocument(application, path, document.DocumentType);
                if (opened == null)
                {
                    errors.Add("[PROJORGAN-027] Failed to reopen " + path + ".");
                }
                else
                {
                    reopened.Add(document, opened);
                }
            }

            ActivatePreviousDocument(application, reopened);
            return errors;
        }

        private static ModelDoc2 OpenDocument(SldWorks application, string path, int documentType)
        {
            int errors = 0;
            int warnings = 0;
            // The error and warning outputs are discarded; only a null return is treated as a
            // failed open.
            return application.OpenDoc6(path, documentType, 1, "", ref errors, ref warnings);
        }

        private static void ActivatePreviousDocument(SldWorks application, Dictionary<ProjectOpenDocument, ModelDoc2> reopened)
        {
            // FirstOrDefault on key-value pairs returns a default pair with a null Key when no
            // match exists, hence the null check. If the active document failed to reopen, nothing
            // is activated.
            KeyValuePair<ProjectOpenDocument, ModelDoc2> active = reopened.FirstOrDefault(pair => pair.Key.WasActive);
            if (active.Key == null)
            {
                return;
            }

            int errors = 0;
            // An activation error is ignored and does not become a warning.
            application.ActivateDoc2(active.Value.GetTitle(), false, ref errors);
        }

        private static List<string> GetOpenDocumentPaths(SldWorks application)
        {
            Array documents = application.GetDocuments() as Array;
            if (documents == null)
            {
                return new List<string>();
            }

            // Paths are normalized so that CloseDocuments can compare them with the normalized
            // FilePath values.
            return documents.Cast<object>().Select(value => value as ModelDoc2)
                .Where(document => document != null)
                .Select(document => document.GetPathName())
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Select(NormalizePath)
                .ToList();
        }

        private SldWorks GetApplication()
        {
            if (providedApplication != null)
            {
                return providedApplication;
            }

            try
            {
                // A COMException means no instance is registered as running; an
                // InvalidCastException means the object found is not SldWorks. Each maps to its
                // own code.
                return (SldWorks)Marshal.GetActiveObject("SldWorks.Application");
            }
            catch (COMException)
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-001] SolidWorks is not running.");
            }
            catch (InvalidCastException)
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-002] Unable to connect to SolidWorks.");
            }
        }

        /// <summary>
        /// Three checks in order: the active document is an assembly, it has a path that exists on
        /// disk, and it has no unsaved changes. The first failure throws.
        /// </summary>
        private static ModelDoc2 GetActiveSavedAssembly(SldWorks application)
        {
            ModelDoc2 assembly = application.ActiveDoc as ModelDoc2;
            if (assembly == null || assembly.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-003] The active SolidWorks document is not an assembly.");
            }

            string path = assembly.GetPathName();
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-004] Save the active assembly before organizing its files.");
            }

            if (assembly.GetSaveFlag())
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-005] Save the active assembly before organizing its files.");
            }

            return assembly;
        }

        /// <summary>
        /// All checks run before anything is changed, so any failure here leaves files and
        /// documents untouched. It requires the same active assembly as at preparation, no unsaved
        /// project documents, every source present and every destination still free.
        /// </summary>
        private static void ValidateExecutionState(SldWorks application, ProjectFileOrganizationPlan plan)
        {
            ModelDoc2 assembly = GetActiveSavedAssembly(application);
            if (!PathsEqual(assembly.GetPathName(), plan.MainAssemblyPath))
            {
                throw new ProjectFileOrganizationException("[PROJORGAN-020] The active assembly changed after confirmation.");
            }

            string validationError = GetOpenDocumentValidationError(application, plan.ProjectFolder);
            if (validationError.Length > 0)
            {
                throw new ProjectFileOrganizationException(validationError);
            }

            foreach (ProjectFileMove move in plan.Moves)
            {
                if (!File.Exists(move.SourcePath))
                {
                    throw new ProjectFileOrganizationException("[PROJORGAN-021] A source file is missing: " + move.SourcePath);
                }

                if (File.Exists(move.DestinationPath))
                {
                    throw new ProjectFileOrganizationException("[PROJORGAN-022] A destination file already exists: " + move.DestinationPath);
                }
            }
        }

        /// <summary>
        /// Creates folders shortest path first. Only destination folders that did not exist
        /// beforehand are recorded, so rollback never removes a folder that was already there.
        /// </summary>
        private static void CreateTargetFolders(ProjectFileOrganizationPlan plan, ProjectFileOrganizationTransaction transaction)
        {
            foreach (string folder in plan.Moves.Select(move => Path.GetDirectoryName(move.DestinationPath))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(path => path.Length))
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    transaction.CreatedFolders.Add(folder);
                }
            }
        }

        private static string GetDestinationPath(string sourcePath, IEnumerable<ProjectFileMove> moves)
        {
            // A file without a planned move keeps its own path.
            ProjectFileMove move = moves.FirstOrDefault(item => PathsEqual(item.SourcePath, sourcePath));
            return move == null ? sourcePath : move.DestinationPath;
        }

        /// <summary>
        /// Used during rollback: the source path if the file is there, otherwise where the plan
        /// moved it.
        /// </summary>
        private static string GetCurrentPath(string sourcePath, IEnumerable<ProjectFileMove> moves)
        {
            return File.Exists(sourcePath) ? sourcePath : GetDestinationPath(sourcePath, moves);
        }

        private static bool IsInsideFolder(string filePath, string folderPath)
        {
            string fileName = NormalizePath(filePath);
            // The trailing separator stops a sibling with a longer name from matching:
            // C:\Proj2\a.SLDPRT does not start with C:\Proj\. Only files strictly below the folder
            // count.
            string folderName = NormalizePath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fileName.StartsWith(folderName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool PathsEqual(string first, string second)
        {
            // Both sides are normalized to full paths before a case-insensitive comparison, so
            // relative forms and different casing of one path compare equal.
            return string.Equals(NormalizePath(first), NormalizePath(second), StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizePath(string path)
        {
            // Null becomes an empty string, and an empty or whitespace-only path makes GetFullPath
            // throw ArgumentException; TryNormalizeDependencyPath turns that into an empty result.
            // Relative paths resolve against the process's current directory.
            return Path.GetFullPath((path ?? "").Trim());
        }

        private static bool IsModel(string path)
        {
            // Only parts and assemblies count as models, and the extension match ignores case.
            string extension = Path.GetExtension(path);
            return string.Equals(extension, ".SLDPRT", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".SLDASM", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsStandardAssembly(string path)
        {
            // Requires an assembly extension as well as acceptance of the full path by
            // StandardModelNameClassifier.
            return string.Equals(Path.GetExtension(path), ".SLDASM", StringComparison.OrdinalIgnoreCase)
                && StandardModelNameClassifier.IsStandardModelName(path);
        }
    }
}
