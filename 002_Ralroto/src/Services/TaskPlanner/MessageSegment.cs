/*
 * Immutable spans that MessageTokens.Parse produces and MessageTokens.Build joins back into a
 * body. Text segments hold their literal text with Id 0. Mention and task-link segments hold the
 * id and its token text rebuilt in canonical form, so a parsed token such as "@[user:007]" becomes
 * "@[user:7]".
 */
namespace ralroto.Services.TaskPlanner
{
    /// <summary>A span of a message body; literal text or a resolvable mention or task link.</summary>
    internal sealed class MessageSegment
    {
        private MessageSegment(MessageSegmentKind kind, string text, int id)
        {
            Kind = kind;
            // Null becomes empty, so Build can append any segment without a check.
            Text = text ?? "";
            Id = id;
        }

        public MessageSegmentKind Kind { get; }

        public string Text { get; }

        public int Id { get; }

        public static MessageSegment CreateText(string text)
        {
            return new MessageSegment(MessageSegmentKind.Text, text, 0);
        }

        public static MessageSegment CreateMention(int userId)
        {
            return new MessageSegment(MessageSegmentKind.Mention, MessageTokens.CreateMentionToken(userId), userId);
        }

        public static MessageSegment CreateTaskLink(int taskId)
        {
            return new MessageSegment(MessageSegmentKind.TaskLink, MessageTokens.CreateTaskToken(taskId), taskId);
        }
    }
}
