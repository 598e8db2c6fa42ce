/*
 * Holds one tool invocation as it moves through a chat. It is built either from a stored
 * dictionary or from a ChatToolRequest, which starts it in the requested status, and SetResult
 * later replaces its status, result and error together. Display helpers derive a title and an
 * error message. GetResultImages gathers images from the result payload and the attached Images
 * list into one list, skipping any image id it has already seen.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatToolCall
    {
        /// <summary>
        /// Status names for a call; SetResult copies whatever status string the result carries, so
        /// Status is not limited to these four.
        /// </summary>
        public const string StatusRequested = "requested";
        public const string StatusCompleted = "completed";
        public const string StatusFailed = "failed";
        public const string StatusRejected = "rejected";

        public string RequestId { get; set; }
        public string ToolCallId { get; set; }
        public string Tool { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public Dictionary<string, object> Arguments { get; set; }
        public Dictionary<string, object> Result { get; set; }
        public Dictionary<string, object> Error { get; set; }
        public List<ChatImageAttachment> Images { get; set; }

        public static ChatToolCall FromDictionary(Dictionary<string, object> data)
        {
            return new ChatToolCall
            {
                RequestId = JsonObjectReader.GetString(data, "request_id"),
                ToolCallId = JsonObjectReader.GetString(data, "tool_call_id"),
                Tool = JsonObjectReader.GetString(data, "tool"),
                Title = JsonObjectReader.GetString(data, "title"),
                Status = JsonObjectReader.GetString(data, "status"),
                Arguments = JsonObjectReader.GetObject(data, "arguments"),
                Result = JsonObjectReader.GetObject(data, "result"),
                Error = JsonObjectReader.GetObject(data, "error"),
                Images = ChatImageAttachment.FromList(JsonObjectReader.GetObjectList(data, "images"))
            };
        }

        public static ChatToolCall FromRequest(ChatToolRequest request)
        {
            if (request == null)
            {
                // A null request still yields a call, but it carries only the requested status and
                // no ids, tool or arguments.
                return new ChatToolCall { Status = StatusRequested };
            }

            return new ChatToolCall
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Tool = request.Tool,
                Title = request.Title,
                Status = StatusRequested,
                Arguments = request.Arguments
            };
        }

        /// <summary>
        /// A null result leaves the call unchanged; otherwise all three fields are overwritten, so
        /// an Error from an earlier result is cleared when the new result has none.
        /// </summary>
        public void SetResult(ChatToolResultData result)
        {
            if (result == null)
            {
                return;
            }

            Status = result.Status;
            Result = result.Result;
            Error = result.Error;
        }

        public string GetDisplayTitle()
        {
            // Whitespace-only values count as missing: Title "  " with Tool "x" shows "x", and
            // with neither set the title is "-".
            if (!string.IsNullOrWhiteSpace(Title))
            {
                return Title;
            }

            if (!string.IsNullOrWhiteSpace(Tool))
            {
                return Tool;
            }

            return "-";
        }

        public string GetErrorMessage()
        {
            return JsonObjectReader.GetString(Error, "message");
        }

        /// <summary>
        /// Sources are read in a fixed order: the single result image, then the result image list,
        /// then Images. A later image with an id already seen is dropped, so an image "img1" found
        /// both as the result image and in Images is kept only once, as its first copy.
        /// </summary>
        public List<ChatImageAttachment> GetResultImages()
        {
            var images = new List<ChatImageAttachment>();
            var seenImageIds = new HashSet<string>();

            AddResultImage(images, seenImageIds, ChatImageAttachment.FromDictionary(JsonObjectReader.GetObject(Result, "image")));
            foreach (var item in JsonObjectReader.GetObjectList(Result, "images"))
            {
                AddResultImage(images, seenImageIds, ChatImageAttachment.FromDictionary(item));
            }

            if (Images != null)
            {
                foreach (var image in Images)
                {
                    AddResultImage(images, seenImageIds, image);
                }
            }

            return images;
        }

        private static void AddResultImage(List<ChatImageAttachment> images, HashSet<string> seenImageIds, ChatImageAttachment image)
        {
            if (image == null || !image.IsImage())
            {
                return;
            }

            // HashSet.Add returns false for an id already present; images without an id bypass
            // this check and are always added.
            if (image.HasImageId() && !seenImageIds.Add(image.ImageId))
            {
                return;
            }

            images.Add(image);
        }
    }
}
