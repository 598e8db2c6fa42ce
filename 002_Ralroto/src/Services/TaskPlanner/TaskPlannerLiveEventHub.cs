using System;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// Hands planner events on to every view and service that listens, from one live connection.
    /// </summary>
    internal sealed class TaskPlannerLiveEventHub
    {
        public static TaskPlannerLiveEventHub Current { get; } = new TaskPlannerLiveEventHub();

        public event EventHandler<TaskPlannerLiveEventArgs> EventReceived;

        /// <summary>
        /// Raised when the connection comes back after a loss, so listeners reload what they
        /// may have missed.
        /// </summary>
        public event EventHandler Reconnected;

        public void Publish(TaskPlannerLiveEvent liveEvent)
        {
            if (liveEvent == null) { return; }
            EventReceived?.Invoke(this, new TaskPlannerLiveEventArgs(liveEvent));
        }

        public void RaiseReconnected()
        {
            Reconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
