/*
 * Wraps a catalog request's outcome as a success flag, status code, error code, message and typed
 * value. Success and Error fill in defaults, and ToError carries a failure across to a result with
 * another value type.
 */
namespace ralroto.Models.StandardProducts
{
    /// <summary>
    /// Represents the structured outcome of a catalog API request.
    /// </summary>
    internal sealed class StandardProductApiResult<T>
    {
        public bool IsSuccessful { get; set; }

        public int StatusCode { get; set; }

        public string ErrorCode { get; set; }

        public string Message { get; set; }

        public T Value { get; set; }

        public static StandardProductApiResult<T> Success(int statusCode, T value)
        {
            return new StandardProductApiResult<T>
            {
                IsSuccessful = true,
                StatusCode = statusCode,
                Message = "",
                Value = value
            };
        }

        public static StandardProductApiResult<T> Error(
            int statusCode,
            string code,
            string message)
        {
            // A null code becomes "" and a null message becomes "Request failed.", so results from
            // this factory always carry message text.
            return new StandardProductApiResult<T>
            {
                IsSuccessful = false,
                StatusCode = statusCode,
                ErrorCode = code ?? "",
                Message = message ?? "Request failed."
            };
        }

        /// <summary>
        /// Copies status, code and message but drops Value. Called on a success result, it still
        /// yields IsSuccessful false, with ErrorCode "" (the null turned empty) and Message "".
        /// </summary>
        public StandardProductApiResult<TOther> ToError<TOther>()
        {
            return StandardProductApiResult<TOther>.Error(
                StatusCode,
                ErrorCode,
                Message);
        }
    }
}
