using System;
using System.Threading;
using System.Windows;
using ralroto.Forms.Common;
using ralroto.Forms.StandardProducts;
using ralroto.Services.Localization;
using Ralroto.SolidWorksAddIn;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Runs the standard products catalog on its own, as the SolidWorks add-in starts it:
    /// --standard-products opens it, --replace-standard-product opens it to replace the components
    /// named in the request file the add-in wrote. A running catalog owns the named events; a later
    /// start sets one of them and exits.
    /// </summary>
    internal static class StandardProductsCatalogApplication
    {
        /// <summary>
        /// Returns false unless the only argument is one of the two switches.
        /// </summary>
        public static bool TryExecute(string[] arguments, out int exitCode)
        {
            exitCode = 0;
            if (arguments == null || arguments.Length != 1
                || (arguments[0] != AddInHostApplication.CatalogLaunchArgument && arguments[0] != AddInHostApplication.ReplaceLaunchArgument))
                return false;

            bool isReplace = arguments[0] == AddInHostApplication.ReplaceLaunchArgument;
            bool createdNew;
            using (var catalogSignal = new EventWaitHandle(false, EventResetMode.AutoReset, AddInHostApplication.CatalogSignalName, out createdNew))
            using (var replaceSignal = new EventWaitHandle(false, EventResetMode.AutoReset, AddInHostApplication.ReplaceSignalName))
            {
                if (!createdNew)
                {
                    (isReplace ? replaceSignal : catalogSignal).Set();
                    return true;
                }

                RunCatalogWindow(isReplace, catalogSignal, replaceSignal);
            }
            return true;
        }

        private static void RunCatalogWindow(bool isReplace, EventWaitHandle catalogSignal, EventWaitHandle replaceSignal)
        {
            LocalizationService.Current.Initialize();
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            TextFieldContextMenu.Register();
            var window = new StandardProductsWindow(true);
            if (isReplace)
                window.SetReplacementRequested();

            RegisteredWaitHandle catalogWait = Register(catalogSignal, window, null);
            RegisteredWaitHandle replaceWait = Register(replaceSignal, window, window.StartPendingReplacement);
            try
            {
                application.Run(window);
            }
            finally
            {
                catalogWait.Unregister(null);
                replaceWait.Unregister(null);
            }
        }

        private static RegisteredWaitHandle Register(EventWaitHandle signal, Window window, Action action)
        {
            return ThreadPool.RegisterWaitForSingleObject(
                signal,
                (state, timedOut) => window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WpfWindowService.Activate(window);
                    action?.Invoke();
                })),
                null,
                Timeout.Infinite,
                false);
        }
    }
}
