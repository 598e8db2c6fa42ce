using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>Splits a message body into plain fragments and mention or task-link references.</summary>
    internal static class MessageTokens
    {
        /// <summary>
        /// Up to 19 digits matches the length of long values, but CreateToken then rejects anything
        /// outside int, and that text stays literal.
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(
            @"@\[user:(\d{1,19})\]|#\[task:(\d{1,19})\]",
            RegexOptions.CultureInvariant);

        /// <summary>Mention token symbol. The same character also marks a user in a mention search.</summary>
        public const char MentionSymbol = '@';

        /// <summary>Task-link token symbol. The same character also marks a task in a task search.</summary>
        public const char TaskSymbol = '#';

        /// <summary>Largest message body the application will send.</summary>
        public const int MaxBodyLength = 4000;

        /// <summary>Largest number of distinct users, and separately distinct tasks, one message may reference.</summary>
        public const int MaxTokensPerKind = 20;

        /// <summary>Longest search text to the right of a trigger symbol; longer runs are ordinary prose.</summary>
        public const int MaxTriggerQueryLength = 30;

        // Characters that may stand immediately to the left of a trigger symbol.
        private const string TriggerPrefixes = "([{\"'";

        public static List<MessageSegment> Parse(string body)
        {
            var segments = new List<MessageSegment>();
            string source = body ?? "";
            int cursor = 0;
            // Matches that do not yield a token are skipped without moving cursor, so their text
            // joins the next literal fragment.
            foreach (Match match in TokenPattern.Matches(source))
            {
                MessageSegment token = CreateToken(match);
                if (token == null)
                    continue;
                // Text between the previous token and this match; AddText drops it when it is
                // empty, so adjacent tokens give no empty segments.
                AddText(segments, source.Substring(cursor, match.Index - cursor));
                segments.Add(token);
                cursor = match.Index + match.Length;
            }
            AddText(segments, source.Substring(cursor));
            return segments;
        }

        /// <summary>Reassembles segment text into a message body.</summary>
        public static string Build(IEnumerable<MessageSegment> segments)
        {
            var builder = new StringBuilder();
            foreach (MessageSegment segment in segments ?? Enumerable.Empty<MessageSegment>())
            {
                if (segment != null)
                    builder.Append(segment.Text);
            }
            return builder.ToString();
        }

        public static string CreateMentionToken(int userId)
        {
            return "@[user:" + userId.ToString(CultureInfo.InvariantCulture) + "]";
        }

        public static string CreateTaskToken(int taskId)
        {
            return "#[task:" + taskId.ToString(CultureInfo.InvariantCulture) + "]";
        }

        private static MessageSegment CreateToken(Match match)
        {
            int id;
            bool isMention = match.Groups[1].Success;
            // NumberStyles.None accepts digits only; an id above int.MaxValue, such as 9999999999,
            // fails here and the token stays plain text.
            if (!int.TryParse(isMention ? match.Groups[1].Value : match.Groups[2].Value,
                NumberStyles.None, CultureInfo.InvariantCulture, out id))
                return null;
            return isMention ? MessageSegment.CreateMention(id) : MessageSegment.CreateTaskLink(id);
        }

        private static void AddText(List<MessageSegment> segments, string text)
        {
            if (!string.IsNullOrEmpty(text))
                segments.Add(MessageSegment.CreateText(text));
        }

        /// <summary>
        /// Renders a body as clipboard-ready plain text, replacing each resolvable token with
        /// its display name. Unresolvable tokens keep their raw form.
        /// </summary>
        public static string ToPlainText(string body, Func<int, string> userName, Func<int, string> taskTitle)
        {
            var builder = new StringBuilder();
            foreach (MessageSegment segment in Parse(body))
            {
                builder.Append(GetPlainText(segment, userName, taskTitle));
            }
            return builder.ToString();
        }

        /// <summary>True when the body references no more distinct users and tasks than one message may carry.</summary>
        public static bool IsWithinTokenLimit(string body)
        {
            return CountDistinct(body, MessageSegmentKind.Mention) <= MaxTokensPerKind
                && CountDistinct(body, MessageSegmentKind.TaskLink) <= MaxTokensPerKind;
        }

        /// <summary>Counts distinct tokens of one kind; one person's repeated mentions are a single reference.</summary>
        public static int CountDistinct(string body, MessageSegmentKind kind)
        {
            // Repeated tokens for the same id count once, so mentioning one user five times counts
            // as 1 toward the limit.
            return Parse(body).Where(segment => segment.Kind == kind).Select(segment => segment.Id).Distinct().Count();
        }

        private static string GetPlainText(MessageSegment segment, Func<int, string> userName, Func<int, string> taskTitle)
        {
            if (segment.Kind == MessageSegmentKind.Text)
                return segment.Text;
            Func<int, string> resolver = segment.Kind == MessageSegmentKind.Mention ? userName : taskTitle;
            string name = resolver == null ? null : resolver(segment.Id);
            // A missing resolver or an empty name keeps the raw token such as "@[user:7]", so the
            // reference is not lost in the copied text.
            if (string.IsNullOrEmpty(name))
                return segment.Text;
            char symbol = segment.Kind == MessageSegmentKind.Mention ? MentionSymbol : TaskSymbol;
            return symbol + name;
        }

        /// <summary>
        /// Finds a partially written mention or task reference in the text before the caret.
        /// Returns null unless everything after the symbol still looks like a search that could
        /// still be in progress; once the text starts with a space, holds a double space or a line
        /// break, or has too many characters, the trigger is gone.
        /// </summary>
        public static MessageTrigger FindTrigger(string textBeforeCaret)
        {
            string source = textBeforeCaret ?? "";
            // The last symbol or line break decides; a line break after the symbol ends the
            // trigger, since a search cannot span lines.
            int start = source.LastIndexOfAny(new[] { MentionSymbol, TaskSymbol, '\n', '\r' });
            if (start < 0 || source[start] == '\n' || source[start] == '\r')
                return null;
            // A symbol inside a word, as in "mail@host", is no trigger; it must follow whitespace
            // or an opening bracket or quote.
            if (start > 0 && !IsTriggerBoundary(source[start - 1]))
                return null;
            string query = source.Substring(start + 1);
            if (!IsTriggerQuery(query))
                return null;
            return new MessageTrigger(source[start], start, query);
        }

        private static bool IsTriggerBoundary(char previous)
        {
            return char.IsWhiteSpace(previous) || TriggerPrefixes.IndexOf(previous) >= 0;
        }

        private static bool IsTriggerQuery(string query)
        {
            // At most 30 characters; a 31-character run after the symbol is taken as prose.
            if (query.Length > MaxTriggerQueryLength)
                return false;
            if (query.Length > 0 && char.IsWhiteSpace(query[0]))
                return false;
            // Single spaces are allowed so multi-word names can be searched; a double space ends
            // the search.
            return query.IndexOf("  ", StringComparison.Ordinal) < 0;
        }
    }
}
