/*
 * Keeps, for the current conversation only, the folders the assistant may use and the programs the
 * user has approved. Folders come in two ways: from the picker (SelectRoot, SetRoot,
 * SetAllowedRoot), or from a plan built by CreateFileAccessPlan or CreateFolderAccessPlan, which
 * the user confirms and ApplyAccessPlan then checks again and adds. Stored folders are kept from
 * nesting inside each other, because adding a parent removes its children, and there are at most
 * MaxRootCount of them. TryGetAllowedPath is the check each path must pass: under full access
 * anything except protected folders and junction paths is allowed; otherwise the path must lie
 * inside a stored folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ralroto.Properties;
using ralroto.Services.Files;

namespace ralroto.Services.Chat
{
    /// <summary>The folders one chat may touch and the programs the user approved in it.</summary>
    /// <remarks>
    /// Folders and approved programs are kept in memory for the current
    /// conversation only.
    /// </remarks>
    internal sealed class ChatFileSystemScopeService
    {
        /// <summary>
        /// Because nested folders are merged into their parent, this caps the number of independent
        /// folders a chat holds.
        /// </summary>
        public const int MaxRootCount = 10;
        private const string DialogDescription =
            "Select a folder the assistant may read and change in this chat.";
        private readonly FolderSelectionService folderSelectionService;
        private readonly List<string> roots;
        /// <summary>
        /// The policy is called again on every check, so a change in access level takes effect at
        /// once.
        /// </summary>
        private readonly Func<bool> hasFullAccess;
        private readonly HashSet<string> approvedPrograms;

        /// <summary>
        /// The default constructor reads the app-wide access policy each time the delegate is
        /// invoked.
        /// </summary>
        public ChatFileSystemScopeService()
            : this(() => AssistantAccessPolicy.HasFullAccess)
        {
        }

        internal ChatFileSystemScopeService(Func<bool> hasFullAccess)
        {
            // Passing in the delegate lets callers supply their own policy; a null delegate is
            // refused at construction.
            this.hasFullAccess = hasFullAccess
                ?? throw new ArgumentNullException("hasFullAccess");
            folderSelectionService = new FolderSelectionService();
            roots = new List<string>();
            approvedPrograms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Forgets the folders and approved programs of a previous conversation.</summary>
        public void ClearConversationState()
        {
            roots.Clear();
            approvedPrograms.Clear();
        }

        /// <summary>The chat folders, skipping the ones that no longer exist.</summary>
        public List<string> GetRoots()
        {
            // Folders deleted after they were added are left out here but stay in roots, so they
            // still count toward the limit in IsRootLimitReached.
            List<string> existingRoots = new List<string>();
            foreach (string root in roots)
            {
                if (Directory.Exists(root))
                {
                    existingRoots.Add(root);
                }
            }

            return existingRoots;
        }

        /// <summary>Asks for a folder and adds it to the folders the chat works in.</summary>
        /// <remarks>
        /// The folder browser does not allow several selections at once. The user
        /// repeats the picker for each folder the chat should work in.
        /// </remarks>
        public ChatFileSystemRootSelection SelectRoot(IWin32Window owner)
        {
            // Checking before the dialog opens saves the user picking a folder that would be
            // refused anyway; SetAllowedRoot checks again after merging nested folders.
            if (IsRootLimitReached())
            {
                return CreateLimitRejection();
            }

            string selectedFolder = folderSelectionService.SelectFolder(
                DialogDescription,
                GetRecommendedFolder(),
                owner);
            // An empty result from the picker is treated as a cancel.
            if (selectedFolder.Length == 0)
            {
                return ChatFileSystemRootSelection.Cancel();
            }

            return SetRoot(selectedFolder);
        }

        /// <summary>Adds a folder or returns the one that already covers it.</summary>
        internal ChatFileSystemRootSelection SetRoot(string folder)
        {
            string fullPath;
            string error;
            // Fails for unresolvable, missing or protected folders, and the reason is passed
            // through unchanged.
            if (!TryNormalizeRoot(folder, out fullPath, out error))
            {
                return ChatFileSystemRootSelection.Reject(error);
            }

            return SetAllowedRoot(fullPath);
        }

        /// <summary>Checks whether the folders of all requested files fit the chat boundary.</summary>
        internal ChatFolderAccessPlan CreateFileAccessPlan(IEnumerable<string> filePaths)
        {
            List<string> folders = new List<string>();
            if (filePaths == null)
            {
                // Null input gives a successful empty plan, which needs no confirmation.
                return ChatFolderAccessPlan.Allow(folders);
            }

            foreach (string filePath in filePaths)
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    continue;
                }

                string fullPath;
                string error;
                // Relative paths are refused before they are resolved, so they are never resolved
                // against the process's current directory.
                if (!Path.IsPathRooted(filePath)
                    || !FileSystemPathGuard.TryGetFullPath(filePath, out fullPath, out error))
                {
                    return ChatFolderAccessPlan.Reject("File access requires an absolute path.");
                }

                // A drive root such as "C:\" has no parent folder, so its folder comes back null
                // or empty and the plan is refused.
                string folder = Path.GetDirectoryName(fullPath) ?? "";
                if (folder.Length == 0)
                {
                    return ChatFolderAccessPlan.Reject("File folder cannot be determined.");
                }

                folders.Add(folder);
            }

            // The plan is built from the files' parent folders, so approving it opens each whole
            // folder, not just the single files.
            return CreateFolderAccessPlan(folders);
        }

        /// <summary>Checks whether all requested folders fit the chat boundary.</summary>
        internal ChatFolderAccessPlan CreateFolderAccessPlan(IEnumerable<string> folders)
        {
            List<string> candidates = new List<string>();
            foreach (string folder in folders)
            {
                string fullPath;
                string error;
                // The first folder that fails normalization refuses the whole plan, with no
                // partial result.
                if (!TryNormalizeRoot(folder, out fullPath, out error))
                {
                    return ChatFolderAccessPlan.Reject(error);
                }

                AddAccessCandidate(candidates, fullPath);
            }

            // Counted after merging, so existing folders that a candidate would absorb do not
            // count against the limit.
            if (!CanAddAccessCandidates(candidates))
            {
                return ChatFolderAccessPlan.Reject(
                    "This chat already uses the maximum of " + MaxRootCount.ToString()
                    + " folders.");
            }

            return ChatFolderAccessPlan.Allow(candidates);
        }

        /// <summary>Applies one complete plan only after the user agrees to it.</summary>
        internal bool ApplyAccessPlan(ChatFolderAccessPlan plan, out string error)
        {
            // A null plan or a plan with an error message changes nothing.
            error = plan == null ? "Folder access plan is unavailable." : plan.ErrorMessage;
            if (error.Length > 0)
            {
                return false;
            }

            // The plan is built again at apply time because folders may have been deleted, or
            // other folders added, while the user was deciding.
            ChatFolderAccessPlan freshPlan = CreateFolderAccessPlan(plan.Folders);
            if (!freshPlan.IsSuccessful)
            {
                error = freshPlan.ErrorMessage;
                return false;
            }

            foreach (string folder in freshPlan.Folders)
            {
                // Each folder goes through the same merge-and-limit logic the picker uses.
                SetAllowedRoot(folder);
            }

            return true;
        }

        private static bool TryNormalizeRoot(string folder, out string fullPath, out string error)
        {
            if (!FileSystemPathGuard.TryGetFullPath(folder, out fullPath, out error))
            {
                return false;
            }

            if (!Directory.Exists(fullPath))
            {
                error = "The selected folder does not exist.";
                return false;
            }

            // Drive roots and system folders are refused even though they exist.
            if (FileSystemPathGuard.IsProtectedFolder(fullPath))
            {
                error = "System folders and drive roots cannot be used as a working folder.";
                return false;
            }

            return true;
        }

        private void AddAccessCandidate(List<string> candidates, string folder)
        {
            // Nothing needs adding under full access or when a stored folder already covers this
            // one, so the plan can end up empty and need no prompt.
            if (hasFullAccess.Invoke() || IsAllowedFolder(folder))
            {
                return;
            }

            // Runs backwards so RemoveAt does not skip entries; e.g. with candidate "C:\a\b",
            // adding "C:\a" removes it and adds "C:\a", while adding "C:\a\b\c" returns early.
            for (int index = candidates.Count - 1; index >= 0; index--)
            {
                if (FileSystemPathGuard.IsInsideFolder(folder, candidates[index]))
                {
                    return;
                }

                if (FileSystemPathGuard.IsInsideFolder(candidates[index], folder))
                {
                    candidates.RemoveAt(index);
                }
            }

            candidates.Add(folder);
        }

        private bool CanAddAccessCandidates(List<string> candidates)
        {
            // Example: 3 stored folders, two of them inside the single candidate, gives 3 - 2 + 1
            // = 2 folders after applying, within the limit of 10.
            int nonNestedRootCount = roots.Count;
            foreach (string existingRoot in roots)
            {
                foreach (string candidate in candidates)
                {
                    if (FileSystemPathGuard.IsInsideFolder(existingRoot, candidate))
                    {
                        nonNestedRootCount--;
                        // The break subtracts each stored folder at most once, even if several
                        // candidates contain it.
                        break;
                    }
                }
            }

            return nonNestedRootCount + candidates.Count <= MaxRootCount;
        }

        private ChatFileSystemRootSelection SetAllowedRoot(string fullPath)
        {
            // When a stored folder already covers the path, Reuse carries the requested path, not
            // the covering folder.
            if (IsAllowedFolder(fullPath))
            {
                return ChatFileSystemRootSelection.Reuse(fullPath);
            }

            // Children are removed before the limit check, so at 10 folders a parent that absorbs
            // one child still fits: 10 - 1 + 1 = 10.
            ClearNestedRoots(fullPath);
            if (IsRootLimitReached())
            {
                return CreateLimitRejection();
            }

            roots.Add(fullPath);
            return ChatFileSystemRootSelection.Select(fullPath);
        }

        private bool IsRootLimitReached()
        {
            return roots.Count >= MaxRootCount;
        }

        private static ChatFileSystemRootSelection CreateLimitRejection()
        {
            return ChatFileSystemRootSelection.Reject(
                "This chat already uses the maximum of " + MaxRootCount.ToString() + " folders.");
        }

        private bool IsAllowedFolder(string fullPath)
        {
            return GetRootFor(fullPath).Length > 0;
        }

        private void ClearNestedRoots(string folder)
        {
            for (int index = roots.Count - 1; index >= 0; index--)
            {
                if (FileSystemPathGuard.IsInsideFolder(roots[index], folder))
                {
                    roots.RemoveAt(index);
                }
            }
        }

        private static string GetRecommendedFolder()
        {
            // Passes the saved selected_folder setting and the user's Documents folder to pick
            // where the dialog starts.
            return ChatDownloadFolderService.GetRecommendedFolder(
                Settings.Default.selected_folder,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        /// <summary>True when the path is inside one of the chat folders.</summary>
        /// <remarks>
        /// No dialog is asked about this path: the folder is picked once, and a
        /// file dialog per file would be the same nuisance the rule avoids.
        /// </remarks>
        public bool TryGetAllowedPath(string path, out string fullPath, out string error)
        {
            if (!FileSystemPathGuard.TryGetFullPath(path, out fullPath, out error))
            {
                return false;
            }

            // Full access skips the stored folders, but protected folders and junctions are still
            // checked, starting from the drive root.
            if (hasFullAccess.Invoke())
            {
                if (FileSystemPathGuard.IsProtectedFolder(fullPath))
                {
                    error = "[FSSCOPE-001] System folders and drive roots remain protected.";
                    return false;
                }

                string root = Path.GetPathRoot(fullPath);
                if (FileSystemPathGuard.HasReparsePoint(fullPath, root))
                {
                    error = "[FSSCOPE-002] Path goes through a junction or symbolic link.";
                    return false;
                }

                error = "";
                return true;
            }

            // The path must lie inside a stored folder that still exists, because GetRootFor reads
            // GetRoots.
            string matchingRoot = GetRootFor(fullPath);
            if (matchingRoot.Length == 0)
            {
                error = GetOutsideRootError();
                return false;
            }

            // Only the part of the path below the matching folder is checked for junctions or
            // symbolic links.
            if (FileSystemPathGuard.HasReparsePoint(fullPath, matchingRoot))
            {
                error = "Path goes through a junction or a symbolic link.";
                return false;
            }

            error = "";
            return true;
        }

        private string GetOutsideRootError()
        {
            if (GetRoots().Count > 0)
            {
                return "Path is outside the folders allowed in this chat.";
            }
            // When no usable folder exists yet, the message tells the assistant which action to
            // use to ask for one.
            return "No folder is allowed in this chat yet. Ask the user for one with the 'select_folder' action.";
        }

        private string GetRootFor(string fullPath)
        {
            foreach (string root in GetRoots())
            {
                if (FileSystemPathGuard.IsInsideFolder(fullPath, root))
                {
                    return root;
                }
            }
            return "";
        }

        /// <summary>True when the user already approved this program in this conversation.</summary>
        public bool IsProgramApproved(string programPath)
        {
            string fullPath;
            string error;
            if (!FileSystemPathGuard.TryGetFullPath(programPath, out fullPath, out error))
            {
                // A path that cannot be resolved is never reported as approved.
                return false;
            }
            // Compared by normalized full path, ignoring case, the same form SetApprovedProgram
            // stores.
            return approvedPrograms.Contains(fullPath);
        }

        /// <summary>Remembers that the user approved this program.</summary>
        public void SetApprovedProgram(string programPath)
        {
            string fullPath;
            string error;
            if (!FileSystemPathGuard.TryGetFullPath(programPath, out fullPath, out error))
            {
                // A path that cannot be resolved is dropped without an error, so later approval
                // checks for it return false.
                return;
            }
            approvedPrograms.Add(fullPath);
        }
    }
}
