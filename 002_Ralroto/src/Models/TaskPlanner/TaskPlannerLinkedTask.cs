/*
 * Parses the short task summaries attached to a planner message, and a page of messages together
 * with its has-more flag.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerLinkedTask
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Color { get; set; }
        public bool IsDeleted { get; set; }

        public static TaskPlannerLinkedTask FromDictionary(Dictionary<string, object> data)
        {
            // An entry with no "id" value yields null instead of a task whose id is zero.
            if (!JsonObjectReader.HasValue(data, "id")) return null;

            return new TaskPlannerLinkedTask
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Title = JsonObjectReader.GetString(data, "title"),
                Type = JsonObjectReader.GetString(data, "type"),
                Color = TaskPlannerJson.GetNullableString(data, "color"),
                IsDeleted = JsonObjectReader.GetBool(data, "is_deleted")
            };
        }
    }

    internal sealed class TaskPlannerMessagePage
    {
        public List<TaskPlannerMessage> Messages { get; set; } = new List<TaskPlannerMessage>();
        public bool HasMore { get; set; }

        public static TaskPlannerMessagePage FromDictionary(Dictionary<string, object> data)
        {
            return new TaskPlannerMessagePage
            {
                Messages = TaskPlannerJson.GetList(data, "messages", TaskPlannerMessage.FromDictionary),
                HasMore = JsonObjectReader.GetBool(data, "has_more")
            };
        }
    }
}
