/*
 * Exposes the drawings table to add-ins through IDrawingsTable and checks the caller's thread
 * before passing each call on to DrawingsTableService. Every member runs a UI-thread check, and
 * the data and load members also require drawings mode to be open. The public constructors bind to
 * DrawingsTableService.Current and the main window's dispatcher. The adapter subscribes to the
 * service's Changed and SelectionChanged events and re-raises them with itself as sender, through
 * the add-in runtime when one was supplied. Caller sequences are copied to lists before they reach
 * the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ralroto.AddIn;
using ralroto.Forms.Main;
using ralroto.Services.Drawings;

namespace ralroto.Services.AddIns
{
  internal sealed class AddInDrawingsTableAdapter : IDrawingsTable
  {
    /// <summary>
    /// Used by CheckOpen for the ADDINDRAW-002 error.
    /// </summary>
    private const string NotOpenMessage = "Drawings mode is not open. Call Open() first.";

    private readonly DrawingsTableService _service;
    /// <summary>
    /// Invoked on every thread check rather than once, so the dispatcher it yields can change after
    /// the main window is created.
    /// </summary>
    private readonly Func<Dispatcher> _uiDispatcherProvider;
    private readonly AddInRuntime _runtime;

    public AddInDrawingsTableAdapter()
      : this(DrawingsTableService.Current, GetMainDispatcher, null)
    {
    }

    public AddInDrawingsTableAdapter(AddInRuntime runtime)
      : this(DrawingsTableService.Current, GetMainDispatcher, runtime)
    {
    }

    internal AddInDrawingsTableAdapter(DrawingsTableService service, Func<Dispatcher> uiDispatcherProvider)
      : this(service, uiDispatcherProvider, null)
    {
    }

    /// <summary>
    /// A null provider falls back to GetMainDispatcher, and a null runtime makes RaiseGuarded call
    /// handlers directly.
    /// </summary>
    private AddInDrawingsTableAdapter(DrawingsTableService service, Func<Dispatcher> uiDispatcherProvider, AddInRuntime runtime)
    {
      _service = service ?? throw new ArgumentNullException("service");
      _uiDispatcherProvider = uiDispatcherProvider ?? GetMainDispatcher;
      _runtime = runtime;
      _service.Changed += Service_Changed;
      _service.SelectionChanged += Service_SelectionChanged;
    }

    public bool IsOpen
    {
      get
      {
        CheckThread();
        return _service.IsOpen;
      }
    }

    public event EventHandler Changed;

    public event EventHandler SelectionChanged;

    /// <summary>
    /// Checks only the thread, not IsOpen, because this is the call that opens drawings mode; it
    /// throws ADDINDRAW-004 while the main window does not exist yet.
    /// </summary>
    public void Open()
    {
      CheckThread();
      MainForm window = ralroto.Forms.Main.AppServices.main_form;
      if (window == null)
      {
        throw new AddInException("ADDINDRAW-004", "The RALROTO main window is not available yet.");
      }
      window.EnsureDrawingModeOpen();
    }

    public DrawingsTableSnapshot GetSnapshot()
    {
      CheckOpen();
      return _service.GetSnapshot();
    }

    public IReadOnlyList<int> GetSelectedRows()
    {
      CheckOpen();
      return _service.GetSelectedRows();
    }

    /// <summary>
    /// ToList enumerates the caller's sequence once, here on the UI thread, and a null sequence
    /// becomes an empty list.
    /// </summary>
    public IReadOnlyList<int> SelectRows(IEnumerable<int> rows)
    {
      CheckOpen();
      return _service.SelectRows((rows ?? Enumerable.Empty<int>()).ToList());
    }

    public DrawingsTableWriteResult SetProperties(IEnumerable<DrawingPropertyUpdate> updates)
    {
      CheckOpen();
      return _service.SetProperties((updates ?? Enumerable.Empty<DrawingPropertyUpdate>()).ToList());
    }

    /// <summary>
    /// Column configuration needs only the thread check, so it works while drawings mode is closed.
    /// </summary>
    public IReadOnlyList<string> GetPropertyColumns()
    {
      CheckThread();
      return _service.GetPropertyColumns();
    }

    public void SetPropertyColumns(IEnumerable<string> names)
    {
      CheckThread();
      _service.SetPropertyColumns((names ?? Enumerable.Empty<string>()).ToList());
    }

    public Task<ActionResult> LoadFromMainTableAsync()
    {
      CheckOpen();
      return _service.LoadFromMainTableAsync();
    }

    public Task<ActionResult> LoadFilesAsync(IEnumerable<string> paths)
    {
      CheckOpen();
      return _service.LoadFilesAsync((paths ?? Enumerable.Empty<string>()).ToList());
    }

    public Task<DrawingsCommandResult> RunAsync(
      DrawingsTableCommand command,
      IEnumerable<int> rows,
      IProgress<string> progress,
      CancellationToken cancellationToken)
    {
      CheckOpen();
      // Rejects integer values cast to the enum that match no declared member, for example
      // (DrawingsTableCommand)999, before they reach the service.
      if (!Enum.IsDefined(typeof(DrawingsTableCommand), command))
      {
        throw new AddInException("ADDINDRAW-003", "Unknown drawings table command: " + command + ".");
      }
      // Unlike the other members, a null rows argument is passed on as null instead of becoming an
      // empty list.
      return _service.RunAsync(command, rows == null ? null : rows.ToList(), progress, cancellationToken);
    }

    /// <summary>
    /// When no dispatcher can be found, because there is neither a main window nor a WPF
    /// Application, the check passes on any thread.
    /// </summary>
    private void CheckThread()
    {
      Dispatcher dispatcher = _uiDispatcherProvider();
      if (dispatcher != null && !dispatcher.CheckAccess())
      {
        throw new AddInException("ADDINDRAW-001", "The drawings table can be used only on the RALROTO UI thread. Use IUiServices.Invoke to switch threads.");
      }
    }

    private void CheckOpen()
    {
      CheckThread();
      if (!_service.IsOpen)
      {
        throw new AddInException("ADDINDRAW-002", NotOpenMessage);
      }
    }

    /// <summary>
    /// Prefers the main window's dispatcher and then the application dispatcher; null disables the
    /// thread check in CheckThread.
    /// </summary>
    private static Dispatcher GetMainDispatcher()
    {
      MainForm window = ralroto.Forms.Main.AppServices.main_form;
      if (window != null)
      {
        return window.Dispatcher;
      }
      if (Application.Current != null)
      {
        return Application.Current.Dispatcher;
      }
      return null;
    }

    private void Service_Changed(object sender, EventArgs e)
    {
      RaiseGuarded("DrawingsTable.Changed", Changed);
    }

    private void Service_SelectionChanged(object sender, EventArgs e)
    {
      RaiseGuarded("DrawingsTable.SelectionChanged", SelectionChanged);
    }

    /// <summary>
    /// The handler is read when the service event fires. Without a runtime it is invoked on the
    /// service's raising thread, so an exception from the handler propagates back into the
    /// service's event call.
    /// </summary>
    private void RaiseGuarded(string eventName, EventHandler handler)
    {
      if (handler == null)
      {
        return;
      }
      if (_runtime != null)
      {
        _runtime.RaiseEvent(eventName, handler, this);
        return;
      }
      handler(this, EventArgs.Empty);
    }
  }
}
