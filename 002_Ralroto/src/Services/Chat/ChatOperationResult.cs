/*
 * Wraps an operation outcome as either a value or an error message with a code. Instances are
 * built through the Success and Failure factory methods.
 */
namespace ralroto.Services.Chat
{
    /// <summary>
    /// Carries a value or a safe error description out of a service operation.
    /// </summary>
    internal sealed class ChatOperationResult<T>
    {
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }
        public T Value { get; set; }

        public static ChatOperationResult<T> Success(T value)
        {
            // Success sets both error fields to empty strings rather than null.
            return new ChatOperationResult<T>
            {
                IsSuccessful = true,
                Value = value,
                ErrorMessage = "",
                ErrorCode = ""
            };
        }

        /// <summary>
        /// A null message becomes a generic text and a null code becomes an empty string, so a
        /// failure never carries null error text. Value keeps its default.
        /// </summary>
        public static ChatOperationResult<T> Failure(string message, string code)
        {
            return new ChatOperationResult<T>
            {
                IsSuccessful = false,
                ErrorMessage = message ?? "Operation failed.",
                ErrorCode = code ?? ""
            };
        }
    }
}
