using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using ralroto.Models.AddIns;
using ralroto.Services.Automation;
using ralroto.Services.Chat;

namespace ralroto.Services.AddIns
{
    // Orchestrates installation, enabled state, failures, validation feedback and
    // removal of add-ins. The published record list is replaced whole, so binding
    // collections can never be left half-built.
    internal sealed class AddInCatalogService
    {
        // Every retryable end state: CopyFile over an existing target,
        // Directory.Move onto a new one, delete calls and the probing file open
        // all fail with IOException or its subclasses (FileNotFoundException,
        // DirectoryNotFoundException), and candidate files may be locked (open for
        // write) or read-only, which is UnauthorizedAccessException. Operational
        // deletion failures degrade to a warning and a retry at a later start;
        // corrupt utility state may be replaced with defaults. System.Exception is
        // never part of any public contract.
        private static readonly Lazy<AddInCatalogService> instance =
            new Lazy<AddInCatalogService>(() => new AddInCatalogService());
        private readonly Func<string, AddInValidationReport> validateSource;
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, AddInRecord> recordCache = new Dictionary<string, AddInRecord>(StringComparer.OrdinalIgnoreCase);
        private string loadedFolderKey;
        private Dictionary<string, StateEntry> states = new Dictionary<string, StateEntry>(StringComparer.OrdinalIgnoreCase);
        private List<ScannedFolder> scannedFolders = new List<ScannedFolder>();
        private List<AddInRecord> records = new List<AddInRecord>();

        // Transient transaction folders share the managed root but their names
        // start with a dot, which folder scans skip, so scans and removal can't
        // mistake them for installed add-ins.
        private const int StateSchemaVersion = 1;
        private const string StagingFolderPrefix = ".staging-";
        private const string TrashFolderPrefix = ".trash-";

        internal const string InstalledStatus = "installed";
        internal const string UpdatedStatus = "updated";
        internal const string RestartRequiredStatus = "restart_required";
        internal const string RemovedStatus = "removed";
        internal const string RemovalScheduledStatus = "removal_scheduled";

        public AddInCatalogService()
            : this(ValidateSourceIsolated)
        {
        }

        internal AddInCatalogService(Func<string, AddInValidationReport> validateSource)
        {
            if (validateSource == null)
                throw new ArgumentNullException("validateSource");

            this.validateSource = validateSource;
        }

        public static AddInCatalogService Current
        {
            get { return instance.Value; }
        }

        public event EventHandler CatalogChanged;

        public IReadOnlyList<AddInRecord> GetAll()
        {
            lock (syncRoot)
            {
                EnsureLoaded();
                // A copy is returned so callers never see the list swapped or sorted under them.
                return records.ToArray();
            }
        }

        public AddInRecord Find(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;

            lock (syncRoot)
            {
                EnsureLoaded();
                return FindRecord(id);
            }
        }

        // Re-reads manifests and the utility state file and raises CatalogChanged.
        public void Refresh()
        {
            lock (syncRoot)
            {
                LoadFromDisk();
            }

            // The event is raised outside the lock so handlers can call back into the service
            // without deadlock.
            RaiseCatalogChanged();
        }

        // Copies a validated add-in folder into the managed folder. Never cleans
        // up the source: it may be the user's original folder.
        public AddInOperationResult Install(string sourceFolder)
        {
            AddInOperationResult refusal = GetInstallSourceRefusal(sourceFolder);
            if (refusal != null)
                return refusal;

            string source = AddInFolders.GetNormalizedPath(sourceFolder);
            AddInValidationReport validationSourceReport = validateSource(source);
            refusal = GetValidationRefusal(validationSourceReport);
            if (refusal != null)
                return refusal;

            AddInOperationResult result = InstallValidated(source, validationSourceReport);
            // Failed installs leave the catalog unchanged, so no event is raised.
            if (result.IsSuccessful)
                RaiseCatalogChanged();

            return result;
        }

        // Developer folders (external records) stay refused; managed add-ins whose
        // folder is loaded or in use are marked for removal at the next startup.
        public AddInOperationResult Remove(string id)
        {
            AddInOperationResult result;
            lock (syncRoot)
            {
                EnsureLoaded();
                AddInRecord record = string.IsNullOrWhiteSpace(id) ? null : FindRecord(id);
                result = GetRemoveRefusal(id, record) ?? RemoveRecordFolder(record);
            }

            if (result.IsSuccessful)
                RaiseCatalogChanged();

            return result;
        }

        public void SetEnabled(string id, bool isEnabled)
        {
            UpdateState(id, delegate (StateEntry state) { state.IsEnabled = isEnabled; });
        }

        public void SetFailure(string id, string errorMessage)
        {
            UpdateState(id, delegate (StateEntry state)
            {
                // Repeated failures add up; only ClearFailure or a successful install sets the
                // count back to zero.
                state.FailureCount++;
                // A null message is stored as an empty string so the state file never holds a null
                // error.
                state.LastError = errorMessage ?? "";
                state.LastErrorAt = DateTime.Now;
            });
        }

