using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
	// TaskEditorDialog header texts: the type cards and the mode band.
	public partial class TaskEditorDialog : DesktopWindow
	{
		// Type card texts, also given to screen readers.
		private void SetTypeCardTexts()
		{
			TaskTypeTitle.Text = TaskPlannerText.GetEnumText("TaskType", "task");
			ProjectTypeTitle.Text = TaskPlannerText.GetEnumText("TaskType", "project");

			// Screen readers read the radio's name and help text, not the nested TextBlocks.
			AutomationProperties.SetName(TaskTypeRadio, TaskTypeTitle.Text);
			AutomationProperties.SetHelpText(TaskTypeRadio, TaskTypeDescription.Text);
			AutomationProperties.SetName(ProjectTypeRadio, ProjectTypeTitle.Text);
			AutomationProperties.SetHelpText(ProjectTypeRadio, ProjectTypeDescription.Text);
		}
		// The title band changes with the form state: mode color, title and hint.
		// TaskEditorHeader decides the text and the state key.
		private void UpdateModeHeader()
		{
			Title = TaskEditorHeader.GetTitle(EditorMode, ProjectTypeRadio.IsChecked == true);
			// The tag is "Create" or "Edit", which the ModeBandStyle triggers match to choose the
			// band color.
			ModeBand.Tag = EditorMode.ToString();
			ModeTitleText.Text = Title;
			ModeHintText.Text = TaskEditorHeader.GetHint(EditorMode, CanEditRecord);
		}
	}
}
