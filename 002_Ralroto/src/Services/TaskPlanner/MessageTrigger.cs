namespace ralroto.Services.TaskPlanner
{
    /// <summary>A partially written mention or task reference found before the caret.</summary>
    internal sealed class MessageTrigger
    {
        /// <summary>
        /// A null query becomes an empty string, so a bare symbol with nothing typed after it is
        /// still a trigger.
        /// </summary>
        public MessageTrigger(char symbol, int start, string query)
        {
            Symbol = symbol;
            Start = start;
            Query = query ?? "";
        }

        /// <summary>Symbol that opened the mention; '@' marks a user, '#' marks a task.</summary>
        public char Symbol { get; }

        /// <summary>Zero-based character index of the trigger symbol within the message text.</summary>
        public int Start { get; }

        /// <summary>Candidate search text typed after the trigger symbol; may be empty.</summary>
        public string Query { get; }
    }
}
