/*
 * Describes an image attachment on a chat message. It can be parsed from server JSON, copied,
 * checked for whether it can be sent, and turned into the request payload. An image is recognised
 * by its type, a supported MIME type and either inline base64 data or a server ImageId. Only
 * images that carry inline data count as sendable. The width and height are kept only when they
 * are positive.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatImageAttachment
    {
        public const int MaxImageAttachments = 4;
        /// <summary>
        /// This is a cap on the base64 string length, not on the decoded byte count.
        /// </summary>
        public const int MaxBase64Length = 10485760;
        public const int MaxImageDimension = 8000;

        public string Type { get; set; }

        public string ImageId { get; set; }

        public string MimeType { get; set; }

        public string DataBase64 { get; set; }

        public string SourceType { get; set; }

        public string Detail { get; set; }

        public string Source { get; set; }

        public string Name { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public string CapturedAt { get; set; }

        /// <summary>
        /// Type, MIME type and detail fall back to "image", "image/png" and "high". Optional fields
        /// are added only when they have a value, and ImageId and SourceType are never sent.
        /// </summary>
        public Dictionary<string, object> ToPayload()
        {
            var payload = new Dictionary<string, object>
            {
                { "type", Type ?? "image" },
                { "mime_type", MimeType ?? "image/png" },
                { "data_base64", DataBase64 ?? "" },
                { "detail", String.IsNullOrWhiteSpace(Detail) ? "high" : Detail }
            };
            AddOptionalValue(payload, "source", Source);
            AddOptionalValue(payload, "name", Name);
            AddOptionalValue(payload, "width", Width);
            AddOptionalValue(payload, "height", Height);
            AddOptionalValue(payload, "captured_at", CapturedAt);
            return payload;
        }

        /// <summary>
        /// All eleven properties are strings or nullable ints, so the copy can be changed without
        /// affecting the original.
        /// </summary>
        public ChatImageAttachment Copy()
        {
            return new ChatImageAttachment
            {
                Type = Type,
                ImageId = ImageId,
                MimeType = MimeType,
                DataBase64 = DataBase64,
                SourceType = SourceType,
                Detail = Detail,
                Source = Source,
                Name = Name,
                Width = Width,
                Height = Height,
                CapturedAt = CapturedAt
            };
        }

        public static ChatImageAttachment FromDictionary(Dictionary<string, object> data)
        {
            return new ChatImageAttachment
            {
                Type = JsonObjectReader.GetString(data, "type"),
                ImageId = JsonObjectReader.GetString(data, "image_id"),
                MimeType = JsonObjectReader.GetString(data, "mime_type"),
                DataBase64 = JsonObjectReader.GetString(data, "data_base64"),
                SourceType = JsonObjectReader.GetString(data, "source_type"),
                Detail = JsonObjectReader.GetString(data, "detail"),
                Source = JsonObjectReader.GetString(data, "source"),
                Name = JsonObjectReader.GetString(data, "name"),
                Width = GetNullablePositiveInt(data, "width"),
                Height = GetNullablePositiveInt(data, "height"),
                CapturedAt = JsonObjectReader.GetString(data, "captured_at")
            };
        }

        /// <summary>
        /// Each entry is passed straight to FromDictionary. Unlike CopyAll, this method does not
        /// filter out null entries.
        /// </summary>
        public static List<ChatImageAttachment> FromList(List<Dictionary<string, object>> attachments)
        {
            var result = new List<ChatImageAttachment>();
            if (attachments == null) return result;

            foreach (var attachment in attachments)
            {
                result.Add(FromDictionary(attachment));
            }

            return result;
        }

        /// <summary>
        /// Null entries are dropped, so the result can be shorter than the input.
        /// </summary>
        public static List<ChatImageAttachment> CopyAll(IEnumerable<ChatImageAttachment> attachments)
        {
            var result = new List<ChatImageAttachment>();
            if (attachments == null) return result;

            foreach (var attachment in attachments)
            {
                if (attachment != null) result.Add(attachment.Copy());
            }

            return result;
        }

        /// <summary>
        /// The type must match "image" exactly and is case-sensitive, while the MIME check ignores
        /// case. An attachment that has only an ImageId still counts as an image.
        /// </summary>
        public bool IsImage()
        {
            return String.Equals(Type, "image", StringComparison.Ordinal)
                && IsSupportedMimeType(MimeType)
                && (HasContent() || HasImageId());
        }

        public bool HasContent()
        {
            return !String.IsNullOrWhiteSpace(DataBase64);
        }

        public bool HasImageId()
        {
            return !String.IsNullOrWhiteSpace(ImageId);
        }

        /// <summary>
        /// This is stricter than IsImage. An attachment with only an ImageId and no base64 data is
        /// an image but is not sendable.
        /// </summary>
        public bool IsSendable()
        {
            return IsImage() && HasContent();
        }

        public static bool IsSupportedMimeType(string mimeType)
        {
            return String.Equals(mimeType, "image/png", StringComparison.OrdinalIgnoreCase)
                || String.Equals(mimeType, "image/jpeg", StringComparison.OrdinalIgnoreCase)
                || String.Equals(mimeType, "image/webp", StringComparison.OrdinalIgnoreCase)
                || String.Equals(mimeType, "image/gif", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null int? boxes to null, so missing Width and Height values are skipped, just like
        /// null or blank strings.
        /// </summary>
        private static void AddOptionalValue(Dictionary<string, object> payload, string key, object value)
        {
            if (value == null) return;
            string text = value as string;
            if (text != null && String.IsNullOrWhiteSpace(text)) return;
            payload.Add(key, value);
        }

        /// <summary>
        /// Zero, negative, missing and non-integer values all become null. For example, a width of
        /// "0" yields null.
        /// </summary>
        private static int? GetNullablePositiveInt(Dictionary<string, object> data, string key)
        {
            object rawValue;
            if (data == null || !data.TryGetValue(key, out rawValue) || rawValue == null) return null;
            int value;
            if (!Int32.TryParse(Convert.ToString(rawValue), out value) || value <= 0) return null;
            return value;
        }
    }
}
