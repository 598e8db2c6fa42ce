/*
 * Carries the outcome of one send as two flags and an error code, and is built only through the
 * Success and Failure factories.
 */
namespace ralroto.Models.Diagnostics
{
    /// <summary>
    /// Represents a value-free result of attempting to send one diagnostic event.
    /// </summary>
    internal sealed class DiagnosticSendResult
    {
        public bool IsSuccessful { get; private set; }

        public bool IsRetryable { get; private set; }

        public string ErrorCode { get; private set; }

        public static DiagnosticSendResult Success()
        {
            return new DiagnosticSendResult
            {
                IsSuccessful = true
            };
        }

        /// <summary>
        /// Failure leaves IsSuccessful false and turns a null code into an empty string. Success
        /// leaves ErrorCode null and IsRetryable false.
        /// </summary>
        public static DiagnosticSendResult Failure(string errorCode, bool retryable)
        {
            return new DiagnosticSendResult
            {
                ErrorCode = errorCode ?? "",
                IsRetryable = retryable
            };
        }
    }
}
