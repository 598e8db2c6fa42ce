/*
 * Adapts drawing-processing progress calls to the shared progress bar in AppServices and queues
 * every user-interface update onto one WPF Dispatcher. Background callers reach the bar through
 * Post, which returns at once, or through InvokeInOrder, which waits, and both queue at the same
 * priority so updates keep their order. BeginCommand resets state before each run, Start opens the
 * bar, Report and ReportDocument move it forward, ReportFailure collects errors, and Complete
 * closes it. Cancellation is true when either the local stop flag or the shared
 * load_process.cancel flag is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Threading;
using ralroto.Forms.Main;
using ralroto.Services.SolidWorks;

namespace ralroto.Forms.Drawings
{
    internal sealed class DrawingProcessingProgress : INewDrawingProgress
    {
        private readonly Dispatcher _dispatcher;
        private readonly Func<IWin32Window> _ownerProvider;
        /// <summary>
        /// Items are added only inside AddFailure, which runs on the dispatcher thread. Start
        /// replays them so that failures from earlier in the command still show after the bar is
        /// reopened.
        /// </summary>
        private readonly List<string> _failures = new List<string>();
        private string _title = "";
        /// <summary>
        /// Volatile because RequestStop and the worker that polls IsCancelled can run on different
        /// threads.
        /// </summary>
        private volatile bool _isStopRequested;
        private string _currentPath = "";
        /// <summary>
        /// Both Start and Report(int, int) clamp this to at least 1, so the progress bar never gets
        /// a zero or negative maximum.
        /// </summary>
        private int _maximum = 1;

        public DrawingProcessingProgress(Dispatcher dispatcher,
            Func<IWin32Window> ownerProvider)
        {
            _dispatcher = dispatcher;
            _ownerProvider = ownerProvider;
        }

        public event Action<string> DocumentStarted;
        public event Action<string, string> FailureReported;

        public IReadOnlyList<string> Failures => _failures;

        public bool WasCancelled { get; private set; }

        /// <summary>
        /// Сбрасывает состояние перед повторным запуском команды
        /// </summary>
        public void BeginCommand(string title)
        {
            _title = title ?? "";
            _failures.Clear();
            WasCancelled = false;
            _isStopRequested = false;
        }

        /// <summary>
        /// Запрашивает остановку как через собственный флаг, так и через
        /// флаг отмены общего блока загрузки
        /// </summary>
        public void RequestStop()
        {
            _isStopRequested = true;
            // Setting the shared flag as well lets other code that polls load_process.cancel stop
            // too.
            AppServices.load_process.cancel = true;
        }

        public void Start(int maximum)
        {
            // Reuses the title from BeginCommand or from the previous Start.
            Start(maximum, _title);
        }

        public void Start(int maximum, string title)
        {
            // Вызовы с фоновых потоков переносятся в Dispatcher
            if (!_dispatcher.CheckAccess())
            {
                // Invoke blocks until Start has run on the dispatcher thread. The call is queued
                // behind earlier Post calls, so the bar opens only after they have run.
                InvokeInOrder(() => Start(maximum, title));
                return;
            }

            _title = title ?? "";
            _maximum = Math.Max(1, maximum);
            // The owner window is asked for on the dispatcher thread at each start. When there is
            // no provider, the owner is null.
            AppServices.progress_bar_start(_maximum, null, _ownerProvider?.Invoke());
            AppServices.SetProgressMessage(_title);

            foreach (string failure in _failures)
            {
                AppServices.AddProgressError(failure);
            }
        }

        public void Complete()
        {
            if (!_dispatcher.CheckAccess())
            {
                InvokeInOrder(Complete);
                return;
            }

            // WasCancelled is set only here, when the run ends, and BeginCommand clears it again
            // for the next run.
            if (IsCancelled())
            {
                WasCancelled = true;
            }

            AppServices.progress_bar_close();
            // An empty path tells DocumentStarted handlers that no document is being processed any
            // more.
            DocumentStarted?.Invoke("");
        }

        public bool Report(int value)
        {
            if (IsCancelled())
            {
                // Returning false tells the caller to stop, and no update is queued.
                return false;
            }

            // Copying the maximum now means a later change to _maximum cannot alter an update that
            // is already queued.
            int max = _maximum;
            Post(() => AppServices.SetProgressValue(max, value));
            return true;
        }

        public void Report(int maximum, int value)
        {
            // Clears the current document, so later warnings are not credited to a document that
            // is already finished.
            _currentPath = "";
            _maximum = Math.Max(1, maximum);
            // The value is treated as a zero-based index, then shifted and capped. For example,
            // with maximum 10, value 9 gives 10 and value 12 also gives 10.
            Report(Math.Min(value + 1, _maximum));
        }

        public void ReportDocument(string path)
        {
            string current = path ?? "";
            _currentPath = current;
            string fileName = GetFileName(current);
            // With the title "Export" and a file named part.slddrw, the message is "Export", a
            // line break, then "part.slddrw".
            string message = _title.Length == 0
                ? fileName
                : _title + Environment.NewLine + fileName;
            Post(() =>
            {
                AppServices.SetProgressMessage(message);
                // Handlers run on the dispatcher thread, after the message has been set.
                DocumentStarted?.Invoke(current);
            });
        }

        public void ReportWarning(string message)
        {
            // The warning is credited to the last path given to ReportDocument, or to no path
            // after Report(int, int).
            ReportFailure(_currentPath, message);
        }

        public void ReportFailure(string path, string message)
        {
            string failurePath = path ?? "";
            string text = message ?? "";
            // Queuing the call keeps every change to _failures and to the error list on the
            // dispatcher thread.
            Post(() => AddFailure(failurePath, text));
        }

        public bool IsCancelled()
        {
            return _isStopRequested
                || System.Threading.Volatile.Read(ref AppServices.load_process.cancel);
        }

        private void AddFailure(string path, string message)
        {
            string text = GetFailureText(path, message);
            _failures.Add(text);
            AppServices.AddProgressError(text);
            FailureReported?.Invoke(path, message);
        }

        private static string GetFailureText(string path, string message)
        {
            string fileName = GetFileName(path);
            // No prefix is added when there is no file name or when the message already names the
            // file, ignoring case. For example, "a.slddrw" with "cannot open" gives "a.slddrw:
            // cannot open".
            if (fileName.Length == 0
                || message.IndexOf(fileName, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return message;
            }

            return fileName + ": " + message;
        }

        private void Post(Action action)
        {
            // BeginInvoke queues the action at Normal priority and does not wait for it to run.
            _dispatcher.BeginInvoke(action);
        }

        private void InvokeInOrder(Action action)
        {
            // Invoke с обычным приоритетом ставит вызов в ту же очередь,
            // что и Post-сообщения, — порядок обновлений прогресса
            // с фонового потока сохраняется
            _dispatcher.Invoke(action, DispatcherPriority.Normal);
        }

        private static string GetFileName(string path)
        {
            try
            {
                return System.IO.Path.GetFileName(path ?? "") ?? "";
            }
            catch (ArgumentException)
            {
                // Path.GetFileName throws on paths with invalid characters, so the whole path is
                // used as the name instead.
                return path ?? "";
            }
        }
    }
}
