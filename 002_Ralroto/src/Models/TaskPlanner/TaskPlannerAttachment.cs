/*
 * Turns deserialized planner JSON objects into models for attachments, storage quota, upload
 * results and attachment pages. Each FromDictionary reads named keys through JsonObjectReader and
 * TaskPlannerJson. The result and page types hand their nested objects and list entries to the
 * attachment and storage parsers, so those parsers' rules for returning null carry over into the
 * containers.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerAttachment
    {
        public string Id { get; set; }
        public int BusinessAccountId { get; set; }
        public int ConversationId { get; set; }
        public int? MessageId { get; set; }
        public int? UserId { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public string Kind { get; set; }
        public long SizeBytes { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public bool HasThumbnail { get; set; }
        public bool IsDeleted { get; set; }
        public int? DeletedByUserId { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }

        /// <summary>
        /// Exact, case-sensitive comparison with "image"; any other kind, including null, is not an
        /// image.
        /// </summary>
        public bool IsImage => Kind == "image";

        public static TaskPlannerAttachment FromDictionary(Dictionary<string, object> data)
        {
            // Without an "id" value the whole attachment is treated as absent, and null is
            // returned instead of a partly filled object.
            if (!JsonObjectReader.HasValue(data, "id")) return null;

            return new TaskPlannerAttachment
            {
                Id = JsonObjectReader.GetString(data, "id"),
                BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id"),
                ConversationId = JsonObjectReader.GetInt(data, "conversation_id"),
                MessageId = JsonObjectReader.GetNullableInt(data, "message_id"),
                UserId = JsonObjectReader.GetNullableInt(data, "user_id"),
                Name = JsonObjectReader.GetString(data, "name"),
                MimeType = JsonObjectReader.GetString(data, "mime_type"),
                Kind = JsonObjectReader.GetString(data, "kind"),
                SizeBytes = TaskPlannerJson.GetLong(data, "size_bytes"),
                Width = JsonObjectReader.GetNullableInt(data, "width"),
                Height = JsonObjectReader.GetNullableInt(data, "height"),
                HasThumbnail = JsonObjectReader.GetBool(data, "has_thumbnail"),
                IsDeleted = JsonObjectReader.GetBool(data, "is_deleted"),
                DeletedByUserId = JsonObjectReader.GetNullableInt(data, "deleted_by_user_id"),
                CreatedAt = TaskPlannerJson.GetMoment(data, "created_at")
            };
        }
    }

    internal sealed class TaskPlannerStorage
    {
        public long UsedBytes { get; set; }
        public long QuotaBytes { get; set; }
        /// <summary>
        /// Taken as sent, not computed from quota minus used bytes.
        /// </summary>
        public long AvailableBytes { get; set; }
        public long MaxAttachmentBytes { get; set; }
        public int MaxAttachmentsPerMessage { get; set; }
        public bool IsCustomQuota { get; set; }

        public static TaskPlannerStorage FromDictionary(Dictionary<string, object> data)
        {
            // The presence of "quota_bytes" decides whether storage data exists; without it the
            // method returns null and reads no other field.
            if (!JsonObjectReader.HasValue(data, "quota_bytes")) return null;

            return new TaskPlannerStorage
            {
                UsedBytes = TaskPlannerJson.GetLong(data, "used_bytes"),
                QuotaBytes = TaskPlannerJson.GetLong(data, "quota_bytes"),
                AvailableBytes = TaskPlannerJson.GetLong(data, "available_bytes"),
                MaxAttachmentBytes = TaskPlannerJson.GetLong(data, "max_attachment_bytes"),
                MaxAttachmentsPerMessage = JsonObjectReader.GetInt(data, "max_attachments_per_message"),
                IsCustomQuota = JsonObjectReader.GetBool(data, "is_custom_quota")
            };
        }
    }

    internal sealed class TaskPlannerAttachmentResult
    {
        public TaskPlannerAttachment Attachment { get; set; }
        public TaskPlannerStorage Storage { get; set; }

        public static TaskPlannerAttachmentResult FromDictionary(Dictionary<string, object> data)
        {
            // Each property can be null on its own: the attachment when its nested object has no
            // id, the storage when its object has no quota_bytes.
            return new TaskPlannerAttachmentResult
            {
                Attachment = TaskPlannerAttachment.FromDictionary(JsonObjectReader.GetObject(data, "attachment")),
                Storage = TaskPlannerStorage.FromDictionary(JsonObjectReader.GetObject(data, "storage"))
            };
        }
    }

    internal sealed class TaskPlannerAttachmentPage
    {
        /// <summary>
        /// Starts as an empty list, so a page built directly has no null list; FromDictionary
        /// replaces it with the parsed list.
        /// </summary>
        public List<TaskPlannerAttachment> Attachments { get; set; } = new List<TaskPlannerAttachment>();
        public string Next { get; set; }

        public static TaskPlannerAttachmentPage FromDictionary(Dictionary<string, object> data)
        {
            return new TaskPlannerAttachmentPage
            {
                Attachments = TaskPlannerJson.GetList(data, "attachments", TaskPlannerAttachment.FromDictionary),
                Next = TaskPlannerJson.GetNullableString(data, "next")
            };
        }
    }
}
