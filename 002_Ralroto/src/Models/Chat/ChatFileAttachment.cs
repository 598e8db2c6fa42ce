/*
 * Describes a file attachment on a chat message, both for files read back from the server and for
 * files prepared for upload. FromDictionary and FromList parse the server form. IsUploadable
 * checks the size and length limits, and ToUploadPayload builds the dictionary that is sent.
 * Download and upload need different fields, so each has its own readiness check.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatFileAttachment
    {
        public const int MaxUploadAttachments = 10;
        /// <summary>
        /// 20971520 is 20 × 1024 × 1024 bytes.
        /// </summary>
        public const int MaxUploadSizeBytes = 20971520;
        /// <summary>
        /// Base64 uses 4 characters for every 3 bytes, rounded up, so 20971520 bytes encode to
        /// 6990507 × 4 = 27962028 characters.
        /// </summary>
        public const int MaxUploadBase64Length = 27962028;

        public string FileId { get; set; }

        public string Name { get; set; }

        public string MimeType { get; set; }

        public long? SizeBytes { get; set; }

        public string SourceType { get; set; }

        public string CreatedAt { get; set; }

        public string DataBase64 { get; set; }

        /// <summary>
        /// Downloading needs the server's FileId and a display name, but no local data.
        /// </summary>
        public bool IsDownloadable()
        {
            return !String.IsNullOrWhiteSpace(FileId) && !String.IsNullOrWhiteSpace(Name);
        }

        /// <summary>
        /// Uploading needs local content instead of a FileId: a name, a MIME type, a known size
        /// from 0 up to the byte limit, and base64 data no longer than the encoded limit.
        /// </summary>
        public bool IsUploadable()
        {
            return !String.IsNullOrWhiteSpace(Name)
                && !String.IsNullOrWhiteSpace(MimeType)
                && SizeBytes.HasValue
                && SizeBytes.Value >= 0
                && SizeBytes.Value <= MaxUploadSizeBytes
                && DataBase64 != null
                && DataBase64.Length <= MaxUploadBase64Length;
        }

        /// <summary>
        /// Each null field is replaced by a default, so the payload never holds null values.
        /// FileId, SourceType and CreatedAt are not sent.
        /// </summary>
        public Dictionary<string, object> ToUploadPayload()
        {
            return new Dictionary<string, object>
            {
                { "type", "file" },
                { "name", Name ?? "" },
                { "mime_type", MimeType ?? "application/octet-stream" },
                { "size_bytes", SizeBytes ?? 0L },
                { "data_base64", DataBase64 ?? "" }
            };
        }

        public static ChatFileAttachment FromDictionary(Dictionary<string, object> data)
        {
            return new ChatFileAttachment
            {
                FileId = JsonObjectReader.GetString(data, "file_id"),
                Name = JsonObjectReader.GetString(data, "name"),
                MimeType = JsonObjectReader.GetString(data, "mime_type"),
                SizeBytes = GetNullableSize(data, "size_bytes"),
                SourceType = JsonObjectReader.GetString(data, "source_type"),
                CreatedAt = JsonObjectReader.GetString(data, "created_at"),
                DataBase64 = JsonObjectReader.GetString(data, "data_base64")
            };
        }

        public static List<ChatFileAttachment> FromList(List<Dictionary<string, object>> files)
        {
            var result = new List<ChatFileAttachment>();
            if (files == null) return result;
            foreach (var file in files) result.Add(FromDictionary(file));
            return result;
        }

        /// <summary>
        /// The raw value is turned into text and parsed as a whole number. Missing, null,
        /// non-integer (for example "10.5") and negative values all come back as null, so a bad
        /// size is treated as unknown.
        /// </summary>
        private static long? GetNullableSize(Dictionary<string, object> data, string key)
        {
            object rawValue;
            if (data == null || !data.TryGetValue(key, out rawValue) || rawValue == null) return null;
            long value;
            if (!Int64.TryParse(Convert.ToString(rawValue), out value) || value < 0) return null;
            return value;
        }
    }
}
