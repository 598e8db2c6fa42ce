/*
 * An exception that carries a short code string, such as "ADDINSTORE-005", next to its message, so
 * callers can log or report the code; a null code is stored as "".
 */
using System;

namespace ralroto.Services.AddIns
{
    internal sealed class AddInStoreException : Exception
    {
        public AddInStoreException(string code, string message)
            : base(message)
        {
            Code = code ?? "";
        }

        public AddInStoreException(string code, string message, Exception innerException)
            : base(message, innerException)
        {
            Code = code ?? "";
        }

        public string Code { get; }
    }
}
