/*
 * Turns a diagnostic event's payload into JSON with JavaScriptSerializer and defines the 16 KB
 * size limit that the queue also checks.
 */
using System;
using System.Web.Script.Serialization;
using ralroto.Models.Diagnostics;

namespace ralroto.Services.Diagnostics
{
    /// <summary>
    /// Converts diagnostic events to the backend JSON object.
    /// </summary>
    internal sealed class DiagnosticEventSerializer
    {
        public const int MaximumPayloadBytes = 16 * 1024;

        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        public string Serialize(DiagnosticEvent diagnosticEvent)
        {
            if (diagnosticEvent == null)
            {
                throw new ArgumentNullException(nameof(diagnosticEvent));
            }

            return serializer.Serialize(diagnosticEvent.GetPayload());
        }

        public static bool IsWithinSizeLimit(string json)
        {
            // Counts UTF-8 bytes, not characters: 16384 ASCII characters pass, but a non-ASCII
            // character takes two or more bytes. Null, empty or whitespace JSON fails.
            return !string.IsNullOrWhiteSpace(json)
                && System.Text.Encoding.UTF8.GetByteCount(json) <= MaximumPayloadBytes;
        }
    }
}
