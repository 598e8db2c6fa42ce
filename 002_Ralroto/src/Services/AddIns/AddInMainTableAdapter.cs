/*
 * Exposes the main table to add-ins. Each public query or command first checks that it runs on the
 * UI thread. It then reads snapshots or selection, writes cells and columns, or runs SolidWorks
 * actions under the shared chat execution gate, and it relays table and selection events.
 * AddInMainTableEvents is a lazily created singleton that subscribes to the current grid and the
 * layout service. It merges bursts of notifications through a scheduler and compares a table
 * signature, so TableChanged fires only when something differs or a change was forced. The adapter
 * subscribes to that singleton once, the first time any add-in handler is added, and forwards its
 * events through the runtime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using ralroto.Forms.Main;
using Ralroto.AddIn;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Resources;
using ralroto.Services.AddIns;
using ralroto.Services.Chat;
using SW = SolidWorks.Interop.sldworks;
using TableSnapshot = Ralroto.AddIn.TableSnapshot;
using TableColumnInfo = Ralroto.AddIn.TableColumnInfo;
using TableWriteResult = Ralroto.AddIn.TableWriteResult;
using CellWriteIssue = Ralroto.AddIn.CellWriteIssue;
using CellUpdate = Ralroto.AddIn.CellUpdate;
using ColumnVisibilityUpdate = Ralroto.AddIn.ColumnVisibilityUpdate;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// WPF-thread adapter exposing main-table state and commands to add-ins.
    /// </summary>
    internal sealed class AddInMainTableAdapter : IMainTable
    {
        /// <summary>
        /// Passed as the error code to the UI-thread check, so a call from another thread fails
        /// with this code.
        /// </summary>
        private const string WrongThreadCode = "ADDINTABLE-001";
        private readonly AddInRuntime runtime;
        /// <summary>
        /// Guards the two handler fields and isAttachedToSource; the singleton event source is not
        /// protected by this lock.
        /// </summary>
        private readonly object eventLock = new object();
        private EventHandler changed;
        private EventHandler selectionChanged;
        private bool isAttachedToSource;
        /// <summary>
        /// Reason returned by RunSolidWorksAction when the execution gate is already held.
        /// </summary>
        internal const string BusyReason = "busy";
        /// <summary>
        /// Used by CreateSaveResult whenever the save result carries an error message, whatever its
        /// reason field says.
        /// </summary>
        internal const string SolidWorksUnavailableReason = "solidworks_unavailable";
        private const string BusyMessage = "Another RALROTO operation is using SolidWorks. Try again when it finishes.";

        public AddInMainTableAdapter(AddInRuntime runtime)
        {
            this.runtime = runtime ?? throw new ArgumentNullException("runtime");
        }

        /// <inheritdoc />
        public TableSnapshot GetSnapshot(bool includeHiddenColumns)
        {
            // With includeHiddenColumns false, the snapshot comes from
            // AppServices.GetTableSnapshot and every column is reported visible. With true, the
            // grid is read directly, internal columns are dropped and value types are inferred
            // from cell text. A missing grid gives a snapshot with null columns and rows.
            EnsureUiThread();
            TableState grid = AppServices.my_dataGridView_main;
            if (grid == null) return new TableSnapshot(null, null);
            if (!includeHiddenColumns) return CreateVisibleSnapshot();
            return CreateFullSnapshot(grid);
        }

        /// <inheritdoc />
        public IReadOnlyList<TableColumnInfo> GetColumns()
        {
            // Builds a full snapshot, rows included, just to return its columns, so the cost grows
            // with the row count.
            return GetSnapshot(true).Columns;
        }

        /// <inheritdoc />
        public IReadOnlyList<int> GetSelectedRows()
        {
            EnsureUiThread();
            return AppServices.GetSelectedRowIndexes();
        }

        /// <inheritdoc />
        public IReadOnlyList<int> SelectRows(RowSelectionMode mode)
        {
            EnsureUiThread();
            // Passes no explicit row list and returns the rows the selection service reports as
            // selected afterwards.
            return AppServices.SelectMainTableRows(GetSelectionMode(mode), null, false).SelectedRows;
        }

        /// <inheritdoc />
        public IReadOnlyList<int> SelectRows(IEnumerable<int> rows)
        {
            EnsureUiThread();
            // A null sequence is treated as an empty request, and the sequence is enumerated only
            // once.
            List<int> requestedRows = rows == null ? new List<int>() : rows.ToList();
            return AppServices.SelectMainTableRows(MainTableSelectionMode.Rows, requestedRows, false).SelectedRows;
        }

        /// <inheritdoc />
        public TableWriteResult SetValues(IEnumerable<CellUpdate> updates)
        {
            EnsureUiThread();
            // Same code as a null item inside the list, which GetAcceptedUpdates reports.
            if (updates == null) throw new AddInException("ADDINTABLE-003", "The list of cell updates is required.");
            List<CellWriteIssue> skipped = new List<CellWriteIssue>();
            // Rows the adapter rejects before writing are collected in skipped. CreateWriteResult
            // later lists them ahead of the ones the service itself skipped.
            ralroto.Models.TableWriteResult result = AppServices.SetTableValues(GetAcceptedUpdates(updates, skipped));
            // The forced change notification is raised only when at least one cell was actually
            // written.
            if (result.UpdatedCells > 0) NotifyTableChanged();
            return CreateWriteResult(result, skipped);
        }

        /// <inheritdoc />
        public TableColumnInfo AddPropertyColumn(string name, bool isVisible)
        {
            EnsureUiThread();
            string err;
            bool writableChanged;
            MainTableColumnState state = MainTableColumnsService.CreateAdditionalPropertyColumn(name, isVisible, out writableChanged, out err);
            if (state == null)
                throw new AddInException("ADDINTABLE-004", string.IsNullOrEmpty(err) ? "The additional property column was not created." : err);
            // A forced TableChanged is raised here only when the service reports that writable
            // state changed.
            if (writableChanged) NotifyTableChanged();
            // Looks the new column up in a fresh full snapshot by grid index. If it is absent, the
            // fallback describes it as an editable, additional-property column of type "string".
            return GetSnapshot(true).Columns.FirstOrDefault(column => column.Index == state.Index)
                ?? new TableColumnInfo(state.Index, state.Name, state.Title, "string", true, true, state.IsVisible);
        }

        /// <inheritdoc />
        public bool DeletePropertyColumn(string name)
        {
            EnsureUiThread();
            // Null, empty or whitespace names are rejected before the service is called.
            if (string.IsNullOrWhiteSpace(name)) throw new AddInException("ADDINTABLE-005", "The column name is required.");
            string err;
            bool deleted = MainTableColumnsService.DeleteAdditionalPropertyColumn(name, out err);
            // The service error text is discarded; the caller only learns false, and no
            // notification is raised.
            if (!deleted) return false;
            NotifyTableChanged();
            return true;
        }

        /// <inheritdoc />
        public void SetColumnsVisibility(IEnumerable<ColumnVisibilityUpdate> updates)
        {
            EnsureUiThread();
            if (updates == null) throw new AddInException("ADDINTABLE-006", "The list of visibility updates is required.");
            // Null entries are dropped silently, unlike SetValues, which throws on null items.
            List<ralroto.Models.ColumnVisibilityUpdate> serviceUpdates = updates.Where(update => update != null)
                .Select(update => new ralroto.Models.ColumnVisibilityUpdate(update.Name, update.IsVisible)).ToList();
            // An update list that is empty after filtering returns without calling the service and
            // without notifying.
            if (serviceUpdates.Count == 0) return;
            ralroto.Models.ColumnsVisibilityResult result = MainTableColumnsService.SetVisibility(serviceUpdates);
            if (!result.IsSuccessful)
                throw new AddInException("ADDINTABLE-007", result.ErrorMessage);
            // Unknown column names do not fail the call; they are logged as a warning and a change
            // is still notified.
            if (result.UnknownColumns.Count > 0)
                runtime.Log.Warning("ADDINTABLE-008", "Unknown columns were ignored: " + string.Join(", ", result.UnknownColumns));
            NotifyTableChanged();
        }

        /// <inheritdoc />
        public ActionResult LoadActiveModel()
        {
            EnsureUiThread();
            // The load runs only if the gate is free. RunSolidWorksAction notifies a change when
            // the result is successful.
            return RunSolidWorksAction(() => CreateLoadResult(AppServices.load.LoadActiveModel()));
        }

        /// <inheritdoc />
        public ActionResult LoadActiveAssembly()
        {
            EnsureUiThread();
            return RunSolidWorksAction(() => CreateLoadResult(AppServices.load.LoadActiveAssembly(AssemblyLoadOptions.Default())));
        }

        /// <inheritdoc />
        public ActionResult Fill(MainTableFillKind kind)
        {
            EnsureUiThread();
            // Fill does not take the execution gate. An unsupported kind throws from RunFill
            // before any notification.
            ActionResult result = CreateFillResult(RunFill(kind));
            if (result.UpdatedCells > 0) NotifyTableChanged();
            return result;
        }

        /// <inheritdoc />
        public ActionResult SaveToFiles()
        {
            EnsureUiThread();
            // A successful save reports zero updated cells and zero skipped rows, and it triggers
            // a change notification through RunSolidWorksAction.
            return RunSolidWorksAction(() => CreateSaveResult(AppServices.SaveMainTableToFiles()));
        }

        /// <inheritdoc />
        public object OpenModelDocument(int row)
        {
            EnsureUiThread();
            // GetModel throws for an invalid row. A row without a usable file path returns null
            // before the gate is touched.
            string filePath = GetFilePath(GetModel(row));
            if (filePath.Length == 0) return null;
            // Unlike the ActionResult commands, a busy gate here is reported only as a logged
            // warning and a null return.
            if (!ChatDesktopToolService.ExecutionGate.Wait(0))
            {
                runtime.Log.Warning("ADDINTABLE-011", BusyMessage);
                return null;
            }

            try
            {
                SW.SldWorks swApp = AppServices.solid_connect();
                // A failed connection returns null; the document lookup runs only with a live
                // application object.
                return swApp == null ? null : AppServices.solid_get_model_doc_2(swApp, filePath);
            }
            finally
            {
                // Released in finally so an exception from the SolidWorks calls cannot leave the
                // gate held for other operations.
                ChatDesktopToolService.ExecutionGate.Release();
            }
        }

        /// <summary>
        /// Maps each fill kind to its service call. The four link kinds share
        /// FillMainTablePropertyLink and differ only in the link type passed.
        /// </summary>
        private static MainTableFillResult RunFill(MainTableFillKind kind)
        {
            switch (kind)
            {
                case MainTableFillKind.Positions: return AppServices.FillMainTablePositions();
                case MainTableFillKind.ResponsiblePersons: return AppServices.FillMainTableResponsiblePersons();
                case MainTableFillKind.Date: return AppServices.FillMainTableDate();
                case MainTableFillKind.MaterialLink:
                    return AppServices.FillMainTablePropertyLink(AppServices.link_type_e.material);
                case MainTableFillKind.MassLink:
                    return AppServices.FillMainTablePropertyLink(AppServices.link_type_e.mass);
                case MainTableFillKind.VolumeLink:
                    return AppServices.FillMainTablePropertyLink(AppServices.link_type_e.volume);
                case MainTableFillKind.SurfaceAreaLink:
                    return AppServices.FillMainTablePropertyLink(AppServices.link_type_e.surface);
                default:
                    throw new AddInException("ADDINTABLE-009", "Fill kind " + kind.ToString() + " is not supported.");
            }
        }

        private ActionResult RunSolidWorksAction(Func<ActionResult> action)
        {
            // Tries the gate without waiting. When it is busy, the action is not run and no change
            // is notified.
            if (!ChatDesktopToolService.ExecutionGate.Wait(0))
                return ActionResult.Failure(BusyReason, BusyMessage);
            ActionResult result;
            // The gate is released even if the action throws. The exception then propagates and
            // the notification below is skipped.
            try { result = action(); }
            finally { ChatDesktopToolService.ExecutionGate.Release(); }
            // Notification happens after the gate is released, so handlers reacting to it can
            // start their own gated actions.
            if (result.IsSuccessful) NotifyTableChanged();
            return result;
        }

        private static void EnsureUiThread()
        {
            AddInUiServices.EnsureUiThread(WrongThreadCode);
        }

        private static SWModelsData GetModel(int row)
        {
            // The bounds come from the main table row count, not from the store count. Row 5 with
            // 3 rows throws "…the main table has 3 row(s).", and a null store or a null model at a
            // valid index throws the same message.
            int rowCount = AppServices.GetMainTableRowCount();
            SWModelsData model = row >= 0 && row < rowCount && AppServices.models_store != null
                ? AppServices.models_store.GetByIndex(row) : null;
            if (model != null) return model;
            throw new AddInException("ADDINTABLE-010", "Row " + row.ToString() + " is out of range: the main table has " + rowCount.ToString() + " row(s).");
        }

        /// <inheritdoc />
        public event EventHandler Changed
        {
            add
            {
                // The handler is added under the lock; attaching to the shared source happens
                // afterwards, outside it.
                lock (eventLock) { changed += value; }
                AttachToSource();
            }
            remove
            {
                // Removing the last handler does not unsubscribe from AddInMainTableEvents; the
                // adapter stays attached.
                lock (eventLock) { changed -= value; }
            }
        }

        /// <inheritdoc />
        public event EventHandler SelectionChanged
        {
            add
            {
                lock (eventLock) { selectionChanged += value; }
                AttachToSource();
            }
            remove
            {
                lock (eventLock) { selectionChanged -= value; }
            }
        }

        private static void NotifyTableChanged()
        {
            // Goes through the singleton as a forced change, so TableChanged fires even when the
            // table signature is unchanged.
            AddInMainTableEvents.Current.NotifyChanged();
        }

        private void AttachToSource()
        {
            lock (eventLock)
            {
                // The flag is set under the lock so only the first subscriber wires up the source,
                // even when both events are subscribed concurrently.
                if (isAttachedToSource) return;
                isAttachedToSource = true;
            }
            AddInMainTableEvents.Current.TableChanged += OnTableChanged;
            AddInMainTableEvents.Current.TableSelectionChanged += OnTableSelectionChanged;
            // Makes sure the singleton is hooked to the current grid; it marshals itself to the UI
            // thread when needed.
            AddInMainTableEvents.Current.EnsureAttached();
        }

        private void OnTableChanged(object sender, EventArgs e)
        {
            EventHandler handler;
            // The delegate is copied under the lock so concurrent add or remove cannot change the
            // list being raised.
            lock (eventLock) { handler = changed; }
            runtime.RaiseEvent("MainTable.Changed", handler, this);
        }

        private void OnTableSelectionChanged(object sender, EventArgs e)
        {
            EventHandler handler;
            lock (eventLock) { handler = selectionChanged; }
            runtime.RaiseEvent("MainTable.SelectionChanged", handler, this);
        }

        private static TableSnapshot CreateVisibleSnapshot()
        {
            // Columns come from the service's visible-only model and are all marked visible by the
            // CreateColumn overload used.
            ralroto.Models.TableSnapshot snapshot = AppServices.GetTableSnapshot();
            return new TableSnapshot(
                snapshot.Columns.Select(column => CreateColumn(column)).ToList(),
                CreateRows(snapshot.Rows));
        }

        private static TableSnapshot CreateFullSnapshot(TableState grid)
        {
            // Internal columns are excluded and the rest are sorted by DisplayIndex, so value
            // positions follow on-screen order while each info keeps its grid Index.
            List<TableColumn> columns = grid.Columns.Cast<TableColumn>()
                .Where(column => !MainTableColumnsService.IsInternalColumn(column))
                .OrderBy(column => column.DisplayIndex).ToList();
            List<List<string>> values = ReadValues(grid, columns);
            List<TableColumnInfo> infos = new List<TableColumnInfo>();
            for (int position = 0; position < columns.Count; position++)
            {
                // The value type of a column is inferred from that column's text in every row.
                string valueType = GetValueType(values.Select(row => row[position]));
                infos.Add(CreateColumn(columns[position], valueType));
            }
            return new TableSnapshot(infos, CreateRows(values));
        }

        private static List<List<string>> ReadValues(TableState grid, List<TableColumn> columns)
        {
            List<List<string>> values = new List<List<string>>();
            // The row count comes from the main-table service, not from the grid itself.
            int rowCount = AppServices.GetMainTableRowCount();
            for (int row = 0; row < rowCount; row++)
            {
                List<string> rowValues = new List<string>();
                foreach (TableColumn column in columns)
                {
                    // Null cell text becomes "", so each row holds exactly one string per column.
                    rowValues.Add(GridRenderer.GetCellValue(grid, AppServices.models_store, row, column.Index) ?? "");
                }
                values.Add(rowValues);
            }
            return values;
        }

        private static IReadOnlyList<TableRowInfo> CreateRows(List<List<string>> values)
        {
            // Selected indexes are collected once into a set so each row's check is a lookup.
            HashSet<int> selected = new HashSet<int>(AppServices.GetSelectedRowIndexes());
            ModelsStore store = AppServices.models_store;
            List<TableRowInfo> rows = new List<TableRowInfo>();
            for (int row = 0; row < values.Count; row++)
            {
                // Without a store, rows get an empty key, path and configuration and are never
                // marked repeated.
                SWModelsData model = store == null ? null : store.GetByIndex(row);
                bool isRepeated = store != null && store.IsRepeatedRow(row);
                rows.Add(CreateRow(row, model, isRepeated, selected.Contains(row), values[row]));
            }
            return rows;
        }

        internal static TableRowInfo CreateRow(int index, SWModelsData model, bool isRepeated, bool isSelected, IList<string> values)
        {
            // A null model gives empty key, path and configuration. Null values give an empty
            // array.
            return new TableRowInfo(index,
                model == null ? "" : model.GetKey(),
                GetFilePath(model),
                GetConfiguration(model == null ? "" : model.name_config),
                isRepeated, isSelected, (values ?? new string[0]).ToArray());
        }

        internal static TableColumnInfo CreateColumn(ralroto.Models.TableColumnInfo column)
        {
            return new TableColumnInfo(
                column.Index, column.Name, column.Title, column.ValueType,
                column.Editable, column.IsAdditionalProperty, true);
        }

        private static TableColumnInfo CreateColumn(TableColumn column, string valueType)
        {
            return new TableColumnInfo(
                column.Index, column.Name, column.HeaderText, valueType,
                !column.ReadOnly, AdditionalPropertiesService.IsAdditionalPropertyColumn(column),
                column.Visible);
        }

        internal static string GetFilePath(SWModelsData model)
        {
            if (model == null) return "";
            // Path.Combine throws ArgumentException on invalid path characters; that case yields
            // "". For example, path "C:\parts" and file "a.sldprt" give "C:\parts\a.sldprt".
            try { return Path.Combine(model.path ?? "", model.file_name_first_load ?? ""); }
            catch (ArgumentException) { return ""; }
        }

        internal static string GetConfiguration(string configurationName)
        {
            string value = (configurationName ?? "").Trim();
            // The check uses the trimmed text. Empty text or the outside-configuration marker both
            // report no configuration.
            if (value.Length == 0 || value == Globalization.OutsideConfiguration) return "";
            // A name wrapped in the two markers, such as "-=x=-", is treated as no configuration.
            if (value.StartsWith("-=", StringComparison.Ordinal) && value.EndsWith("=-", StringComparison.Ordinal))
                return "";
            // The original untrimmed string is returned, so " Cfg " comes back with its spaces.
            return configurationName;
        }

        internal static string GetValueType(IEnumerable<string> values)
        {
            return AppServices.GetColumnValueType(values);
        }

        internal static MainTableSelectionMode GetSelectionMode(RowSelectionMode mode)
        {
            switch (mode)
            {
                case RowSelectionMode.All: return MainTableSelectionMode.All;
                case RowSelectionMode.None: return MainTableSelectionMode.None;
                case RowSelectionMode.Parts: return MainTableSelectionMode.Parts;
                case RowSelectionMode.Assemblies: return MainTableSelectionMode.Assemblies;
                default: throw new AddInException("ADDINTABLE-012", "Row selection mode " + mode.ToString() + " is not supported.");
            }
        }

        /// <summary>
        /// The loop checks every update before any write. A single null item therefore throws and
        /// nothing is written. With no grid, every update is skipped as row_out_of_range. Internal
        /// columns are skipped as column_out_of_range, and all other indexes, including
        /// out-of-range ones, are left to the service.
        /// </summary>
        internal static List<ralroto.Models.CellUpdate> GetAcceptedUpdates(IEnumerable<Ralroto.AddIn.CellUpdate> updates, List<CellWriteIssue> skipped)
        {
            TableState grid = AppServices.my_dataGridView_main;
            List<ralroto.Models.CellUpdate> accepted = new List<ralroto.Models.CellUpdate>();
            foreach (Ralroto.AddIn.CellUpdate update in updates)
            {
                if (update == null) throw new AddInException("ADDINTABLE-003", "Cell updates must not contain null items.");
                if (grid == null)
                {
                    skipped.Add(new CellWriteIssue(update.Row, update.Column, "row_out_of_range"));
                }
                else if (IsInternalColumn(grid, update.Column))
                {
                    skipped.Add(new CellWriteIssue(update.Row, update.Column, "column_out_of_range"));
                }
                else accepted.Add(new ralroto.Models.CellUpdate(update.Row, update.Column, update.Value));
            }
            return accepted;
        }

        private static bool IsInternalColumn(TableState grid, int column)
        {
            // Negative or too-large indexes return false here and so pass through as accepted.
            return column >= 0 && column < grid.Columns.Count
                && MainTableColumnsService.IsInternalColumn(grid.Columns[column]);
        }

        internal static TableWriteResult CreateWriteResult(ralroto.Models.TableWriteResult result, IEnumerable<CellWriteIssue> earlierSkipped)
        {
            // Skips found by the adapter come first, followed by those reported by the service.
            List<CellWriteIssue> skipped = new List<CellWriteIssue>(earlierSkipped ?? new CellWriteIssue[0]);
            skipped.AddRange(result.Skipped.Select(issue => new CellWriteIssue(issue.Row, issue.Column, issue.Reason)));
            return new TableWriteResult(result.UpdatedCells, skipped);
        }

        internal static ActionResult CreateFillResult(MainTableFillResult result)
        {
            // A fill that was not applied turns its reason code into a fixed message while keeping
            // the code.
            return result.IsApplied
                ? ActionResult.Success(result.UpdatedCells, result.SkippedRows)
                : ActionResult.Failure(result.Reason, GetReasonMessage(result.Reason));
        }

        internal static ActionResult CreateSaveResult(MainTableSaveResult result)
        {
            // A successful save reports no counts.
            if (result.IsApplied) return ActionResult.Success(0, 0);
            // A non-empty error message takes precedence over the reason and is reported as
            // SolidWorks being unavailable.
            if (!string.IsNullOrEmpty(result.ErrorMessage))
                return ActionResult.Failure(SolidWorksUnavailableReason, result.ErrorMessage);
            return ActionResult.Failure(result.Reason, GetReasonMessage(result.Reason));
        }

        internal static ActionResult CreateLoadResult(ActiveModelLoadResult result)
        {
            return result.IsSuccessful
                ? ActionResult.Success(0, 0)
                : ActionResult.Failure(GetLoadFailureReason(result.ErrorMessage), result.ErrorMessage);
        }

        /// <summary>
        /// Unknown reason codes get a generic message; the code itself is still returned to the
        /// caller.
        /// </summary>
        private static string GetReasonMessage(string reason)
        {
            switch (reason)
            {
                case "empty_table": return "The main table is empty.";
                case "no_rows_selected": return "No rows are selected in the main table.";
                case "responsible_persons_not_configured": return "Responsible persons are not configured in RALROTO settings.";
                case "date_template_not_configured": return "The date template is not configured in RALROTO settings.";
                case "property_not_configured": return "The target column is not configured in RALROTO settings.";
                default: return "The command was not applied.";
            }
        }

        internal static string GetLoadFailureReason(string message)
        {
            // Uses case-sensitive substring checks in order, and the first match wins. For
            // example, "SolidWorks is not running" gives solidworks_not_running, and any unmatched
            // text gives load_failed.
            string text = message ?? "";
            if (text.Contains("is not running")) return "solidworks_not_running";
            if (text.Contains("No open SolidWorks document") || text.Contains("No active SolidWorks document"))
                return "no_active_document";
            if (text.Contains("is not a 3D")) return "unsupported_document";
            if (text.Contains("not saved to a file")) return "document_not_saved";
            return "load_failed";
        }
    }

    /// <summary>
    /// WPF-thread event source for main-table content and selection changes.
    /// </summary>
    internal sealed class AddInMainTableEvents
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode creates exactly one instance even under concurrent
        /// first access.
        /// </summary>
        private static readonly Lazy<AddInMainTableEvents> instance =
            new Lazy<AddInMainTableEvents>(() => new AddInMainTableEvents());
        /// <summary>
        /// Runs flushes on the UI dispatcher by default. The internal Schedule setter can replace
        /// it.
        /// </summary>
        private Action<Action> schedule = ScheduleOnDispatcher;
        private TableState attachedGrid;
        private bool isLayoutAttached;
        /// <summary>
        /// Signature of the last raised change, or the baseline taken when a grid was attached.
        /// </summary>
        private long lastSignature;
        /// <summary>
        /// The pending flags merge repeated events into one scheduled flush each. The forced flag
        /// makes the next flush bypass the signature comparison.
        /// </summary>
        private bool isChangePending;
        private bool isChangeForced;
        private bool isSelectionPending;

        public static AddInMainTableEvents Current { get { return instance.Value; } }
        internal Action<Action> Schedule
        {
            get { return schedule; }
            // Null restores the dispatcher default. Clearing the pending flags lets the next event
            // schedule through the new delegate; the forced flag is kept.
            set { schedule = value ?? new Action<Action>(ScheduleOnDispatcher); isChangePending = false; isSelectionPending = false; }
        }

        public event EventHandler TableChanged;
        public event EventHandler TableSelectionChanged;

        public void EnsureAttached()
        {
            Dispatcher dispatcher = AddInUiServices.GetUiDispatcher();
            // A call from another thread is re-posted to the UI thread and returns at once. With
            // no dispatcher, the method runs inline.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke((Action)EnsureAttached);
                return;
            }
            AttachLayout();
            TableState grid = AppServices.my_dataGridView_main;
            // The same grid is left as it is. A replaced grid has its old subscriptions removed
            // before the new one is wired.
            if (ReferenceEquals(grid, attachedGrid)) return;
            DetachGrid();
            attachedGrid = grid;
            if (grid == null) return;
            grid.Changed += OnGridChanged;
            grid.ColumnsChanged += OnGridColumnsChanged;
            grid.SelectionChanged += OnGridSelectionChanged;
            // Baseline for later comparisons, so the first unforced flush fires only if the table
            // differs from the attach time.
            lastSignature = GetTableSignature(grid, AppServices.models_store, AppServices.history.text_thread);
        }

        public void NotifyChanged()
        {
            // The flag is set before scheduling. If a flush is already pending, that flush sees it
            // and fires regardless of the signature.
            isChangeForced = true;
            ScheduleChange();
        }

        private void AttachLayout()
        {
            // The layout service subscription is made once and never removed.
            if (isLayoutAttached) return;
            isLayoutAttached = true;
            ralroto.Services.Tables.MainTableLayoutService.LayoutChanged += OnGridChanged;
        }

        private void DetachGrid()
        {
            if (attachedGrid == null) return;
            attachedGrid.Changed -= OnGridChanged;
            attachedGrid.ColumnsChanged -= OnGridColumnsChanged;
            attachedGrid.SelectionChanged -= OnGridSelectionChanged;
            attachedGrid = null;
        }

        private void OnGridChanged(object sender, EventArgs e) { ScheduleChange(); }
        /// <summary>
        /// Column structure changes are forced, so they always raise TableChanged.
        /// </summary>
        private void OnGridColumnsChanged(object sender, EventArgs e) { NotifyChanged(); }

        private void OnGridSelectionChanged(object sender, EventArgs e)
        {
            // Selection events in a burst collapse into one flush. There is no signature check, so
            // every flush raises TableSelectionChanged.
            if (isSelectionPending) return;
            isSelectionPending = true;
            Schedule(FlushSelectionChanged);
        }

        private void ScheduleChange()
        {
            if (isChangePending) return;
            isChangePending = true;
            Schedule(FlushTableChanged);
        }

        private void FlushTableChanged()
        {
            // The flags are cleared before the handlers run, so events raised during handling
            // schedule a new flush.
            isChangePending = false;
            bool forced = isChangeForced;
            isChangeForced = false;
            // Uses the attached grid. If none is attached, the signature is 0.
            long signature = GetTableSignature(attachedGrid, AppServices.models_store, AppServices.history.text_thread);
            // An unforced flush with the same signature, for example after a grid event that
            // altered nothing tracked, raises nothing.
            if (!forced && signature == lastSignature) return;
            lastSignature = signature;
            EventHandler handler = TableChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void FlushSelectionChanged()
        {
            isSelectionPending = false;
            EventHandler handler = TableSelectionChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private static void ScheduleOnDispatcher(Action action)
        {
            Dispatcher dispatcher = AddInUiServices.GetUiDispatcher();
            // Without a dispatcher, the flush runs synchronously, so the pending flag is cleared
            // before the scheduling call returns.
            if (dispatcher == null) { action(); return; }
            // Background priority defers the flush behind higher-priority dispatcher work, letting
            // further events in the meantime join it.
            dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Seeds 17 and folds in the column layout, the row count, and per row the reference
        /// identities of the model and its OriginalSnapshot, then the history list. Identity hashes
        /// ignore content, so an in-place edit to the same model object leaves the signature
        /// unchanged and only a forced notification reports it. The row count comes from the store
        /// when there is one, else from grid.RowCount.
        /// </summary>
        internal static long GetTableSignature(TableState grid, ModelsStore store, System.Collections.ArrayList history)
        {
            if (grid == null) return 0L;
            long signature = AddColumnsSignature(17L, grid);
            int rowCount = store != null ? store.Count : grid.RowCount;
            signature = Combine(signature, rowCount);
            for (int row = 0; row < rowCount; row++)
            {
                SWModelsData model = store == null ? null : store.GetByIndex(row);
                signature = Combine(signature, GetIdentity(model));
                signature = Combine(signature, model == null ? 0 : GetIdentity(model.OriginalSnapshot));
            }
            return AddHistorySignature(signature, history);
        }

        private static long AddColumnsSignature(long signature, TableState grid)
        {
            // Visibility, display order and header text of every column are folded in, so
            // reordering, hiding or renaming changes the signature.
            signature = Combine(signature, grid.Columns.Count);
            foreach (TableColumn column in grid.Columns)
            {
                signature = Combine(signature, column.Visible != false ? 1 : 0);
                signature = Combine(signature, column.DisplayIndex);
                // Ordinal hashing of the header, with null treated as "".
                signature = Combine(signature, StringComparer.Ordinal.GetHashCode(column.HeaderText ?? ""));
            }
            return signature;
        }

        private static long AddHistorySignature(long signature, System.Collections.ArrayList history)
        {
            // A null history contributes a single 0.
            if (history == null) return Combine(signature, 0);
            signature = Combine(signature, GetIdentity(history));
            signature = Combine(signature, history.Count);
            // Identity of the list, its count and its last entry detect a replaced list or an
            // appended or removed entry, but not an in-place change to earlier entries.
            return Combine(signature, history.Count == 0 ? 0 : GetIdentity(history[history.Count - 1]));
        }

        private static int GetIdentity(object value)
        {
            // RuntimeHelpers.GetHashCode ignores Equals and GetHashCode overrides, so equal but
            // distinct objects usually hash differently.
            return value == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value);
        }

        private static long Combine(long signature, int value)
        {
            // Polynomial hash step that wraps on overflow in C#'s default unchecked context. For
            // example, Combine(17, 2) gives 17 * 31 + 2 = 529.
            return signature * 31 + value;
        }
    }
}
