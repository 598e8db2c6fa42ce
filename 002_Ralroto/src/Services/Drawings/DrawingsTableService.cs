/*
 * Coordinates one drawings table view with batch work that runs against SolidWorks on a background
 * worker, through one shared instance. Registering a view resets the row collection, edit history
 * and property-column list, keeps the view's progress object and listens to it, so rows are marked
 * as processing or failed while documents are opened. Callers address rows by their displayed
 * index to read snapshots, change the selection, write property cells and load files. A table
 * command commits the pending edit and resolves its target rows. It then checks for missing
 * resources, for no targets and for a SolidWorks connection, runs one progress stage in the
 * background, re-inspects the drawings it touched and returns a processed/total/errors result.
 * Change notifications are coalesced and posted to the dispatcher that registered the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SolidWorks.Interop.sldworks;
using Ralroto.AddIn;
using ralroto.Forms.Drawings;
using ralroto.Forms.Main;
using ralroto.Models.Drawings;
using ralroto.Models.Export;
using ralroto.Models.SolidWorks;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Drawings
{
    internal sealed class DrawingsTableService
    {
        /// <summary>
        /// Reason codes put into results next to the readable message. They are public, so changing
        /// a value changes what callers receive.
        /// </summary>
        public const string NotOpenReason = "not_open";
        public const string BusyReason = "busy";
        public const string CancelledReason = "cancelled";
        public const string NoFilesReason = "no_files";
        public const string LoadFailedReason = "load_failed";
        public const string NoRowsReason = "no_rows";
        public const string ResourcesMissingReason = "resources_missing";
        public const string SolidWorksUnavailableReason = "solidworks_unavailable";
        public const string FailedReason = "failed";
        public const string RowOutOfRangeReason = "row_out_of_range";
        public const string RowNotReadyReason = "row_not_ready";
        public const string PropertyNameEmptyReason = "property_name_empty";
        public const string DrawingMissingReason = "drawing_missing";
        /// <summary>
        /// The message returned or thrown whenever no registered view is currently shown, and also
        /// when no progress object has been attached yet.
        /// </summary>
        private const string NotOpenMessage = "[DRAWTABLE-001] The drawings mode is not open. Open it first.";
        private const string SolidWorksUnavailableMessage = "[DRAWTABLE-003] SolidWorks is not running. Start SolidWorks and try again.";
        /// <summary>
        /// Property names whose row notifications do not raise Changed (previews, selection
        /// highlighting, repeat hints and sheet-template display state). The comparison is ordinal,
        /// so a name that differs only in case still counts as a real change.
        /// </summary>
        private static readonly HashSet<string> CosmeticRowProperties =
            new HashSet<string>(StringComparer.Ordinal)
            {
                nameof(DrawingProcessingTableItem.IsRelatedToSelection),
                nameof(DrawingProcessingTableItem.IsHidden),
                nameof(DrawingProcessingTableItem.ModelPreview),
                nameof(DrawingProcessingTableItem.DrawingPreview),
                nameof(DrawingProcessingTableItem.ModelPreviewLarge),
                nameof(DrawingProcessingTableItem.DrawingPreviewLarge),
                nameof(DrawingProcessingTableItem.RepeatHint),
                nameof(DrawingProcessingTableItem.RepeatedFromRow),
                nameof(DrawingProcessingTableItem.AvailableSheetTemplates),
                nameof(DrawingProcessingTableItem.SheetTemplateText),
                nameof(DrawingProcessingTableItem.IsPlannedSheetTemplate),
                nameof(DrawingProcessingTableItem.IsPlannedSheetTemplateUnavailable),
                nameof(DrawingProcessingTableItem.HasSheetTemplateDetails)
            };
        /// <summary>
        /// Created eagerly. The constructor starts a session, so Rows and EditHistory are never
        /// null, even before any view registers.
        /// </summary>
        private static readonly DrawingsTableService instance = new DrawingsTableService();
        private readonly DrawingTableColumnsService _columnsService = new DrawingTableColumnsService();
        /// <summary>
        /// The ordered property-column names. They are reloaded from the columns service at every
        /// session start and replaced as a whole by SetPropertyColumns.
        /// </summary>
        private readonly List<string> _propertyColumns = new List<string>();
        private readonly DrawingProcessingTableService _tableService =
            new DrawingProcessingTableService();
        private readonly DrawingBatchInspectionService _inspectionService =
            new DrawingBatchInspectionService();
        /// <summary>
        /// Paths reported as started during the current batch command. They are cleared by
        /// BeginBatchCommand and read by GetProcessedCount, and they match case-insensitively the
        /// way Windows file paths do.
        /// </summary>
        private readonly HashSet<string> _runStartedPaths =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Paths that had a failure reported during the current batch command. GetProcessedCount
        /// never counts them as processed.
        /// </summary>
        private readonly HashSet<string> _runFailedPaths =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly NewDrawingCreationService _creationService =
            new NewDrawingCreationService();
        private readonly DrawingTemplateCatalogService _templateCatalogService =
            new DrawingTemplateCatalogService();
        private readonly DrawingDraftingStandardService _standardService =
            new DrawingDraftingStandardService();
        private readonly DrawingSheetFormatReplacementService _sheetFormatService =
            new DrawingSheetFormatReplacementService();
        private readonly DrawingLegacyTableService _legacyTableService =
            new DrawingLegacyTableService();
        private readonly DrawingPdfExportService _pdfExportService =
            new DrawingPdfExportService();
        private readonly DrawingCustomPropertyService _customPropertyService =
            new DrawingCustomPropertyService();

        private IDrawingsTableView _view;
        /// <summary>
        /// The dispatcher of the thread that called RegisterView. When it is null, Post runs
        /// notifications straight away on the calling thread.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Set while a Changed raise is posted but has not yet run. Further NotifyChanged calls are
        /// dropped until RaiseChanged clears it.
        /// </summary>
        private bool _isChangedQueued;
        private bool _isSelectionChangedQueued;
        /// <summary>
        /// The progress object of the last registered view. Every batch stage, every failure report
        /// and RequestStop go through it.
        /// </summary>
        private DrawingProcessingProgress _progress;
        /// <summary>
        /// The caller's progress sink. It is set only while ExecuteCommandAsync runs and receives
        /// the file name of each document that starts.
        /// </summary>
        private IProgress<string> _runProgress;

        /// <summary>
        /// Starts a session here so that DetachView, which unhooks Rows, and callers that read Rows
        /// never see null.
        /// </summary>
        internal DrawingsTableService()
        {
            StartSession();
        }

        public static DrawingsTableService Current
        {
            get { return instance; }
        }

        /// <summary>
        /// Replaced on every session start rather than cleared. A reference taken earlier keeps
        /// pointing at the old collection, and that collection no longer raises Changed.
        /// </summary>
        public ObservableCollection<DrawingProcessingTableItem> Rows { get; private set; }

        public DrawingPropertyEditHistory EditHistory { get; private set; }

        /// <summary>
        /// True only when a view is registered and that view also reports itself as shown. A
        /// registered but hidden view counts as closed.
        /// </summary>
        public bool IsOpen
        {
            get { return GetOpenView() != null; }
        }

        /// <summary>
        /// Raised through Post. With a dispatcher, they run at Background priority, once for any
        /// burst of notifications.
        /// </summary>
        public event EventHandler Changed;
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Must be called on the UI thread that should receive events, because that thread's
        /// dispatcher is captured here. The previous view is detached first, so its progress
        /// handlers and the old Rows handler are removed before the session is rebuilt and the new
        /// progress is hooked.
        /// </summary>
        internal void RegisterView(IDrawingsTableView view)
        {
            if (view == null) throw new ArgumentNullException("view");

            DetachView();
            _view = view;
            // Dispatcher.CurrentDispatcher creates or returns the dispatcher of the calling
            // thread, so Post will marshal every later event to this thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _progress = view.Progress;
            StartSession();
            _progress.DocumentStarted += Progress_DocumentStarted;
            _progress.FailureReported += Progress_FailureReported;
            NotifyChanged();
        }

        internal void UnregisterView(IDrawingsTableView view)
        {
            // Ignores views other than the registered one, so a stale view that closes late cannot
            // tear down a newer registration.
            if (view == null || !ReferenceEquals(_view, view)) return;
            DetachView();
            // Starts a fresh empty session after detaching. The last dispatcher and progress
            // object are not reset here.
            StartSession();
            NotifyChanged();
        }

        /// <summary>
        /// Unhooks the progress events and stops the current Rows collection from raising Changed.
        /// Callers follow this with StartSession, which installs a new collection.
        /// </summary>
        private void DetachView()
        {
            if (_progress != null)
            {
                _progress.DocumentStarted -= Progress_DocumentStarted;
                _progress.FailureReported -= Progress_FailureReported;
            }

            Rows.CollectionChanged -= Rows_CollectionChanged;
            _view = null;
        }

        /// <summary>
        /// Builds new Rows and EditHistory objects and reloads the saved property columns. Clearing
        /// the queued flags lets the next notification post, even if a raise posted earlier has not
        /// run yet.
        /// </summary>
        private void StartSession()
        {
            Rows = new ObservableCollection<DrawingProcessingTableItem>();
            Rows.CollectionChanged += Rows_CollectionChanged;
            EditHistory = new DrawingPropertyEditHistory();
            _propertyColumns.Clear();
            _propertyColumns.AddRange(_columnsService.GetPropertyColumns());
            _isChangedQueued = false;
            _isSelectionChangedQueued = false;
        }

        /// <summary>
        /// Used by the synchronous public APIs, which throw when the mode is closed. The async
        /// command and load entry points use GetOpenView instead and return a not-open result.
        /// </summary>
        private IDrawingsTableView GetView()
        {
            var view = GetOpenView();
            if (view == null) throw new InvalidOperationException(NotOpenMessage);
            return view;
        }

        private IDrawingsTableView GetOpenView()
        {
            var view = _view;
            return view == null || !view.IsShown ? null : view;
        }

        /// <summary>
        /// Coalesces notifications. For example, three cell edits in one dispatcher turn set the
        /// flag once and produce a single Changed raise.
        /// </summary>
        internal void NotifyChanged()
        {
            if (_isChangedQueued) return;
            _isChangedQueued = true;
            Post(RaiseChanged);
        }

        internal void NotifySelectionChanged()
        {
            if (_isSelectionChangedQueued) return;
            _isSelectionChangedQueued = true;
            Post(RaiseSelectionChanged);
        }

        /// <summary>
        /// A null name is treated as an empty string. That is not in the cosmetic set, so it still
        /// raises Changed.
        /// </summary>
        internal void NotifyRowChanged(string propertyName)
        {
            if (CosmeticRowProperties.Contains(propertyName ?? "")) return;
            NotifyChanged();
        }

        private void Rows_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyChanged();
        }

        /// <summary>
        /// With no dispatcher the action runs at once on the caller's thread. While the dispatcher
        /// is shutting down the action is dropped, and the queued flag that guarded it then stays
        /// set.
        /// </summary>
        private void Post(Action action)
        {
            var dispatcher = _dispatcher;
            if (dispatcher == null)
            {
                action();
                return;
            }

            if (dispatcher.HasShutdownStarted) return;

            dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// The flag is cleared before the handlers run, so a handler that calls NotifyChanged
        /// queues a new raise instead of being swallowed.
        /// </summary>
        private void RaiseChanged()
        {
            _isChangedQueued = false;
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        private void RaiseSelectionChanged()
        {
            _isSelectionChangedQueued = false;
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Row indexes are positions in the view's displayed order, not in Rows. Selection is
        /// matched by object reference against the view's selected items.
        /// </summary>
        public DrawingsTableSnapshot GetSnapshot()
        {
            var view = GetView();
            var rows = view.GetDisplayedRows();
            var selected = new HashSet<DrawingProcessingTableItem>(view.GetSelectedItems());
            var snapshotRows = new List<DrawingsTableRow>();
            for (var index = 0; index < rows.Count; index++)
            {
                snapshotRows.Add(CreateSnapshotRow(index, rows[index], selected.Contains(rows[index])));
            }

            return new DrawingsTableSnapshot(view.GetColumns(), snapshotRows);
        }

        /// <summary>
        /// Flattens one row into an immutable snapshot row. The sheet template is reduced to a
        /// state string, property values are merged, and the names of modified cells are listed.
        /// </summary>
        internal static DrawingsTableRow CreateSnapshotRow(
            int index,
            DrawingProcessingTableItem row,
            bool isSelected)
        {
            return new DrawingsTableRow(
                index,
                row.Name,
                row.ModelPath,
                row.DrawingPath,
                row.SheetName,
                row.SheetNames,
                row.DrawingExists,
                row.IsDrawingCreationAvailable,
                row.DraftingStandard,
                row.CurrentSheetTemplate,
                GetSheetTemplateState(row),
                row.IsLoading,
                row.IsBusy,
                row.StatusError,
                row.IsRepeated,
                isSelected,
                GetPropertyValues(row),
                row.GetModifiedCells().Select(cell => cell.Name).ToList());
        }

        /// <summary>
        /// Starts from the document's properties and then lets the table's property cells override
        /// them, case-insensitively. For example, document "Material"="Steel" with cell
        /// "material"="Alu" gives one entry, key "Material" with value "Alu", because the indexer
        /// keeps the existing key.
        /// </summary>
        private static IReadOnlyDictionary<string, string> GetPropertyValues(DrawingProcessingTableItem row)
        {
            var values = new Dictionary<string, string>(
                row.GetDocumentProperties(),
                StringComparer.OrdinalIgnoreCase);
            foreach (var property in row.GetPropertyCells()) values[property.Name] = property.Value;
            return values;
        }

        /// <summary>
        /// Returns "unknown" when there is no drawing or its sheet format cannot be identified,
        /// otherwise "different" or "current". Snapshot consumers receive these literal strings.
        /// </summary>
        private static string GetSheetTemplateState(DrawingProcessingTableItem row)
        {
            if (!row.DrawingExists || row.HasUnknownSheetFormat) return "unknown";
            return row.HasDifferentSheetTemplate ? "different" : "current";
        }

        /// <summary>
        /// Returns ascending display indexes of the selected rows, using the same index space as
        /// GetSnapshot and SelectRows.
        /// </summary>
        public IReadOnlyList<int> GetSelectedRows()
        {
            var view = GetView();
            var selected = new HashSet<DrawingProcessingTableItem>(view.GetSelectedItems());
            var rows = view.GetDisplayedRows();
            var indexes = new List<int>();
            for (var index = 0; index < rows.Count; index++)
            {
                if (selected.Contains(rows[index])) indexes.Add(index);
            }
            return indexes;
        }

        /// <summary>
        /// Invalid indexes are dropped silently. The selection is read back afterwards, so the
        /// caller sees what actually became selected.
        /// </summary>
        public IReadOnlyList<int> SelectRows(IEnumerable<int> rows)
        {
            var view = GetView();
            view.SelectRows(GetRowsByIndex(view.GetDisplayedRows(), rows));
            return GetSelectedRows();
        }

        /// <summary>
        /// A null input yields an empty list. Out-of-range indexes are skipped and duplicates
        /// removed, keeping first-seen order. With five rows, [2, -1, 2, 9] yields just rows[2].
        /// </summary>
        private static List<DrawingProcessingTableItem> GetRowsByIndex(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            IEnumerable<int> indexes)
        {
            return (indexes ?? Enumerable.Empty<int>())
                .Where(index => index >= 0 && index < rows.Count)
                .Distinct()
                .Select(index => rows[index])
                .ToList();
        }

        /// <summary>
        /// Starts a command, which resets row processing state and the per-run path sets, and then
        /// runs one progress stage. Drawing refreshes call RunProgressStageAsync directly, so the
        /// refresh after a command keeps that command's run state.
        /// </summary>
        internal Task<T> RunBatchProcessingAsync<T>(
            int itemCount,
            string title,
            Func<DrawingProcessingContext, T> process)
        {
            BeginBatchCommand(title);
            return RunProgressStageAsync(itemCount, title, process);
        }

        /// <summary>
        /// Throws through GetProgress when no progress is attached. The run sets are cleared here,
        /// so GetProcessedCount reflects only this command.
        /// </summary>
        internal void BeginBatchCommand(string title)
        {
            var progress = GetProgress();
            progress.BeginCommand(title);
            _runStartedPaths.Clear();
            _runFailedPaths.Clear();
            foreach (var row in GetPrimaryRows()) row.ClearProcessingState();
            NotifyChanged();
        }

        /// <summary>
        /// Complete runs in the finally block, so the progress display is closed even when the work
        /// throws.
        /// </summary>
        private async Task<T> RunProgressStageAsync<T>(
            int itemCount,
            string title,
            Func<DrawingProcessingContext, T> process)
        {
            var progress = GetProgress();
            progress.Start(itemCount, title);
            try
            {
                return await RunInBackgroundAsync(process);
            }
            finally
            {
                progress.Complete();
            }
        }

        /// <summary>
        /// Every call connects to SolidWorks again inside the background worker. The foreground
        /// lock is held only while the work runs and is released even on an exception. The token is
        /// None because cancellation reaches the work through the progress object's stop request.
        /// </summary>
        private Task<T> RunInBackgroundAsync<T>(Func<DrawingProcessingContext, T> process)
        {
            var progress = GetProgress();
            return SolidWorksBackgroundWorker.ExecuteAsync(
                () =>
                {
                    // The connection is made before the lock is taken. If it fails,
                    // InvalidOperationException reaches the awaiting caller and the lock is never
                    // set.
                    var context = CreateBackgroundContext(ConnectInBackground(), progress);
                    SolidWorksConnectionService.SetForegroundLock();
                    try { return process(context); }
                    finally { SolidWorksConnectionService.ClearForegroundLock(); }
                },
                CancellationToken.None);
        }

        private DrawingProcessingProgress GetProgress()
        {
            var progress = _progress;
            if (progress == null) throw new InvalidOperationException(NotOpenMessage);
            return progress;
        }

        /// <summary>
        /// Attaches to an already running SolidWorks instance. Any unsuccessful result becomes an
        /// InvalidOperationException.
        /// </summary>
        private static SldWorks ConnectInBackground()
        {
            SolidWorksConnectionResult result = SolidWorksConnectionService.ConnectToRunning();
            if (result.IsSuccessful) return result.Application;
            throw new InvalidOperationException(
                "[DRAWPROC-010] Could not connect to SolidWorks.");
        }

        /// <summary>
        /// Bundles the application with the document opener and with delegates bound to this
        /// progress instance (warnings, reports, cancellation checks, failures and document starts)
        /// for use by the processing services.
        /// </summary>
        private DrawingProcessingContext CreateBackgroundContext(
            SldWorks application,
            DrawingProcessingProgress progress)
        {
            return new DrawingProcessingContext(
                application,
                OpenDocumentInBackground,
                progress.ReportWarning,
                progress.Report,
                progress.IsCancelled,
                progress.ReportFailure,
                progress.ReportDocument);
        }

        /// <summary>
        /// Any load error is reported as a failure for this exact path, so rows whose model or
        /// drawing path matches it can be marked as failed.
        /// </summary>
        private ModelDoc2 OpenDocumentInBackground(SldWorks application, string path)
        {
            var progress = GetProgress();
            return SolidWorksConnectionService.GetModelDocument(
                application,
                path,
                AppServices.file_open_loading_error,
                message => progress.ReportFailure(path, message));
        }

        /// <summary>
        /// Reports the document as started before opening it, so its rows are marked as processing
        /// first. Creation and PDF export receive this as their open callback.
        /// </summary>
        private ModelDoc2 OpenReportedDocument(SldWorks application, string path)
        {
            var progress = GetProgress();
            progress.ReportDocument(path);
            return OpenDocumentInBackground(application, path);
        }

        /// <summary>
        /// Marks rows before the empty check on purpose: an empty path clears the processing mark
        /// on every row. Only non-empty paths are recorded and forwarded to the caller's progress.
        /// </summary>
        private void Progress_DocumentStarted(string path)
        {
            MarkProcessedRows(path);
            if (String.IsNullOrEmpty(path)) return;
            _runStartedPaths.Add(path);
            ReportRunProgress(path);
        }

        private void Progress_FailureReported(string path, string message)
        {
            MarkFailedRows(path, message);
            if (!String.IsNullOrEmpty(path)) _runFailedPaths.Add(path);
        }

        /// <summary>
        /// Sets processing on exactly the primary rows matching the path and clears it on all
        /// others, so at most one document's rows appear busy at a time.
        /// </summary>
        internal void MarkProcessedRows(string path)
        {
            var normalizedPath = path ?? "";
            foreach (var row in GetPrimaryRows())
            {
                row.SetProcessing(normalizedPath.Length > 0 && IsRowFile(row, normalizedPath));
            }
        }

        /// <summary>
        /// Adds the message to every primary row whose model or drawing path matches. Empty paths
        /// are ignored.
        /// </summary>
        internal void MarkFailedRows(string path, string message)
        {
            if (String.IsNullOrEmpty(path)) return;
            foreach (var row in GetPrimaryRows().Where(row => IsRowFile(row, path)))
            {
                row.AddProcessingError(message);
            }
        }

        /// <summary>
        /// A row belongs to a path when either its drawing path or its model path equals it,
        /// ignoring case.
        /// </summary>
        private static bool IsRowFile(DrawingProcessingTableItem row, string path)
        {
            return String.Equals(row.DrawingPath, path, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(row.ModelPath, path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the file name is sent to the caller. An exception thrown by the caller's callback
        /// is traced instead of propagated, so a failing progress sink cannot abort the batch.
        /// </summary>
        private void ReportRunProgress(string path)
        {
            var progress = _runProgress;
            if (progress == null) return;
            try { progress.Report(Path.GetFileName(path)); }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[DRAWTABLE-011] The command progress callback failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Repeated rows are extra display rows that point back to a primary row. Processing state,
        /// previews and failure marks are kept only on primaries.
        /// </summary>
        private IEnumerable<DrawingProcessingTableItem> GetPrimaryRows()
        {
            return Rows.Where(row => !row.IsRepeated);
        }

        /// <summary>
        /// A path counts when it has no reported failure and either the run completed or the path
        /// was started. With paths A, B and C where A failed and B started: an unfinished run
        /// counts 1 (B), a completed run counts 2 (B and C).
        /// </summary>
        private int GetProcessedCount(IEnumerable<string> paths, bool isCompleted)
        {
            return paths.Count(path => !_runFailedPaths.Contains(path) &&
                (isCompleted || _runStartedPaths.Contains(path)));
        }

        /// <summary>
        /// Only existing files are re-inspected. Only COM errors are caught and reported; other
        /// exceptions still propagate. In every case the finally block clears these drawings' old
        /// inspections and applies whatever was read, possibly nothing.
        /// </summary>
        internal async Task RefreshDrawingDataAsync(
            IEnumerable<string> paths,
            Action<string> reportError)
        {
            List<string> drawingPaths = GetExistingFilePaths(paths);
            if (drawingPaths.Count == 0) return;
            var inspections = new List<DrawingSheetInspection>();
            try
            {
                inspections = await InspectDrawingsAsync(drawingPaths);
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                if (reportError != null) reportError(
                    "[DRAWREFRESH-001] Could not read the actual drawing data: " + exception.Message);
            }
            finally
            {
                // Clearing before applying makes a drawing that yielded no inspection lose its
                // stale data instead of keeping the previous values.
                _tableService.ClearInspections(Rows, drawingPaths);
                _tableService.ApplyInspections(Rows, inspections);
                ReloadDrawingPreviews(drawingPaths);
                NotifyChanged();
            }
        }

        /// <summary>
        /// Sheet-format resources are read from settings at each call. The view's title is used
        /// when a view is set, otherwise a fixed fallback.
        /// </summary>
        private Task<List<DrawingSheetInspection>> InspectDrawingsAsync(List<string> paths)
        {
            DrawingSheetFormatResources resources = DrawingSheetFormatResources.FromSettings();
            var view = _view;
            string title = view == null
                ? "Reading updated drawings…"
                : view.RefreshProgressTitle;
            return RunProgressStageAsync(
                paths.Count,
                title,
                context => _inspectionService.Inspect(context, paths, resources));
        }

        /// <summary>
        /// Drops blank and non-existent paths and removes case-insensitive duplicates, keeping the
        /// first spelling.
        /// </summary>
        private static List<string> GetExistingFilePaths(IEnumerable<string> paths)
        {
            return (paths ?? Enumerable.Empty<string>())
                .Where(path => !String.IsNullOrWhiteSpace(path) && File.Exists(path))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// The preview is cleared and the loaded flag reset before LoadPreviews, so the drawing
        /// preview is fetched again from disk.
        /// </summary>
        private void ReloadDrawingPreviews(IEnumerable<string> paths)
        {
            var wanted = new HashSet<string>(
                paths ?? Enumerable.Empty<string>(),
                StringComparer.OrdinalIgnoreCase);
            foreach (var row in GetPrimaryRows().Where(row => wanted.Contains(row.DrawingPath)))
            {
                row.DrawingPreview = null;
                row.IsDrawingPreviewLoaded = false;
                _tableService.LoadPreviews(row);
            }
        }

        /// <summary>
        /// Public entry point. The command gate is not assumed to be held, so the view acquires it.
        /// </summary>
        public Task<DrawingsCommandResult> RunAsync(
            DrawingsTableCommand command,
            IEnumerable<int> rows,
            IProgress<string> progress,
            CancellationToken cancellationToken)
        {
            return RunCommandAsync(command, rows, progress, cancellationToken, false);
        }

        /// <summary>
        /// Commits the pending cell edit before the rows are read, so a value still being typed is
        /// included. Targets are resolved before the cancellation check, so even a cancelled result
        /// reports how many rows it covered.
        /// </summary>
        internal async Task<DrawingsCommandResult> RunCommandAsync(
            DrawingsTableCommand command,
            IEnumerable<int> rows,
            IProgress<string> progress,
            CancellationToken cancellationToken,
            bool isGateHeld)
        {
            // Enum.IsDefined rejects integers cast to the enum that match no member before any
            // view work begins.
            if (!Enum.IsDefined(typeof(DrawingsTableCommand), command))
            {
                throw new ArgumentOutOfRangeException(
                    "command",
                    "[DRAWTABLE-004] Unknown drawings table command.");
            }

            var view = GetOpenView();
            if (view == null) return CreateNotStartedResult(0, NotOpenReason, NotOpenMessage);

            view.CommitEdit();
            var targets = GetCommandRows(view, rows);
            if (cancellationToken.IsCancellationRequested)
            {
                return CreateNotStartedResult(targets.Count, CancelledReason, "");
            }
            var options = CreateAutomationOptions(view, command, progress, cancellationToken);
            // The view returns null when its gate is busy. That null becomes a busy result instead
            // of running the command.
            return await view.RunCommandAsync(
                () => ExecuteReportedCommandAsync(command, targets, options),
                isGateHeld) ?? CreateNotStartedResult(
                    targets.Count,
                    BusyReason,
                    "[DRAWTABLE-005] The drawings mode is busy with another command or file search. "
                    + "Try again later.");
        }

        /// <summary>
        /// A null row list means the view chooses the rows itself. Explicit indexes keep only ready
        /// rows, are mapped to their primary row and are deduplicated. For example, index 3 plus a
        /// repeated index 4 of the same part gives one target.
        /// </summary>
        private static List<DrawingProcessingTableItem> GetCommandRows(
            IDrawingsTableView view,
            IEnumerable<int> rows)
        {
            if (rows == null) return view.GetCommandRows().ToList();
            return GetRowsByIndex(view.GetDisplayedRows(), rows)
                .Where(row => row.IsReady)
                .Select(row => row.Primary)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// ConnectSolidWorks only probes whether a running instance can be reached; it is evaluated
        /// by GetStartFailure before any work starts.
        /// </summary>
        private static CommandOptions CreateAutomationOptions(
            IDrawingsTableView view,
            DrawingsTableCommand command,
            IProgress<string> progress,
            CancellationToken cancellationToken)
        {
            return new CommandOptions
            {
                Title = view.GetCommandTitle(command),
                ConnectSolidWorks = () => SolidWorksConnectionService.ConnectToRunning().IsSuccessful,
                Progress = progress,
                CancellationToken = cancellationToken
            };
        }

        /// <summary>
        /// Turns any exception into a failed result that counts all targets with zero processed,
        /// and writes the message to the trace.
        /// </summary>
        private async Task<DrawingsCommandResult> ExecuteReportedCommandAsync(
            DrawingsTableCommand command,
            List<DrawingProcessingTableItem> targets,
            CommandOptions options)
        {
            try { return await ExecuteCommandAsync(command, targets, options); }
            catch (Exception exception)
            {
                string message =
                    "[DRAWTABLE-006] Drawings table command failed: " + exception.Message;
                Trace.TraceWarning(message);
                return CreateNotStartedResult(
                    targets.Count,
                    FailedReason,
                    message);
            }
        }

        /// <summary>
        /// A null options object gets defaults and null rows become an empty list, which yields a
        /// no-rows result. The caller's progress is published only for this run and is cleared
        /// afterwards.
        /// </summary>
        internal async Task<DrawingsCommandResult> ExecuteCommandAsync(
            DrawingsTableCommand command,
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            CommandOptions effective = options ?? new CommandOptions();
            // CancellationToken.Register runs the callback immediately when the token is already
            // cancelled, so the stop request is placed before any work starts. Disposing the
            // registration unhooks it when the command ends.
            using (effective.CancellationToken.Register(RequestStop))
            {
                _runProgress = effective.Progress;
                try
                {
                    return await ExecuteCommandCoreAsync(
                        command,
                        rows ?? new List<DrawingProcessingTableItem>(),
                        effective);
                }
                finally
                {
                    _runProgress = null;
                    NotifyChanged();
                }
            }
        }

        private Task<DrawingsCommandResult> ExecuteCommandCoreAsync(
            DrawingsTableCommand command,
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            switch (command)
            {
                case DrawingsTableCommand.SaveProperties:
                    return SavePropertiesAsync(rows, options);
                case DrawingsTableCommand.DeleteAllProperties:
                    return DeleteAllPropertiesAsync(rows, options);
                case DrawingsTableCommand.ReplaceDraftingStandard:
                    return ReplaceDraftingStandardAsync(rows, options);
                case DrawingsTableCommand.ReplaceSheetFormats:
                    return ReplaceSheetFormatsAsync(rows, options);
                case DrawingsTableCommand.ReplaceTables:
                    return ReplaceTablesAsync(rows, options);
                case DrawingsTableCommand.ExportPdf:
                    return ExportPdfAsync(rows, options);
                case DrawingsTableCommand.CreateDrawings:
                    return CreateDrawingsWithoutDialogsAsync(rows, options);
                default:
                    throw new ArgumentOutOfRangeException(
                        "command",
                        "[DRAWTABLE-007] Unknown drawings table command.");
            }
        }

        /// <summary>
        /// Forwards cancellation to the attached progress object. The running service sees it
        /// through the context's cancellation check.
        /// </summary>
        private void RequestStop()
        {
            var progress = _progress;
            if (progress != null) progress.RequestStop();
        }

        /// <summary>
        /// Checks in a fixed order: a missing resource first, then zero targets, then the
        /// SolidWorks probe, which runs only when there are targets. A null return means the
        /// command may start. The error argument must be "" rather than null.
        /// </summary>
        private static DrawingsCommandResult GetStartFailure(
            int targetCount,
            string missingResourceError,
            CommandOptions options)
        {
            if (missingResourceError.Length > 0)
            {
                return CreateNotStartedResult(
                    targetCount,
                    ResourcesMissingReason,
                    missingResourceError);
            }
            if (targetCount == 0) return CreateNotStartedResult(0, NoRowsReason, "");
            if (options.ConnectSolidWorks != null && !options.ConnectSolidWorks())
            {
                return CreateNotStartedResult(
                    targetCount,
                    SolidWorksUnavailableReason,
                    SolidWorksUnavailableMessage);
            }
            return null;
        }

        /// <summary>
        /// Always unsuccessful with zero processed. An empty or null error gives an empty error
        /// list, as with the no-rows and cancelled reasons.
        /// </summary>
        internal static DrawingsCommandResult CreateNotStartedResult(
            int totalCount,
            string reason,
            string error)
        {
            var errors = string.IsNullOrEmpty(error) ? new string[0] : new[] { error };
            return new DrawingsCommandResult(false, 0, totalCount, errors, reason);
        }

        /// <summary>
        /// Success needs all four: not cancelled, no errors, at least one target, and processed
        /// equal to total. Five of five without errors succeeds; four of five without errors does
        /// not.
        /// </summary>
        private static DrawingsCommandResult CreateResult(
            int processedCount,
            int totalCount,
            IEnumerable<string> errors,
            bool wasCancelled)
        {
            var errorList = (errors ?? Enumerable.Empty<string>()).ToList();
            return new DrawingsCommandResult(
                !wasCancelled && errorList.Count == 0 && totalCount > 0 &&
                    processedCount == totalCount,
                processedCount,
                totalCount,
                errorList,
                "");
        }

        /// <summary>
        /// The creation service receives the progress object directly instead of being wrapped in a
        /// progress stage. On a silent abort or a reported failure, the method returns before any
        /// row state refresh or re-inspection.
        /// </summary>
        internal async Task<NewDrawingCreationResult> CreateDrawingsAsync(
            IList<NewDrawingCreationItem> items,
            string documentTemplatePath,
            Func<SldWorks, string, bool> approveFileVersion,
            string title,
            Action<string> reportError)
        {
            BeginBatchCommand(title);
            NewDrawingCreationResult result =
                await RunInBackgroundAsync<NewDrawingCreationResult>(
                    context => _creationService.Create(
                        context.Application,
                        items,
                        documentTemplatePath,
                        OpenReportedDocument,
                        approveFileVersion,
                        _progress));
            if (result.IsSilentlyAborted || result.Failure != null) return result;

            // Rechecks which drawing files exist for ready primary rows, then re-inspects the
            // drawing expected next to each model.
            _tableService.RefreshDrawingState(GetPrimaryRows().Where(row => row.IsReady));
            await RefreshDrawingDataAsync(
                items.Select(item =>
                    DrawingCreationSettingsService.GetSiblingDrawingPath(item.ModelPath)),
                reportError);
            return result;
        }

        /// <summary>
        /// Keeps only rows that allow creation and asks each for its creation request.
        /// </summary>
        internal static List<NewDrawingCreationItem> CreateCreationItems(
            IEnumerable<DrawingProcessingTableItem> rows)
        {
            return rows.Where(row => row.IsDrawingCreationAvailable)
                .Select(row => row.CreateRequest())
                .ToList();
        }

        /// <summary>
        /// The configuration is checked only when items exist. The template is resolved only after
        /// the start checks pass. Errors reported during the follow-up refresh are collected into
        /// the same list.
        /// </summary>
        private async Task<DrawingsCommandResult> CreateDrawingsWithoutDialogsAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            List<NewDrawingCreationItem> items = CreateCreationItems(rows);
            NewDrawingCreationFailure configurationFailure =
                items.Count == 0 ? null : _creationService.GetConfigurationFailure(items);
            DrawingsCommandResult startFailure = GetStartFailure(items.Count,
                configurationFailure == null ? "" : GetCreationFailureMessage(configurationFailure),
                options);
            if (startFailure != null) return startFailure;
            // The RALROTO setting takes precedence. Otherwise the SolidWorks default template is
            // used, and if SolidWorks is not reachable the result is empty.
            string documentTemplatePath = GetDocumentTemplateWithoutDialogs();
            if (documentTemplatePath.Length == 0)
            {
                return CreateNotStartedResult(
                    items.Count,
                    ResourcesMissingReason,
                    "[DRAWTABLE-009] No drawing document template is configured in RALROTO "
                    + "or in SolidWorks.");
            }
            var errors = new List<string>();
            NewDrawingCreationResult result = await CreateDrawingsAsync(
                items,
                documentTemplatePath,
                ApproveFileVersionWithoutDialogs,
                options.Title,
                GetErrorSink(options, errors));
            // The creation failure is placed first in the error list and marks its model's rows as
            // failed.
            if (result.Failure != null) errors.Insert(0, ReportCreationFailure(result.Failure));
            // The processed count is the number of expected sibling drawings now present on disk,
            // not a count returned by the service.
            return CreateResult(
                GetCreatedCount(items),
                items.Count,
                errors,
                result.IsSilentlyAborted);
        }

        private string GetDocumentTemplateWithoutDialogs()
        {
            string settingsTemplate = _templateCatalogService.GetConfiguredDocumentTemplatePath();
            if (settingsTemplate.Length > 0) return settingsTemplate;
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            return connection.IsSuccessful
                ? _creationService.GetSolidWorksDocumentTemplate(connection.Application)
                : "";
        }

        /// <summary>
        /// The approval callback for runs without dialogs. It checks the document version status of
        /// the file and passes it to the confirmation helper with a false flag.
        /// </summary>
        private static bool ApproveFileVersionWithoutDialogs(SldWorks application, string path)
        {
            return AppServices.ConfirmFileVersion(
                SolidWorksDocumentVersionService.GetStatus(application, path),
                false);
        }

        /// <summary>
        /// Builds the message and marks the failed model's rows. A null model path becomes "",
        /// which MarkFailedRows ignores.
        /// </summary>
        private string ReportCreationFailure(NewDrawingCreationFailure failure)
        {
            string message = GetCreationFailureMessage(failure);
            MarkFailedRows(failure.ModelPath ?? "", message);
            return message;
        }

        /// <summary>
        /// Optional parts are added only when present. For example, Detail " timeout " and
        /// ModelPath "C:\a.sldprt" append " timeout Model: C:\a.sldprt." after the code and its
        /// period.
        /// </summary>
        private static string GetCreationFailureMessage(NewDrawingCreationFailure failure)
        {
            string detail = String.IsNullOrWhiteSpace(failure.Detail)
                ? ""
                : " " + failure.Detail.Trim();
            string model = String.IsNullOrWhiteSpace(failure.ModelPath)
                ? ""
                : " Model: " + failure.ModelPath + ".";
            return "[DRAWTABLE-010] Drawing creation failed: "
                + failure.Code + "." + detail + model;
        }

        /// <summary>
        /// Counts items whose sibling drawing exists on disk.
        /// </summary>
        private static int GetCreatedCount(IEnumerable<NewDrawingCreationItem> items)
        {
            return items.Count(item => File.Exists(
                DrawingCreationSettingsService.GetSiblingDrawingPath(item.ModelPath)));
        }

        /// <summary>
        /// A standard path given in the options overrides the catalog default. That path is
        /// validated as a start failure, so a missing standard file stops the command before any
        /// drawing is opened.
        /// </summary>
        private async Task<DrawingsCommandResult> ReplaceDraftingStandardAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            string standardPath = options.DraftingStandardPath.Length > 0
                ? options.DraftingStandardPath
                : _templateCatalogService.GetDefaultDraftingStandardPath();
            // One target per distinct existing drawing, even when several sheet rows share it.
            List<DrawingProcessingTarget> targets = CreateStandardTargets(rows);
            DrawingsCommandResult startFailure = GetStartFailure(
                targets.Count,
                GetDraftingStandardError(standardPath),
                options);
            if (startFailure != null) return startFailure;
            List<DrawingDraftingStandardResult> results =
                await RunBatchProcessingAsync(
                    targets.Count,
                    options.Title,
                    context => _standardService.Replace(context, targets, standardPath));
            // Each drawing that was not updated contributes "path: message", and those errors are
            // combined with refresh errors through the sink.
            List<string> errors = results.Where(result => !result.IsUpdated)
                .Select(result => result.FilePath + ": " + result.ErrorMessage)
                .ToList();
            await RefreshDrawingDataAsync(results.Select(result => result.FilePath),
                GetErrorSink(options, errors));
            return CreateResult(
                results.Count(result => result.IsUpdated),
                targets.Count,
                errors,
                _progress.WasCancelled);
        }

        private async Task<DrawingsCommandResult> ReplaceSheetFormatsAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            // One target per sheet row, without deduplication, and each target carries the
            // optional template from the options.
            List<DrawingSheetTarget> targets = CreateSheetTargets(rows, options.SheetTemplate);
            DrawingsCommandResult startFailure = GetStartFailure(targets.Count, "", options);
            if (startFailure != null) return startFailure;
            var resources = DrawingSheetFormatResources.FromSettings();
            // Progress counts distinct drawings while the result total counts sheets. A drawing
            // with three sheet rows advances progress once but adds three to the total.
            List<DrawingSheetReplacementResult> results =
                await RunBatchProcessingAsync(
                    GetDrawingCount(targets),
                    options.Title,
                    context => _sheetFormatService.Replace(context, targets, resources));
            List<string> errors = results.Where(result => !result.IsUpdated)
                .Select(result =>
                    result.DrawingPath + " / " + result.SheetName + ": " + result.ErrorMessage)
                .ToList();
            await RefreshDrawingDataAsync(results.Select(result => result.DrawingPath),
                GetErrorSink(options, errors));
            return CreateResult(
                results.Count(result => result.IsUpdated),
                targets.Count,
                errors,
                _progress.WasCancelled);
        }

        /// <summary>
        /// Template files are checked before anything opens. The replacement yields no per-file
        /// results, so success is derived from the progress failures and the paths that were
        /// started.
        /// </summary>
        private async Task<DrawingsCommandResult> ReplaceTablesAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            DrawingTableTemplateResources resources =
                DrawingTableTemplateResources.FromSettings();
            List<string> paths = GetDrawingPaths(rows);
            string missingPath = resources.GetFirstMissingPath();
            string error = missingPath.Length == 0
                ? ""
                : "[DRAWTABLE-008] A configured drawing table template file was not found: "
                    + missingPath;
            DrawingsCommandResult startFailure = GetStartFailure(paths.Count, error, options);
            if (startFailure != null) return startFailure;
            await RunBatchProcessingAsync(
                paths.Count,
                options.Title,
                context => _legacyTableService.Replace(context, paths, resources));
            var errors = new List<string>();
            await RefreshDrawingDataAsync(paths, GetErrorSink(options, errors));
            // Progress failures are put ahead of any refresh errors in the result.
            errors.InsertRange(0, _progress.Failures);
            bool wasCancelled = _progress.WasCancelled;
            // When cancelled, only started paths without a failure count as processed; otherwise
            // every path without a failure does.
            return CreateResult(
                GetProcessedCount(paths, !wasCancelled),
                paths.Count,
                errors,
                wasCancelled);
        }

        /// <summary>
        /// Returns "" when the path is set and the resource file service reports a drafting
        /// standard file available there. Otherwise it returns a message for a missing or an
        /// unavailable selection.
        /// </summary>
        internal static string GetDraftingStandardError(string standardPath)
        {
            if (String.IsNullOrWhiteSpace(standardPath))
            {
                return "[DRAWPROC-015] No drafting standard is selected. Open Drawing templates "
                    + "and standards and mark a drafting standard with the star.";
            }
            if (!DrawingResourceFileService.IsAvailable(standardPath, ".sldstd"))
            {
                return "[DRAWPROC-008] The selected drafting standard is unavailable: "
                    + standardPath + ". Open Drawing templates and standards to repair the "
                    + "path or reconnect the drive.";
            }
            return "";
        }

        /// <summary>
        /// Counts distinct drawing paths, ignoring case, so progress advances per file rather than
        /// per sheet.
        /// </summary>
        private static int GetDrawingCount(IEnumerable<DrawingSheetTarget> targets)
        {
            return targets.Select(target => target.DrawingPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count();
        }

        /// <summary>
        /// PDF options from the caller override the service defaults. No drawing data is refreshed
        /// afterwards. Per-file failures go to the progress object, and the result's failed files
        /// become the errors.
        /// </summary>
        private async Task<DrawingsCommandResult> ExportPdfAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            List<string> paths = GetDrawingPaths(rows);
            DrawingsCommandResult startFailure = GetStartFailure(paths.Count, "", options);
            if (startFailure != null) return startFailure;
            ExportOptions exportOptions = options.PdfOptions ?? _pdfExportService.CreateOptions();
            int processed = 0;
            ExportResult result = await RunBatchProcessingAsync(
                paths.Count,
                options.Title,
                context => _pdfExportService.Export(
                    context.Application,
                    OpenReportedDocument,
                    paths,
                    exportOptions,
                    () => _progress.Report(++processed),
                    (file, message) => _progress.ReportFailure(file.FullPath, message)));
            return CreateResult(
                GetProcessedCount(paths, result.IsCompleted),
                paths.Count,
                result.FailedFiles,
                !result.IsCompleted);
        }

        /// <summary>
        /// When QR or barcode definitions are configured, every saveable row is written with codes,
        /// even rows without edits. Otherwise only rows with modified properties and an existing
        /// drawing file are saved.
        /// </summary>
        private async Task<DrawingsCommandResult> SavePropertiesAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            IReadOnlyList<DrawingCodeDefinition> codes = DrawingCodeSettingsService.Load();
            if (codes.Count > 0)
                return await SaveDrawingCodesAsync(GetRowsToSave(rows, true), codes, options);

            List<DrawingProcessingTableItem> modifiedRows = GetModifiedRows(rows);
            // Rows that share a drawing path collapse into one request, so the total is the number
            // of drawings, not rows.
            List<DrawingPropertyWriteRequest> requests = CreateWriteRequests(modifiedRows);
            DrawingsCommandResult startFailure =
                GetStartFailure(requests.Count, "", options);
            if (startFailure != null) return startFailure;
            List<DrawingPropertyWriteResult> results =
                await RunBatchProcessingAsync(
                    requests.Count,
                    options.Title,
                    context => _customPropertyService.SetProperties(context, requests));
            // Only rows whose drawing saved accept their values. Failed drawings keep their
            // modified marks, so a later save retries them.
            AcceptSavedRows(modifiedRows, results);
            return CreatePropertyResult(results, requests.Count, new List<string>());
        }

        /// <summary>
        /// Keeps ready, visible rows with an existing drawing, maps them to primaries and
        /// deduplicates. When hasCodes is false it also requires pending edits, so two repeats of
        /// one edited row yield one row.
        /// </summary>
        internal static List<DrawingProcessingTableItem> GetRowsToSave(
            IEnumerable<DrawingProcessingTableItem> rows,
            bool hasCodes)
        {
            return (rows ?? Enumerable.Empty<DrawingProcessingTableItem>())
                .Where(row => row.IsReady && !row.IsHidden && File.Exists(row.DrawingPath))
                .Select(row => row.Primary)
                .Distinct()
                .Where(row => hasCodes || row.HasModifiedProperties)
                .ToList();
        }

        /// <summary>
        /// Without any code definitions it returns a resources-missing result and does no work.
        /// </summary>
        internal async Task<DrawingsCommandResult> ApplyCodesAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            IReadOnlyList<DrawingCodeDefinition> codes,
            CommandOptions options)
        {
            if (codes == null || codes.Count == 0)
            {
                return CreateNotStartedResult(0, ResourcesMissingReason,
                    "[CODETABLE-001] Configure a QR/barcode in Settings first.");
            }
            return await SaveDrawingCodesAsync(GetRowsToSave(rows, true), codes, options);
        }

        /// <summary>
        /// Writes codes through a new apply service per run, then accepts the saved rows and raises
        /// a change notification.
        /// </summary>
        private async Task<DrawingsCommandResult> SaveDrawingCodesAsync(
            List<DrawingProcessingTableItem> rows,
            IReadOnlyList<DrawingCodeDefinition> codes,
            CommandOptions options)
        {
            List<DrawingPropertyWriteRequest> requests = CreateWriteRequests(rows);
            DrawingsCommandResult startFailure = GetStartFailure(requests.Count, "", options);
            if (startFailure != null) return startFailure;
            List<DrawingPropertyWriteResult> results =
                await RunBatchProcessingAsync(requests.Count, options.Title,
                    context => new DrawingCodeApplyService().Apply(context, requests, codes));
            AcceptSavedRows(rows, results);
            NotifyChanged();
            return CreatePropertyResult(results, requests.Count, new List<string>());
        }

        /// <summary>
        /// Only drawings whose deletion saved are re-inspected. Refresh errors are kept apart from
        /// write errors until the result is built.
        /// </summary>
        private async Task<DrawingsCommandResult> DeleteAllPropertiesAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            CommandOptions options)
        {
            List<string> paths = GetDrawingPaths(rows);
            DrawingsCommandResult startFailure = GetStartFailure(paths.Count, "", options);
            if (startFailure != null) return startFailure;
            List<DrawingPropertyWriteResult> results =
                await RunBatchProcessingAsync(
                    paths.Count,
                    options.Title,
                    context => _customPropertyService.DeleteAllProperties(context, paths));
            var refreshErrors = new List<string>();
            await RefreshDrawingDataAsync(results
                .Where(result => result.IsSaved)
                .Select(result => result.DrawingPath),
                GetErrorSink(options, refreshErrors));
            return CreatePropertyResult(results, paths.Count, refreshErrors);
        }

        /// <summary>
        /// Counts saved results as processed. Failed writes become "path: message", followed by
        /// refresh errors. Cancellation is read from the progress object.
        /// </summary>
        private DrawingsCommandResult CreatePropertyResult(
            List<DrawingPropertyWriteResult> results,
            int totalCount,
            List<string> refreshErrors)
        {
            IEnumerable<string> errors = results.Where(result => !result.IsSaved)
                .Select(result => result.DrawingPath + ": " + result.Message)
                .Concat(refreshErrors);
            return CreateResult(
                results.Count(result => result.IsSaved),
                totalCount,
                errors,
                _progress.WasCancelled);
        }

        /// <summary>
        /// Groups rows by drawing path, ignoring case, so several sheet rows of one drawing produce
        /// one request. The group key keeps the first row's spelling.
        /// </summary>
        private static List<DrawingPropertyWriteRequest> CreateWriteRequests(
            IEnumerable<DrawingProcessingTableItem> rows)
        {
            return rows.GroupBy(row => row.DrawingPath, StringComparer.OrdinalIgnoreCase)
                .Select(group =>
                    new DrawingPropertyWriteRequest(group.Key, GetMergedValues(group)))
                .ToList();
        }

        /// <summary>
        /// Later rows override earlier ones for the same case-insensitive key. If rows 1 and 2 both
        /// set "Rev", row 2's value is written.
        /// </summary>
        private static Dictionary<string, string> GetMergedValues(
            IEnumerable<DrawingProcessingTableItem> rows)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DrawingProcessingTableItem row in rows)
            {
                foreach (KeyValuePair<string, string> pair in row.GetModifiedValues())
                    values[pair.Key] = pair.Value;
            }
            return values;
        }

        /// <summary>
        /// Saved paths are matched case-insensitively against each row's drawing path, including
        /// rows that contributed no changes.
        /// </summary>
        private static void AcceptSavedRows(
            IEnumerable<DrawingProcessingTableItem> rows,
            IEnumerable<DrawingPropertyWriteResult> results)
        {
            var savedPaths = new HashSet<string>(results.Where(result => result.IsSaved)
                .Select(result => result.DrawingPath), StringComparer.OrdinalIgnoreCase);
            foreach (DrawingProcessingTableItem row in rows)
            {
                if (savedPaths.Contains(row.DrawingPath)) row.AcceptSavedProperties();
            }
        }

        /// <summary>
        /// Blank paths and rows without a drawing are skipped, and duplicates are removed ignoring
        /// case.
        /// </summary>
        internal static List<DrawingProcessingTarget> CreateStandardTargets(
            IEnumerable<DrawingProcessingTableItem> rows)
        {
            return rows.Where(row => row.DrawingExists)
                .Select(row => row.DrawingPath)
                .Where(path => !String.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(path => new DrawingProcessingTarget(path))
                .ToList();
        }

        /// <summary>
        /// Returns one target per row with an existing drawing, not deduplicated, so each sheet is
        /// handled separately.
        /// </summary>
        internal static List<DrawingSheetTarget> CreateSheetTargets(
            IEnumerable<DrawingProcessingTableItem> rows,
            DrawingSheetTemplateDefinition template = null)
        {
            return rows.Where(row => row.DrawingExists && !String.IsNullOrWhiteSpace(row.DrawingPath))
                .Select(row => new DrawingSheetTarget(row.DrawingPath, row.SheetName, template))
                .ToList();
        }

        /// <summary>
        /// Existing, distinct drawing files of the rows, in first-seen order.
        /// </summary>
        internal static List<string> GetDrawingPaths(IEnumerable<DrawingProcessingTableItem> rows)
        {
            return GetExistingFilePaths(rows.Select(row => row.DrawingPath));
        }

        internal static List<string> GetModelPaths(IEnumerable<DrawingProcessingTableItem> rows)
        {
            return GetExistingFilePaths(rows.Select(row => row.ModelPath));
        }

        /// <summary>
        /// Includes every row with pending property edits and an existing drawing file, without the
        /// readiness or visibility filters of GetRowsToSave.
        /// </summary>
        internal static List<DrawingProcessingTableItem> GetModifiedRows(
            IEnumerable<DrawingProcessingTableItem> rows)
        {
            return rows.Where(row => row.HasModifiedProperties &&
                File.Exists(row.DrawingPath))
                .ToList();
        }

        /// <summary>
        /// When the caller supplies ReportError, errors go there instead of into the local list.
        /// They then neither appear in the result nor block its success.
        /// </summary>
        private static Action<string> GetErrorSink(
            CommandOptions options,
            List<string> errors)
        {
            return options.ReportError ?? errors.Add;
        }

        /// <summary>
        /// Validates each non-null update against the displayed rows and records skipped ones with
        /// a reason. It adds any new column names, then writes the accepted values into cells,
        /// trimming the names.
        /// </summary>
        public DrawingsTableWriteResult SetProperties(
            IEnumerable<DrawingPropertyUpdate> updates)
        {
            var view = GetView();
            view.CommitEdit();
            var rows = view.GetDisplayedRows();
            var issues = new List<DrawingWriteIssue>();
            var acceptedUpdates = new List<DrawingPropertyUpdate>();
            foreach (var update in (updates ?? Enumerable.Empty<DrawingPropertyUpdate>())
                .Where(item => item != null))
            {
                string reason = GetSkipReason(rows, update);
                if (reason.Length > 0) issues.Add(new DrawingWriteIssue(update.Row, update.Name, reason));
                else acceptedUpdates.Add(update);
            }
            // Columns are added before the cells are written, so the view already knows the new
            // property names when the values arrive.
            AddPropertyColumns(acceptedUpdates.Select(update => update.Name.Trim()));
            foreach (DrawingPropertyUpdate update in acceptedUpdates)
            {
                rows[update.Row].GetPropertyCell(update.Name.Trim()).Value = update.Value;
            }
            NotifyChanged();
            return new DrawingsTableWriteResult(acceptedUpdates.Count, issues);
        }

        /// <summary>
        /// Checks in order: index range, empty name, readiness, missing drawing. A row index past
        /// the end reports row_out_of_range even when the name is also blank.
        /// </summary>
        private static string GetSkipReason(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            DrawingPropertyUpdate update)
        {
            if (update.Row < 0 || update.Row >= rows.Count) return RowOutOfRangeReason;
            if (String.IsNullOrWhiteSpace(update.Name)) return PropertyNameEmptyReason;
            DrawingProcessingTableItem row = rows[update.Row];
            if (!row.IsReady) return RowNotReadyReason;
            return row.DrawingExists ? "" : DrawingMissingReason;
        }

        /// <summary>
        /// Records the edit in the history and raises a change notification.
        /// </summary>
        internal void SetPropertyEdit(DrawingPropertyEdit edit)
        {
            EditHistory.SetEdit(edit);
            NotifyChanged();
        }

        /// <summary>
        /// Returns false when the history holds nothing. Otherwise it puts back the previous value
        /// of the latest edit.
        /// </summary>
        internal bool UndoPropertyEdit()
        {
            DrawingPropertyEdit edit;
            if (!EditHistory.TryGetLastEdit(out edit)) return false;
            edit.RestoreOldValue();
            NotifyChanged();
            return true;
        }

        /// <summary>
        /// Returns a copy, so callers cannot modify the internal list.
        /// </summary>
        public IReadOnlyList<string> GetPropertyColumns()
        {
            return _propertyColumns.ToList();
        }

        /// <summary>
        /// Normalizes the names, replaces the list, persists it through the columns service and
        /// asks a registered view to rebuild its columns.
        /// </summary>
        public void SetPropertyColumns(IEnumerable<string> names)
        {
            IReadOnlyList<string> normalized = DrawingTableColumnsService.NormalizeNames(names);
            _propertyColumns.Clear();
            _propertyColumns.AddRange(normalized);
            _columnsService.SavePropertyColumns(_propertyColumns);
            var view = _view;
            if (view != null) view.RefreshPropertyColumns();
            NotifyChanged();
        }

        /// <summary>
        /// Appends only names not already present, ignoring case, in first-seen order. When nothing
        /// is new, nothing is saved or refreshed.
        /// </summary>
        private void AddPropertyColumns(IEnumerable<string> names)
        {
            var known = new HashSet<string>(_propertyColumns, StringComparer.OrdinalIgnoreCase);
            var added = names.Where(name => !known.Contains(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (added.Count == 0) return;
            SetPropertyColumns(_propertyColumns.Concat(added).ToList());
        }

        /// <summary>
        /// Returns a not-open failure instead of throwing when no view is shown.
        /// </summary>
        public Task<ActionResult> LoadFromMainTableAsync()
        {
            var view = GetOpenView();
            if (view == null) return Task.FromResult(ActionResult.Failure(NotOpenReason, NotOpenMessage));
            return view.LoadFromMainTableAsync();
        }

        /// <summary>
        /// Blank entries are dropped before counting, paths are trimmed and deduplicated, then
        /// split into part or assembly files and drawing files that exist.
        /// </summary>
        public async Task<ActionResult> LoadFilesAsync(IEnumerable<string> paths)
        {
            var view = GetOpenView();
            if (view == null) return ActionResult.Failure(NotOpenReason, NotOpenMessage);

            var requestedPaths = (paths ?? Enumerable.Empty<string>())
                .Where(path => !String.IsNullOrWhiteSpace(path))
                .Select(path => path.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            var primaryPaths = requestedPaths
                .Where(path => IsExistingFile(path, ".SLDPRT", ".SLDASM"))
                .ToList();
            var drawingPaths = requestedPaths
                .Where(path => IsExistingFile(path, ".SLDDRW"))
                .ToList();
            // Counts the remaining paths as invalid. From "a.sldprt", "b.slddrw", "c.txt" and a
            // blank entry, invalidCount is 1, because the blank entry was already dropped.
            int invalidCount = requestedPaths.Count - primaryPaths.Count - drawingPaths.Count;

            if (primaryPaths.Count + drawingPaths.Count == 0)
            {
                return ActionResult.Failure(
                    NoFilesReason,
                    "[DRAWTABLE-002] No existing SolidWorks part, assembly or drawing files "
                    + "were given.");
            }

            ActionResult result = await view.LoadFilesAsync(primaryPaths, drawingPaths);
            // On success the invalid paths are added to the view's skipped count. A failed result
            // from the view is returned unchanged.
            return result.IsSuccessful
                ? new ActionResult(true, "", "", result.UpdatedCells,
                    result.SkippedRows + invalidCount)
                : result;
        }

        /// <summary>
        /// The extension check runs before the disk check. An ArgumentException from path parsing,
        /// as .NET Framework raises for invalid characters, is treated as not found.
        /// </summary>
        private static bool IsExistingFile(string path, params string[] extensions)
        {
            try
            {
                string extension = Path.GetExtension(path) ?? "";
                return extensions.Any(item => String.Equals(
                    item,
                    extension,
                    StringComparison.OrdinalIgnoreCase)) && File.Exists(path);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Settings for one command run. Title and DraftingStandardPath default to "" and are read
        /// through Length, so they must not be set to null. A null ConnectSolidWorks skips the
        /// connection probe.
        /// </summary>
        internal sealed class CommandOptions
        {
            public Func<bool> ConnectSolidWorks { get; set; }

            public IProgress<string> Progress { get; set; }

            public CancellationToken CancellationToken { get; set; }

            public ExportOptions PdfOptions { get; set; }

            /// <summary>
            /// When set, refresh and creation errors are sent here instead of the result's error
            /// list.
            /// </summary>
            public Action<string> ReportError { get; set; }

            public DrawingSheetTemplateDefinition SheetTemplate { get; set; }

            public string Title { get; set; } = "";

            public string DraftingStandardPath { get; set; } = "";
        }
    }
}
