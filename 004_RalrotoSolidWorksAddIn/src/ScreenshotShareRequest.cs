/*
 * Passes a screenshot share request from Save to a later Take call through one text file in the
 * RALROTO folder under local application data. Serialize writes a fixed header line and then
 * key=value lines, with one Draft line for each line of the draft text. Parse rebuilds the request
 * and joins those Draft lines again. Take reads the file and deletes it before parsing, so a saved
 * request is returned at most once. Take also discards a request whose timestamp is more than five
 * minutes from the current time in either direction.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class ScreenshotShareRequest
    {
        private const string FileName = "screenshot-share.txt";
        private const string ShareFolderName = "Shares";
        /// <summary>
        /// Parse rejects any text whose first line is not exactly this header.
        /// </summary>
        private const string Header = "RALROTO screenshot share 1";
        private const string CreatedKey = "Created";
        private const string SourceKey = "Source";
        private const string ImageKey = "Image";
        private const string DraftKey = "Draft";
        private const char Separator = '=';
        /// <summary>
        /// IsExpired checks the gap in both directions, so a Created time five minutes or more in
        /// the future is rejected as well.
        /// </summary>
        private static readonly TimeSpan MaximumAge = TimeSpan.FromMinutes(5);

        public ScreenshotShareRequest()
        {
            SourceName = "";
            ImagePath = "";
            DraftText = "";
            // Parse starts from this constructor, so a file with no Created line keeps the current
            // time and passes both IsComplete and IsExpired.
            CreatedUtc = DateTime.UtcNow;
        }

        public string SourceName { get; set; }

        public string ImagePath { get; set; }

        public string DraftText { get; set; }

        public DateTime CreatedUtc { get; set; }

        public string Serialize()
        {
            var text = new StringBuilder();
            text.AppendLine(Header);
            // The round-trip "o" format keeps the DateTimeKind, which ParseCreated reads back with
            // RoundtripKind.
            AppendValue(text, CreatedKey, CreatedUtc.ToString("o", CultureInfo.InvariantCulture));
            AppendValue(text, SourceKey, SourceName);
            AppendValue(text, ImageKey, ImagePath);
            // Each line of the draft becomes its own Draft entry, so "a\r\nb" writes Draft=a and
            // Draft=b. An empty draft still writes one "Draft=" line.
            foreach (var line in SplitLines(DraftText))
            {
                AppendValue(text, DraftKey, line);
            }
            return text.ToString();
        }

        public static ScreenshotShareRequest Parse(string text)
        {
            // The trailing line ending written by AppendLine leaves a final empty element, and
            // SetValue skips it because it has no separator.
            var lines = SplitLines(text);
            // Null text becomes "", whose single empty element fails the header comparison.
            if (lines.Length == 0 || lines[0] != Header)
            {
                return null;
            }
            var request = new ScreenshotShareRequest();
            // Draft values collect here in file order and are assigned only once all lines have
            // been read.
            var draft = new StringBuilder();
            for (var index = 1; index < lines.Length; index++)
            {
                SetValue(request, draft, lines[index]);
            }
            request.DraftText = draft.ToString();
            return request.IsComplete() ? request : null;
        }

        public bool IsExpired(DateTime nowUtc)
        {
            // Example: created at 12:00 and checked at 12:06 gives 6 minutes, which is more than
            // 5, so the request has expired. Checked at 11:54, the Created time is 6 minutes
            // ahead, so it has also expired.
            return (nowUtc - CreatedUtc) > MaximumAge
                || (CreatedUtc - nowUtc) > MaximumAge;
        }

        private static string[] SplitLines(string text)
        {
            // "\r\n" is listed before "\n" so that a CRLF pair splits once and leaves no stray
            // "\r".
            return (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        private static void AppendValue(StringBuilder text, string key, string value)
        {
            // Line breaks become spaces so one value cannot spill onto a new line and read as
            // another key. For example, "a\nImage=x" is written as "a Image=x".
            var cleanValue = (value ?? "").Replace("\r", " ").Replace("\n", " ");
            text.Append(key).Append(Separator).AppendLine(cleanValue);
        }

        private static void SetValue(ScreenshotShareRequest request, StringBuilder draft, string line)
        {
            // Only the first '=' splits the line, so values may contain '='. Lines with no key,
            // and unknown keys, are ignored. A repeated Source or Image key keeps the last value.
            var separator = line.IndexOf(Separator);
            if (separator <= 0)
            {
                return;
            }
            var key = line.Substring(0, separator);
            var value = line.Substring(separator + 1);
            if (key == CreatedKey)
            {
                request.CreatedUtc = ParseCreated(value);
            }
            else if (key == SourceKey)
            {
                request.SourceName = value;
            }
            else if (key == ImageKey)
            {
                request.ImagePath = value;
            }
            else if (key == DraftKey)
            {
                AppendDraftLine(draft, value);
            }
        }

        private static void AppendDraftLine(StringBuilder draft, string line)
        {
            // Lines are joined with Environment.NewLine, so on Windows a draft "a\nb" comes back
            // as "a\r\nb".
            if (draft.Length > 0)
            {
                draft.Append(Environment.NewLine);
            }
            draft.Append(line);
        }

        private static DateTime ParseCreated(string value)
        {
            DateTime created;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out created))
            {
                // MinValue marks a Created value that could not be parsed, and IsComplete rejects
                // it.
                return DateTime.MinValue;
            }
            // A UTC value stays the same, while local and unspecified values are converted from
            // local time.
            return created.ToUniversalTime();
        }

        private bool IsComplete()
        {
            // SourceName and DraftText may be empty. Only the image path and a parsed timestamp
            // are required.
            return ImagePath.Length > 0 && CreatedUtc != DateTime.MinValue;
        }

        public static bool Save(ScreenshotShareRequest request)
        {
            if (request == null)
            {
                return false;
            }
            try
            {
                var filePath = GetFilePath();
                // Creates the RALROTO folder if it is missing. Writing replaces any request that
                // has not yet been taken.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, request.Serialize(), Encoding.UTF8);
                return true;
            }
            catch (Exception problem) when (IsExpectedFileException(problem))
            {
                System.Diagnostics.Trace.TraceWarning("[SHAREREQ-001] The screenshot share request was not saved: " + problem.Message);
                return false;
            }
        }

        public static ScreenshotShareRequest Take()
        {
            try
            {
                var filePath = GetFilePath();
                // A missing file is the normal case when no request is waiting.
                if (!File.Exists(filePath))
                {
                    return null;
                }
                var text = File.ReadAllText(filePath, Encoding.UTF8);
                // Deleting before parsing discards malformed or expired files too, so they are not
                // read again on the next call.
                File.Delete(filePath);
                var request = Parse(text);
                return request == null || request.IsExpired(DateTime.UtcNow) ? null : request;
            }
            catch (Exception problem) when (IsExpectedFileException(problem))
            {
                System.Diagnostics.Trace.TraceWarning("[SHAREREQ-002] The screenshot share request was not read: " + problem.Message);
                return null;
            }
        }

        /// <summary>
        /// Only builds the path to the Shares folder. Nothing here creates it.
        /// </summary>
        public static string GetShareFolder()
        {
            return Path.Combine(GetProductFolder(), ShareFolderName);
        }

        private static string GetFilePath()
        {
            return Path.Combine(GetProductFolder(), FileName);
        }

        private static string GetProductFolder()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO");
        }

        /// <summary>
        /// Lists the exception types that path building and the File and Directory calls above can
        /// throw for I/O, access or invalid-path problems.
        /// </summary>
        private static bool IsExpectedFileException(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is System.Security.SecurityException
                || exception is ArgumentException
                || exception is NotSupportedException;
        }
    }
}
