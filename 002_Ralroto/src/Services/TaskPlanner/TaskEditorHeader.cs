namespace ralroto.Services.TaskPlanner
{
    // Wording helpers for the task editor's window header — rules of the
    // screen only, no window or controls, so they can be tested on their own.
    internal static class TaskEditorHeader
    {
        /// <summary>
        /// Picks one of four titles from create versus edit and project versus task.
        /// </summary>
        public static string GetTitle(TaskEditorMode mode, bool isProject)
        {
            return mode == TaskEditorMode.Create
                ? (isProject
                    ? TaskPlannerText.Get("Editor.NewProjectTitle", "New project")
                    : TaskPlannerText.Get("Editor.NewTaskTitle", "New task"))
                : (isProject
                    ? TaskPlannerText.Get("Editor.EditProjectTitle", "Edit project")
                    : TaskPlannerText.Get("Editor.EditTaskTitle", "Edit task"));
        }

        public static string GetHint(TaskEditorMode mode, bool canEdit)
        {
            // Create mode ignores canEdit and always shows the fill-in hint.
            if (mode == TaskEditorMode.Create)
            {
                return TaskPlannerText.Format(
                    "Editor.CreateModeHintFormat",
                    "Not saved yet. Fill in the fields and click {0}.",
                    GetPrimaryButtonText(mode));
            }

            // In edit mode, a user without edit rights gets the view-only text, which names no
            // button.
            return canEdit
                ? TaskPlannerText.Format(
                    "Editor.EditModeHintFormat",
                    "Changes are applied when you click {0}.",
                    GetPrimaryButtonText(mode))
                : TaskPlannerText.Get("Editor.ViewOnlyHint", "View only. You can't change it.");
        }

        // "Create"/"Save" stand in for the button's own text, so the hints
        // follow it in the admin's language.
        public static string GetPrimaryButtonText(TaskEditorMode mode)
        {
            return mode == TaskEditorMode.Create
                ? TaskPlannerText.Get("Editor.CreateButton", "Create")
                : TaskPlannerText.Get("Editor.SaveButton", "Save");
        }

        // Why the type stays locked, or null when the choice is free: a
        // project is always at the top level, so a task under a parent cannot
        // become a project without moving it up first.
        public static string GetTypeLockReason(bool hasParent)
        {
            // At the top level the type stays free, and callers get null rather than an empty
            // text.
            if (!hasParent)
            {
                return null;
            }

            // The hint names the parent field and its top-level choice by their own localized
            // texts, so it matches what the window shows.
            return TaskPlannerText.Format(
                "Editor.ParentTypeHintFormat",
                "A project is always at the top level. To make this a project, choose \"{0}\" in \"{1}\".",
                TaskPlannerText.Get("Editor.NoParent", "No parent (top level)"),
                TaskPlannerText.Get("TaskEditorDialog.ParentLabel.Text", "Parent"));
        }
    }
}
