namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Outcome of an install or removal: a status such as "installed" or "removal_scheduled" on
    /// success, an error code and message on failure.
    /// </summary>
    internal sealed class AddInOperationResult
    {
        public bool IsSuccessful { get; private set; }

        public string Status { get; private set; } = "";

        public string ErrorCode { get; private set; } = "";

        public string Message { get; private set; } = "";

        public AddInRecord Record { get; private set; }

        public static AddInOperationResult Success(string status, AddInRecord record)
        {
            return new AddInOperationResult { IsSuccessful = true, Status = status ?? "", Record = record };
        }

        public static AddInOperationResult Failure(string errorCode, string message, AddInRecord record = null)
        {
            return new AddInOperationResult { ErrorCode = errorCode ?? "", Message = message ?? "", Record = record };
        }
    }
}