        public void ClearFailure(string id)
        {
            UpdateState(id, ClearStateFailure);
        }

        public void SetValidation(string id, AddInValidationReport report)
        {
            UpdateState(id, delegate (StateEntry state) { ApplyValidation(state, report); });
        }

        // Runs once per startup before add-ins load: finishes pending updates and
        // removals, cleans leftover transaction folders and rescans so this run
        // loads the final versions.
        public void ApplyPendingOperations()
        {
            bool recordsChanged;
            lock (syncRoot)
            {
                LoadFromDisk();
                recordsChanged = ApplyPendingRemovals();
                // Removals run first so an add-in scheduled for removal is not updated in the same
                // pass.
                recordsChanged = ApplyPendingUpdates() || recordsChanged;
                // This runs after the pending steps so the staging folders they leave behind are
                // cleaned at once.
                DeleteLeftoverServiceFolders();
                if (recordsChanged)
                {
                    // The state file and records are rebuilt only when something changed; a run
                    // with nothing pending writes nothing.
                    SaveStateFile();
                    ScanAndProject();
                }
            }

            if (recordsChanged)
                RaiseCatalogChanged();
        }

        private static AddInValidationReport ValidateSourceIsolated(string folder)
        {
            return new AddInValidationService()
                .ValidateIsolated(folder, AddInValidationService.DefaultIsolatedTimeout);
        }

        // A Trace warning on a persist failure: the in-memory state still changes
        // for this run and the next operation writes the state file again.
        private void UpdateState(string id, Action<StateEntry> update)
        {
            bool updated;
            lock (syncRoot)
            {
                EnsureLoaded();
                // Unknown ids are refused rather than creating state, so a typo never adds an
                // orphan entry to the state file.
                StateEntry state = GetKnownState(id);
                updated = state != null;
                if (updated)
                {
                    update(state);
                    SaveStateFile();
                    ProjectRecords();
                }
            }

            if (!updated)
            {
                Trace.TraceWarning("[ADDINCAT-010] Add-in state was not changed: unknown add-in id '" + id + "'.");
                return;
            }

            RaiseCatalogChanged();
        }

        private static void ClearStateFailure(StateEntry state)
        {
            state.FailureCount = 0;
            state.LastError = "";
            state.LastErrorAt = null;
        }

        private static void ApplyValidation(StateEntry state, AddInValidationReport report)
        {
            state.LastValidatedAt = DateTime.Now;
            state.IsValid = report == null ? (bool?)null : report.IsValid;
            // A valid report keeps any existing LastError; only an invalid report with issues
            // overwrites it with the first issue.
            if (report == null || report.IsValid || report.Issues.Count == 0)
                return;

            state.LastError = "[" + report.Issues[0].Code + "] " + report.Issues[0].Message;
            state.LastErrorAt = state.LastValidatedAt;
        }

