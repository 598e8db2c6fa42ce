/*
 * Keeps serialized diagnostic events as one JSON file per event id in a local folder, by default
 * LocalApplicationData\RALROTO\DiagnosticsQueue, so they can be sent later. TryEnqueue writes a
 * .tmp file, moves it into place, then trims the folder to its 50 newest files. GetPendingFiles
 * lists queued files oldest first, TryRead loads one and checks its size, and Delete removes it.
 * File errors are logged through Trace and reported as false or an empty list rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ralroto.Services.Diagnostics
{
    /// <summary>
    /// Stores complete serialized diagnostic events until the API is reachable.
    /// </summary>
    internal sealed class DiagnosticEventQueueService
    {
        private const int MaximumQueuedEvents = 50;

        private static readonly Encoding Utf8WithoutBom = new UTF8Encoding(false);

        private readonly string queueDirectory;

        public DiagnosticEventQueueService()
            : this(GetDefaultQueueDirectory())
        {
        }

        internal DiagnosticEventQueueService(string queueDirectory)
        {
            if (string.IsNullOrWhiteSpace(queueDirectory))
            {
                throw new ArgumentException("Diagnostic queue directory is required.", nameof(queueDirectory));
            }

            this.queueDirectory = queueDirectory;
        }

        public bool TryEnqueue(string json, string eventId)
        {
            // Rejects empty or oversized JSON and event ids that are not GUIDs, since the id
            // becomes the file name.
            if (!DiagnosticEventSerializer.IsWithinSizeLimit(json) || !Guid.TryParse(eventId, out Guid parsedEventId))
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGQUEUE-001] Diagnostic event cannot be queued.");
                return false;
            }

            string eventPath = GetEventPath(parsedEventId);
            // Writing to a .tmp name first means a half-written file never matches the *.json
            // pattern used when listing and trimming.
            string temporaryPath = eventPath + ".tmp";

            try
            {
                Directory.CreateDirectory(queueDirectory);
                File.WriteAllText(temporaryPath, json, Utf8WithoutBom);
                MoveIntoQueue(temporaryPath, eventPath);
                TrimQueue();
                return true;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGQUEUE-002] Could not queue diagnostic event: " + exception.GetType().Name + ".");
                // Removes a leftover temporary file when writing or moving failed.
                TryDeleteFile(temporaryPath, "[DIAGQUEUE-003]");
                return false;
            }
        }

        public string[] GetPendingFiles()
        {
            try
            {
                if (!Directory.Exists(queueDirectory))
                {
                    return new string[0];
                }

                // Ordered by creation time so the oldest queued events are sent first.
                return Directory.GetFiles(queueDirectory, "*.json")
                    .OrderBy(File.GetCreationTimeUtc)
                    .ToArray();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGQUEUE-004] Could not enumerate diagnostic queue: " + exception.GetType().Name + ".");
                return new string[0];
            }
        }

        public bool TryRead(string filePath, out string json)
        {
            json = string.Empty;

            try
            {
                json = File.ReadAllText(filePath, Encoding.UTF8);
                // Empty or oversized content is reported as unreadable, and FlushPendingAsync
                // answers that by deleting the file.
                return DiagnosticEventSerializer.IsWithinSizeLimit(json);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGQUEUE-005] Could not read queued diagnostic event: " + exception.GetType().Name + ".");
                return false;
            }
        }

        public void Delete(string filePath)
        {
            TryDeleteFile(filePath, "[DIAGQUEUE-006]");
        }

        private string GetEventPath(Guid eventId)
        {
            // Format N gives 32 hex digits without hyphens, so the same event id always maps to
            // the same file name.
            return Path.Combine(queueDirectory, eventId.ToString("N") + ".json");
        }

        private static void MoveIntoQueue(string temporaryPath, string targetPath)
        {
            // An event already queued under this id is kept as it is and the new copy is
            // discarded, so repeats of one id stay a single file.
            if (File.Exists(targetPath))
            {
                File.Delete(temporaryPath);
                return;
            }

            File.Move(temporaryPath, targetPath);
        }

        private void TrimQueue()
        {
            try
            {
                FileInfo[] files = new DirectoryInfo(queueDirectory)
                    .GetFiles("*.json")
                    .OrderBy(file => file.CreationTimeUtc)
                    .ToArray();

                // Drops the oldest files beyond 50: with 53 files overflow is 3 and the three
                // earliest-created are deleted. With 50 or fewer, overflow is zero or negative and
                // nothing is deleted.
                int overflow = files.Length - MaximumQueuedEvents;
                for (int index = 0; index < overflow; index++)
                {
                    files[index].Delete();
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DIAGQUEUE-007] Could not trim diagnostic queue: " + exception.GetType().Name + ".");
            }
        }

        private static void TryDeleteFile(string filePath, string errorCode)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning(errorCode + " Could not delete diagnostic queue file: " + exception.GetType().Name + ".");
            }
        }

        private static string GetDefaultQueueDirectory()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO",
                "DiagnosticsQueue");
        }
    }
}
