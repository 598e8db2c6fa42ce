/*
 * Passes a request through one file in the RALROTO local application data folder. The request
 * names an assembly, a part path and the components to replace. Serialize writes a header and
 * key=value lines, with one Component line per name. Parse rebuilds the request and accepts it
 * only when every field is present and the timestamp parses. Take reads and deletes the file
 * before parsing, and returns nothing when the timestamp is more than two minutes from now in
 * either direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class StandardProductReplaceRequest
    {
        private const string FileName = "standard-product-replace.txt";
        private const string Header = "RALROTO standard product replace 1";
        private const string AssemblyKey = "Assembly";
        private const string PartKey = "Part";
        private const string ComponentKey = "Component";
        private const string CreatedKey = "Created";
        private const char Separator = '=';
        /// <summary>
        /// The check runs in both directions, so clock skew of more than two minutes also rejects a
        /// request.
        /// </summary>
        private static readonly TimeSpan MaximumAge = TimeSpan.FromMinutes(2);

        public StandardProductReplaceRequest()
        {
            AssemblyName = "";
            PartPath = "";
            ComponentNames = new List<string>();
            // A parsed file with no Created line keeps this current time and is therefore accepted
            // as fresh.
            CreatedUtc = DateTime.UtcNow;
        }

        public string AssemblyName { get; set; }

        public string PartPath { get; set; }

        /// <summary>
        /// The setter is private, so callers fill this list in place instead of replacing it.
        /// </summary>
        public List<string> ComponentNames { get; private set; }

        public DateTime CreatedUtc { get; set; }

        public string Serialize()
        {
            var text = new StringBuilder();
            text.AppendLine(Header);
            AppendValue(text, AssemblyKey, AssemblyName);
            AppendValue(text, PartKey, PartPath);
            // Written with the round-trip "o" format so that ParseCreated can restore the exact
            // instant and its kind.
            AppendValue(text, CreatedKey, CreatedUtc.ToString("o", CultureInfo.InvariantCulture));
            // Names are written in list order. An empty name still writes "Component=", but Parse
            // drops it.
            foreach (var name in ComponentNames)
            {
                AppendValue(text, ComponentKey, name);
            }
            return text.ToString();
        }

        public static StandardProductReplaceRequest Parse(string text)
        {
            // CRLF is matched before LF, and null text fails the header test that follows.
            var lines = (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length == 0 || lines[0] != Header)
            {
                return null;
            }
            var request = new StandardProductReplaceRequest();
            for (var index = 1; index < lines.Length; index++)
            {
                SetValue(request, lines[index]);
            }
            // Returns null instead of a partly filled request.
            return request.IsComplete() ? request : null;
        }

        public bool IsExpired(DateTime nowUtc)
        {
            // Example: created at 10:00 and checked at 10:02:30 gives 2.5 minutes, which is more
            // than 2, so the request has expired.
            return (nowUtc - CreatedUtc) > MaximumAge
                || (CreatedUtc - nowUtc) > MaximumAge;
        }

        private static void AppendValue(StringBuilder text, string key, string value)
        {
            // Line breaks become spaces so a value cannot create extra key lines.
            var cleanValue = (value ?? "").Replace("\r", " ").Replace("\n", " ");
            text.Append(key).Append(Separator).AppendLine(cleanValue);
        }

        private static void SetValue(StandardProductReplaceRequest request, string line)
        {
            // The key ends at the first '=', and lines with no key or an unknown key are ignored.
            // Assembly and Part keep their last value, while Component lines accumulate.
            var separator = line.IndexOf(Separator);
            if (separator <= 0)
            {
                return;
            }
            var key = line.Substring(0, separator);
            var value = line.Substring(separator + 1);
            if (key == AssemblyKey)
            {
                request.AssemblyName = value;
            }
            else if (key == PartKey)
            {
                request.PartPath = value;
            }
            else if (key == ComponentKey && value.Length > 0)
            {
                request.ComponentNames.Add(value);
            }
            else if (key == CreatedKey)
            {
                request.CreatedUtc = ParseCreated(value);
            }
        }

        private static DateTime ParseCreated(string value)
        {
            DateTime created;
            // A failed parse gives MinValue, which makes IsComplete false.
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out created))
            {
                return DateTime.MinValue;
            }
            return created.ToUniversalTime();
        }

        private bool IsComplete()
        {
            // All four fields are required.
            return AssemblyName.Length > 0
                && PartPath.Length > 0
                && ComponentNames.Count > 0
                && CreatedUtc != DateTime.MinValue;
        }

        public static bool Save(StandardProductReplaceRequest request)
        {
            if (request == null)
            {
                return false;
            }
            try
            {
                var filePath = GetFilePath();
                // Creates the folder first so that WriteAllText does not fail on a first run.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, request.Serialize(), Encoding.UTF8);
                return true;
            }
            catch (Exception problem) when (IsExpectedFileException(problem))
            {
                System.Diagnostics.Trace.TraceWarning("[REPLACEREQ-001] The replace request was not saved: " + problem.Message);
                return false;
            }
        }

        public static StandardProductReplaceRequest Take()
        {
            try
            {
                var filePath = GetFilePath();
                if (!File.Exists(filePath))
                {
                    return null;
                }
                var text = File.ReadAllText(filePath, Encoding.UTF8);
                // The file is deleted before parsing, so a bad or stale request is consumed rather
                // than read again.
                File.Delete(filePath);
                var request = Parse(text);
                return request == null || request.IsExpired(DateTime.UtcNow) ? null : request;
            }
            catch (Exception problem) when (IsExpectedFileException(problem))
            {
                System.Diagnostics.Trace.TraceWarning("[REPLACEREQ-002] The replace request was not read: " + problem.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses the same RALROTO folder as ScreenshotShareRequest with a different file name, so
        /// pending requests of the two kinds do not overwrite each other.
        /// </summary>
        private static string GetFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO",
                FileName);
        }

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