        private void RaiseCatalogChanged()
        {
            EventHandler handler = CatalogChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void EnsureLoaded()
        {
            // The cache is reloaded whenever the root or the additional roots change, even without
            // an explicit Refresh.
            if (!string.Equals(loadedFolderKey, GetFolderKey(), StringComparison.OrdinalIgnoreCase))
                LoadFromDisk();
        }

        private void LoadFromDisk()
        {
            loadedFolderKey = GetFolderKey();
            states = ReadStateFile(AddInFolders.GetStateFilePath());
            ScanAndProject();
        }

        private void ScanAndProject()
        {
            scannedFolders = ScanFolders();
            ProjectRecords();
        }

        private void ProjectRecords()
        {
            List<AddInRecord> updatedRecords = new List<AddInRecord>();
            foreach (ScannedFolder scanned in scannedFolders)
            {
                StateEntry state;
                // Folders with no saved state use defaults (enabled, no failures) without adding
                // an entry to states.
                if (!states.TryGetValue(scanned.Id, out state))
                    state = new StateEntry(scanned.Id);

                AddInRecord record;
                // Record objects are reused per id so bindings that hold a record see its updated
                // values.
                if (!recordCache.TryGetValue(scanned.Id, out record))
                {
                    record = new AddInRecord();
                    recordCache[scanned.Id] = record;
                }

                ApplyToRecord(record, scanned, state);
                updatedRecords.Add(record);
            }

            updatedRecords.Sort(CompareRecords);
            records = updatedRecords;
        }

        private static void ApplyToRecord(AddInRecord record, ScannedFolder scanned, StateEntry state)
        {
            record.Id = scanned.Id;
            record.Folder = scanned.Folder;
            record.Manifest = scanned.Manifest;
            record.IsExternal = scanned.IsExternal;
            record.IsEnabled = state.IsEnabled;
            // A manifest problem found by the scan takes precedence over the stored runtime error.
            record.LastError = scanned.ManifestError.Length > 0 ? scanned.ManifestError : state.LastError;
            record.LastErrorAt = state.LastErrorAt;
            record.FailureCount = state.FailureCount;
            record.IsPendingRemoval = state.IsPendingRemoval;
            record.IsPendingUpdate = state.IsPendingUpdate;
            record.LastValidatedAt = state.LastValidatedAt;
            record.IsValid = state.IsValid;
        }

        private static int CompareRecords(AddInRecord left, AddInRecord right)
        {
            int byName = string.Compare(left.DisplayName, right.DisplayName, StringComparison.CurrentCultureIgnoreCase);
            // Equal display names fall back to the id so the order is stable between refreshes.
            return byName != 0 ? byName : string.Compare(left.Id, right.Id, StringComparison.OrdinalIgnoreCase);
        }

        private AddInRecord FindRecord(string id)
        {
            return records.FirstOrDefault(record => string.Equals(record.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        // State exists only for add-ins the user has seen or acted on; nothing new
        // is created until a state change actually happens.
        private StateEntry GetKnownState(string id)
        {
            AddInRecord record = string.IsNullOrWhiteSpace(id) ? null : FindRecord(id);
            return record == null ? null : GetOrCreateState(record.Id);
        }

        private StateEntry GetOrCreateState(string id)
        {
            StateEntry state;
            if (!states.TryGetValue(id, out state))
            {
                state = new StateEntry(id);
                states[id] = state;
            }

            return state;
        }

        // The additional roots are part of the key, so changing them refreshes the
        // load cache.
        private static string GetFolderKey()
        {
            return AddInFolders.GetRootFolder() + "|" + string.Join("|", AddInFolders.GetAdditionalRoots());
        }

        private static Dictionary<string, StateEntry> ReadStateFile(string path)
        {
            Dictionary<string, StateEntry> values = new Dictionary<string, StateEntry>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!File.Exists(path))
                    return values; // No utility state yet: defaults for this run.

                foreach (Dictionary<string, object> item in JsonObjectReader.GetObjectList(
                    AutomationJson.Parse(File.ReadAllText(path)), "add_ins"))
                {
                    StateEntry entry = StateEntry.CreateFromJson(item);
                    if (entry != null)
                        values[entry.Id] = entry;
                }
            }
            catch (Exception exception) when (IsFileSystemException(exception) || exception is InvalidOperationException)
            {
                // Corrupt utility state falls back to defaults for this run. It never
                // contains saved credentials or Chat conversations.
                Trace.TraceWarning("[ADDINCAT-011] Add-in state file could not be read, defaults are used: " + exception.Message);
            }

            return values;
        }

        private void SaveStateFile()
        {
            try
            {
                WriteStateFile(AddInFolders.GetStateFilePath(), states.Values);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                // The in-memory state still applies for this run; the next operation
                // writes the state file again.
                Trace.TraceWarning("[ADDINCAT-012] Add-in state file could not be saved: " + exception.Message);
            }
        }

        // Temp file plus atomic replace, so a crash while writing never leaves a
        // half-written state file behind.
        private static void WriteStateFile(string path, IEnumerable<StateEntry> entries)
        {
            Dictionary<string, object> root = new Dictionary<string, object>(StringComparer.Ordinal);
            root["schema_version"] = StateSchemaVersion;
            root["add_ins"] = entries
                .OrderBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
                .Select(entry => entry.CreateJson())
                .ToArray();

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A unique temp name keeps two concurrent writers from sharing one temp file.
            string tempPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(tempPath, AutomationJson.Serialize(root), new UTF8Encoding(false));
                // File.Replace needs an existing destination, so the first save uses Move instead.
                if (File.Exists(path))
                    File.Replace(tempPath, path, null);
                else
                    File.Move(tempPath, path);
            }
            finally
            {
                // The temp file only remains when the replace or move failed; it is removed so
                // failures do not pile up.
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }
        }

        private static bool IsFileSystemException(Exception exception)
        {
            // ArgumentException and NotSupportedException come from malformed paths; they are
            // handled like disk failures.
            return exception is IOException || exception is UnauthorizedAccessException
                || exception is ArgumentException || exception is NotSupportedException
                || exception is SecurityException;
        }

        private static List<ScannedFolder> ScanFolders()
        {
            Dictionary<string, ScannedFolder> folders = new Dictionary<string, ScannedFolder>(StringComparer.OrdinalIgnoreCase);
            foreach (string folder in GetChildFolders(AddInFolders.GetRootFolder()))
            {
                ScannedFolder scanned = ScannedFolder.Create(folder, false);
                // Two managed folders cannot share an id, because a managed id is the folder name
                // itself.
                folders[scanned.Id] = scanned;
            }

            // Developer folders override managed folders with the same id (deliberate,
            // for local testing) and are reported.
            IEnumerable<string> externalFolders = AddInFolders.GetAdditionalRoots()
                .SelectMany(root => GetExternalFolders(root));
            foreach (string folder in externalFolders)
            {
                ScannedFolder scanned = ScannedFolder.Create(folder, true);
                if (folders.ContainsKey(scanned.Id))
                    Trace.TraceWarning("[ADDINCAT-015] Developer folder " + folder + " overrides add-in '" + scanned.Id
                        + "' found in " + folders[scanned.Id].Folder + ".");

                // The last developer folder wins when several developer roots declare the same id.
                folders[scanned.Id] = scanned;
            }

            return folders.Values.ToList();
        }

        // The root is either a single add-in folder (it holds a manifest) or a
        // parent of add-in folders.
        private static IEnumerable<string> GetExternalFolders(string root)
        {
            string normalized = AddInFolders.GetNormalizedPath(root);
            if (normalized == null || !Directory.Exists(normalized))
            {
                Trace.TraceWarning("[ADDINCAT-016] Developer add-ins folder was not found: " + root);
                return new string[0];
            }

            // A root that holds the manifest directly is one add-in, not a parent of add-ins.
            if (File.Exists(Path.Combine(normalized, "ralroto-add-in.json")))
                return new[] { normalized };

            return GetChildFolders(normalized);
        }

        private static IEnumerable<string> GetChildFolders(string root)
        {
            try
            {
                if (!Directory.Exists(root))
                    return new string[0];

                return Directory.GetDirectories(root)
                    .Where(folder => !Path.GetFileName(folder).StartsWith(".", StringComparison.Ordinal))
                    .ToArray();
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                // An unreadable add-ins folder is treated as empty; the next refresh retries.
                Trace.TraceWarning("[ADDINCAT-014] Add-ins folder could not be listed: " + root + ": " + exception.Message);
                return new string[0];
            }
        }

        internal static bool IsFolderInUse(string folder, AddInManifest manifest)
        {
            if (AddInLoader.IsFolderLoaded(folder))
                return true;

            // Without a manifest there is no entry assembly to probe, so only the loader check
            // counts.
            return IsFileLocked(manifest == null ? null : AddInLoader.GetEntryPath(folder, manifest.EntryAssembly));
        }

        // Share.None open: succeeds for files nothing holds, fails with IOException
        // for files that are open for write or locked. Missing files are not locked.
        private static bool IsFileLocked(string path)
        {
            // A missing entry file is reported as not locked, so the caller goes on to replace the
            // folder.
            if (path == null || !File.Exists(path))
                return false;

            try
            {
                // The stream is only opened as a probe and closed at once.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }

                return false;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return true;
            }
        }

        private static string CreateStagingCopy(string source)
        {
            string staging = CreateServiceFolderPath(StagingFolderPrefix);
            try
            {
                CopyFolder(source, staging);
                return staging;
            }
            catch
            {
                // A partly copied staging folder is removed, then the original exception goes on
                // to the caller.
                DeleteFolderQuietly(staging);
                throw;
            }
        }

        // Moves the old folder aside first so restoring it works even if the
        // staging folder is already in place. The copied add-in data folder moves
        // with the target: settings and local caches are preserved across updates.
        private static bool TryReplaceFolder(string staging, string target)
        {
            string trash = CreateServiceFolderPath(TrashFolderPrefix);
            // When the old folder cannot be moved aside nothing has changed yet, so false lets the
            // caller fall back to a pending update.
            if (!TryMoveFolder(target, trash))
                return false;

            try
            {
                // The data folder moves from the old copy into the staging copy before the swap,
                // so the new version starts with the old settings and caches.
                MoveDataFolder(trash, staging);
                Directory.Move(staging, target);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                // Restoring needs the trash copy whole, so the data folder moves back out of
                // staging first.
                RestoreReplacedFolder(trash, staging, target);
                throw;
            }

            // A trash folder that cannot be deleted now is left for DeleteServiceFolders at the
            // next start.
            DeleteFolderQuietly(trash);
            return true;
        }

        private static void RestoreReplacedFolder(string trash, string staging, string target)
        {
            try
            {
                // If the target exists again, the restore stops and the trash copy is left for
                // later cleanup.
                if (Directory.Exists(target))
                    return; // Whatever is there now is the better state.
                MoveDataFolder(staging, trash);
                Directory.Move(trash, target);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                // The add-in is temporarily absent; its files remain recoverable in
                // the transaction folder.
                Trace.TraceWarning("[ADDINCAT-019] Previous add-in files could not be restored to " + target
                    + "; they remain in " + trash + ": " + exception.Message);
            }
        }

        private static void MoveDataFolder(string fromFolder, string toFolder)
        {
            string from = AddInFolders.GetDataFolder(fromFolder);
            if (!Directory.Exists(from))
                return;

            string to = AddInFolders.GetDataFolder(toFolder);
            // Data that the new version already ships in that folder is replaced by the preserved
            // data.
            if (Directory.Exists(to) && !DeleteFolderQuietly(to))
                throw new IOException("Folder could not be cleared: " + to);

            Directory.Move(from, to);
        }

        // One pending update at a time: staging the next update over an existing
        // pending update deletes the older one.
        private static void MoveToPendingUpdate(string staging, string target)
        {
            string pending = Path.Combine(target, ".update");
            // A leftover .update that cannot be deleted aborts staging rather than mixing two
            // update versions.
            if (Directory.Exists(pending) && !DeleteFolderQuietly(pending))
                throw new IOException("Previous pending update could not be replaced: " + pending);

            Directory.Move(staging, pending);
        }

        private static void CopyFolder(string source, string target)
        {
            Stack<KeyValuePair<string, string>> folders = new Stack<KeyValuePair<string, string>>();
            folders.Push(new KeyValuePair<string, string>(source, target));
            while (folders.Count > 0)
            {
                KeyValuePair<string, string> folder = folders.Pop();
                Directory.CreateDirectory(folder.Value);
                foreach (string file in Directory.GetFiles(folder.Key))
                {
                    string targetFile = Path.Combine(folder.Value, Path.GetFileName(file));
                    // Overwriting allows copying into a folder that already exists.
                    File.Copy(file, targetFile, true);
                    // The read-only bit is cleared on copies so later replaces and deletes of the
                    // managed folder can succeed.
                    File.SetAttributes(targetFile, File.GetAttributes(targetFile) & ~FileAttributes.ReadOnly);
                }

                foreach (string child in Directory.GetDirectories(folder.Key))
                {
                    // Only the top level is checked for .update; a nested folder of that name is
                    // copied as ordinary content.
                    if (!IsSkippedCopyFolder(child, folder.Key == source))
                        folders.Push(new KeyValuePair<string, string>(child, Path.Combine(folder.Value, Path.GetFileName(child))));
                }
            }
        }

        // Reparse points are links to something else and a top-level .update
        // folder holds a pending update; neither is part of the add-in itself.
        private static bool IsSkippedCopyFolder(string folder, bool isTopLevel)
        {
            // Reparse points are skipped, so a link cannot pull files from outside the source into
            // the copy.
            if ((File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0)
                return true;

            return isTopLevel && string.Equals(Path.GetFileName(folder), ".update", StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryDeleteAddInFolder(string folder)
        {
            if (!Directory.Exists(folder))
                return true; // Already gone still counts as removed.

            string trash = CreateServiceFolderPath(TrashFolderPrefix);
            // The folder is first moved aside so a failed recursive delete never leaves a
            // half-deleted add-in under its real name.
            if (!TryMoveFolder(folder, trash))
                return false;

            DeleteFolderQuietly(trash);
            return true;
        }

        private static bool TryMoveFolder(string from, string to)
        {
            try
            {
                Directory.Move(from, to);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return false;
            }
        }

        // Returns whether the folder is gone. Named for callers that only need
        // best-effort cleanup.
        private static bool DeleteFolderQuietly(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                    return true;

                // Read-only attributes are cleared first because a recursive Directory.Delete
                // fails on read-only files.
                ClearReadOnlyAttributes(folder);
                Directory.Delete(folder, true);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Trace.TraceWarning("[ADDINCAT-013] Folder could not be deleted and will be retried at the next start: " + folder + ": " + exception.Message);
                return false;
            }
        }

        // Read-only files would make the recursive delete fail. Links are never
        // followed.
        private static void ClearReadOnlyAttributes(string folder)
        {
            Stack<string> folders = new Stack<string>();
            folders.Push(folder);
            while (folders.Count > 0)
            {
                string current = folders.Pop();
                foreach (string file in Directory.GetFiles(current))
                {
                    FileAttributes attributes = File.GetAttributes(file);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly);
                }

                foreach (string child in Directory.GetDirectories(current))
                {
                    // Linked folders are not walked, so attributes outside the deleted tree never
                    // change.
                    if ((File.GetAttributes(child) & FileAttributes.ReparsePoint) == 0)
                        folders.Push(child);
                }
            }
        }

        private static void DeleteServiceFolders()
        {
            string root = AddInFolders.GetRootFolder();
            if (!Directory.Exists(root))
                return;

            foreach (string folder in Directory.GetDirectories(root))
            {
                string name = Path.GetFileName(folder);
                // Only folders with the staging and trash prefixes are deleted; .update folders
                // live inside add-in folders and are untouched.
                if (name.StartsWith(StagingFolderPrefix, StringComparison.OrdinalIgnoreCase)
                    || name.StartsWith(TrashFolderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    if (!HoldsMissingAddIn(folder))
                        DeleteFolderQuietly(folder);
                }
            }
        }

        // A transaction folder whose add-in folder is missing may hold the only
        // copy of that add-in after a failed restore, so it is kept.
        private static bool HoldsMissingAddIn(string folder)
        {
            AddInManifest manifest = AddInManifestReader.ReadFolder(folder, new List<AddInValidationIssue>());
            string target = manifest == null ? null : GetInstalledFolder(manifest.Id);
            return target != null && !Directory.Exists(target);
        }

        // A Guid keeps names unique for concurrent operations.
        private static string CreateServiceFolderPath(string prefix)
        {
            return Path.Combine(AddInFolders.GetRootFolder(),
                prefix + Guid.NewGuid().ToString("N"));
        }

        private static AddInOperationResult GetInstallSourceRefusal(string sourceFolder)
        {
            string source = AddInFolders.GetNormalizedPath(sourceFolder);
            if (source == null || !Directory.Exists(source))
                return AddInOperationResult.Failure("ADDINCAT-001", "Add-in folder was not found: " + sourceFolder);

            string root = AddInFolders.GetRootFolder();
            // Installing from inside the managed root would copy the folder onto itself or one of
            // its siblings.
            if (AddInFolders.IsSameOrInsideFolder(source, root))
                return AddInOperationResult.Failure("ADDINCAT-002", "The folder is already inside the RALROTO add-ins folder. Choose the original add-in folder.");

            // A source that contains the root would copy the add-ins folder into itself without
            // end.
            if (AddInFolders.IsSameOrInsideFolder(root, source))
                return AddInOperationResult.Failure("ADDINCAT-003", "The folder contains the RALROTO add-ins folder and cannot be installed.");

            return null;
        }

        private static AddInOperationResult GetValidationRefusal(AddInValidationReport report)
        {
            if (report == null)
                return AddInOperationResult.Failure("ADDINCAT-004", "Add-in validation returned no result.");
            if (report.IsValid)
                return null;
            // The first issue is reported; the full report stays with the caller.
            if (report.Issues.Count > 0)
                return AddInOperationResult.Failure(report.Issues[0].Code, report.Issues[0].Message);

            return AddInOperationResult.Failure("ADDINCAT-020", "Add-in manifest could not be read.");
        }

        // Replacing the folder in place is impossible while its DLLs are loaded, so
        // a copy waits in .update until the next startup.
        private AddInOperationResult InstallValidated(string source, AddInValidationReport report)
        {
            string id = report.Manifest.Id;
            // Manifest ids with invalid file name characters, or made only of dots, have no
            // installed folder and are refused here before any files are copied.
            if (GetInstalledFolder(id) == null || !AddInValidationService.IsValidId(id))
                return AddInOperationResult.Failure("ADDINCAT-005", "Add-in id '" + id + "' is invalid.");

            string staging;
            try
            {
                staging = CreateStagingCopy(source);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                return AddInOperationResult.Failure("ADDINCAT-006", "Add-in files could not be copied: " + exception.Message);
            }

            lock (syncRoot)
            {
                EnsureLoaded();
                try
                {
                    return PlaceStagedFiles(staging, id, report);
                }
                catch (Exception exception) when (IsFileSystemException(exception))
                {
                    DeleteFolderQuietly(staging);
                    return AddInOperationResult.Failure("ADDINCAT-007", "Add-in files could not be installed: " + exception.Message);
                }
            }
        }

        private AddInOperationResult PlaceStagedFiles(string staging, string id, AddInValidationReport report)
        {
            string target = GetInstalledFolder(id);
            string status;
            if (!Directory.Exists(target))
            {
                Directory.Move(staging, target);
                status = InstalledStatus;
            }
            else if (IsFolderInUse(target, AddInManifestReader.ReadFolder(target, new List<AddInValidationIssue>())))
            {
                MoveToPendingUpdate(staging, target);
                status = RestartRequiredStatus;
            }
            else if (TryReplaceFolder(staging, target))
            {
                status = UpdatedStatus;
            }
            else
            {
                MoveToPendingUpdate(staging, target);
                status = RestartRequiredStatus;
            }

            SetInstalledState(GetOrCreateState(id), status, report);
            SaveStateFile();
            ScanAndProject();
            return AddInOperationResult.Success(status, FindRecord(id));
        }

        // Reinstalling an add-in previously scheduled for removal cancels the
        // removal; disabled state survives reinstall/update on purpose.
        private static void SetInstalledState(StateEntry state, string status, AddInValidationReport report)
        {
            // Only a fresh install turns an add-in on; an update keeps the user's enabled choice.
            if (status == InstalledStatus)
                state.IsEnabled = true;
            state.IsPendingRemoval = false;
            // A pending flag is set only when the files wait in .update for the next start.
            state.IsPendingUpdate = status == RestartRequiredStatus;
            ClearStateFailure(state);
            ApplyValidation(state, report);
        }

        private static string GetInstalledFolder(string id)
        {
            // Null here means the id cannot name a folder under the root; callers refuse such ids
            // or skip the delete.
            if (string.IsNullOrWhiteSpace(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            if (id.Trim('.').Length == 0) // Ids made of dots only would name the root or its parent.
                return null;
            return AddInFolders.GetAddInFolder(id);
        }

        private static AddInOperationResult GetRemoveRefusal(string id, AddInRecord record)
        {
            if (record == null)
                return AddInOperationResult.Failure("ADDINCAT-008", "Add-in '" + id + "' is not installed.");
            if (record.IsExternal)
                return AddInOperationResult.Failure("ADDINCAT-009", "Add-in '" + id + "' is loaded from a developer folder and cannot be removed.", record);

            return null;
        }

        private AddInOperationResult RemoveRecordFolder(AddInRecord record)
        {
            bool folderGone = false;
            // A folder still loaded by this process is never moved; it is scheduled for removal
            // instead, and so is a folder whose move fails.
            if (!AddInLoader.IsFolderLoaded(record.Folder))
                folderGone = TryDeleteAddInFolder(record.Folder);

            if (folderGone)
            {
                // The record cache entry is dropped too, so a later reinstall with the same id
                // gets a fresh record object.
                states.Remove(record.Id);
                recordCache.Remove(record.Id);
                SaveStateFile();
                ScanAndProject();
                return AddInOperationResult.Success(RemovedStatus, record);
            }

            // The folder stays on disk and keeps showing in the list with the pending flag until
            // ApplyPendingOperations runs.
            GetOrCreateState(record.Id).IsPendingRemoval = true;
            SaveStateFile();
            ProjectRecords();
            return AddInOperationResult.Success(RemovalScheduledStatus, record);
        }

        // A remaining lock is not an error: the state stays pending and the next
        // startup tries to delete the folder again.
        private bool ApplyPendingRemovals()
        {
            bool changed = false;
            // ToList takes a snapshot because the loop removes entries from the dictionary.
            foreach (StateEntry state in states.Values.Where(item => item.IsPendingRemoval).ToList())
            {
                string folder = GetInstalledFolder(state.Id);
                // A null folder means the stored id cannot name a folder, so there is nothing to
                // delete and the entry is dropped.
                bool goneNow = true;
                if (folder != null)
                    goneNow = TryDeleteAddInFolder(folder);

                if (!goneNow)
                {
                    Trace.TraceWarning("[ADDINCAT-018] Add-in folder is still in use and will be removed at the next start: " + folder);
                    continue;
                }

                states.Remove(state.Id);
                recordCache.Remove(state.Id);
                changed = true;
            }

            return changed;
        }

        private bool ApplyPendingUpdates()
        {
            bool changed = false;
            foreach (ScannedFolder scanned in scannedFolders.Where(item => !item.IsExternal).ToList())
            {
                // A removal pending for the same id wins over any pending update; the folder is
                // removed instead.
                if (states.ContainsKey(scanned.Id) && states[scanned.Id].IsPendingRemoval)
                    continue;

                changed = ApplyPendingUpdate(scanned) || changed;
            }

            return changed;
        }

        // Fires at the next startup after a pending-restart install. The .update
        // folder wins over a stale pending flag, which is cleared otherwise.
        private bool ApplyPendingUpdate(ScannedFolder scanned)
        {
            StateEntry state;
            states.TryGetValue(scanned.Id, out state);
            string update = Path.Combine(scanned.Folder, ".update");
            // A .update folder left by an interrupted earlier run is applied even when no state
            // entry marks it pending.
            if (Directory.Exists(update))
            {
                if (!TryApplyPendingUpdate(scanned.Folder, update))
                    return false;
            }
            else if (state == null || !state.IsPendingUpdate)
            {
                return false;
            }

            // External-only or new ids can have no state entry; a successful update still counts
            // as a change.
            if (state != null)
                state.IsPendingUpdate = false;

            return true;
        }

        private static bool TryApplyPendingUpdate(string folder, string update)
        {
            // Stage under the root so the scan ignores it while moving over the old
            // folder; on failure the update moves back into .update.
            string staging = CreateServiceFolderPath(StagingFolderPrefix);
            // The move fails when the .update folder is locked; the update then stays where it is
            // and is tried at the next start.
            if (!TryMoveFolder(update, staging))
            {
                Trace.TraceWarning("[ADDINCAT-017] Pending update could not be applied, folder is in use: " + folder);
                return false;
            }

            try
            {
                if (TryReplaceFolder(staging, folder))
                    return true;
                Trace.TraceWarning("[ADDINCAT-022] Pending update waits for the next start, add-in is in use: " + folder);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                Trace.TraceWarning("[ADDINCAT-023] Pending update could not be applied to " + folder + ": " + exception.Message);
            }

            // If even this move fails, the update stays in a dot-prefixed staging folder, and the
            // cleanup at the same startup deletes it unless the add-in folder is missing.
            TryMoveFolder(staging, update);
            return false;
        }

        // A leftover transaction folder only costs disk space; the next start
        // retries.
        private static void DeleteLeftoverServiceFolders()
        {
            try
            {
                DeleteServiceFolders();
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                Trace.TraceWarning("[ADDINCAT-021] Temporary add-in folders could not be cleaned: " + exception.Message);
            }
        }

        // One folder found on disk, before state projection.
        private sealed class ScannedFolder
        {
            public string Id { get; private set; }

            public string Folder { get; private set; }

            public AddInManifest Manifest { get; private set; }

            // Set when the manifest could not be read or validated; the folder is
            // still reported so the add-ins list can show the problem.
            public string ManifestError { get; private set; }

            public bool IsExternal { get; private set; }

            public static ScannedFolder Create(string folder, bool isExternal)
            {
                List<AddInValidationIssue> issues = new List<AddInValidationIssue>();
                AddInManifest manifest = AddInManifestReader.ReadFolder(folder, issues);
                bool manifestIsUsable = manifest != null && issues.Count == 0;

                // A developer folder is reported under its manifest id, so it
                // overrides a managed add-in with the same id.
                bool reportById = isExternal && manifestIsUsable && AddInValidationService.IsValidId(manifest.Id);

                return new ScannedFolder
                {
                    Id = reportById ? manifest.Id : Path.GetFileName(folder),
                    Folder = folder,
                    Manifest = manifestIsUsable ? manifest : null,
                    ManifestError = manifestIsUsable
                        ? ""
                        : "[" + issues[0].Code + "] " + issues[0].Message,
                    IsExternal = isExternal
                };
            }
        }

        // Utility memory only: never credentials or Chat conversations.
        private sealed class StateEntry
        {
            // Persisted as "id"; immutable once the entry exists.
            public string Id { get; }

            public bool IsEnabled { get; set; } = true;

            public string LastError { get; set; } = "";

            public DateTime? LastErrorAt { get; set; }

            public int FailureCount { get; set; }

            public bool IsPendingRemoval { get; set; }

            public bool IsPendingUpdate { get; set; }

            public DateTime? LastValidatedAt { get; set; }

            // Null when no validation was performed.
            public bool? IsValid { get; set; }

            public StateEntry(string id)
            {
                // A null id becomes an empty string so dictionary keys and the JSON "id" are never
                // null.
                Id = id ?? "";
            }

            public static StateEntry CreateFromJson(Dictionary<string, object> item)
            {
                string id = JsonObjectReader.GetString(item, "id").Trim();
                // Entries without an id cannot be matched to a folder and are dropped when read.
                if (id.Length == 0)
                    return null;

                return new StateEntry(id)
                {
                    IsEnabled = !JsonObjectReader.HasValue(item, "enabled") || JsonObjectReader.GetBool(item, "enabled"),
                    LastError = JsonObjectReader.GetString(item, "last_error"),
                    LastErrorAt = ParseDate(JsonObjectReader.GetString(item, "last_error_at")),
                    FailureCount = Math.Max(0, JsonObjectReader.GetInt(item, "failure_count")),
                    IsPendingRemoval = JsonObjectReader.GetBool(item, "pending_removal"),
                    IsPendingUpdate = JsonObjectReader.GetBool(item, "pending_update"),
                    LastValidatedAt = ParseDate(JsonObjectReader.GetString(item, "last_validated_at")),
                    IsValid = JsonObjectReader.GetNullableBool(item, "is_valid")
                };
            }

            public Dictionary<string, object> CreateJson()
            {
                Dictionary<string, object> item = new Dictionary<string, object>(StringComparer.Ordinal);
                item["id"] = Id;
                item["enabled"] = IsEnabled;
                item["last_error"] = LastError ?? "";
                item["last_error_at"] = FormatDate(LastErrorAt);
                item["failure_count"] = FailureCount;
                item["pending_removal"] = IsPendingRemoval;
                item["pending_update"] = IsPendingUpdate;
                item["last_validated_at"] = FormatDate(LastValidatedAt);
                item["is_valid"] = IsValid;
                return item;
            }

            // Roundtrip preserves the DateTimeKind, so ParseDate reads the value
            // back unchanged.
            private static string FormatDate(DateTime? value)
            {
                return value.HasValue ? value.Value.ToString("o", CultureInfo.InvariantCulture) : null;
            }

            private static DateTime? ParseDate(string value)
            {
                DateTime date;
                return DateTime.TryParse(value, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out date) ? (DateTime?)date : null;
            }
        }
    }
}
