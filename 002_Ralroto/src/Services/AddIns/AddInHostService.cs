/*
 * Process-wide service that loads the enabled add-ins at startup, tracks their runtimes, and
 * handles activation, deactivation, safe mode and the attribution of unhandled exceptions.
 * Initialize is meant to be called once with the main window; it applies pending catalog
 * operations first and then loads and connects each startup record unless safe mode is on. The
 * runtime list is guarded by syncRoot, and readers get copies of it. LoadedAddInsChanged is
 * marshalled to the UI dispatcher whenever one can be found. Static helpers read the --no-add-ins
 * and --add-ins-dir arguments and the Shift key state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Threading;
using ralroto.Forms.Main;
using ralroto.Models.AddIns;

namespace ralroto.Services.AddIns
{
  internal sealed class AddInHostService
  {
    public const string NoAddInsArgument = "--no-add-ins";
    public const string AddInsDirectoryArgument = "--add-ins-dir";

    /// <summary>
    /// Shift's virtual-key code for GetKeyState and GetAsyncKeyState; KeyDownMask tests the high
    /// bit, which those APIs set while the key is held down.
    /// </summary>
    private const int ShiftVirtualKey = 0x10;
    private const int KeyDownMask = 0x8000;
    private const string UnhandledOperation = "unhandled exception";
    /// <summary>
    /// Bounds how many exceptions GetExceptionChain yields, which limits the work done on deep
    /// inner chains or wide AggregateExceptions.
    /// </summary>
    private const int MaxExceptionChainLength = 32;

    private static readonly Lazy<AddInHostService> instance = new Lazy<AddInHostService>(() => new AddInHostService());

    private readonly object syncRoot = new object();
    private readonly List<AddInRuntime> runtimes = new List<AddInRuntime>();
    /// <summary>
    /// Set by Initialize and read by GetMainWindowDispatcher.
    /// </summary>
    private MainForm mainForm;

    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    private static extern short GetKeyState(int virtualKey);

    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    private static extern short GetAsyncKeyState(int virtualKey);

    internal AddInHostService()
    {
      Commands = new AddInCommandCatalog();
      GetDispatcher = GetMainWindowDispatcher;
    }

    public static AddInHostService Current
    {
      get { return instance.Value; }
    }

    /// <summary>
    /// Copied onto each runtime that LoadAndConnect creates, and used by ReportLoadFailure to store
    /// failures.
    /// </summary>
    internal AddInRuntimeHooks RuntimeHooks { get; set; } = AddInRuntimeHooks.Default;

    public bool IsInitialized { get; private set; }

    public bool IsSafeMode { get; private set; }

    public AddInCommandCatalog Commands { get; }

    public event EventHandler LoadedAddInsChanged;

    internal Func<Dispatcher> GetDispatcher { get; set; }

    /// <summary>
    /// Later calls return at once, so the main window and the safe-mode flag from the first call
    /// stay in effect. Listeners are notified even in safe mode, where nothing is loaded.
    /// </summary>
    public void Initialize(MainForm mainForm, bool safeMode)
    {
      if (IsInitialized)
      {
        return;
      }
      this.mainForm = mainForm;
      IsSafeMode = safeMode;
      IsInitialized = true;
      ApplyPendingCatalogOperations();
      if (safeMode)
      {
        Trace.TraceInformation("Add-ins are not loaded: RALROTO runs in safe mode.");
        RaiseLoadedAddInsChanged();
        return;
      }
      // Each record is loaded inside its own try, so one failing add-in does not stop the
      // remaining ones from loading.
      foreach (AddInRecord record in GetStartupRecords())
      {
        LoadAndConnectSafely(record);
      }
      RaiseLoadedAddInsChanged();
    }

    /// <summary>
    /// Returns an array copied under the lock, so callers can iterate it while other runtimes are
    /// being attached.
    /// </summary>
    public IReadOnlyList<AddInRuntime> GetLoaded()
    {
      lock (syncRoot)
      {
        return runtimes.ToArray();
      }
    }

    public AddInRuntime FindLoaded(string id)
    {
      lock (syncRoot)
      {
        // Ids are compared ignoring case, and the first match wins.
        return runtimes.FirstOrDefault(runtime => string.Equals(runtime.Id, id, StringComparison.OrdinalIgnoreCase));
      }
    }

    public void Shutdown()
    {
      foreach (AddInRuntime runtime in GetLoaded())
      {
        runtime.Shutdown();
      }
    }

    /// <summary>
    /// A host is created only when the runtime has none. The runtime is then listed, observed for
    /// state changes and registered for commands, in that order.
    /// </summary>
    internal void AttachRuntime(AddInRuntime runtime)
    {
      if (runtime == null)
      {
        throw new ArgumentNullException("runtime");
      }
      if (runtime.Host == null)
      {
        runtime.Host = new AddInHost(runtime);
      }
      lock (syncRoot)
      {
        runtimes.Add(runtime);
      }
      runtime.StateChanged += OnRuntimeStateChanged;
      Commands.Register(runtime);
    }

    private void ApplyPendingCatalogOperations()
    {
      try
      {
        AddInCatalogService.Current.ApplyPendingOperations();
      }
      catch (Exception exception)
      {
        Trace.TraceError("[ADDINHOST-020] Pending add-in operations were not applied: " + exception);
      }
    }

    /// <summary>
    /// If the catalog cannot be read, the error is traced and an empty list is returned, so startup
    /// continues without add-ins.
    /// </summary>
    private static IReadOnlyList<AddInRecord> GetStartupRecords()
    {
      try
      {
        return AddInCatalogService.Current.GetAll()
          .Where(record => record.IsEnabled && !record.IsPendingRemoval && record.Manifest != null)
          .ToList();
      }
      catch (Exception exception)
      {
        Trace.TraceError("[ADDINHOST-022] The add-in catalog was not read: " + exception);
        return new AddInRecord[0];
      }
    }

    private void LoadAndConnectSafely(AddInRecord record)
    {
      try
      {
        string error;
        LoadAndConnect(record, out error);
      }
      catch (Exception exception)
      {
        ReportLoadFailure(record, "[ADDINHOST-027] " + exception.GetType().Name + ": " + exception.Message);
      }
    }

    /// <summary>
    /// Returns null only when loading fails. A runtime whose Connect fails is still attached and
    /// returned, with its LastError passed out in error; error is empty after a successful connect.
    /// </summary>
    private AddInRuntime LoadAndConnect(AddInRecord record, out string error)
    {
      AddInLoadResult result = LoadAssembly(record);
      if (!result.IsSuccessful || result.Instance == null)
      {
        // A load result with an empty error code is reported under the generic ADDINHOST-021 code.
        string code = result.ErrorCode.Length == 0 ? "ADDINHOST-021" : result.ErrorCode;
        error = "[" + code + "] " + result.Message;
        ReportLoadFailure(record, error);
        return null;
      }
      AddInRuntime runtime = new AddInRuntime(record, result.Instance, result.Assembly)
      {
        Hooks = RuntimeHooks
      };
      AttachRuntime(runtime);
      error = runtime.Connect() ? "" : runtime.LastError;
      return runtime;
    }

    /// <summary>
    /// The folder's files are validated before anything is loaded; an invalid folder reports its
    /// first issue's code and message. Any exception is turned into an ADDINHOST-021 result instead
    /// of propagating.
    /// </summary>
    private static AddInLoadResult LoadAssembly(AddInRecord record)
    {
      try
      {
        AddInValidationReport report = new AddInValidationService().ValidateFiles(record.Folder);
        if (!report.IsValid)
        {
          return CreateInvalidFolderResult(report);
        }
        AddInLoader.EnsureAssemblyResolver();
        return AddInLoader.Load(record.Manifest, record.Folder);
      }
      catch (Exception exception)
      {
        return new AddInLoadResult(false, "ADDINHOST-021", exception.GetType().Name + ": " + exception.Message, null, null);
      }
    }

    private static AddInLoadResult CreateInvalidFolderResult(AddInValidationReport report)
    {
      AddInValidationIssue issue = report.Issues.FirstOrDefault();
      if (issue == null)
      {
        return new AddInLoadResult(false, "ADDINHOST-021", "The add-in manifest is not readable.", null, null);
      }
      return new AddInLoadResult(false, issue.Code, issue.Message, null, null);
    }

    /// <summary>
    /// The failure is traced, stored through the runtime hooks, and reported to listeners; a
    /// failure to store it is only logged as a warning.
    /// </summary>
    private void ReportLoadFailure(AddInRecord record, string error)
    {
      Trace.TraceError("[ADDINHOST-023] Add-in " + record.Id + " was not loaded: " + error);
      try
      {
        RuntimeHooks.SetFailure(record.Id, error);
      }
      catch (Exception exception)
      {
        Trace.TraceWarning("[ADDINHOST-024] The load failure of " + record.Id + " was not saved: " + exception.Message);
      }
      RaiseLoadedAddInsChanged();
    }

    private void OnRuntimeStateChanged(object sender, EventArgs e)
    {
      RaiseLoadedAddInsChanged();
    }

    /// <summary>
    /// When called off the dispatcher's thread, the event is posted with BeginInvoke, so handlers
    /// run on the UI thread whenever a dispatcher is known; with no dispatcher they run on the
    /// caller's thread.
    /// </summary>
    private void RaiseLoadedAddInsChanged()
    {
      Dispatcher dispatcher = GetDispatcher == null ? null : GetDispatcher.Invoke();
      if (dispatcher != null && !dispatcher.CheckAccess())
      {
        dispatcher.BeginInvoke((Action)InvokeLoadedAddInsChanged);
        return;
      }
      InvokeLoadedAddInsChanged();
    }

    private void InvokeLoadedAddInsChanged()
    {
      EventHandler handler = LoadedAddInsChanged;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Falls back to the AddInUiServices dispatcher when no main window is set or its dispatcher
    /// has begun shutting down.
    /// </summary>
    private Dispatcher GetMainWindowDispatcher()
    {
      MainForm window = mainForm;
      if (window != null && !window.Dispatcher.HasShutdownStarted)
      {
        return window.Dispatcher;
      }
      return AddInUiServices.GetUiDispatcher();
    }

    /// <summary>
    /// Any exception thrown during activation becomes false with an ADDINHOST-070 message.
    /// </summary>
    public bool TryActivate(string id, out string error)
    {
      try
      {
        return ActivateRecord(id, out error);
      }
      catch (Exception exception)
      {
        error = "[ADDINHOST-070] Add-in \"" + id + "\" was not activated: " + exception.Message;
        Trace.TraceError(error + Environment.NewLine + exception);
        return false;
      }
    }

    /// <summary>
    /// The record is enabled before the safe-mode check, so in safe mode activation saves the
    /// enabled flag but returns false. Before Initialize it returns true with an empty error and
    /// leaves the loading to Initialize.
    /// </summary>
    private bool ActivateRecord(string id, out string error)
    {
      AddInRecord record = AddInCatalogService.Current.Find(id);
      if (record == null)
      {
        error = "[ADDINHOST-071] Add-in \"" + id + "\" is not installed.";
        return false;
      }
      AddInCatalogService.Current.SetEnabled(record.Id, true);
      if (IsSafeMode)
      {
        error = "[ADDINHOST-072] Add-ins are not loaded in safe mode. \"" + record.DisplayName
          + "\" is enabled and starts with the next normal RALROTO start.";
        return false;
      }
      AddInRuntime runtime = FindLoaded(record.Id);
      if (runtime != null)
      {
        return ReconnectRuntime(runtime, out error);
      }
      if (!IsInitialized)
      {
        error = "";
        return true;
      }
      return LoadRecordNow(record, out error);
    }

    /// <summary>
    /// A connected runtime succeeds at once, and a Failed runtime is refused for the rest of the
    /// session; any other state retries Connect.
    /// </summary>
    private static bool ReconnectRuntime(AddInRuntime runtime, out string error)
    {
      error = "";
      if (runtime.State == AddInRuntimeState.Connected)
      {
        return true;
      }
      if (runtime.State == AddInRuntimeState.Failed)
      {
        error = "[ADDINHOST-073] Add-in \"" + runtime.Record.DisplayName
          + "\" failed in this session and stays disabled until RALROTO restarts.";
        return false;
      }
      if (runtime.Connect())
      {
        return true;
      }
      error = runtime.LastError;
      return false;
    }

    private bool LoadRecordNow(AddInRecord record, out string error)
    {
      if (record.IsPendingRemoval)
      {
        error = "[ADDINHOST-074] Add-in \"" + record.DisplayName + "\" is scheduled for removal.";
        return false;
      }
      if (record.Manifest == null)
      {
        // Prefers the error already stored on the record when its manifest could not be read.
        error = string.IsNullOrEmpty(record.LastError)
          ? "[ADDINHOST-075] The manifest of add-in \"" + record.Id + "\" is not readable."
          : record.LastError;
        return false;
      }
      AddInRuntime runtime = LoadAndConnect(record, out error);
      RaiseLoadedAddInsChanged();
      // Succeeds only when a runtime was created and actually reached Connected.
      return runtime != null && runtime.State == AddInRuntimeState.Connected;
    }

    /// <summary>
    /// The catalog is updated using the loaded runtime's own Id when there is one. For an add-in
    /// that is not loaded, the result reports whether the catalog update succeeded; for a loaded
    /// one, it is true after Disconnect whatever the catalog update returned.
    /// </summary>
    public bool Deactivate(string id)
    {
      AddInRuntime runtime = FindLoaded(id);
      bool disabled = SetRecordDisabled(runtime == null ? id : runtime.Id);
      if (runtime == null)
      {
        return disabled;
      }
      runtime.Disconnect();
      RaiseLoadedAddInsChanged();
      return true;
    }

    private static bool SetRecordDisabled(string id)
    {
      try
      {
        if (AddInCatalogService.Current.Find(id) == null)
        {
          return false;
        }
        AddInCatalogService.Current.SetEnabled(id, false);
        return true;
      }
      catch (Exception exception)
      {
        Trace.TraceError("[ADDINHOST-076] Add-in " + id + " was not disabled in the catalog: " + exception);
        return false;
      }
    }

    public static bool IsSafeModeRequested(string[] arguments)
    {
      return IsSafeModeRequested(arguments, IsShiftKeyDown);
    }

    /// <summary>
    /// --no-add-ins anywhere in the arguments (trimmed, case-insensitive) requests safe mode before
    /// the Shift key is checked.
    /// </summary>
    internal static bool IsSafeModeRequested(string[] arguments, Func<bool> isShiftKeyDown)
    {
      if (arguments != null)
      {
        if (arguments.Any(argument => IsArgument(argument, NoAddInsArgument)))
        {
          return true;
        }
      }
      return isShiftKeyDown != null && isShiftKeyDown();
    }

    /// <summary>
    /// The loop stops one short of the end, so a final --add-ins-dir with no value is ignored. A
    /// value that starts with "--" is not consumed and is checked as the next flag. For example,
    /// "--add-ins-dir plugins/ --add-ins-dir PLUGINS" gives a single root, because the trailing
    /// separator is trimmed and duplicates are compared ignoring case.
    /// </summary>
    public static IReadOnlyList<string> GetAdditionalRoots(string[] arguments)
    {
      List<string> roots = new List<string>();
      if (arguments == null)
      {
        return roots;
      }
      for (int index = 0; index < arguments.Length - 1; index++)
      {
        if (!IsArgument(arguments[index], AddInsDirectoryArgument))
        {
          continue;
        }
        string value = arguments[index + 1] ?? "";
        if (value.StartsWith("--", StringComparison.Ordinal))
        {
          continue;
        }
        // Skips the consumed value so it is not checked again as a flag.
        index++;
        string fullPath = GetFullFolderPath(value);
        if (fullPath.Length != 0 && !roots.Contains(fullPath, StringComparer.OrdinalIgnoreCase))
        {
          roots.Add(fullPath);
        }
      }
      return roots;
    }

    private static bool IsArgument(string argument, string name)
    {
      return string.Equals((argument ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase);
    }

    private static string GetFullFolderPath(string value)
    {
      // Surrounding spaces and quotes are removed. A path that cannot be resolved is logged and
      // returned as an empty string, which GetAdditionalRoots skips.
      string path = value.Trim().Trim('"');
      if (path.Length == 0)
      {
        return "";
      }
      try
      {
        return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      }
      catch (Exception exception) when (exception is ArgumentException
        || exception is NotSupportedException
        || exception is PathTooLongException
        || exception is SecurityException)
      {
        Trace.TraceWarning("[ADDINHOST-029] Add-ins folder \"" + path + "\" is ignored: " + exception.Message);
        return "";
      }
    }

    private static bool IsShiftKeyDown()
    {
      try
      {
        // GetKeyState reads the key state seen by the thread's message queue and GetAsyncKeyState
        // the state at the moment of the call; either one showing Shift down counts.
        return (GetKeyState(ShiftVirtualKey) & KeyDownMask) != 0
          || (GetAsyncKeyState(ShiftVirtualKey) & KeyDownMask) != 0;
      }
      catch (Exception exception) when (exception is DllNotFoundException
        || exception is EntryPointNotFoundException)
      {
        Trace.TraceWarning("[ADDINHOST-028] The Shift key state is not available: " + exception.Message);
        return false;
      }
    }

    /// <summary>
    /// Returns false when the exception cannot be tied to a loaded add-in. On the UI thread the
    /// failure is recorded at once; on other threads it is traced and RecordFailure is posted to
    /// the dispatcher, or run inline when there is none.
    /// </summary>
    public bool TryHandleException(Exception exception)
    {
      AddInRuntime runtime = FindRuntimeByStack(exception);
      if (runtime == null)
      {
        return false;
      }
      if (runtime.Hooks.IsUiThread())
      {
        runtime.RecordFailure(UnhandledOperation, exception);
        return true;
      }
      Trace.TraceError("[ADDINHOST-025] Unhandled exception of add-in " + runtime.Id + ": " + exception);
      Dispatcher dispatcher = GetDispatcher == null ? null : GetDispatcher.Invoke();
      if (dispatcher == null)
      {
        runtime.RecordFailure(UnhandledOperation, exception);
      }
      else
      {
        dispatcher.BeginInvoke(new Action(() => runtime.RecordFailure(UnhandledOperation, exception)));
      }
      return true;
    }

    /// <summary>
    /// Checks the exceptions in chain order and, within each, the frames in stack-trace order,
    /// returning the first loaded runtime that matches.
    /// </summary>
    private AddInRuntime FindRuntimeByStack(Exception exception)
    {
      if (exception == null)
      {
        return null;
      }
      IReadOnlyList<AddInRuntime> loaded = GetLoaded();
      if (loaded.Count == 0)
      {
        return null;
      }
      foreach (Exception current in GetExceptionChain(exception))
      {
        foreach (Assembly assembly in GetStackAssemblies(current))
        {
          AddInRuntime runtime = FindRuntimeByAssembly(loaded, assembly);
          if (runtime != null)
          {
            return runtime;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Walks breadth-first: an AggregateException adds all of its InnerExceptions, and any other
    /// exception adds its InnerException. Null entries are skipped without being counted, and the
    /// walk stops after MaxExceptionChainLength exceptions.
    /// </summary>
    internal static IEnumerable<Exception> GetExceptionChain(Exception exception)
    {
      Queue<Exception> pending = new Queue<Exception>();
      pending.Enqueue(exception);
      int count = 0;
      while (pending.Count > 0 && count < MaxExceptionChainLength)
      {
        Exception current = pending.Dequeue();
        if (current == null)
        {
          continue;
        }
        count++;
        yield return current;
        AggregateException aggregate = current as AggregateException;
        if (aggregate != null)
        {
          foreach (Exception inner in aggregate.InnerExceptions)
          {
            pending.Enqueue(inner);
          }
        }
        else
        {
          pending.Enqueue(current.InnerException);
        }
      }
    }

    internal static IEnumerable<Assembly> GetStackAssemblies(Exception exception)
    {
      // File and line information is not needed. Frames without a method are skipped, and a method
      // without a declaring type is attributed to its module's assembly.
      StackTrace trace = new StackTrace(exception, false);
      StackFrame[] frames = trace.GetFrames();
      if (frames == null)
      {
        yield break;
      }
      foreach (StackFrame frame in frames)
      {
        MethodBase method = frame.GetMethod();
        if (method == null)
        {
          continue;
        }
        Type declaringType = method.DeclaringType;
        yield return declaringType != null ? declaringType.Assembly : method.Module.Assembly;
      }
    }

    /// <summary>
    /// Host, SDK and GAC assemblies are never attributed to an add-in. An exact match on a
    /// runtime's loaded assembly is tried first; otherwise an assembly that AddInLoader places in
    /// an add-in folder is matched to the runtime whose record uses that folder.
    /// </summary>
    private static AddInRuntime FindRuntimeByAssembly(IReadOnlyList<AddInRuntime> loaded, Assembly assembly)
    {
      if (IsHostAssembly(assembly))
      {
        return null;
      }
      foreach (AddInRuntime runtime in loaded)
      {
        if (runtime.Assembly == assembly)
        {
          return runtime;
        }
      }
      string folder;
      if (!IsAddInAssembly(assembly, out folder))
      {
        return null;
      }
      foreach (AddInRuntime runtime in loaded)
      {
        if (IsSameFolder(runtime.Record.Folder, folder))
        {
          return runtime;
        }
      }
      return null;
    }

    private static bool IsHostAssembly(Assembly assembly)
    {
      return assembly == null
        || assembly.GlobalAssemblyCache
        || assembly == typeof(AddInHostService).Assembly
        || assembly == typeof(Ralroto.AddIn.IRalrotoAddIn).Assembly;
    }

    private static bool IsAddInAssembly(Assembly assembly, out string folder)
    {
      try
      {
        return AddInLoader.IsAddInAssembly(assembly, out folder);
      }
      catch (Exception exception)
      {
        Trace.TraceWarning("[ADDINHOST-026] The add-in assembly check failed: " + exception.Message);
        folder = "";
        return false;
      }
    }

    /// <summary>
    /// Compares full paths ignoring case and trailing slashes; an empty or unresolvable path never
    /// matches.
    /// </summary>
    private static bool IsSameFolder(string first, string second)
    {
      if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
      {
        return false;
      }
      try
      {
        string firstPath = Path.GetFullPath(first).TrimEnd('\\', '/');
        string secondPath = Path.GetFullPath(second).TrimEnd('\\', '/');
        return string.Equals(firstPath, secondPath, StringComparison.OrdinalIgnoreCase);
      }
      catch (Exception exception) when (exception is ArgumentException
        || exception is NotSupportedException
        || exception is PathTooLongException)
      {
        return false;
      }
    }
  }
}
