/*
 * Turns a live-event envelope into a flat object. It copies the event name, the request id and the
 * data object from the top level, and lifts the code, message and user message out of a nested
 * "error" object.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatLiveEvent
    {
        public string EventName { get; set; }

        public string RequestId { get; set; }

        public Dictionary<string, object> Data { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorUserMessage { get; set; }

        public static ChatLiveEvent FromDictionary(Dictionary<string, object> envelope)
        {
            var result = new ChatLiveEvent
            {
                EventName = JsonObjectReader.GetString(envelope, "event"),
                RequestId = JsonObjectReader.GetString(envelope, "request_id"),
                Data = JsonObjectReader.GetObject(envelope, "data")
            };
            // The error object is read whether or not the envelope has one, so the three error
            // fields are filled from whatever the reader returns for an absent object.
            var error = JsonObjectReader.GetObject(envelope, "error");
            result.ErrorCode = JsonObjectReader.GetString(error, "code");
            result.ErrorMessage = JsonObjectReader.GetString(error, "message");
            result.ErrorUserMessage = JsonObjectReader.GetString(error, "user_message");
            return result;
        }
    }
}
