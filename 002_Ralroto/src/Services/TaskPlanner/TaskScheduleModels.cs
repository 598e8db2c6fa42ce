/*
 * Editor layout and error codes for validating work days and their time intervals.
 */
namespace ralroto.Services.TaskPlanner
{
    // Selects the editor layout.
    internal enum TaskEditorMode { Create, Edit }

    internal enum WorkDayError { None, NoIntervals, TooManyIntervals }
    internal enum WorkIntervalError { None, InvalidStart, InvalidEnd, InvalidTimes, StartNotBeforeEnd, OverlapsPrevious }
}
