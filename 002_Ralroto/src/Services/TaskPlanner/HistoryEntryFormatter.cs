using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// Turns the raw audit rows returned by the server into sentences that make sense to a
    /// project owner. This code deliberately does not know anything about colors or XAML: it can
    /// therefore be tested once and shared by the compact log and the RALROTO-2 History list.
    /// </summary>
    /// <remarks>
    /// The server purposely returns every field exactly as it was captured. Some fields are raw
    /// columns, some identify another entity and some expose historical domain codes. This class is
    /// the single place that owns those presentation rules, so new audited columns can appear safely
    /// with a humanized label even before a specific rule is added for them.
    /// </remarks>
    internal sealed class HistoryEntryFormatter
    {
        /// <summary>Shown for a missing or blank value.</summary>
        public const string EmptyValue = "—";
        public const string MovedBetweenColumnsAction = "movedBetweenColumns";

        private const int LongTextLimit = 80;
        private const string ColumnField = "column_id";
        private const string GenericSentence = "{0} changed '{1}'";
        private readonly Func<string, string, string> getText;

        /// <summary>Formats persisted work-log minutes. The caller can pass its local formatter explicitly.</summary>
        public Func<int, string> FormatDuration { get; set; } = TaskPlannerText.FormatDuration;

        public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        public HistoryEntryFormatter(Func<string, string, string> getText)
        {
            this.getText = getText ?? throw new ArgumentNullException(nameof(getText));
        }

        public Func<int, string> UserName { get; set; }

        public Func<int, string> ColumnName { get; set; }

        public Func<int, string> TaskTitle { get; set; }

        /// <summary>Builds the single, self-contained activity sentence.</summary>
        public string FormatSentence(TaskPlannerHistoryEntry entry)
        {
            if (entry == null)
                return "";
            // A blank actor name is reported as the system actor, whose text comes from getText.
            string actor = string.IsNullOrWhiteSpace(entry.ActorName)
                ? getText("History.SystemActor", "RALROTO")
                : entry.ActorName.Trim();
            string title = GetEntityTitle(entry);
            object[] columnMove = GetColumnMove(entry);
            if (columnMove != null)
            {
                // A column move gets its own sentence key with from and to arguments as {2} and
                // {3}; other actions only get actor and title.
                string key = GetActionKey(entry.EntityType, MovedBetweenColumnsAction);
                string moveSentence = getText(key, GenericSentence);
                return Format(
                    moveSentence,
                    actor,
                    title,
                    FormatValue(entry.EntityType, ColumnField, columnMove[0]),
                    FormatValue(entry.EntityType, ColumnField, columnMove[1]));
            }
            return Format(getText(GetActionKey(entry.EntityType, entry.Action), GenericSentence), actor, title);
        }

        /// <summary>Stable text key of the sentence for one action on one entity type.</summary>
        public static string GetActionKey(string entityType, string action)
        {
            return "History.Action." + entityType + "." + action;
        }

        private string GetEntityTitle(TaskPlannerHistoryEntry entry)
        {
            // Schedule entities carry a date as their title and are shown as a culture date; text
            // that does not parse is shown trimmed.
            if (entry.EntityType == "schedule")
                return FormatDateText(entry.EntityTitle);
            if (!string.IsNullOrWhiteSpace(entry.EntityTitle))
                return entry.EntityTitle.Trim();
            // With no title and no id the title is empty, not "#0".
            return entry.EntityId == null
                ? ""
                : "#" + entry.EntityId.Value.ToString(CultureInfo.InvariantCulture);
        }

        private static object[] GetColumnMove(TaskPlannerHistoryEntry entry)
        {
            // It is deliberately based on the persisted change payload, not local state.
            if (entry.Action != "moved" || entry.Changes == null)
                return null;
            object[] values;
            return entry.Changes.TryGetValue(ColumnField, out values) ? values : null;
        }

        /// <summary>
        /// A text pattern that fails string.Format falls back to the generic sentence with actor
        /// and title only, so one bad translation never throws.
        /// </summary>
        private string Format(string pattern, params object[] values)
        {
            try
            {
                return string.Format(Culture, pattern, values);
            }
            catch (FormatException)
            {
                return string.Format(Culture, GenericSentence, values[0], values[1]);
            }
        }

        public List<string> FormatChanges(TaskPlannerHistoryEntry entry)
        {
            var lines = new List<string>();
            if (entry == null || entry.Changes == null)
                return lines;
            // Only a "moved" action with a column_id change counts; that pair is already in the
            // sentence and is left out of the lines.
            bool isColumnMove = GetColumnMove(entry) != null;
            foreach (KeyValuePair<string, object[]> change in entry.Changes)
            {
                // The column move is already part of the sentence; do not show it twice.
                if (isColumnMove && change.Key == ColumnField)
                    continue;
                lines.Add(FormatChange(entry.EntityType, change.Key, change.Value));
            }
            return lines;
        }

        /// <summary>
        /// Each change holds old and new values at index 0 and 1; an array with fewer items throws
        /// here.
        /// </summary>
        private string FormatChange(string entityType, string field, object[] values)
        {
            string label = getText("History.Field." + entityType + "." + field, Humanize(field));
            // Lists and dictionaries are reported only as changed, without values.
            if (IsComplex(values[0]) || IsComplex(values[1]))
                return Format(getText("History.ChangedLine", "{0}: changed"), label, "");
            return Format(
                getText("History.ChangeLine", "{0}: {1} → {2}"),
                label,
                FormatValue(entityType, field, values[0]),
                FormatValue(entityType, field, values[1]));
        }

        private static bool IsComplex(object value)
        {
            // A string deliberately remains a single value; other enumerable payloads do not.
            return value is IDictionary || (value is IEnumerable && !(value is string));
        }

        private static string Humanize(string field)
        {
            // Unknown audited columns must never be hidden merely because this UI is stale.
            string text = (field ?? "").Replace('_', ' ').Trim();
            // "due_date" gives "Due date"; only the first character is upper-cased.
            return text.Length == 0 ? "" : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        public string FormatValue(string entityType, string field, object value)
        {
            if (value == null || value is string && string.IsNullOrWhiteSpace((string)value))
                return EmptyValue;
            if (value is bool)
                return FormatBoolean((bool)value);
            string name = field ?? "";
            // Field name suffixes decide the format: "_at" is a moment in TimeZone, "date" or
            // "_date" is a calendar date.
            if (name.EndsWith("_at", StringComparison.Ordinal))
                return FormatMomentText(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (name == "date" || name.EndsWith("_date", StringComparison.Ordinal))
                return FormatDateText(Convert.ToString(value, CultureInfo.InvariantCulture));
            long? number = ToNumber(value);
            // Numeric strings are not treated as numbers, so a string "5" for user_id is shown as
            // written, not resolved to a name.
            if (number != null && !(value is string))
                return FormatNumber(name, number.Value);
            string group = GetEnumGroup(entityType, name);
            string raw = Convert.ToString(value, Culture);
            // Enum fields look up "Enum.<group>.<raw>" and fall back to the raw value; other text
            // is shortened to one line.
            return group == null ? Shorten(raw) : getText("Enum." + group + "." + raw, raw);
        }

        private string FormatNumber(string field, long value)
        {
            // Clamps to the int range before the int-based lookups, so a very large id becomes
            // int.MaxValue instead of overflowing.
            int integerValue = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
            if (field.EndsWith("_minutes", StringComparison.Ordinal))
                return FormatDuration(integerValue);
            if (field == "user_id" || field.EndsWith("_user_id", StringComparison.Ordinal))
                return Resolve(UserName, integerValue) ?? getText("History.UnknownMember", "former member");
            if (field == ColumnField)
                return Resolve(ColumnName, integerValue) ?? getText("History.DeletedColumn", "deleted column");
            if (field == "task_id" || field == "parent_id")
                return Resolve(TaskTitle, integerValue) ?? "#" + integerValue.ToString(CultureInfo.InvariantCulture);
            // Other numbers print with the full long value, not the clamped one.
            return value.ToString(Culture);
        }

        private static string GetEnumGroup(string entityType, string field)
        {
            switch (field)
            {
                case "priority":
                    return "Priority";
                case "type":
                    return "TaskType";
                case "role":
                    return "Role";
                case "assignment_policy":
                    return "Policy";
                case "past_edit_policy":
                    return "PastEditPolicy";
                case "stop_reason":
                    return "StopReason";
                case "kind":
                    // "kind" means a schedule exception kind on schedule entries and an absence
                    // kind everywhere else.
                    return entityType == "schedule" ? "ScheduleExceptionKind" : "AbsenceKind";
                default:
                    return null;
            }
        }

        private string FormatBoolean(bool value)
        {
            return value ? getText("History.Yes", "Yes") : getText("History.No", "No");
        }

        private string FormatMomentText(string text)
        {
            DateTimeOffset? moment = TaskPlannerJson.ParseMoment(text);
            if (moment == null)
                return Shorten(text);
            return TaskPlannerSchedule.ToLocal(moment.Value, TimeZone).ToString("g", Culture);
        }

        private string FormatDateText(string text)
        {
            DateTime? date = TaskPlannerJson.ParseDate(text);
            return date == null ? (text ?? "").Trim() : date.Value.ToString("d", Culture);
        }

        private static long? ToNumber(object value)
        {
            if (value is int || value is long || value is short || value is byte)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is decimal || value is double || value is float)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // Only whole fractional-type values count as numbers, so 3.0 becomes 3 while 2.5
                // returns null and is shown as text.
                return Math.Abs(number % 1) < double.Epsilon ? (long)number : default(long?);
            }
            return null;
        }

        private static string Resolve(Func<int, string> lookup, int id)
        {
            string name = lookup == null ? null : lookup(id);
            return string.IsNullOrWhiteSpace(name) ? null : name;
        }

        private static string Shorten(string text)
        {
            // A description is still shown, but the sentence remains a single readable line.
            string clean = (text ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            // With the 80-character limit an 81-character description keeps 80 characters,
            // trailing spaces are trimmed and "…" is added.
            return clean.Length <= LongTextLimit ? clean : clean.Substring(0, LongTextLimit).TrimEnd() + "…";
        }
    }
}
