/*
 * Edits the schedule part of the task editor, where three radio buttons choose no date, a date
 * range or an exact start time, and only the matching panel is shown. ShowSchedule fills every
 * picker from the task or the new-task defaults, with isFilling set so the change handlers stay
 * quiet. While the user edits, the handlers re-check the values read by ReadSchedule and show time
 * and duration errors without moving focus. On save, ShowScheduleValidation does the same check
 * but also moves focus to the wrong field. FillAutoTimeAsync runs before the create or update
 * request and turns an empty start time into the first free start of that day.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
	// TaskEditorDialog schedule editor: the mode picker (none / dates / exact
	// time), the date and time pickers, auto-time and the schedule validation.
	public partial class TaskEditorDialog
	{
		/// <summary>
		/// Picks the mode for a new task from its defaults. For example, StartDate 5 May with no
		/// EndDate opens as Timed, 5 to 7 May opens as Dates, and with neither StartsAt nor
		/// StartDate the mode is None.
		/// </summary>
		private TaskScheduleMode GetDefaultScheduleMode()
		{
			// An exact start wins over dates.
			if (defaults.StartsAt != null)
			{
				return TaskScheduleMode.Timed;
			}

			if (defaults.StartDate == null)
			{
				return TaskScheduleMode.None;
			}

			// A single day opens as an exact time; a range opens as dates.
			DateTime start = defaults.StartDate.Value.Date;
			DateTime end = (defaults.EndDate != null ? defaults.EndDate.Value : defaults.StartDate.Value).Date;
			return start == end ? TaskScheduleMode.Timed : TaskScheduleMode.Dates;
		}
		/// <summary>
		/// With a null task the defaults are shown (create mode). All pickers are filled whatever
		/// the mode, so switching the mode later keeps these values.
		/// </summary>
		private void ShowSchedule(TaskPlannerTask task)
		{
			TaskScheduleMode mode = task != null ? TaskEditorInput.GetMode(task) : GetDefaultScheduleMode();
			DateTime? start = task != null ? task.StartDate : defaults.StartDate;
			DateTime? end = task != null ? task.EndDate : defaults.EndDate;
			DateTimeOffset? startsAt = task != null ? task.StartsAt : defaults.StartsAt;
			int? duration = task != null ? task.DurationMinutes : defaults.DurationMinutes;

			StartDatePicker.SelectedDate = start;
			// With no end date the range ends on the start day, so a one-day range shows the same
			// date twice.
			EndDatePicker.SelectedDate = end != null ? end : start;

			DateTime? timedStart = startsAt != null ? TaskPlannerSchedule.ToLocal(startsAt.Value) : (DateTime?)null;
			// Without an exact start moment, the timed date picker takes the plain start date
			// instead.
			TimedDatePicker.SelectedDate = timedStart != null ? timedStart.Value.Date : start;

			// The moment is converted to the viewer's time before reading
			// the date and the clock time.
			StartTimeBox.Text = timedStart != null ? TaskEditorInput.FormatTime(timedStart.Value.TimeOfDay) : String.Empty;

			// A task or defaults without a duration show 60 minutes.
			DurationInput.SetMinutes(duration != null ? duration.Value : 60);

			NoDateRadio.IsChecked = mode == TaskScheduleMode.None;
			DatesRadio.IsChecked = mode == TaskScheduleMode.Dates;
			TimedRadio.IsChecked = mode == TaskScheduleMode.Timed;
			// Panels are updated here directly, because the radio Checked handlers return early
			// while isFilling is set.
			UpdateSchedulePanels();
		}
		private TaskScheduleMode GetSelectedScheduleMode()
		{
			if (TimedRadio.IsChecked == true)
			{
				return TaskScheduleMode.Timed;
			}

			// With neither Timed nor Dates checked, the mode is None.
			return DatesRadio.IsChecked == true ? TaskScheduleMode.Dates : TaskScheduleMode.None;
		}
		private void UpdateSchedulePanels()
		{
			TaskScheduleMode mode = GetSelectedScheduleMode();
			DatesPanel.Visibility = mode == TaskScheduleMode.Dates ? Visibility.Visible : Visibility.Collapsed;
			TimedPanel.Visibility = mode == TaskScheduleMode.Timed ? Visibility.Visible : Visibility.Collapsed;
			UpdateStartTimeAutoText();
		}
		// The "auto" hint hides as soon as a time is typed in.
		private void UpdateStartTimeAutoText()
		{
			StartTimeAutoText.Visibility = StartTimeBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
		}
		private void ScheduleMode_Checked(object sender, RoutedEventArgs e)
		{
			// The XAML initial state applies before the server context exists.
			if (context == null || isFilling)
			{
				return;
			}

			TaskScheduleMode mode = GetSelectedScheduleMode();

			// Switching to dates with an empty start picker takes the timed date, or today, as a
			// one-day range.
			if (mode == TaskScheduleMode.Dates && StartDatePicker.SelectedDate == null)
			{
				StartDatePicker.SelectedDate = TimedDatePicker.SelectedDate != null ? TimedDatePicker.SelectedDate.Value : DateTime.Today;
				EndDatePicker.SelectedDate = StartDatePicker.SelectedDate;
			}

			// The reverse: an empty timed date takes the range start, or today.
			if (mode == TaskScheduleMode.Timed && TimedDatePicker.SelectedDate == null)
			{
				TimedDatePicker.SelectedDate = StartDatePicker.SelectedDate != null ? StartDatePicker.SelectedDate.Value : DateTime.Today;
			}

			UpdateSchedulePanels();
			ClearScheduleErrors();

			// Only timed mode is re-checked right away, and errors are shown without taking focus.
			if (mode == TaskScheduleMode.Timed)
			{
				ShowTimeFieldErrors(TaskEditorInput.Validate(ReadSchedule()), false);
			}
		}
		private void DatePicker_Changed(object sender, SelectionChangedEventArgs e)
		{
			if (isFilling)
			{
				return;
			}

			ClearScheduleErrors();
		}
		private void ScheduleText_Changed(object sender, TextChangedEventArgs e)
		{
			// The auto hint is refreshed before the guard, so it also follows text set while
			// filling.
			UpdateStartTimeAutoText();

			if (isFilling || context == null)
			{
				return;
			}

			ShowTimeFieldErrors(TaskEditorInput.Validate(ReadSchedule()), false);
		}
		private void DurationInput_ValueChanged(object sender, EventArgs e)
		{
			if (isFilling || context == null)
			{
				return;
			}

			ShowTimeFieldErrors(TaskEditorInput.Validate(ReadSchedule()), false);
		}
		// An empty start time is auto: on save it gets the first free
		// gap of the day.
		private async System.Threading.Tasks.Task<bool> FillAutoTimeAsync()
		{
			TaskScheduleValues values = ReadSchedule();

			if (!TaskEditorInput.IsTimeAuto(values))
			{
				return true;
			}

			DateTime day = values.StartDate.Value.Date;
			int minutes = values.DurationMinutes.Value;
			// The free gap is searched for the selected assignee (null when the choice has no id)
			// and the chosen duration; the edited task's id is passed, and it is null while
			// creating.
			ChatOperationResult<TimeSpan?> result = await new TaskTimeSlotService(context.Workspace).FindFreeStartAsync(day, (AssigneeList.SelectedItem as TaskEditorChoice)?.Id, minutes, editedTaskId);

			// The window may have closed during the await; returning false stops the save before
			// any server write.
			if (IsClosed)
			{
				return false;
			}

			if (!result.IsSuccessful)
			{
				System.Diagnostics.Trace.TraceWarning("[PLANEDITOR-010] Free time of the day could not be checked. " + result.ErrorCode);
				SetMessage(ScheduleError, TaskPlannerText.Get("Editor.FreeTimeCheckFailed", "Can't check the free time of this day.") + " " + TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
				return false;
			}

			// A null time means no gap of that length fits before midnight, so the time box is
			// marked and focused for a typed time.
			if (result.Value == null)
			{
				SetInvalid(StartTimeBox, true);
				SetMessage(ScheduleError, TaskPlannerText.Format("Editor.NoFreeTimeFormat", "There is no free {0} on {1} before midnight. Enter the start time or choose another day.", TaskPlannerText.FormatDuration(minutes), TaskPlannerText.FormatShortDate(day, false, System.Globalization.CultureInfo.CurrentCulture)));
				StartTimeBox.Focus();
				return false;
			}

			// The found time is written into the box, so the following ReadInput sends it like a
			// typed time.
			StartTimeBox.Text = TaskEditorInput.FormatTime(result.Value.Value);
			return true;
		}
		private TaskScheduleValues ReadSchedule()
		{
			TaskScheduleMode mode = GetSelectedScheduleMode();

			// The start date comes from the picker of the active mode, and the end date is set
			// only in dates mode, so a range end left in a hidden picker is never read otherwise.
			return new TaskScheduleValues
			{
				Mode = mode,
				StartDate = mode == TaskScheduleMode.Timed ? TimedDatePicker.SelectedDate : StartDatePicker.SelectedDate,
				EndDate = mode == TaskScheduleMode.Dates ? EndDatePicker.SelectedDate : (DateTime?)null,
				StartTimeText = StartTimeBox.Text,
				DurationMinutes = DurationInput.Minutes
			};
		}
		// Validates the schedule and shows the first error under it;
		// on a save focus goes to the wrong field.
		private bool ShowScheduleValidation()
		{
			TaskScheduleMode mode = GetSelectedScheduleMode();
			TaskScheduleValidation validation = TaskEditorInput.Validate(ReadSchedule());
			ClearScheduleErrors();
			// The start error marks whichever date picker is visible for the mode.
			SetInvalid(mode == TaskScheduleMode.Timed ? TimedDatePicker : StartDatePicker, !validation.IsStartDateValid);
			SetInvalid(EndDatePicker, !validation.IsEndDateValid);

			// Date errors stop the check, so time and duration errors are shown only once the
			// dates are valid.
			if (!validation.IsStartDateValid)
			{
				SetMessage(ScheduleError, TaskPlannerText.Get("Editor.StartDateRequired", "Choose a date."));
				return false;
			}

			if (!validation.IsEndDateValid)
			{
				SetMessage(ScheduleError, TaskPlannerText.Get("Editor.EndDateInvalid", "The end date can't be earlier than the start date."));
				return false;
			}

			ShowTimeFieldErrors(validation, true);
			return validation.IsValid;
		}
		// The start time and duration errors share one message line;
		// on a save focus goes to the first wrong field, the time first.
		private void ShowTimeFieldErrors(TaskScheduleValidation validation, bool isSaving)
		{
			bool isTimeInvalid = !validation.IsTimeValid;
			bool isDurationInvalid = !validation.IsDurationValid;
			SetInvalid(StartTimeBox, isTimeInvalid);
			DurationInput.SetInvalid(isDurationInvalid);
			SetMessage(ScheduleError, GetTimeFieldMessage(isTimeInvalid, isDurationInvalid));

			if (!isSaving)
			{
				return;
			}

			if (isTimeInvalid)
			{
				StartTimeBox.Focus();
			}
			else if (isDurationInvalid)
			{
				DurationInput.FocusHours();
			}
		}
		/// <summary>
		/// A time error wins the shared line over a duration error. Null when both are valid, which
		/// hides the line through SetMessage.
		/// </summary>
		private static string GetTimeFieldMessage(bool isTimeInvalid, bool isDurationInvalid)
		{
			if (isTimeInvalid)
			{
				return TaskPlannerText.Get("Editor.TimeInvalid", "Enter the start time as HH:mm, for example 09:30, or leave it empty.");
			}

			return isDurationInvalid ? TaskPlannerText.Get("Editor.DurationInvalid", "Enter a duration from 5 min to 8 h.") : null;
		}
		/// <summary>
		/// Hidden pickers are cleared too, so switching the mode leaves no red border behind.
		/// </summary>
		private void ClearScheduleErrors()
		{
			SetInvalid(StartDatePicker, false);
			SetInvalid(EndDatePicker, false);
			SetInvalid(TimedDatePicker, false);
			SetInvalid(StartTimeBox, false);
			DurationInput.SetInvalid(false);
			SetMessage(ScheduleError, null);
		}
	}
}
