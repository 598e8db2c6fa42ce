/*
 * Immutable outcome of running a SOLIDWORKS macro, built only through its two factory methods.
 */
namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksMacroExecutionResult
    {
        public bool IsSuccessful { get; private set; }

        public int ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Success keeps the given code and an empty message, so callers can read ErrorMessage
        /// without a null check.
        /// </summary>
        public static SolidWorksMacroExecutionResult Success(
            int errorCode)
        {
            return new SolidWorksMacroExecutionResult
            {
                IsSuccessful = true,
                ErrorCode = errorCode,
                ErrorMessage = ""
            };
        }

        /// <summary>
        /// A null message is replaced with the generic SWMACRO-015 text, so a failed result always
        /// carries a message.
        /// </summary>
        public static SolidWorksMacroExecutionResult Failure(
            int errorCode,
            string message)
        {
            return new SolidWorksMacroExecutionResult
            {
                IsSuccessful = false,
                ErrorCode = errorCode,
                ErrorMessage = message ??
                    "[SWMACRO-015] Macro execution failed."
            };
        }
    }
}
