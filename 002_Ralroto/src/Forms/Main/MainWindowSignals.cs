/*
 * Coordinates single-instance start-up through three named auto-reset events in the session.
 * Create opens or creates all three events. It sets IsAnotherInstanceRunning when the main event
 * already existed. A later process calls SetActivationRequest, which picks one event from its
 * command-line arguments and sets it. The first process calls SetActivationHandlers so that it
 * waits on each event on the thread pool; each signal shows and activates its window on the
 * dispatcher thread, then runs the action tied to that event. Dispose unregisters the waits and
 * then closes the handles.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using ralroto.Services;

namespace ralroto.Forms.Main
{
    /// <summary>
    /// One desktop window per session. The first instance owns the named events; a later start,
    /// or the SolidWorks add-in, sets one of them to raise the open window and tell it what to do.
    /// </summary>
    internal sealed class MainWindowSignals : IDisposable
    {
        /// <summary>
        /// The Local\ prefix puts the events in the current session's kernel object namespace, so
        /// instances in other sessions do not see each other; the other two names extend this one.
        /// </summary>
        internal const string MainWindowSignalName = "Local\\RALROTO.MainWindow";
        internal const string ActiveAssemblySignalName = MainWindowSignalName + ".ActiveAssembly";
        internal const string ScreenshotShareSignalName = MainWindowSignalName + ".ScreenshotShare";

        private readonly EventWaitHandle mainWindowSignal;
        private readonly EventWaitHandle activeAssemblySignal;
        private readonly EventWaitHandle screenshotShareSignal;
        private readonly List<RegisteredWaitHandle> registrations = new List<RegisteredWaitHandle>();

        private MainWindowSignals(
            bool isAnotherInstanceRunning,
            EventWaitHandle mainWindowSignal,
            EventWaitHandle activeAssemblySignal,
            EventWaitHandle screenshotShareSignal)
        {
            IsAnotherInstanceRunning = isAnotherInstanceRunning;
            this.mainWindowSignal = mainWindowSignal;
            this.activeAssemblySignal = activeAssemblySignal;
            this.screenshotShareSignal = screenshotShareSignal;
        }

        /// <summary>
        /// True when the main event already existed at Create, meaning another process in the
        /// session created it first.
        /// </summary>
        public bool IsAnotherInstanceRunning { get; }

        public static MainWindowSignals Create()
        {
            bool createdNew;
            // Only this event's createdNew decides IsAnotherInstanceRunning; the other two are
            // opened or created without that check. All three are auto-reset and start unsignaled,
            // so a Set releases one wait and the event resets.
            var mainWindowSignal = new EventWaitHandle(false, EventResetMode.AutoReset, MainWindowSignalName, out createdNew);
            return new MainWindowSignals(
                !createdNew,
                mainWindowSignal,
                new EventWaitHandle(false, EventResetMode.AutoReset, ActiveAssemblySignalName),
                new EventWaitHandle(false, EventResetMode.AutoReset, ScreenshotShareSignalName));
        }

        /// <summary>
        /// Hands the arguments of a second start to the running instance.
        /// </summary>
        public void SetActivationRequest(string[] arguments)
        {
            GetSignal(arguments).Set();
        }

        /// <summary>
        /// Each signal raises the window; the active-assembly and screenshot signals then run their
        /// action on the window's thread.
        /// </summary>
        public void SetActivationHandlers(Window window, Action offerActiveAssemblyLoad, Action startScreenshotShare)
        {
            Register(mainWindowSignal, window, null);
            Register(activeAssemblySignal, window, offerActiveAssemblyLoad);
            Register(screenshotShareSignal, window, startScreenshotShare);
        }

        /// <summary>
        /// The screenshot flag wins over the active-assembly flag, so arguments holding both give
        /// ScreenshotShareSignalName. An empty array gives MainWindowSignalName, and a null array
        /// makes Array.IndexOf throw.
        /// </summary>
        internal static string GetSignalName(string[] arguments)
        {
            if (Array.IndexOf(arguments, "--share-screenshot") >= 0)
                return ScreenshotShareSignalName;
            return Array.IndexOf(arguments, "--offer-active-assembly") >= 0
                ? ActiveAssemblySignalName
                : MainWindowSignalName;
        }

        private EventWaitHandle GetSignal(string[] arguments)
        {
            string name = GetSignalName(arguments);
            return name == ScreenshotShareSignalName ? screenshotShareSignal
                : name == ActiveAssemblySignalName ? activeAssemblySignal
                : mainWindowSignal;
        }

        private void Register(EventWaitHandle signal, Window window, Action action)
        {
            // The wait repeats (executeOnlyOnce is false) with no timeout, so every Set runs the
            // callback on a pool thread. The callback only queues Activate on the window's
            // dispatcher with BeginInvoke. Sets that arrive while the event is still signaled
            // count once.
            registrations.Add(ThreadPool.RegisterWaitForSingleObject(
                signal,
                (state, timedOut) => window.Dispatcher.BeginInvoke(new Action(() => Activate(window, action))),
                null,
                Timeout.Infinite,
                false));
        }

        private static void Activate(Window window, Action action)
        {
            if (!window.IsVisible)
                window.Show();
            WpfWindowService.Activate(window);
            // The action runs after the window is shown and activated; the main signal registers
            // null, so it only raises the window.
            action?.Invoke();
        }

        public void Dispose()
        {
            // Waits are unregistered before the handles they watch are closed; Unregister(null)
            // does not wait for a callback that is already running.
            foreach (RegisteredWaitHandle registration in registrations)
                registration.Unregister(null);
            mainWindowSignal.Dispose();
            activeAssemblySignal.Dispose();
            screenshotShareSignal.Dispose();
        }
    }
}
