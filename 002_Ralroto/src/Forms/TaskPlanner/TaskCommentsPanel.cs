/*
 * Shows one task's comment thread by fetching its conversation for the attached context and task
 * id and handing it to a MessageThreadView. Attach must come first: it detaches any earlier
 * context, then starts the load in the background, and the thread's retry request reruns the same
 * load. A reply that arrives after the context was replaced or cleared is dropped.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Controls;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// The comments of one task in the task editor: the task's conversation in comments mode.
    /// </summary>
    internal sealed class TaskCommentsPanel : UserControl
    {
        private readonly MessageThreadView thread = new MessageThreadView { IsCommentsMode = true };
        private TaskPlannerContext context;
        private int taskId;

        public TaskCommentsPanel()
        {
            Content = thread;
            // Retry reruns the fetch with whatever context and task id are attached at that
            // moment.
            thread.RetryRequested += (sender, e) => OpenInBackground();
        }

        internal void Attach(TaskPlannerContext newContext, int newTaskId)
        {
            Detach();
            context = newContext;
            taskId = newTaskId;
            // A null context leaves the panel detached, though the task id is still stored.
            if (context == null) { return; }
            thread.Attach(context);
            OpenInBackground();
        }

        internal void Detach()
        {
            if (context == null) { return; }
            thread.Detach();
            context = null;
        }

        /// <summary>
        /// Callers do not await this; every exception other than OutOfMemoryException becomes a
        /// trace warning instead of reaching the dispatcher.
        /// </summary>
        private async void OpenInBackground()
        {
            try
            {
                await OpenAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANCOMMENTS-001] Task comments could not be opened. " + ex.Message);
            }
        }

        private async Task OpenAsync()
        {
            // The context is captured before the await so the check after it can tell whether
            // Detach or another Attach ran in the meantime.
            TaskPlannerContext current = context;
            if (current == null) { return; }
            var result = await current.Api.GetTaskConversationAsync(current.BusinessAccountId, taskId);
            if (!ReferenceEquals(current, context)) { return; }
            if (!result.IsSuccessful)
            {
                // The error is shown inside the thread view, whose retry request leads back to
                // this method.
                thread.ShowError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }
            await thread.OpenAsync(result.Value);
        }
    }
}
