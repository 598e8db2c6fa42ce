using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralroto.AddIn;
using ralroto.Models.AddIns;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Finds the add-ins in a folder the user chose: the folder itself when it holds a manifest,
    /// otherwise every subfolder that does (for example each build output of a project).
    /// </summary>
    internal sealed class AddInSourceSearchService
    {
        private const int MaxDepth = 6;

        public static readonly StringComparer IdComparer = StringComparer.OrdinalIgnoreCase;

        public AddInSourceSearchResult Search(string folder)
        {
            string root = AddInFolders.GetNormalizedPath(folder) ?? folder ?? "";
            if (File.Exists(Path.Combine(root, RalrotoAddInSdk.ManifestFileName)))
                return new AddInSourceSearchResult(root, new AddInSourceCandidate[0], true);

            List<AddInSourceCandidate> candidates = new List<AddInSourceCandidate>();
            if (Directory.Exists(root))
                CollectCandidates(root, root, 0, candidates);
            return new AddInSourceSearchResult(root,
                candidates.OrderBy(candidate => candidate.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ThenByDescending(candidate => candidate.BuiltAt).ToList(),
                false);
        }

        /// <summary>
        /// The newest build of each add-in id.
        /// </summary>
        public static IEnumerable<AddInSourceCandidate> GetDefaultSelection(IEnumerable<AddInSourceCandidate> candidates)
        {
            return candidates.GroupBy(candidate => candidate.Id, IdComparer)
                .Select(group => group.OrderByDescending(candidate => candidate.BuiltAt).First());
        }

        private static void CollectCandidates(string root, string folder, int depth, List<AddInSourceCandidate> candidates)
        {
            string[] children;
            try
            {
                children = Directory.GetDirectories(folder);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return;
            }

            foreach (string child in children.Where(child => !Path.GetFileName(child).StartsWith(".", StringComparison.Ordinal)))
            {
                AddInSourceCandidate candidate = CreateCandidate(root, child);
                if (candidate != null)
                    candidates.Add(candidate);
                else if (depth < MaxDepth)
                    CollectCandidates(root, child, depth + 1, candidates);
            }
        }

        private static AddInSourceCandidate CreateCandidate(string root, string folder)
        {
            if (!File.Exists(Path.Combine(folder, RalrotoAddInSdk.ManifestFileName)))
                return null;

            AddInManifest manifest = AddInManifestReader.ReadFolder(folder, new List<AddInValidationIssue>());
            if (manifest == null)
                return null;

            string entryPath = AddInLoader.GetEntryPath(folder, manifest.EntryAssembly);
            return new AddInSourceCandidate
            {
                Id = manifest.Id,
                Name = string.IsNullOrWhiteSpace(manifest.Name) ? manifest.Id : manifest.Name,
                Version = manifest.Version,
                BuiltAt = entryPath != null && File.Exists(entryPath) ? File.GetLastWriteTime(entryPath) : File.GetLastWriteTime(folder),
                Folder = folder,
                RelativeFolder = folder.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            };
        }
    }

    internal sealed class AddInSourceSearchResult
    {
        public AddInSourceSearchResult(string rootFolder, IReadOnlyList<AddInSourceCandidate> candidates, bool shouldInstallRoot)
        {
            RootFolder = rootFolder;
            Candidates = candidates;
            ShouldInstallRoot = shouldInstallRoot;
        }

        public string RootFolder { get; }

        public IReadOnlyList<AddInSourceCandidate> Candidates { get; }

        // The chosen folder is itself an add-in.
        public bool ShouldInstallRoot { get; }
    }
}
