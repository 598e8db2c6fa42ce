/*
 * Builds a plan of file moves that sorts a project's models, drawings and companion files into
 * folders, touching the disk only to check whether each destination already exists. CreatePlan
 * normalizes every path and works out which standard assembly most directly contains each model.
 * It then plans model moves, then drawing moves that follow the models they reference, then
 * companion moves that follow the file they belong to. Each stage reads the moves planned before
 * it, so the order matters. Failures come back as an error message on the returned plan, not as
 * exceptions, and planning stops at the first one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralroto.ProjectOrganization
{
    /// <summary>
    /// Stateless apart from the injected existence check, so one instance can plan several
    /// projects.
    /// </summary>
    internal sealed class ProjectFileOrganizationPlanner
    {
        internal const string PartsFolderName = "parts";
        internal const string StandardFolderName = "standard";

        /// <summary>
        /// Checked only for destinations that differ from their source, so a file already in place
        /// is never reported as a collision.
        /// </summary>
        private readonly Func<string, bool> fileExists;

        public ProjectFileOrganizationPlanner() : this(File.Exists)
        {
        }

        /// <summary>
        /// Lets callers swap the disk check for another predicate, such as a lookup in an in-memory
        /// set; null falls back to File.Exists.
        /// </summary>
        internal ProjectFileOrganizationPlanner(Func<string, bool> fileExists)
        {
            this.fileExists = fileExists ?? File.Exists;
        }

        /// <summary>
        /// The dictionaries are keyed by source path and are normalized here, so callers may pass
        /// relative or differently cased paths. Only the standard dependency map is required to
        /// describe owners; a null for any of these dictionaries is treated as empty.
        /// </summary>
        public ProjectFileMovePlan CreatePlan(
            string projectFolder,
            IEnumerable<string> modelPaths,
            Dictionary<string, HashSet<string>> standardAssemblyDependencies,
            Dictionary<string, HashSet<string>> drawingReferences = null,
            Dictionary<string, string> subassemblyFolders = null,
            Dictionary<string, List<string>> companionFiles = null)
        {
            string root = NormalizePath(projectFolder);
            // Models come back de-duplicated and sorted, so the moves and the first reported
            // conflict do not depend on the caller's order.
            List<string> models = NormalizePaths(modelPaths);

            // Owner resolution runs before any move is planned, because a model claimed by two
            // unrelated standard assemblies fails the whole plan.
            StandardOwnerResult owners = GetStandardOwners(models, standardAssemblyDependencies);
            if (!owners.IsSuccessful)
                return ProjectFileMovePlan.Failure(owners.ErrorMessage);

            ProjectFileMovePlan plan = new ProjectFileMovePlan();
            Dictionary<string, string> folders = NormalizeFolders(subassemblyFolders);
            if (!AddModelMoves(plan, root, models, owners, folders))
                return plan;

            // Drawing moves need the model moves to exist first: a drawing's folder is derived
            // from where its models are going.
            AddDrawingMoves(plan, drawingReferences);
            if (!plan.IsSuccessful)
                return plan;

            // Runs last so that companions can follow drawings as well as models.
            AddCompanionMoves(plan, companionFiles);
            return plan;
        }

        /// <summary>
        /// Returns false at the first rejected destination; the error text is already on the plan
        /// at that point. Models with no target folder are left where they are.
        /// </summary>
        private bool AddModelMoves(ProjectFileMovePlan plan, string projectFolder, List<string> models, StandardOwnerResult owners, Dictionary<string, string> subassemblyFolders)
        {
            foreach (string model in models)
            {
                string owner = owners.GetOwner(model);
                string targetFolder = GetTargetFolder(projectFolder, model, owner, subassemblyFolders);
                // An empty folder means the model matched no rule, which happens for a non-part
                // with no owner, no subassembly folder and no standard name.
                if (targetFolder.Length == 0)
                    continue;

                string category = GetMoveCategory(model, owner, subassemblyFolders);
                if (!TryAddMove(plan, model, targetFolder, category, false))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules are tried in priority order. For example, with project C:\Proj and owner
        /// C:\Lib\Fixture.SLDASM, any model gets C:\Proj\standard\Fixture, even if it also has a
        /// subassembly folder or is a part.
        /// </summary>
        private static string GetTargetFolder(string projectFolder, string modelPath, string standardAssemblyOwner, Dictionary<string, string> subassemblyFolders)
        {
            string standardFolder = Path.Combine(projectFolder, StandardFolderName);
            if (!string.IsNullOrEmpty(standardAssemblyOwner))
                return Path.Combine(standardFolder, Path.GetFileNameWithoutExtension(standardAssemblyOwner));

            // Keys and values of the folder map were normalized in CreatePlan, so this lookup
            // matches the normalized model path.
            if (subassemblyFolders.TryGetValue(modelPath, out string subassemblyFolder))
                return subassemblyFolder;

            if (StandardModelNameClassifier.IsStandardModelName(modelPath))
                return standardFolder;

            // Parts with no other rule go to the shared parts folder; other file types return
            // empty and are skipped.
            return IsPart(modelPath) ? Path.Combine(projectFolder, PartsFolderName) : "";
        }

        /// <summary>
        /// Checks owner first, then the standard name, then the file type. A part listed in the
        /// subassembly map is still categorized as a part, even though GetTargetFolder sends it to
        /// the mapped folder.
        /// </summary>
        private static string GetMoveCategory(string modelPath, string owner, Dictionary<string, string> subassemblyFolders)
        {
            if (!string.IsNullOrEmpty(owner))
                return ProjectFileMove.StandardAssembly;

            if (StandardModelNameClassifier.IsStandardModelName(modelPath))
                return ProjectFileMove.Standard;

            return IsPart(modelPath) || !subassemblyFolders.ContainsKey(modelPath) ? ProjectFileMove.Part : ProjectFileMove.Subassembly;
        }

        /// <summary>
        /// Returns at the first model with more than one nearest owner. Models that are not in any
        /// dependency set, and are not assemblies themselves, get no owner.
        /// </summary>
        private static StandardOwnerResult GetStandardOwners(List<string> modelPaths, Dictionary<string, HashSet<string>> dependencies)
        {
            Dictionary<string, HashSet<string>> normalized = NormalizeDependencies(dependencies);
            Dictionary<string, List<string>> candidates = CreateOwnerCandidates(normalized);
            StandardOwnerResult result = new StandardOwnerResult();

            foreach (string modelPath in modelPaths)
            {
                // Only models passed to CreatePlan receive owners; dependency entries for other
                // files are ignored.
                if (!candidates.TryGetValue(modelPath, out List<string> ownerCandidates))
                    continue;

                // Zero nearest owners can occur when candidates reference each other in a cycle;
                // the model then simply has no owner.
                List<string> nearestOwners = GetNearestOwners(ownerCandidates, normalized);
                if (nearestOwners.Count == 1)
                    result.SetOwner(modelPath, nearestOwners[0]);
                else if (nearestOwners.Count > 1)
                    return CreateSharedOwnerFailure(modelPath);
            }

            return result;
        }

        /// <summary>
        /// Maps every file to the assemblies that reference it. Each assembly also lists itself, so
        /// a standard assembly is filed into its own folder under standard.
        /// </summary>
        private static Dictionary<string, List<string>> CreateOwnerCandidates(Dictionary<string, HashSet<string>> dependencies)
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, HashSet<string>> dependency in dependencies)
            {
                AddOwnerCandidate(result, dependency.Key, dependency.Key);
                foreach (string referenced in dependency.Value)
                    AddOwnerCandidate(result, referenced, dependency.Key);
            }

            return result;
        }

        /// <summary>
        /// Keeps the candidates that contain no other candidate. Example: S1 references S2 and P,
        /// and S2 references P. P's candidates are S1 and S2; S1 contains S2 and is dropped,
        /// leaving S2. Indexing by owner cannot miss, because every candidate is a key of the
        /// dependency map.
        /// </summary>
        private static List<string> GetNearestOwners(List<string> candidates, Dictionary<string, HashSet<string>> dependencies)
        {
            return candidates.Where(owner =>
                !candidates.Any(other => !string.Equals(owner, other, StringComparison.OrdinalIgnoreCase) && dependencies[owner].Contains(other))).ToList();
        }

        private static void AddOwnerCandidate(Dictionary<string, List<string>> candidates, string modelPath, string owner)
        {
            if (!candidates.TryGetValue(modelPath, out List<string> owners))
            {
                owners = new List<string>();
                candidates.Add(modelPath, owners);
            }

            // Stops an assembly that lists itself from appearing twice among its own candidates.
            if (!owners.Contains(owner, StringComparer.OrdinalIgnoreCase))
                owners.Add(owner);
        }

        private static StandardOwnerResult CreateSharedOwnerFailure(string modelPath)
        {
            return StandardOwnerResult.Failure("[PROJORGAN-006] The component belongs to multiple standard assemblies: " + modelPath);
        }

        /// <summary>
        /// A file whose computed destination equals its source needs no move and counts as success.
        /// Rejections set the plan's error message inside ValidateDestination.
        /// </summary>
        private bool TryAddMove(ProjectFileMovePlan plan, string sourcePath, string targetFolder, string category, bool isDrawing, bool isCompanion = false)
        {
            string destinationPath = Path.Combine(targetFolder, Path.GetFileName(sourcePath));
            if (AreSamePath(sourcePath, destinationPath))
                return true;

            // Checks existing files on disk and also collisions with moves planned earlier in this
            // run.
            if (!ValidateDestination(plan, sourcePath, destinationPath))
                return false;

            plan.Moves.Add(new ProjectFileMove(sourcePath, destinationPath, category, isDrawing, isCompanion));
            return true;
        }

        private bool ValidateDestination(ProjectFileMovePlan plan, string sourcePath, string destinationPath)
        {
            if (fileExists(destinationPath))
            {
                plan.ErrorMessage = "[PROJORGAN-007] A destination file already exists: " + destinationPath;
                return false;
            }

            // A second move of the same source to the same destination is allowed; only different
            // sources that collide are rejected.
            ProjectFileMove existing = plan.Moves.FirstOrDefault(move => AreSamePath(move.DestinationPath, destinationPath));
            if (existing == null || AreSamePath(existing.SourcePath, sourcePath))
                return true;

            plan.ErrorMessage = "[PROJORGAN-008] Multiple files have the same destination: " + destinationPath;
            return false;
        }

        /// <summary>
        /// The drawing is placed in the one folder shared by all of its referenced models that are
        /// moving. It takes the category of the first such move. A drawing whose models all stay
        /// put is left alone.
        /// </summary>
        private void AddDrawingMoves(ProjectFileMovePlan plan, Dictionary<string, HashSet<string>> drawingReferences)
        {
            // Only model moves exist at this point, so this maps each moving model's source to its
            // planned move.
            Dictionary<string, ProjectFileMove> modelMoves = plan.Moves
                .Where(move => !move.IsDrawing)
                .ToDictionary(move => move.SourcePath, StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, HashSet<string>> drawingReference in NormalizeDependencies(drawingReferences))
            {
                List<ProjectFileMove> referencedMoves = drawingReference.Value
                    .Where(modelMoves.ContainsKey)
                    .Select(path => modelMoves[path])
                    .ToList();
                // Referenced models that are not being moved do not take part in choosing the
                // folder.
                if (referencedMoves.Count == 0)
                    continue;

                // Example: one model going to C:\Proj\parts and another to C:\Proj\standard gives
                // two folders, and the plan fails.
                List<string> targetFolders = GetTargetFolders(referencedMoves);
                if (targetFolders.Count != 1)
                {
                    plan.ErrorMessage = "[PROJORGAN-009] A drawing references models assigned to different target folders: " + drawingReference.Key;
                    return;
                }

                if (!TryAddMove(plan, drawingReference.Key, targetFolders[0], referencedMoves[0].Category, true))
                    return;
            }
        }

        /// <summary>
        /// Iterates over a snapshot, because TryAddMove appends to plan.Moves and changing a list
        /// while enumerating it throws. Companions added here are therefore not themselves searched
        /// for companions.
        /// </summary>
        private void AddCompanionMoves(ProjectFileMovePlan plan, Dictionary<string, List<string>> companionFiles)
        {
            Dictionary<string, List<string>> companions = NormalizeCompanions(companionFiles);
            if (companions.Count == 0)
                return;

            // Seeded with every planned source, so a companion that is already moving as a model
            // or drawing is not added again.
            HashSet<string> plannedSources = new HashSet<string>(plan.Moves.Select(move => move.SourcePath), StringComparer.OrdinalIgnoreCase);
            foreach (ProjectFileMove move in plan.Moves.ToList())
            {
                if (!AddCompanionMoves(plan, move, companions, plannedSources))
                    return;
            }
        }

        private bool AddCompanionMoves(ProjectFileMovePlan plan, ProjectFileMove move, Dictionary<string, List<string>> companions, HashSet<string> plannedSources)
        {
            if (!companions.TryGetValue(move.SourcePath, out List<string> files))
                return true;

            // Companions land beside the file they belong to, whatever rule placed that file.
            string targetFolder = Path.GetDirectoryName(move.DestinationPath);
            foreach (string companion in files)
            {
                // The first owner in plan order claims a companion shared by several files; later
                // owners skip it. It is marked even when its move turns out to be unnecessary.
                if (!plannedSources.Add(companion))
                    continue;
                if (!TryAddMove(plan, companion, targetFolder, move.Category, false, true))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// If two keys normalize to the same path, the later entry replaces the earlier one; the
        /// same holds in the other Normalize helpers.
        /// </summary>
        private static Dictionary<string, List<string>> NormalizeCompanions(Dictionary<string, List<string>> companionFiles)
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, List<string>> entry in companionFiles ?? new Dictionary<string, List<string>>())
                result[NormalizePath(entry.Key)] = NormalizePaths(entry.Value);

            return result;
        }

        private static Dictionary<string, string> NormalizeFolders(Dictionary<string, string> subassemblyFolders)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> entry in subassemblyFolders ?? new Dictionary<string, string>())
            {
                // Entries with a blank folder are dropped, so those models fall through to the
                // other placement rules.
                if (!string.IsNullOrWhiteSpace(entry.Value))
                    result[NormalizePath(entry.Key)] = NormalizePath(entry.Value);
            }

            return result;
        }

        private static List<string> GetTargetFolders(IEnumerable<ProjectFileMove> modelMoves)
        {
            return modelMoves.Select(move => Path.GetDirectoryName(move.DestinationPath))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static Dictionary<string, HashSet<string>> NormalizeDependencies(Dictionary<string, HashSet<string>> dependencies)
        {
            Dictionary<string, HashSet<string>> result = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, HashSet<string>> dependency in dependencies ?? new Dictionary<string, HashSet<string>>())
                result[NormalizePath(dependency.Key)] = new HashSet<string>(NormalizePaths(dependency.Value), StringComparer.OrdinalIgnoreCase);

            return result;
        }

        /// <summary>
        /// Blank entries are removed before normalization. The result is unique and sorted,
        /// ignoring case.
        /// </summary>
        private static List<string> NormalizePaths(IEnumerable<string> paths)
        {
            return (paths ?? Enumerable.Empty<string>())
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Select(NormalizePath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Resolves relative paths against the process's current directory and trims surrounding
        /// whitespace.
        /// </summary>
        internal static string NormalizePath(string path)
        {
            return Path.GetFullPath((path ?? "").Trim());
        }

        /// <summary>
        /// Both sides are normalized, so relative paths, absolute paths and paths that differ only
        /// in case all compare equal.
        /// </summary>
        internal static bool AreSamePath(string first, string second)
        {
            return string.Equals(NormalizePath(first), NormalizePath(second), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the .SLDPRT extension counts, in any letter case; assemblies and drawings are not
        /// parts.
        /// </summary>
        private static bool IsPart(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), ".SLDPRT", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Starts with no moves and no error; Moves keeps the order in which the planner added them.
    /// </summary>
    internal sealed class ProjectFileMovePlan
    {
        public ProjectFileMovePlan()
        {
            Moves = new List<ProjectFileMove>();
            ErrorMessage = "";
        }

        public List<ProjectFileMove> Moves { get; private set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Success means only that the error message is empty; a failed plan may still hold the
        /// moves made before the failure.
        /// </summary>
        public bool IsSuccessful { get { return string.IsNullOrEmpty(ErrorMessage); } }

        public static ProjectFileMovePlan Failure(string errorMessage)
        {
            return new ProjectFileMovePlan { ErrorMessage = errorMessage ?? "" };
        }
    }

    /// <summary>
    /// Category holds one of the constants below; drawings and companions take the category of the
    /// model they follow.
    /// </summary>
    internal sealed class ProjectFileMove
    {
        public const string Part = "part";
        public const string Standard = "standard";
        public const string StandardAssembly = "standard_assembly";
        public const string Subassembly = "subassembly";

        /// <summary>
        /// Null arguments become empty strings, so readers of a move never see null paths.
        /// </summary>
        public ProjectFileMove(string sourcePath, string destinationPath, string category, bool isDrawing, bool isCompanion = false)
        {
            SourcePath = sourcePath ?? "";
            DestinationPath = destinationPath ?? "";
            Category = category ?? "";
            IsDrawing = isDrawing;
            IsCompanion = isCompanion;
        }

        public string SourcePath { get; private set; }
        public string DestinationPath { get; private set; }
        public string Category { get; private set; }
        public bool IsDrawing { get; private set; }
        public bool IsCompanion { get; private set; }
    }

    /// <summary>
    /// Per-model owner lookup passed from owner resolution to the placement rules. ErrorMessage
    /// stays null on success, which IsSuccessful treats as success.
    /// </summary>
    internal sealed class StandardOwnerResult
    {
        private readonly Dictionary<string, string> owners = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string ErrorMessage { get; private set; }
        public bool IsSuccessful { get { return string.IsNullOrEmpty(ErrorMessage); } }

        /// <summary>
        /// Returns an empty string rather than null for models without an owner; callers test it
        /// with IsNullOrEmpty.
        /// </summary>
        public string GetOwner(string modelPath)
        {
            return owners.TryGetValue(modelPath, out string owner) ? owner : "";
        }

        public void SetOwner(string modelPath, string owner)
        {
            owners[modelPath] = owner;
        }

        public static StandardOwnerResult Failure(string errorMessage)
        {
            return new StandardOwnerResult { ErrorMessage = errorMessage ?? "" };
        }
    }
}
