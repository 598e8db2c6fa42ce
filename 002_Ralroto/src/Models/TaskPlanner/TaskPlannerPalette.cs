/*
 * Supplies the planner's fixed colours and its ready-made board column sets. GetTemplate builds a
 * new TaskPlannerColumnTemplate for a known key, and each Add on it numbers the column in the
 * order added to form its localization key. The absence and avatar helpers map a kind or a user id
 * onto fixed hex colours.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerColumnTemplate
    {
        public TaskPlannerColumnTemplate(string key)
        {
            Key = key;
            Columns = new List<(string Color, bool IsDone, string LocalizationKey, string EnglishName)>();
        }

        public string Key { get; }

        public List<(string Color, bool IsDone, string LocalizationKey, string EnglishName)> Columns { get; }

        /// <summary>
        /// Numbering starts at 1: in the basic template, the third call produces
        /// "Columns.Template.basic.3".
        /// </summary>
        internal void Add(string color, bool isDone, string englishName)
        {
            var key = "Columns.Template." + Key + "." + (Columns.Count + 1).ToString(CultureInfo.InvariantCulture);
            Columns.Add((color, isDone, key, englishName));
        }
    }

    internal static class TaskPlannerPalette
    {
        public const string DefaultProjectColor = "#2563EB";
        /// <summary>
        /// The templates below pick from this list by index, so reordering it changes their
        /// colours.
        /// </summary>
        public static readonly IReadOnlyList<string> ColumnColors =
            new[] { "#2563EB", "#0284C7", "#4F46E5", "#7C3AED", "#C026D3", "#DB2777", "#EA580C", "#0D9488", "#0E7490", "#64748B" };
        public static readonly IReadOnlyList<string> AvatarColors =
            new[] { "#2563EB", "#7C3AED", "#DB2777", "#EA580C", "#0D9488", "#0284C7", "#4F46E5", "#475569" };

        /// <summary>
        /// Only "vacation" and "sick_leave" get their own colour; day_off, null and any other kind
        /// fall back to grey.
        /// </summary>
        public static string GetAbsenceFill(string kind)
            => kind == "vacation" ? "#FEF08A" : kind == "sick_leave" ? "#FEE2E2" : "#E5E7EB";

        public static string GetAbsenceStroke(string kind)
            => kind == "vacation" ? "#A16207" : kind == "sick_leave" ? "#B91C1C" : "#4B5563";

        /// <summary>
        /// The double modulo keeps the index in range for negative ids: with 8 colours, id -7 gives
        /// -7 % 8 = -7, plus 8 = 1, mod 8 = 1; id 10 gives index 2.
        /// </summary>
        public static string GetAvatarColor(int userId)
            => AvatarColors[((userId % AvatarColors.Count) + AvatarColors.Count) % AvatarColors.Count];

        /// <summary>
        /// Builds a new instance on each call, so callers may change it freely. An unknown or null
        /// key gives null.
        /// </summary>
        public static TaskPlannerColumnTemplate GetTemplate(string key)
            => key == TaskPlannerCodes.TemplateBasic ? CreateBasicTemplate()
                : key == TaskPlannerCodes.TemplateEngineering ? CreateEngineeringTemplate()
                : null;

        /// <summary>
        /// Three columns; only the last, "Done", is marked as done.
        /// </summary>
        private static TaskPlannerColumnTemplate CreateBasicTemplate()
        {
            var template = new TaskPlannerColumnTemplate(TaskPlannerCodes.TemplateBasic);
            template.Add(ColumnColors[9], false, "To do");
            template.Add(DefaultProjectColor, false, "In progress");
            template.Add(ColumnColors[8], true, "Done");
            return template;
        }

        /// <summary>
        /// Five columns; as in the basic template, only the final "Done" column is marked as done.
        /// </summary>
        private static TaskPlannerColumnTemplate CreateEngineeringTemplate()
        {
            var template = new TaskPlannerColumnTemplate(TaskPlannerCodes.TemplateEngineering);
            template.Add(ColumnColors[9], false, "Backlog");
            template.Add(ColumnColors[1], false, "To do");
            template.Add(DefaultProjectColor, false, "In progress");
            template.Add(ColumnColors[3], false, "Review");
            template.Add(ColumnColors[8], true, "Done");
            return template;
        }
    }
}
