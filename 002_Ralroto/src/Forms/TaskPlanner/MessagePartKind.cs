/*
 * Kinds of parts that a task planner message is made of.
 */
namespace ralroto.Forms.TaskPlanner;

internal enum MessagePartKind
{
    Text,
    Mention,
    TaskChip,
    Deleted
}
