/*
 * Defines the two exceptions of the LibreOffice services. One signals a missing installation,
 * which the permission service answers with no permission request. The other is a general UNO
 * failure with a user-facing message and an optional cause.
 */
using System;

namespace ralroto.Services.LibreOffice
{
    internal sealed class LibreOfficeNotInstalledException : Exception
    {
        public LibreOfficeNotInstalledException()
            : base("LibreOffice is not installed. Install LibreOffice to use Writer or Calc through UNO.")
        {
        }
    }

    internal class LibreOfficeUnoException : Exception
    {
        public LibreOfficeUnoException(string message)
            : base(message)
        {
        }

        public LibreOfficeUnoException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
