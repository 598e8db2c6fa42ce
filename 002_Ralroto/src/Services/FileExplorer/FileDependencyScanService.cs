/*
 * Builds a dependency graph for a folder tree in two phases. GetInventory walks the folders
 * breadth-first on a pool thread, collecting folders and files and turning unreadable or linked
 * entries into warnings. ScanAsync then reads each SolidWorks file's references one at a time
 * through SolidWorksBackgroundWorker, turns them into links, and raises the incoming and outgoing
 * counts on the files those links join. Progress consumers receive copies of the inventory and of
 * each file rather than the snapshot being filled in. SolidWorksFileDependencyReader connects to
 * SolidWorks at most once per instance and turns each dependency array into a list of paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.FileExplorer;
using ralroto.Services;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.FileExplorer
{
    internal sealed class FileDependencyScanService
    {
        /// <summary>
        /// Deferred so the reader is built inside SolidWorksBackgroundWorker.ExecuteAsync at the
        /// start of each scan. The public constructors build a new SolidWorksFileDependencyReader
        /// per scan, while the internal one hands back the same instance every time.
        /// </summary>
        private readonly Func<IFileDependencyReader> _createReader;

        /// <summary>
        /// The cast picks the Action overload, since a bare null would match both the Action and
        /// the IFileDependencyReader constructors; the reader then falls back to
        /// RequestVersionSelection.
        /// </summary>
        public FileDependencyScanService() : this((Action)null) { }

        public FileDependencyScanService(Action selectSolidWorksVersion)
        {
            _createReader = () => new SolidWorksFileDependencyReader(selectSolidWorksVersion);
        }

        /// <summary>
        /// Lets a caller supply its own reader; a null reader is rejected here instead of failing
        /// on first use in a scan.
        /// </summary>
        internal FileDependencyScanService(IFileDependencyReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            _createReader = () => reader;
        }

        /// <summary>
        /// Returns the same snapshot it filled in, with IsScanning cleared. Cancellation is checked
        /// before every file and once more before the flags are set, so a cancelled scan throws
        /// instead of returning a partial graph. A file whose read fails with an error accepted by
        /// IsReferenceError is marked Error and the scan goes on; any other exception ends it.
        /// </summary>
        public async Task<FileGraphSnapshot> ScanAsync(string root,
            IProgress<FileGraphScanProgress> progress, CancellationToken cancellation)
        {
            // GetRootPath runs inside the lambda, so an invalid or missing root faults the
            // returned task rather than throwing synchronously; if the token is already cancelled,
            // Task.Run does not start the walk.
            var inventory = await Task.Run(() => GetInventory(GetRootPath(root), cancellation), cancellation)
                .ConfigureAwait(false);
            // The first report carries a full copy of the inventory with completed 0 and total
            // equal to the file count, and no single file or links.
            progress?.Report(new FileGraphScanProgress(CopyInventory(inventory), null, null,
                0, inventory.Files.Count));

            IFileDependencyReader reader = await SolidWorksBackgroundWorker
                .ExecuteAsync(_createReader, cancellation).ConfigureAwait(false);
            // Initialization comes after the walk so it can be skipped when the inventory holds no
            // SolidWorks files.
            await InitializeReaderAsync(reader, inventory, cancellation).ConfigureAwait(false);

            // Keyed ignoring case, like the targets in GetLinks, so a link whose target differs
            // from a scanned file only by letter case still adds to that file's IncomingCount.
            var filesByPath = inventory.Files.ToDictionary(file => file.Path, StringComparer.OrdinalIgnoreCase);
            int completed = 0;
            foreach (var file in inventory.Files)
            {
                cancellation.ThrowIfCancellationRequested();
                // Each file yields two reports: one in Reading state with null links and the count
                // before it, and one after the read with its links and the count incremented. For
                // three files the pairs are 0/3 then 1/3, 1/3 then 2/3, 2/3 then 3/3.
                file.ReadState = FileGraphReadState.Reading;
                ReportFile(progress, file, null, completed, inventory.Files.Count);
                var links = await ReadReferencesAsync(file, inventory, reader, cancellation)
                    .ConfigureAwait(false);
                AddLinkCounts(links, filesByPath);
                ReportFile(progress, file, links, ++completed, inventory.Files.Count);
            }

            cancellation.ThrowIfCancellationRequested();
            inventory.IsScanning = false;
            // Complete only when no warning was raised during the walk or the reads and every file
            // reached Read; one skipped link or one Error file leaves it false.
            inventory.IsComplete = inventory.Warnings.Count == 0 &&
                inventory.Files.All(file => file.ReadState == FileGraphReadState.Read);
            return inventory;
        }

        /// <summary>
        /// Breadth-first: folders enter Folders in dequeue order, so a parent always precedes its
        /// children and Depth never decreases along the list. The root is enqueued without a
        /// ParentPath.
        /// </summary>
        private static FileGraphSnapshot GetInventory(string root, CancellationToken cancellation)
        {
            var snapshot = new FileGraphSnapshot { RootPath = root, IsScanning = true, IsComplete = false };
            var pending = new Queue<FileGraphFolder>();
            pending.Enqueue(new FileGraphFolder { Path = root });

            while (pending.Count > 0)
            {
                cancellation.ThrowIfCancellationRequested();
                var folder = pending.Dequeue();
                snapshot.Folders.Add(folder);
                ScanFolder(folder, snapshot, pending, cancellation);
            }
            cancellation.ThrowIfCancellationRequested();
            return snapshot;
        }

        private static void ScanFolder(FileGraphFolder folder, FileGraphSnapshot snapshot,
            Queue<FileGraphFolder> pending, CancellationToken cancellation)
        {
            // Files are added before the subfolders are queued, and entries come sorted by name
            // ignoring case, so the order of Files and Folders does not depend on the order in
            // which the file system lists them.
            var entries = GetEntries(folder.Path, snapshot);
            foreach (var file in entries.OfType<FileInfo>())
            {
                cancellation.ThrowIfCancellationRequested();
                // Temporary SolidWorks files are dropped without a warning, while linked files are
                // dropped with one raised by IsReparsePoint.
                if (!IsTemporarySolidWorksFile(file) && !IsReparsePoint(file, snapshot))
                    snapshot.Files.Add(CreateFile(file.FullName, folder.Path));
            }

            foreach (var child in entries.OfType<DirectoryInfo>())
            {
                cancellation.ThrowIfCancellationRequested();
                // A linked folder is neither listed nor walked, so the walk never follows a link
                // back into the tree.
                if (IsReparsePoint(child, snapshot))
                    continue;

                pending.Enqueue(new FileGraphFolder
                {
                    Path = child.FullName,
                    ParentPath = folder.Path,
                    Depth = folder.Depth + 1
                });
            }
        }

        private static FileSystemInfo[] GetEntries(string path, FileGraphSnapshot snapshot)
        {
            try
            {
                // GetFileSystemInfos lists files and folders together; ScanFolder splits them by
                // type afterwards.
                return new DirectoryInfo(path)
                    .GetFileSystemInfos()
                    .OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
            catch (Exception exception) when (IsFileSystemError(exception))
            {
                // An unreadable folder stays in Folders but contributes no files or subfolders,
                // and its warning keeps the scan from being marked complete.
                AddWarning(snapshot, "[FILESCAN-001] Could not read folder: " + path + ". " + exception.Message);
                return new FileSystemInfo[0];
            }
        }

        /// <summary>
        /// Returns true for a reparse point and also when the attributes cannot be read, so an
        /// entry that cannot be inspected is skipped. Each true result adds one warning.
        /// </summary>
        private static bool IsReparsePoint(FileSystemInfo entry, FileGraphSnapshot snapshot)
        {
            try
            {
                if ((entry.Attributes & FileAttributes.ReparsePoint) == 0)
                    return false;

                AddWarning(snapshot, "[FILESCAN-002] Linked file or folder was skipped: " + entry.FullName);
            }
            catch (Exception exception) when (IsFileSystemError(exception))
            {
                AddWarning(snapshot, "[FILESCAN-003] Could not inspect file or folder: " + entry.FullName +
                    ". " + exception.Message);
            }
            return true;
        }

        private static async Task InitializeReaderAsync(IFileDependencyReader reader,
            FileGraphSnapshot snapshot, CancellationToken cancellation)
        {
            // Nothing to do when the reader has no initializer or when every file is Other. That
            // includes an empty inventory, because All is true for no elements.
            var initializer = reader as IFileDependencyReaderInitializer;
            if (initializer == null || snapshot.Files.All(file => file.Kind == FileGraphFileKind.Other))
                return;

            // ExecuteAsync yields a task wrapping InitializeAsync's task here, so Unwrap is needed
            // to wait for the initialization itself and to receive its exceptions.
            await SolidWorksBackgroundWorker.ExecuteAsync(() => initializer.InitializeAsync(cancellation),
                cancellation).Unwrap().ConfigureAwait(false);
        }

        private static async Task<List<FileGraphLink>> ReadReferencesAsync(FileGraphFile file,
            FileGraphSnapshot snapshot, IFileDependencyReader reader, CancellationToken cancellation)
        {
            try
            {
                // Files of kind Other never reach the reader; they get an empty reference list and
                // end as Read with no links.
                var references = file.Kind == FileGraphFileKind.Other
                    ? new string[0]
                    : await SolidWorksBackgroundWorker.ExecuteAsync(() => reader.Read(file.Path), cancellation)
                        .ConfigureAwait(false);
                cancellation.ThrowIfCancellationRequested();
                // A null from the reader becomes an InvalidDataException so it lands in the same
                // catch as other reference errors.
                if (references == null)
                    throw new InvalidDataException(
                        "[FILESCAN-004] SolidWorks did not confirm document references: " + file.Path);

                // GetLinks runs before anything is stored, so if one reference is blank or cannot
                // be resolved, none of the file's links enter snapshot.Links and the file ends in
                // Error.
                var links = GetLinks(file, references, snapshot.RootPath);
                snapshot.Links.AddRange(links);
                file.ReferencesRead = true;
                file.ReadState = FileGraphReadState.Read;
                return links;
            }
            catch (Exception exception) when (IsReferenceError(exception))
            {
                // Only errors that IsReferenceError accepts are recorded on the file; cancellation
                // and any other exception leave the method and stop the scan. When the SolidWorks
                // reader has no connection, its InvalidOperationException lands here for every
                // SolidWorks file, giving one warning per file.
                SetReferenceError(file, snapshot, "[FILESCAN-005] Could not read document references: " + file.Path +
                    ". " + exception.Message);
                return new List<FileGraphLink>();
            }
        }

        /// <summary>
        /// Resolves each reference to a full path, resolving relative ones against the referencing
        /// file's folder, and keeps only the first occurrence of each path ignoring case. For a
        /// file in C:\A, the references ..\B\x.sldprt and C:\B\X.SLDPRT both resolve to
        /// C:\B\x.sldprt ignoring case, so only one link is made.
        /// </summary>
        private static List<FileGraphLink> GetLinks(FileGraphFile file,
            IEnumerable<string> paths, string root)
        {
            var links = new List<FileGraphLink>();
            var targets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths)
            {
                if (string.IsNullOrWhiteSpace(path))
                    throw new InvalidDataException("[FILESCAN-006] A reference has no file path.");

                var target = Path.GetFullPath(Path.IsPathRooted(path)
                    ? path
                    : Path.Combine(file.FolderPath, path));
                if (!targets.Add(target))
                    continue;

                // A target can be both external and missing; File.Exists is also false for a path
                // that names a folder.
                links.Add(new FileGraphLink
                {
                    SourcePath = file.Path,
                    TargetPath = target,
                    IsExternal = !IsInsideRoot(target, root),
                    IsMissing = !File.Exists(target)
                });
            }
            return links;
        }

        /// <summary>
        /// A source's count rises once per distinct target. A target outside the inventory, such as
        /// an external or missing file, raises only the source's OutgoingCount.
        /// </summary>
        private static void AddLinkCounts(IEnumerable<FileGraphLink> links,
            Dictionary<string, FileGraphFile> files)
        {
            foreach (var link in links)
            {
                FileGraphFile source;
                if (files.TryGetValue(link.SourcePath, out source))
                    source.OutgoingCount++;

                FileGraphFile target;
                if (files.TryGetValue(link.TargetPath, out target))
                    target.IncomingCount++;
            }
        }

        private static void SetReferenceError(FileGraphFile file, FileGraphSnapshot snapshot, string message)
        {
            file.ReferenceError = message;
            file.ReadState = FileGraphReadState.Error;
            AddWarning(snapshot, message);
        }

        /// <summary>
        /// The file is copied so that later changes to its state and counts do not show up in a
        /// report already sent; links is null for the Reading report.
        /// </summary>
        private static void ReportFile(IProgress<FileGraphScanProgress> progress, FileGraphFile file,
            IEnumerable<FileGraphLink> links, int completed, int total)
        {
            if (progress != null)
                progress.Report(new FileGraphScanProgress(null, CopyFile(file), links, completed, total));
        }

        /// <summary>
        /// Links are not copied, since none have been read when the first report is made. The
        /// warning strings are shared, but the list holding them is new.
        /// </summary>
        private static FileGraphSnapshot CopyInventory(FileGraphSnapshot source)
        {
            var snapshot = new FileGraphSnapshot
            {
                RootPath = source.RootPath,
                IsScanning = true,
                IsComplete = false
            };
            snapshot.Folders.AddRange(source.Folders.Select(folder => new FileGraphFolder
            {
                Path = folder.Path,
                ParentPath = folder.ParentPath,
                Depth = folder.Depth
            }));
            snapshot.Files.AddRange(source.Files.Select(CopyFile));
            snapshot.Warnings.AddRange(source.Warnings);
            return snapshot;
        }

        private static FileGraphFile CopyFile(FileGraphFile file)
        {
            return new FileGraphFile
            {
                Path = file.Path,
                FolderPath = file.FolderPath,
                Kind = file.Kind,
                ReferenceError = file.ReferenceError,
                ReferencesRead = file.ReferencesRead,
                ReadState = file.ReadState,
                IncomingCount = file.IncomingCount,
                OutgoingCount = file.OutgoingCount
            };
        }

        /// <summary>
        /// Accepts only an absolute path to an existing folder, then strips trailing separators
        /// except from a bare drive root: C:\Data\ becomes C:\Data, while C:\ stays as it is
        /// because its length equals its path root. IsInsideRoot relies on this form when it
        /// appends a single separator.
        /// </summary>
        private static string GetRootPath(string root)
        {
            if (string.IsNullOrWhiteSpace(root) || !Path.IsPathRooted(root))
                throw new ArgumentException("[FILESCAN-007] Choose an absolute folder path.", "root");

            var path = Path.GetFullPath(root);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("[FILESCAN-008] The selected folder is unavailable: " + path);

            var rootPath = Path.GetPathRoot(path);
            return path.Length > rootPath.Length
                ? path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                : path;
        }

        private static FileGraphFile CreateFile(string path, string folder)
        {
            return new FileGraphFile { Path = path, FolderPath = folder, Kind = GetFileKind(path) };
        }

        /// <summary>
        /// Matches by extension ignoring case, so Bracket.SLDPRT and bracket.sldprt are both parts;
        /// any other extension, or none, is Other.
        /// </summary>
        private static FileGraphFileKind GetFileKind(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".sldasm": return FileGraphFileKind.Assembly;
                case ".slddrw": return FileGraphFileKind.Drawing;
                case ".sldprt": return FileGraphFileKind.Part;
                default: return FileGraphFileKind.Other;
            }
        }

        /// <summary>
        /// Both conditions are required: ~$Bracket.sldprt is dropped, while ~$notes.txt is kept as
        /// an Other file.
        /// </summary>
        private static bool IsTemporarySolidWorksFile(FileInfo file)
        {
            return file.Name.StartsWith("~$", StringComparison.Ordinal) &&
                GetFileKind(file.FullName) != FileGraphFileKind.Other;
        }

        /// <summary>
        /// The appended separator keeps a sibling such as C:\Data2\x.sldprt from counting as inside
        /// C:\Data; a root that already ends in a separator, like C:\, is used unchanged.
        /// </summary>
        private static bool IsInsideRoot(string path, string root)
        {
            var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? root
                : root + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// IOException also covers subclasses such as DirectoryNotFoundException and
        /// PathTooLongException.
        /// </summary>
        private static bool IsFileSystemError(Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException ||
                exception is SecurityException;
        }

        /// <summary>
        /// ArgumentException and NotSupportedException cover malformed paths rejected by
        /// Path.GetFullPath in GetLinks; InvalidOperationException covers a reader that has no
        /// SolidWorks connection.
        /// </summary>
        private static bool IsReferenceError(Exception exception)
        {
            return IsFileSystemError(exception) || exception is InvalidDataException ||
                exception is System.Runtime.InteropServices.COMException ||
                exception is System.Runtime.InteropServices.InvalidComObjectException ||
                exception is InvalidOperationException || exception is InvalidCastException ||
                exception is ArgumentException || exception is NotSupportedException;
        }

        /// <summary>
        /// Any warning clears IsComplete at once; ScanAsync recomputes the flag at the end.
        /// </summary>
        private static void AddWarning(FileGraphSnapshot snapshot, string message)
        {
            snapshot.IsComplete = false;
            snapshot.Warnings.Add(message);
        }
    }

    /// <summary>
    /// Keeps a single SolidWorks connection for the reader's lifetime. The connection is tried
    /// once, either in InitializeAsync or lazily on the first Read, and a failure is remembered as
    /// a message that every later Read throws.
    /// </summary>
    internal sealed class SolidWorksFileDependencyReader
        : IFileDependencyReader, IFileDependencyReaderInitializer
    {
        private global::SolidWorks.Interop.sldworks.SldWorks _application;
        /// <summary>
        /// Set before connecting and never reset, so this instance does not retry a failed
        /// connection.
        /// </summary>
        private bool _connectionAttempted;
        /// <summary>
        /// Message used in FILEREFS-001 until a failed connection replaces it.
        /// </summary>
        private string _connectionFailure = "Start SolidWorks to read document references.";
        private readonly Action _selectVersion;

        public SolidWorksFileDependencyReader()
            : this(null)
        {
        }

        public SolidWorksFileDependencyReader(Action selectVersion)
        {
            _selectVersion = selectVersion ?? RequestVersionSelection;
        }

        /// <summary>
        /// A null dependency array is not an error by itself: the document's version status decides
        /// whether it means no references or an unreadable file.
        /// </summary>
        public string[] Read(string path)
        {
            var application = GetApplication();
            var raw = application.GetDocumentDependencies2(path, false, false, false);
            return raw != null
                ? GetPaths(raw)
                : GetEmptyReferences(SolidWorksDocumentVersionService.GetStatus(application, path));
        }

        /// <summary>
        /// Runs at most once per instance, even if it fails; later calls return at once.
        /// </summary>
        public async Task InitializeAsync(CancellationToken cancellation)
        {
            if (_connectionAttempted)
                return;

            _connectionAttempted = true;
            try
            {
                cancellation.ThrowIfCancellationRequested();
                var connection = Connect();
                // When the API is reported unavailable but the SolidWorks process is already
                // running, it waits for that application instead of failing at once.
                if (!connection.IsSuccessful &&
                    connection.FailureReason == Models.SolidWorks.SolidWorksConnectionFailureReason.ApiUnavailable &&
                    SolidWorksConnectionService.IsApplicationRunning())
                {
                    connection = await SolidWorksConnectionService
                        .WaitForStartedApplicationAsync(cancellation).ConfigureAwait(true);
                }
                SetConnection(connection);
            }
            catch (Exception exception) when (exception is System.Runtime.InteropServices.COMException ||
                exception is System.Runtime.InteropServices.InvalidComObjectException ||
                exception is InvalidOperationException || exception is InvalidCastException)
            {
                // The flag stays set, so GetApplication will not retry and instead throws
                // FILEREFS-001 with this message.
                _connectionFailure = exception.Message;
            }
        }

        private global::SolidWorks.Interop.sldworks.SldWorks GetApplication()
        {
            if (_application != null)
                return _application;

            // Covers a Read without a prior InitializeAsync; after any attempt, a missing
            // application means the stored failure message is thrown.
            if (!_connectionAttempted)
            {
                _connectionAttempted = true;
                SetConnection(Connect());
            }

            if (_application == null)
                throw new InvalidOperationException("[FILEREFS-001] " + _connectionFailure);

            return _application;
        }

        private Models.SolidWorks.SolidWorksConnectionResult Connect()
        {
            return SolidWorksConnectionService.Connect(_selectVersion);
        }

        /// <summary>
        /// Fallback selector used when the constructor receives null; it selects nothing and throws
        /// FILEREFS-004 instead.
        /// </summary>
        private static void RequestVersionSelection()
        {
            throw new InvalidOperationException(
                "[FILEREFS-004] Select a SolidWorks version in Settings before scanning document references.");
        }

        /// <summary>
        /// On failure only the message changes; _application stays null, so GetApplication keeps
        /// throwing.
        /// </summary>
        private void SetConnection(Models.SolidWorks.SolidWorksConnectionResult connection)
        {
            if (connection.IsSuccessful)
            {
                _application = connection.Application;
                return;
            }

            _connectionFailure = GetConnectionFailure(connection.FailureReason);
        }

        /// <summary>
        /// Current and Previous mean the document simply has no references. Future and every other
        /// status throw InvalidDataException, which the scan records as an error on that file.
        /// </summary>
        internal static string[] GetEmptyReferences(SolidWorksDocumentVersionStatus status)
        {
            if (status == SolidWorksDocumentVersionStatus.Current ||
                status == SolidWorksDocumentVersionStatus.Previous)
                return new string[0];

            var reason = status == SolidWorksDocumentVersionStatus.Future
                ? "The document was saved by a newer SolidWorks version."
                : "SolidWorks could not verify the document metadata.";
            throw new InvalidDataException("[FILEREFS-005] " + reason);
        }

        /// <summary>
        /// ApiUnavailable and any reason not listed fall through to the default message.
        /// </summary>
        private static string GetConnectionFailure(Models.SolidWorks.SolidWorksConnectionFailureReason reason)
        {
            switch (reason)
            {
                case Models.SolidWorks.SolidWorksConnectionFailureReason.MultipleInstances:
                    return "Keep one SolidWorks instance running to read document references.";
                case Models.SolidWorks.SolidWorksConnectionFailureReason.AccessDenied:
                    return "SolidWorks access was denied. Run both applications with the same permissions.";
                case Models.SolidWorks.SolidWorksConnectionFailureReason.InteropMismatch:
                    return "The SolidWorks API connection is incompatible with this installation.";
                case Models.SolidWorks.SolidWorksConnectionFailureReason.ExecutableNotFound:
                    return "Select an installed SolidWorks executable in Settings to read document references.";
                case Models.SolidWorks.SolidWorksConnectionFailureReason.ApplicationStartFailed:
                    return "The configured SolidWorks application could not be started. Check its path in Settings.";
                default:
                    return "Start SolidWorks and ensure its API is ready to read document references.";
            }
        }

        /// <summary>
        /// Expects a one-dimensional array of pairs and keeps the second element of each, so
        /// [name0, path0, name1, path1] yields [path0, path1]. An empty array gives no paths, while
        /// an odd length, another rank or a non-array throws. The loop starts at the array's lower
        /// bound, so it also works when that bound is not zero.
        /// </summary>
        internal static string[] GetPaths(object raw)
        {
            var array = raw as Array;
            if (array == null || array.Rank != 1 || array.Length % 2 != 0)
                throw new InvalidDataException("[FILEREFS-002] SolidWorks returned an invalid dependency list.");

            var paths = new List<string>();
            for (int i = array.GetLowerBound(0); i <= array.GetUpperBound(0); i += 2)
            {
                // Convert.ToString turns a null element into an empty string, which the next check
                // rejects.
                var path = Convert.ToString(array.GetValue(i + 1));
                if (string.IsNullOrWhiteSpace(path))
                    throw new InvalidDataException("[FILEREFS-003] SolidWorks returned a reference without a file path.");
                paths.Add(path);
            }
            return paths.ToArray();
        }
    }
}
