/*
 * Runs SolidWorks work on a single dedicated STA thread with its own WPF dispatcher, which is
 * created lazily on first use and never shut down. Each ExecuteAsync call queues one delegate at
 * Background priority, so calls run one at a time in queue order. Each delegate's result or
 * exception surfaces through the returned task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Provides one reusable STA worker for SolidWorks drawing generation so the host's UI
    /// thread is not blocked by long-running drawing work.
    /// </summary>
    internal static class SolidWorksBackgroundWorker
    {
        private static readonly Lazy<Dispatcher> Worker = new Lazy<Dispatcher>(CreateWorker);

        public static Task<T> ExecuteAsync<T>(Func<T> action, CancellationToken cancellation)
        {
            return Worker.Value.InvokeAsync(
                () =>
                {
                    // Checked again when the item starts, because the token may be cancelled after
                    // the item was queued; passing the token to InvokeAsync also aborts items
                    // cancelled before they start.
                    cancellation.ThrowIfCancellationRequested();
                    return action();
                },
                DispatcherPriority.Background,
                cancellation).Task;
        }

        private static Dispatcher CreateWorker()
        {
            TaskCompletionSource<Dispatcher> ready = new TaskCompletionSource<Dispatcher>();
            Thread thread = new Thread(() =>
            {
                ready.SetResult(Dispatcher.CurrentDispatcher);
                Dispatcher.Run();
            })
            {
                IsBackground = true,
                Name = "RALROTO SolidWorks worker"
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks the first caller until the new thread has published its dispatcher, so the
            // Lazy never holds an unset value; IsBackground lets the process exit while the
            // dispatcher is still running.
            return ready.Task.GetAwaiter().GetResult();
        }
    }
}
