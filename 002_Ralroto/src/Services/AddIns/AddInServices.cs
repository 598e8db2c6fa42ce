/*
 * Lets add-ins reach host services through the Ralroto.AddIn interfaces: per-add-in allowed values
 * for the main table, drawing template resources, SolidWorks access, UI helpers, language-change
 * notification, key/value storage and a log file. Most UI-facing members first call
 * AddInUiServices.EnsureUiThread. That resolves the UI dispatcher from the main form, or else from
 * the application, and throws an AddInException carrying the calling service's own error code.
 * Background work from add-ins is queued on ChatDesktopToolService.ExecutionGate and shown in a
 * wait dialog. Storage and log keep files under a data folder that the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Main;
using ralroto.Models.Drawings;
using ralroto.Services.Automation;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Templates;
using ralroto.Services.Tables;
using Ralroto.AddIn;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Forwards to MainTableValueLists using runtime.Id as the owner, so every restriction an
    /// add-in sets can later be removed together through ClearAll.
    /// </summary>
    internal sealed class AddInMainTableValueListsAdapter : IMainTableValueLists
    {
        /// <summary>
        /// Passed to EnsureUiThread so a wrong-thread exception names this service.
        /// </summary>
        private const string WrongThreadCode = "ADDINTABLE-001";

        private readonly AddInRuntime runtime;
        private readonly MainTableValueLists valueLists;

        /// <summary>
        /// Binds to the shared MainTableValueLists.Current; the internal constructor accepts
        /// another instance.
        /// </summary>
        public AddInMainTableValueListsAdapter(AddInRuntime runtime)
            : this(runtime, MainTableValueLists.Current)
        {
        }

        internal AddInMainTableValueListsAdapter(
            AddInRuntime runtime,
            MainTableValueLists valueLists)
        {
            this.runtime = runtime
                ?? throw new System.ArgumentNullException(nameof(runtime));
            this.valueLists = valueLists
                ?? throw new System.ArgumentNullException(nameof(valueLists));
        }

        public bool SetAllowedValues(
            string columnName,
            System.Collections.Generic.IEnumerable<string> values)
        {
            // The thread check runs before argument validation, so a null list passed from a
            // worker thread reports ADDINTABLE-001, not ADDINTABLE-013.
            AddInUiServices.EnsureUiThread(WrongThreadCode);

            if (values == null)
                throw new AddInException(
                    "ADDINTABLE-013",
                    "The list of allowed values is required.");

            // A failed add-in gets false and the grid is left untouched; ClearAllowedValues has no
            // such check, so a failed add-in can still remove its own lists.
            if (runtime.State == AddInRuntimeState.Failed)
                return false;

            // The owner key is the runtime id and the target is the main grid; the return value
            // comes straight from the value list service.
            return valueLists.SetAllowedValues(
                runtime.Id,
                AppServices.my_dataGridView_main,
                columnName,
                values);
        }

        public bool ClearAllowedValues(string columnName)
        {
            AddInUiServices.EnsureUiThread(WrongThreadCode);

            return valueLists.ClearAllowedValues(
                runtime.Id,
                AppServices.my_dataGridView_main,
                columnName);
        }

        /// <summary>
        /// Drops every restriction owned by this runtime's id; unlike the two public methods it
        /// makes no UI-thread check.
        /// </summary>
        internal void ClearAll()
        {
            valueLists.ClearOwnerRestrictions(
                runtime.Id,
                AppServices.my_dataGridView_main);
        }
    }

    /// <summary>
    /// Each request runs the catalog delegate again, so nothing is cached between calls; by default
    /// the delegate loads DrawingTemplateCatalogService with the argument true.
    /// </summary>
    internal sealed class AddInDrawingResourcesAdapter : IDrawingResources
    {
        private const string WrongThreadCode = "ADDINDRAW-005";

        private readonly Func<DrawingTemplateCatalog> loadCatalog;

        public AddInDrawingResourcesAdapter()
            : this(() => new DrawingTemplateCatalogService().Load(true))
        {
        }

        internal AddInDrawingResourcesAdapter(
            Func<DrawingTemplateCatalog> loadCatalog)
        {
            this.loadCatalog = loadCatalog
                ?? throw new System.ArgumentNullException(nameof(loadCatalog));
        }

        /// <summary>
        /// Yields "" when the catalog has no default document template or that template is
        /// inactive, otherwise its file path.
        /// </summary>
        public string GetDocumentTemplatePath()
        {
            return GetAvailablePath(
                LoadCatalog().GetDefaultDocumentTemplate());
        }

        public string GetDraftingStandardPath()
        {
            return GetAvailablePath(
                LoadCatalog().GetDefaultDraftingStandard());
        }

        /// <summary>
        /// Only non-null, active sheet templates are converted, and the list is wrapped read-only
        /// before it is handed out.
        /// </summary>
        public IReadOnlyList<Ralroto.AddIn.SheetFormatResource> GetSheetFormats()
        {
            var catalog = LoadCatalog();

            return new ReadOnlyCollection<Ralroto.AddIn.SheetFormatResource>(
                catalog.SheetTemplates
                    .Where(template => template != null
                        && template.IsActive)
                    .Select(CreateSheetFormat)
                    .ToList());
        }

        private DrawingTemplateCatalog LoadCatalog()
        {
            AddInUiServices.EnsureUiThread(WrongThreadCode);
            // The thread check guards every catalog load, and a null catalog from the delegate is
            // replaced by an empty one so the callers always have an object to read.
            return loadCatalog() ?? new DrawingTemplateCatalog();
        }

        /// <summary>
        /// An inactive variant yields "" even when its FilePath is set.
        /// </summary>
        private static string GetAvailablePath(DrawingResourceVariant variant)
        {
            return variant == null || !variant.IsActive
                ? ""
                : variant.FilePath;
        }

        /// <summary>
        /// An unknown format name gives an empty format text and a 0×0 size. A known format whose
        /// orientation can't be read keeps its format text but also gets 0×0.
        /// </summary>
        internal static Ralroto.AddIn.SheetFormatResource CreateSheetFormat(
            DrawingSheetTemplateDefinition template)
        {
            DrawingSheetFormat format;
            // The template is read without a null check; GetSheetFormats filters nulls out before
            // calling this.
            bool hasKnownFormat = TryGetFormat(template.FormatName, out format);
            double[] size = hasKnownFormat
                ? GetSheetSize(format, template.FilePath)
                : new double[2];

            return new Ralroto.AddIn.SheetFormatResource(
                template.FilePath,
                hasKnownFormat ? format.ToString() : "",
                GetDocumentKind(template.DocumentKind),
                GetRole(template.SheetRole),
                template.IsDefault,
                size[0],
                size[1]);
        }

        /// <summary>
        /// The size depends on the orientation read from the template file at path; when that read
        /// fails, both width and height are 0.
        /// </summary>
        private static double[] GetSheetSize(
            DrawingSheetFormat format,
            string path)
        {
            bool landscape;

            return !DrawingTemplateSheetLoader.TryGetOrientation(
                path,
                out landscape)
                    ? new double[2]
                    : DrawingTemplateSheetLoader.GetOrientedSize(
                        format,
                        landscape);
        }

        private static bool TryGetFormat(string formatName,
            out DrawingSheetFormat format)
        {
            // Parsing ignores case and null becomes "", which fails. IsDefined rejects numeric
            // text such as "42", which Enum.TryParse accepts for any integer.
            return Enum.TryParse(
                formatName ?? "",
                true,
                out format)
                && Enum.IsDefined(typeof(DrawingSheetFormat), format);
        }

        internal static Ralroto.AddIn.SheetFormatDocumentKind GetDocumentKind(
            string documentKind)
        {
            // The match is exact and case-sensitive, and any other value, including null, maps to
            // Any (the SDK has no Drawing kind).
            switch (documentKind)
            {
                case "Part":
                    return Ralroto.AddIn.SheetFormatDocumentKind.Part;
                case "Assembly":
                    return Ralroto.AddIn.SheetFormatDocumentKind.Assembly;
                case "Specification":
                    return Ralroto.AddIn.SheetFormatDocumentKind.Specification;
                default:
                    return Ralroto.AddIn.SheetFormatDocumentKind.Any;
            }
        }

        /// <summary>
        /// Like GetDocumentKind, this needs an exact, case-sensitive label; "first sheet" in lower
        /// case maps to Any.
        /// </summary>
        internal static Ralroto.AddIn.SheetFormatRole GetRole(string sheetRole)
        {
            switch (sheetRole)
            {
                case "First sheet":
                    return Ralroto.AddIn.SheetFormatRole.FirstSheet;
                case "Following sheets":
                    return Ralroto.AddIn.SheetFormatRole.FollowingSheets;
                default:
                    return Ralroto.AddIn.SheetFormatRole.Any;
            }
        }
    }

    /// <summary>
    /// Each member checks the UI thread and then asks SolidWorksConnectionService for the running
    /// application. COM failures become trace warnings and an empty result, either null or "".
    /// </summary>
    internal sealed class AddInSolidWorksAccess : ISolidWorksAccess
    {
        private const string WrongThreadCode = "ADDINHOST-060";

        public bool IsRunning
        {
            get
            {
                AddInUiServices.EnsureUiThread(WrongThreadCode);
                return SolidWorksConnectionService.IsApplicationRunning();
            }
        }

        public string Version
        {
            get
            {
                AddInUiServices.EnsureUiThread(WrongThreadCode);

                // With no running application the version is "", and no revision query is made.
                var application = SolidWorksConnectionService
                    .GetRunningApplication();

                return application == null
                    ? ""
                    : GetVersionText(GetRevisionNumber(application));
            }
        }

        public object GetApplication()
        {
            AddInUiServices.EnsureUiThread(WrongThreadCode);
            return SolidWorksConnectionService.GetRunningApplication();
        }

        /// <summary>
        /// Unlike GetApplication, which only returns an instance that is already running, this goes
        /// through AppServices.ConnectToSolidWorksOrOfferStart and passes it the main form.
        /// </summary>
        public object ConnectOrStart()
        {
            AddInUiServices.EnsureUiThread(WrongThreadCode);
            return AppServices.ConnectToSolidWorksOrOfferStart(
                AppServices.main_form);
        }

        public object GetActiveDocument()
        {
            AddInUiServices.EnsureUiThread(WrongThreadCode);

            var application = SolidWorksConnectionService
                .GetRunningApplication();

            if (application == null) return null;

            // Reading ActiveDoc over COM can throw; the failure is logged under ADDINHOST-061 and
            // null is returned, the same as when no application runs.
            try
            {
                return application.ActiveDoc;
            }
            catch (COMException exception)
            {
                Trace.TraceWarning(
                    "[ADDINHOST-061] The active SolidWorks document is not " +
                    "available: " + exception.Message);
                return null;
            }
        }

        private static string GetRevisionNumber(
            global::SolidWorks.Interop.sldworks.SldWorks application)
        {
            try
            {
                // The revision is converted with the invariant culture, and a null result becomes
                // "".
                return Convert.ToString(
                    application.RevisionNumber(),
                    CultureInfo.InvariantCulture) ?? "";
            }
            catch (COMException exception)
            {
                Trace.TraceWarning(
                    "[ADDINHOST-062] The SolidWorks version is not available: " +
                    exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Formatting is left to SolidWorksVersionNumber; a "" revision from a failed query is
        /// passed through as well.
        /// </summary>
        internal static string GetVersionText(string revisionNumber)
        {
            return SolidWorksVersionNumber.GetVersionText(revisionNumber);
        }
    }

    /// <summary>
    /// Resolves the UI dispatcher, guards members against the wrong thread and shows windows and
    /// message boxes owned by the main form. It also runs add-in background work one job at a time
    /// behind a wait dialog.
    /// </summary>
    internal sealed class AddInUiServices : IUiServices
    {
        private const string WrongThreadCode = "ADDINHOST-030";

        /// <summary>
        /// Zero means the handle is not yet resolved; once a non-zero handle is stored it is
        /// returned without refreshing.
        /// </summary>
        private IntPtr mainWindowHandle;

        public bool IsUiThread
        {
            get { return IsCurrentThreadUi(); }
        }

        public void Invoke(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            var dispatcher = GetUiDispatcher();

            // With no dispatcher, or when already on the UI thread, the action runs inline;
            // otherwise the caller blocks until the dispatcher has run it, and its exceptions
            // reach the caller.
            if (dispatcher == null || dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }

        public IntPtr MainWindowHandle
        {
            get
            {
                if (mainWindowHandle != IntPtr.Zero) return mainWindowHandle;

                var form = AppServices.main_form;

                if (form == null) return IntPtr.Zero;

                // WindowInteropHelper must be created on the form's thread, so the call is
                // marshalled when needed. A window that has no handle yet yields zero, which stays
                // uncached, so the next call tries again.
                mainWindowHandle = form.Dispatcher.CheckAccess()
                    ? new WindowInteropHelper(form).Handle
                    : form.Dispatcher.Invoke(
                        () => new WindowInteropHelper(form).Handle);

                return mainWindowHandle;
            }
        }

        internal static Dispatcher GetUiDispatcher()
        {
            // The main form's dispatcher is preferred while it is not shutting down; then
            // Application.Current's dispatcher; null only when neither exists.
            var mainForm = AppServices.main_form;

            if (mainForm != null && !mainForm.Dispatcher.HasShutdownStarted)
                return mainForm.Dispatcher;

            var application = Application.Current;
            if (application != null) return application.Dispatcher;

            return null;
        }

        internal static bool IsCurrentThreadUi()
        {
            var dispatcher = GetUiDispatcher();
            // With no dispatcher at all, any thread counts as the UI thread, so EnsureUiThread
            // passes and Invoke runs inline.
            return dispatcher == null || dispatcher.CheckAccess();
        }

        internal static void EnsureUiThread(string errorCode)
        {
            if (IsCurrentThreadUi()) return;

            throw new AddInException(
                errorCode,
                "This RALROTO service must be called on the UI thread; use " +
                    "IUiServices.Invoke from other threads.");
        }

        public void ShowWindow(Window window)
        {
            EnsureUiThread(WrongThreadCode);

            if (window == null)
                throw new AddInException(
                    "ADDINHOST-031",
                    "The window to show is required.");

            // The owner is the main form when it exists and is still open, otherwise null.
            WpfWindowService.Show(window, GetOwner());
        }

        public bool? ShowDialog(Window window)
        {
            EnsureUiThread(WrongThreadCode);

            if (window == null)
                throw new AddInException(
                    "ADDINHOST-031",
                    "The window to show is required.");

            // Returns the dialog result from WpfWindowService, with the same owner rule as
            // ShowWindow.
            return WpfWindowService.ShowDialog(window, GetOwner());
        }

        public void ShowError(string errorCode, string description)
        {
            EnsureUiThread(WrongThreadCode);
            ShowErrorDialog(errorCode, description);
        }

        public void ShowMessage(string title, string message)
        {
            EnsureUiThread(WrongThreadCode);

            ShowMessageBox(
                title,
                message,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        public bool Confirm(string title, string message)
        {
            EnsureUiThread(WrongThreadCode);

            // Any result other than Yes gives false.
            return ShowMessageBox(
                title,
                message,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        internal static void ShowErrorDialog(string errorCode, string description)
        {
            // The dialog is disposed once its modal run returns.
            using (var dialog = new ErrorDetailsDialog(errorCode, description))
                WpfWindowService.ShowDialog(dialog, GetOwner());
        }

        private static MessageBoxResult ShowMessageBox(
            string title,
            string message,
            MessageBoxButton buttons,
            MessageBoxImage image)
        {
            var owner = GetOwner();

            // Null title or message become "", and the box has no owner when the main form is
            // missing or closed.
            return owner == null
                ? MessageBox.Show(message ?? "", title ?? "", buttons, image)
                : MessageBox.Show(
                    owner,
                    message ?? "",
                    title ?? "",
                    buttons,
                    image);
        }

        private static Window GetOwner()
        {
            var mainForm = AppServices.main_form;
            // A closed main form is treated the same as no main form.
            return mainForm == null || mainForm.IsClosed ? null : mainForm;
        }

        public Task<T> RunInBackgroundAsync<T>(
            string title,
            Func<IProgress<string>, CancellationToken, T> work)
        {
            // Must be called on the UI thread; a null title becomes "", so the wait dialog then
            // shows only progress text.
            EnsureUiThread(WrongThreadCode);

            if (work == null)
                throw new AddInException(
                    "ADDINHOST-032",
                    "The background work is required.");

            return RunInQueueAsync(title ?? "", work);
        }

        private static async Task<T> RunInQueueAsync<T>(
            string title,
            Func<IProgress<string>, CancellationToken, T> work)
        {
            // Each job holds the shared gate until it finishes, so add-in jobs and anything else
            // using the gate run one at a time. The release sits in finally, so a throwing or
            // canceled job frees the gate too.
            await ChatDesktopToolService.ExecutionGate.WaitAsync();

            try
            {
                return RunWithWaitWindow(title, work);
            }
            finally
            {
                ChatDesktopToolService.ExecutionGate.Release();
            }
        }

        private static T RunWithWaitWindow<T>(
            string title,
            Func<IProgress<string>, CancellationToken, T> work)
        {
            using (var dialog = new WaitDialog(title))
            {
                // Progress captures the synchronization context current when it is created, so
                // reports made on the worker thread update the dialog on that context.
                IProgress<string> progress = new Progress<string>(
                    text => ShowProgressText(dialog, title, text));
                var cancellation = dialog.CancellationToken;
                // The dialog's token is passed to Task.Run as well, so a cancel that comes before
                // the work starts marks the task canceled without running it.
                var task = Task.Run(
                    () => work(progress, cancellation),
                    cancellation);

                var result = dialog.WaitFor(task, GetOwner());

                // A canceled task surfaces as OperationCanceledException with the dialog's token,
                // rather than as the value WaitFor returned.
                if (task.IsCanceled) throw new OperationCanceledException(
                    cancellation);

                return result;
            }
        }

        private static void ShowProgressText(
            WaitDialog dialog,
            string title,
            string text)
        {
            // Reports that arrive after the dialog has closed are ignored.
            if (dialog.IsClosed) return;

            // Title "Export" with text "step 2" shows both on two lines; blank text shows only the
            // title, and an empty title shows only the text.
            dialog.MessageTextBlock.Text = string.IsNullOrWhiteSpace(text)
                ? title
                : title.Length == 0
                    ? text
                    : title + Environment.NewLine + text;
        }
    }

    /// <summary>
    /// Subscribes to LocalizationService once, when the first handler is added, and re-raises each
    /// change through runtime.RaiseEvent on the UI dispatcher.
    /// </summary>
    internal sealed class AddInLocalizationInfo : ILocalizationInfo
    {
        private readonly AddInRuntime runtime;
        private readonly object syncRoot = new object();
        private EventHandler languageChanged;
        /// <summary>
        /// Never reset, so removing every handler leaves the service subscription in place.
        /// </summary>
        private bool isSubscribed;

        public AddInLocalizationInfo(AddInRuntime runtime)
        {
            this.runtime = runtime
                ?? throw new ArgumentNullException(nameof(runtime));
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                return LocalizationService.Current.CurrentLanguage.Culture;
            }
        }

        public event EventHandler LanguageChanged
        {
            add
            {
                // The lock covers both the delegate and the subscription flag, so concurrent adds
                // subscribe to the service only once.
                lock (syncRoot)
                {
                    languageChanged += value;
                    SubscribeOnce();
                }
            }
            remove
            {
                lock (syncRoot) languageChanged -= value;
            }
        }

        private void SubscribeOnce()
        {
            if (isSubscribed) return;

            isSubscribed = true;
            LocalizationService.Current.LanguageChanged +=
                OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            var dispatcher = AddInUiServices.GetUiDispatcher();

            // A change reported off the UI thread is posted asynchronously; on the UI thread, or
            // with no dispatcher, it is raised at once.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RaiseLanguageChanged));
                return;
            }

            RaiseLanguageChanged();
        }

        private void RaiseLanguageChanged()
        {
            EventHandler handler;

            // The handler list is copied under the lock and raised outside it, so handlers can add
            // or remove themselves without blocking on syncRoot.
            lock (syncRoot) handler = languageChanged;

            // The copy, even when null, goes to the runtime under the name
            // Localization.LanguageChanged, with this object passed as well.
            runtime.RaiseEvent("Localization.LanguageChanged", handler, this);
        }
    }

    /// <summary>
    /// Keeps string values in settings.json under the data folder. The file is loaded on first
    /// access, and every successful write or delete rewrites the whole file.
    /// </summary>
    internal sealed class AddInStorage : IAddInStorage
    {
        /// <summary>
        /// UTF-8 without a byte order mark.
        /// </summary>
        private static readonly System.Text.Encoding FileEncoding
            = new System.Text.UTF8Encoding(false);

        private readonly object syncRoot = new object();
        /// <summary>
        /// Null until first access; after loading, this dictionary is authoritative and the file is
        /// not read again.
        /// </summary>
        private Dictionary<string, string> values;

        public AddInStorage(string dataFolder)
        {
            // A null folder becomes "", so FilePath is just "settings.json", relative to the
            // current directory.
            DataFolder = dataFolder ?? "";
        }

        public string DataFolder { get; }

        public string FilePath
        {
            get { return Path.Combine(DataFolder, "settings.json"); }
        }

        public string Read(string key)
        {
            ValidateKey(key);

            lock (syncRoot)
            {
                string value;
                // Keys are compared ordinally, so "A" and "a" are separate entries; a missing key
                // gives null.
                return GetValues().TryGetValue(key, out value) ? value : null;
            }
        }

        public void Write(string key, string value)
        {
            ValidateKey(key);

            // Writing null is the same as deleting the key.
            if (value == null)
            {
                Delete(key);
                return;
            }

            lock (syncRoot)
            {
                // The dictionary is updated before saving, so if SaveValues throws ADDINHOST-042
                // the new value stays in memory.
                GetValues()[key] = value;
                SaveValues();
            }
        }

        public bool Delete(string key)
        {
            ValidateKey(key);

            lock (syncRoot)
            {
                // Removing a missing key returns false and leaves the file untouched.
                if (!GetValues().Remove(key)) return false;

                SaveValues();
                return true;
            }
        }

        private static void ValidateKey(string key)
        {
            // Null or empty keys are rejected; whitespace-only keys are accepted.
            if (string.IsNullOrEmpty(key))
                throw new AddInException(
                    "ADDINHOST-040",
                    "The storage key is required.");
        }

        private Dictionary<string, string> GetValues()
        {
            if (values == null) values = LoadValues();

            return values;
        }

        private Dictionary<string, string> LoadValues()
        {
            var result = new Dictionary<string, string>(
                StringComparer.Ordinal);

            if (!File.Exists(FilePath)) return result;

            try
            {
                var parsed = AutomationJson.Parse(File.ReadAllText(
                    FilePath,
                    FileEncoding));

                // Values are converted with the invariant culture; a JSON null becomes "" because
                // Convert.ToString returns an empty string for null.
                foreach (var pair in parsed)
                    result[pair.Key] = Convert.ToString(
                        pair.Value,
                        CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (
                exception is ArgumentException
                    || exception is InvalidOperationException
                    || exception is IOException
                    || exception is UnauthorizedAccessException)
            {
                // An unreadable file is logged and copied to .bak, and storage starts empty; the
                // next save then replaces the original.
                Trace.TraceWarning(
                    "[ADDINHOST-041] Add-in settings were not read from " +
                    FilePath + ": " + exception.Message);
                BackUpUnreadableFile();
            }

            return result;
        }

        private void SaveValues()
        {
            try
            {
                Directory.CreateDirectory(DataFolder);

                // The content goes to a .tmp file first, which then replaces or becomes
                // settings.json, so the settings file is swapped whole rather than rewritten in
                // place.
                var temporaryPath = FilePath + ".tmp";
                File.WriteAllText(
                    temporaryPath,
                    AutomationJson.Serialize(values),
                    FileEncoding);

                if (File.Exists(FilePath))
                    File.Replace(temporaryPath, FilePath, null);
                else File.Move(temporaryPath, FilePath);
            }
            catch (Exception exception) when (
                exception is IOException
                    || exception is UnauthorizedAccessException
                    || exception is ArgumentException
                    || exception is NotSupportedException)
            {
                // File-system failures reach the add-in as AddInException ADDINHOST-042, with the
                // original exception kept as the inner one.
                throw new AddInException(
                    "ADDINHOST-042",
                    "Add-in settings were not saved: " + exception.Message,
                    exception);
            }
        }

        private void BackUpUnreadableFile()
        {
            try
            {
                // Overwrites any earlier .bak.
                File.Copy(FilePath, FilePath + ".bak", true);
            }
            catch (Exception exception) when (
                exception is IOException
                    || exception is UnauthorizedAccessException)
            {
                Trace.TraceWarning(
                    "[ADDINHOST-043] The unreadable add-in settings file " +
                    "was not copied: " + exception.Message);
            }
        }
    }

    /// <summary>
    /// Appends timestamped lines to ralroto-add-in.log in the data folder. Warnings and errors also
    /// go to Trace, prefixed with the add-in id.
    /// </summary>
    internal sealed class AddInLog : IAddInLog
    {
        /// <summary>
        /// 1 MiB, the size at which the file is rotated.
        /// </summary>
        public const long MaxFileBytes = 1048576;

        private const string OldFileSuffix = ".old";

        /// <summary>
        /// Static, so appends from all instances are serialized, whatever their folders.
        /// </summary>
        private static readonly object FileLock = new object();
        private static readonly System.Text.Encoding FileEncoding
            = new System.Text.UTF8Encoding(false);

        private readonly string addInId;

        public AddInLog(string dataFolder, string addInId)
        {
            DataFolder = dataFolder ?? "";
            this.addInId = addInId ?? "";
        }

        public string DataFolder { get; }

        public string FilePath
        {
            get { return Path.Combine(DataFolder, "ralroto-add-in.log"); }
        }

        public void Info(string message)
        {
            // Info lines go only to the file, not to Trace.
            Append(CreateLine("INFO", "", message));
        }

        public void Warning(string errorCode, string message)
        {
            Trace.TraceWarning(
                "[" + GetCode(errorCode) + "] " + addInId + ": " + message);
            Append(CreateLine("WARNING", errorCode, message));
        }

        public void Error(string errorCode, string message, Exception exception)
        {
            var text = GetErrorText(message, exception);
            Trace.TraceError(
                "[" + GetCode(errorCode) + "] " + addInId + ": " + text);
            // The same combined message and exception text goes to both Trace and the file;
            // AppendError writes it to the file only.
            Append(CreateLine("ERROR", errorCode, text));
        }

        internal void AppendError(
            string errorCode,
            string message,
            Exception exception)
        {
            Append(CreateLine(
                "ERROR",
                errorCode,
                GetErrorText(message, exception)));
        }

        private static string GetErrorText(string message, Exception exception)
        {
            // "Failed" with an exception gives "Failed", a newline and the exception's ToString();
            // a null message and null exception give "".
            return exception == null
                ? message ?? ""
                : message + Environment.NewLine + exception;
        }

        internal static string CreateLine(
            string level,
            string errorCode,
            string message)
        {
            // Local time at second precision and in a fixed format, whatever the UI culture.
            var timestamp = DateTime.Now.ToString(
                "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture);
            var code = GetCode(errorCode);
            // Code "ADDIN-1" gives "<timestamp> [ERROR] [ADDIN-1] message"; an empty code leaves
            // out the second bracket pair.
            var prefix = code.Length == 0 ? "" : "[" + code + "] ";

            return timestamp + " [" + level + "] " + prefix + message;
        }

        private static string GetCode(string errorCode)
        {
            // Trims whitespace, then strips brackets at both ends; " [ADDIN-1] " becomes
            // "ADDIN-1", and inner brackets are kept.
            return (errorCode ?? "").Trim().Trim('[', ']');
        }

        private void Append(string line)
        {
            // An empty data folder turns file logging off, but Trace output still happens.
            if (DataFolder.Length == 0) return;

            try
            {
                lock (FileLock)
                {
                    Directory.CreateDirectory(DataFolder);
                    // Rotation is checked before appending, so the file can pass the limit by one
                    // line, and the next append rotates it.
                    RotateIfNeeded(FilePath);
                    File.AppendAllText(
                        FilePath,
                        line + Environment.NewLine,
                        FileEncoding);
                }
            }
            catch (Exception exception) when (
                exception is IOException
                    || exception is UnauthorizedAccessException
                    || exception is ArgumentException
                    || exception is NotSupportedException)
            {
                Trace.TraceWarning(
                    "[ADDINHOST-050] The log of add-in " + addInId +
                    " is not writable: " + exception.Message);
            }
        }

        private static void RotateIfNeeded(string filePath)
        {
            var file = new FileInfo(filePath);

            if (!file.Exists || file.Length < MaxFileBytes) return;

            // Only one older generation is kept; an existing .old file is deleted first, since
            // File.Move fails when the target exists.
            var oldPath = filePath + OldFileSuffix;
            if (File.Exists(oldPath)) File.Delete(oldPath);
            File.Move(filePath, oldPath);
        }
    }
}
