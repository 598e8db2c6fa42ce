using System;
using System.Collections.Generic;
using System.Windows;
using ralroto.Forms.Dialogs;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
	// TaskEditorDialog save, delete and reload: the create and update requests,
	// server checks, the two-stage update (fields first, then the column) and the
	// discard prompt.
	public partial class TaskEditorDialog
	{
		private void FocusFirstField()
		{
			// TitleBox is read-only only when the record can't be edited.
			if (TitleBox.IsReadOnly)
			{
				// There is nothing to edit here: focus goes to Cancel.
				CancelButton.Focus();
				return;
			}

			TitleBox.Focus();
			TitleBox.SelectAll();
		}
		private async void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Validation runs before the saving flag, so an invalid form leaves the button
			// enabled.
			if (isSaving || context == null || !ValidateFields())
			{
				return;
			}

			isSaving = true;
			SaveButton.IsEnabled = false;
			bool isSaved = false;

			try
			{
				isSaved = await SaveAsync();
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				// Expected service errors are returned in the result.
				// Catching here keeps the form active: async button clicks
				// don't have another place to show an error.
				System.Diagnostics.Trace.TraceWarning("[PLANEDITOR-009] Task could not be saved. " + ex.Message);
				ShowError(String.Empty, ex.Message);
			}
			finally
			{
				isSaving = false;
				// The button is enabled again even if edit rights would keep it off; the window
				// closes on success anyway.
				SaveButton.IsEnabled = true;
			}

			if (isSaved)
			{
				// Closing happens after the finally block, with isSaving already false.
				CloseWithoutPrompt();
			}
		}
		// Create or save; returns true only when the task was
		// saved on the server. An empty start time gets a real time first.
		private async System.Threading.Tasks.Task<bool> SaveAsync()
		{
			// The free-time search must finish first; a failed search or a day with no gap stops
			// the save.
			if (!await FillAutoTimeAsync())
			{
				return false;
			}

			return IsCreateMode ? await CreateAsync() : await UpdateAsync();
		}
		// The chosen column is sent with the new task, so it is created
		// right in that column.
		private async System.Threading.Tasks.Task<bool> CreateAsync()
		{
			TaskPlannerTaskInput newTask = ReadInput();
			// The column is sent only with a new task; an update moves it with a separate
			// operation.
			newTask.ColumnId = GetSelectedColumnId();

			ChatOperationResult<TaskPlannerTask> result = await context.Workspace.CreateTaskAsync(newTask);

			if (!IsSuccessful(result, "PLANEDITOR-003"))
			{
				return false;
			}

			CreatedTask = result.Value;
			return true;
		}
		// Fields and the column are changed with two server operations. If
		// both are changed, a failed column move is reported separately,
		// and the dialog doesn't close before the full result.
		private async System.Threading.Tasks.Task<bool> UpdateAsync()
		{
			TaskPlannerTaskInput changes = TaskPlannerTaskInput.CreateChanges(original, ReadInput());

			// With no field changes the update request is skipped and only the column may be
			// moved.
			if (changes.Fields.Count > 0)
			{
				ChatOperationResult<TaskPlannerTask> result = await context.Workspace.UpdateTaskAsync(original.Id, changes);

				if (!IsSuccessful(result, "PLANEDITOR-004"))
				{
					return false;
				}
			}

			int? columnId = GetSelectedColumnId();

			// If the fields were saved but the move fails, the fields stay saved and the editor
			// stays open.
			if (!columnId.HasValue || !IsColumnChanged())
			{
				return true;
			}

			ChatOperationResult<TaskPlannerMoveResult> moveResult = await context.Workspace.MoveTaskAsync(original.Id, columnId.Value, null, false);
			return IsSuccessful(moveResult, "PLANEDITOR-005");
		}
		// Deletion is confirmed first; the question names the subtasks
		// that go with the task.
		private async void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (original == null || isSaving || !original.CanEdit)
			{
				return;
			}

			string question = TaskBoardView.GetDeleteQuestion(original, taskService.GetSubtaskCount(original));
			MessageBoxResult answer = MessageBox.Show(this, question, TaskPlannerText.Get("Board.DeleteCaption", "Delete"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

			if (answer != MessageBoxResult.Yes)
			{
				return;
			}

			// The flag blocks saving and the discard question while the deletion runs.
			isSaving = true;
			ChatOperationResult<List<int>> result = await taskService.DeleteAsync(original);
			isSaving = false;

			if (IsSuccessful(result, "PLANEDITOR-006"))
			{
				CloseWithoutPrompt();
			}
		}
		// Logs and shows a rejected server operation; the editor stays open.
		private bool IsSuccessful<T>(ChatOperationResult<T> result, string logCode)
		{
			if (result.IsSuccessful)
			{
				return true;
			}

			System.Diagnostics.Trace.TraceWarning("[" + logCode + "] Task planner editor action was rejected. " + result.ErrorCode);
			ShowError(result.ErrorCode, result.ErrorMessage);
			return false;
		}
		private void ShowError(string errorCode, string serverMessage)
		{
			WpfWindowService.ShowDialog(new ErrorDetailsDialog(errorCode, TaskPlannerText.GetErrorMessage(errorCode, serverMessage)), this);
		}
		// Starts or stops the viewer's timer on the edited task; on success
		// the time block is refreshed from the board's copy of the task.
		private async void TimerButton_Click(object sender, RoutedEventArgs e)
		{
			TaskPlannerTask task = GetCurrentTask();

			if (task == null)
			{
				return;
			}

			TimerButton.IsEnabled = false;
			ChatOperationResult<bool> result = await taskService.ToggleTimerAsync(task);
			TimerButton.IsEnabled = true;

			// A failed toggle is reported even if the window closed meanwhile; the refresh is
			// skipped then.
			if (!IsSuccessful(result, "PLANEDITOR-007") || IsClosed)
			{
				return;
			}

			// The board copy carries the new timer state; the current record stays if the board
			// doesn't list the task.
			original = context.Workspace.FindTask(task.Id) ?? original;
			ShowTimeTracking();
		}
		// Opens the history of the edited task; unsaved changes are
		// confirmed first.
		private void ShowHistoryButton_Click(object sender, RoutedEventArgs e)
		{
			if (!editedTaskId.HasValue || !ConfirmDiscard())
			{
				return;
			}

			// The id is read before closing, and navigation happens after the window has closed.
			int id = editedTaskId.Value;
			CloseWithoutPrompt();
			context.Navigate(TaskPlannerTarget.ForHistory("task", id));
		}
		// The board's latest copy of the edited task, or the loaded one.
		private TaskPlannerTask GetCurrentTask()
		{
			if (!editedTaskId.HasValue)
			{
				return null;
			}

			return context.Workspace.FindTask(editedTaskId.Value) != null
				? context.Workspace.FindTask(editedTaskId.Value)
				: original;
		}
		private bool ConfirmDiscard()
		{
			// During a save or before the context exists, closing never asks.
			if (context == null || isSaving || !IsDirty())
			{
				return true;
			}

			MessageBoxResult result = MessageBox.Show(this, TaskPlannerText.Get("Editor.DiscardQuestion", "Discard your changes?"), Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			return result == MessageBoxResult.Yes;
		}
		private void CloseWithoutPrompt()
		{
			isClosingConfirmed = true;
			Close();
		}
	}
}
