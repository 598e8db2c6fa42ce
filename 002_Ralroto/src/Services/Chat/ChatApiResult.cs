/*
 * Holds the outcome of one chat API call. Its factory methods give every result a non-null Data
 * dictionary and give errors a non-null ErrorCode and Message, although the public setters can
 * change these values later.
 */
using System.Collections.Generic;

namespace ralroto.Services.Chat
{
    // Normalizes successful and failed API responses.
    internal sealed class ChatApiResult
    {
        public bool IsSuccessful { get; set; }
        public int StatusCode { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public Dictionary<string, object> Data { get; set; }

        // Creates a successful result.
        public static ChatApiResult Success(int statusCode, Dictionary<string, object> data)
        {
            // A null data argument becomes an empty dictionary, so callers can look up keys
            // without a null check.
            return new ChatApiResult
            {
                IsSuccessful = true,
                StatusCode = statusCode,
                Message = "",
                Data = data ?? new Dictionary<string, object>()
            };
        }

        // Creates a failed result.
        public static ChatApiResult Error(int statusCode, string code, string message)
        {
            // Error results always carry an empty Data. A null message falls back to "Request
            // failed.", but an empty message is kept as it is.
            return new ChatApiResult
            {
                IsSuccessful = false,
                StatusCode = statusCode,
                ErrorCode = code ?? "",
                Message = message ?? GetDefaultErrorMessage(),
                Data = new Dictionary<string, object>()
            };
        }

        // Supplies the fallback error description.
        private static string GetDefaultErrorMessage()
        {
            return "Request failed.";
        }
    }
}
