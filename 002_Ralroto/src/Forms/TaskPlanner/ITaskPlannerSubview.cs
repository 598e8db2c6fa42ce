/*
 * Contract for task planner subviews: attach to a shared context, detach, react when shown, supply
 * new-task defaults and navigate to a target.
 */
namespace ralroto.Forms.TaskPlanner;

internal interface ITaskPlannerSubview
{
    void Attach(TaskPlannerContext context);
    void Detach();
    void OnShown();

    Models.TaskPlanner.TaskEditorDefaults GetNewTaskDefaults();

    void Navigate(Models.TaskPlanner.TaskPlannerTarget target);
}
