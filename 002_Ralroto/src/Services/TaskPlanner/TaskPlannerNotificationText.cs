/*
 * Builds the short user-facing texts of task planner notifications: the one-line sentence for a
 * notification, the timer reminder text, the balloon title, relative ages and avatar initials.
 * GetSentence fills a fixed argument array, derives a sentence key from the notification type and
 * formats that key's localized pattern, whose English form comes from GetEnglishSentence. All
 * dates and numbers are formatted with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Properties;
using ralroto.Services.Localization;

namespace ralroto.Services.TaskPlanner
{
  internal static class TaskPlannerNotificationText
  {
    public static string GetSentence(TaskPlannerNotification notification)
    {
      if (notification == null) { return ""; }
      TaskPlannerNotificationData data = notification.Data ?? new TaskPlannerNotificationData();

      // Slot order is fixed and shared by every pattern: {0} actor, {1} task title, {2} message
      // preview, {3} absence text, {4} business name. Each pattern uses only the slots it needs,
      // and a blank actor or title gets a localized placeholder.
      object[] args = new object[] {
        string.IsNullOrWhiteSpace(notification.ActorName) ? TaskPlannerText.Get("Notifications.SomeoneActor", "Someone") : notification.ActorName,
        string.IsNullOrWhiteSpace(data.TaskTitle) ? TaskPlannerText.Get("Notifications.UnknownTask", "a task") : data.TaskTitle,
        data.MessagePreview ?? "",
        GetAbsenceText(data.Vacation),
        notification.BusinessName ?? ""
      };
      string key = GetSentenceKey(notification.Type, data);
      string englishSentence = GetEnglishSentence(key);
      // An empty English pattern means the key is not a known sentence. For example, type
      // 'task_deleted' gives a key with no pattern, so the type's enum text is shown instead.
      if (englishSentence.Length == 0)
      {
        return TaskPlannerText.GetEnumText("NotificationType", notification.Type);
      }
      // Only the changed-fields pattern reads {2} as a field list instead of a preview, so the
      // slot is overwritten once the key is known.
      if (key == "Notifications.Sentence.task_updated_fields")
      {
        args[2] = GetChangedFieldsText(data.ChangedFields);
      }

      return string.Format(CultureInfo.CurrentCulture, TaskPlannerText.Get(key, englishSentence), args);
    }

    private static string GetSentenceKey(string type, TaskPlannerNotificationData data)
    {
      bool hasChangedFields = data.ChangedFields != null && data.ChangedFields.Count > 0;
      if (type == "task_updated" && hasChangedFields)
      {
        return "Notifications.Sentence.task_updated_fields";
      }
      return "Notifications.Sentence." + type;
    }

    private static string GetEnglishSentence(string key)
    {
      switch (key)
      {
        case "Notifications.Sentence.task_assigned":
          return "{0} assigned you “{1}”";
        case "Notifications.Sentence.task_updated":
          return "{0} updated “{1}”";
        case "Notifications.Sentence.task_updated_fields":
          return "{0} changed {2} in “{1}”";
        case "Notifications.Sentence.task_comment":
          return "Comment from {0} on “{1}”: {2}";
        case "Notifications.Sentence.mentioned":
          return "Mention from {0}: {2}";
        case "Notifications.Sentence.direct_message":
          return "Message from {0}: {2}";
        case "Notifications.Sentence.vacation_added":
          return "{0} added your absence: {3}";
        case "Notifications.Sentence.module_enabled":
          return "{0} installed Task planner for {4}";
      }
      return "";
    }

    private static string GetChangedFieldsText(IEnumerable<string> fields)
    {
      // Duplicate fields are removed by exact match. Each field is looked up under
      // 'Notifications.Field.' plus its name, with the underscore-to-space form passed as the
      // English text, e.g. [due_date, due_date, status] gives 'due date, status'.
      IEnumerable<string> labels = (fields ?? Enumerable.Empty<string>())
        .Distinct(StringComparer.Ordinal)
        .Select(field => TaskPlannerText.Get("Notifications.Field." + field, field.Replace('_', ' ')));
      return string.Join(", ", labels);
    }

    private static string GetAbsenceText(TaskPlannerNotificationVacation vacation)
    {
      if (vacation == null) { return ""; }
      string kind = TaskPlannerText.GetEnumText("AbsenceKind", vacation.Kind);
      if (!vacation.StartDate.HasValue) { return kind; }
      DateTime start = vacation.StartDate.Value;
      // A missing end date counts as a one-day absence, and a one-day absence shows one date
      // instead of a range. Without a start date, only the kind is returned.
      DateTime end = vacation.EndDate ?? start;
      string dateText = start == end
        ? start.ToString("d", CultureInfo.CurrentCulture)
        : TaskPlannerText.Format("Notifications.DateRangeFormat", "{0} – {1}", start.ToString("d", CultureInfo.CurrentCulture), end.ToString("d", CultureInfo.CurrentCulture));
      return kind + ", " + dateText;
    }

    public static string GetTimerReminderText(TaskPlannerWorkLog log)
    {
      if (log == null) { return ""; }
      string started = TaskPlannerSchedule.ToLocal(log.StartedAt).ToString("g", CultureInfo.CurrentCulture);
      string taskTitle = log.TaskTitle ?? "";
      return TaskPlannerText.Format(
        "Timer.ReminderTextFormat",
        "Timer on “{0}” is running since {1} — still working on it?",
        taskTitle,
        started);
    }

    public static string GetBalloonTitle(string businessName)
    {
      string product = LocalizationText.Common("TaskPlannerMode", "Task planner");
      if (string.IsNullOrWhiteSpace(businessName)) { return product; }
      return TaskPlannerText.Format("Notifications.BalloonTitleFormat", "{0} — {1}", product, businessName.Trim());
    }

    public static string FormatRelativeTime(DateTimeOffset createdAt, DateTimeOffset now)
    {
      TimeSpan age = now - createdAt;
      // Ages are truncated: 59.9 minutes reads '59 min ago' and 90 minutes reads '1 h ago'. A
      // createdAt later than now gives a negative age, which also reads 'Just now'. From one day
      // on, the absolute local time is shown.
      if (age < TimeSpan.FromMinutes(1)) { return TaskPlannerText.Get("Notifications.JustNow", "Just now"); }
      if (age < TimeSpan.FromHours(1)) { return TaskPlannerText.Format("Notifications.MinutesAgo", "{0} min ago", (int)age.TotalMinutes); }
      if (age < TimeSpan.FromDays(1)) { return TaskPlannerText.Format("Notifications.HoursAgo", "{0} h ago", (int)age.TotalHours); }
      return TaskPlannerSchedule.ToLocal(createdAt).ToString("g", CultureInfo.CurrentCulture);
    }
    public static string GetInitials(string name)
    {
      // Takes the upper-cased first letter of at most the first two space- or tab-separated words,
      // e.g. 'alpha beta gamma' gives 'AB'. Null or blank input gives '?'.
      string initials = string.Concat((name ?? "")
        .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
        .Take(2)
        .Select(word => char.ToUpper(word[0], CultureInfo.CurrentCulture)));
      return initials.Length == 0 ? "?" : initials;
    }
  }
}
