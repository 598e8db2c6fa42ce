/*
 * Gathers the short command-bar fields for a new task and turns them into a key/value map for a
 * create request.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.TaskPlanner
{
    /// <summary>
    /// Short form values for creating a task from the command bar.
    /// </summary>
    internal sealed class TaskPlannerNewTaskInput
    {
        public string Title { get; set; }
        public int? ParentId { get; set; }
        public string Priority { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// A null title becomes an empty string and any title is trimmed. The parent_id and
        /// priority entries are kept even when null, and the date goes through
        /// TaskPlannerJson.FormatDate.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            {
                { "title", (Title ?? "").Trim() },
                { "parent_id", ParentId },
                { "priority", Priority },
                { "date", TaskPlannerJson.FormatDate(Date) }
            };
        }
    }
}
