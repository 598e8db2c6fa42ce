/*
 * Builds a diagnostic record and turns it into a transport dictionary. The constructor rejects
 * blank identifying strings, stamps schema version 1, a fresh identifier and the current UTC time,
 * and copies the caller's data. GetPayload then flattens the record into snake_case keys for a
 * serializer. Every property has a private setter, so nothing outside the class reassigns them
 * once construction succeeds.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.Diagnostics
{
    /// <summary>
    /// Represents one privacy-reviewed diagnostic event before transport serialization.
    /// </summary>
    internal sealed class DiagnosticEvent
    {
        public DiagnosticEvent(
            string eventType,
            string severity,
            string application,
            string appVersion,
            IDictionary<string, object> data)
        {
            // Each check throws ArgumentException naming the parameter when the value is null,
            // empty or only whitespace, so no property is assigned if any one fails.
            ValidateRequiredValue(eventType, "eventType");
            ValidateRequiredValue(severity, "severity");
            ValidateRequiredValue(application, "application");
            ValidateRequiredValue(appVersion, "appVersion");

            SchemaVersion = 1;
            // The "D" format gives 36 characters: 32 hex digits split by hyphens into groups of
            // 8-4-4-4-12.
            EventId = Guid.NewGuid().ToString("D");
            EventType = eventType;
            Severity = severity;
            // The round-trip "o" format keeps the UTC marker and fractional seconds, so the string
            // parses back to the same instant.
            OccurredAtUtc = DateTime.UtcNow.ToString("o");
            Application = application;
            AppVersion = appVersion;
            // Copying keeps later edits to the caller's dictionary out of the event. A null
            // argument becomes an empty dictionary, and the copy uses the default case-sensitive
            // comparer whatever the source used.
            Data = data == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(data);
        }

        public int SchemaVersion { get; private set; }

        public string EventId { get; private set; }

        public string EventType { get; private set; }

        public string Severity { get; private set; }

        public string OccurredAtUtc { get; private set; }

        public string Application { get; private set; }

        public string AppVersion { get; private set; }

        public Dictionary<string, object> Data { get; private set; }

        public Dictionary<string, object> GetPayload()
        {
            // Each call builds a new dictionary with a second copy of Data, so editing the payload
            // leaves the event unchanged.
            return new Dictionary<string, object>
            {
                { "schema_version", SchemaVersion },
                { "event_id", EventId },
                { "event_type", EventType },
                { "severity", Severity },
                { "occurred_at_utc", OccurredAtUtc },
                { "application", Application },
                { "app_version", AppVersion },
                { "data", new Dictionary<string, object>(Data) }
            };
        }

        private static void ValidateRequiredValue(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Diagnostic event value is required.", name);
            }
        }
    }
}
