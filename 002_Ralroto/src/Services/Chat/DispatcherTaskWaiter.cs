using System.Windows.Threading;
using System.Threading.Tasks;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Provides synchronous task completion while keeping the WPF dispatcher
    /// running, so the user interface stays responsive while Chat waits for
    /// network responses.
    /// </summary>
    internal static class DispatcherTaskWaiter
    {
        /// <summary>
        /// Blocks the caller but keeps pumping dispatcher messages until the task finishes. It must
        /// run on a thread with a WPF dispatcher.
        /// </summary>
        public static T Wait<T>(Task<T> task)
        {
            if (!task.IsCompleted)
            {
                var frame = new DispatcherFrame();
                // The continuation runs on the thread pool because the UI thread is busy inside
                // PushFrame. Setting Continue ends the nested frame from there.
                task.ContinueWith(completed =>
                {
                    frame.Continue = false;
                    return false;
                }, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }

            // GetResult rethrows the original exception unwrapped rather than an
            // AggregateException.
            return task.GetAwaiter().GetResult();
        }
    }
}
