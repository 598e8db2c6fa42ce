using System;
using System.Collections.Generic;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// What changed in the workspace: the entity ("task", "column", "workspace"...), the ids and
    /// the action.
    /// </summary>
    internal sealed class TaskPlannerChangedEventArgs : EventArgs
    {
        public TaskPlannerChangedEventArgs(string entity, IReadOnlyList<int> ids, string action)
        {
            // Null entity, ids or action become empty values, so handlers need no null checks. The
            // error arguments keep nulls as given.
            Entity = entity ?? "";
            Ids = ids ?? Array.Empty<int>();
            Action = action ?? "";
        }

        public string Entity { get; }
        public IReadOnlyList<int> Ids { get; }
        public string Action { get; }
    }

    internal sealed class TaskPlannerErrorEventArgs : EventArgs
    {
        public TaskPlannerErrorEventArgs(string errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public string ErrorCode { get; }
        public string Message { get; }
    }

    internal sealed class TaskPlannerMessageEventArgs : EventArgs
    {
        public TaskPlannerMessageEventArgs(TaskPlannerMessage message)
        {
            Message = message;
        }

        public TaskPlannerMessage Message { get; }
    }
}
