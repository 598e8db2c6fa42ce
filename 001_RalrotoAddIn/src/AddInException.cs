/*
 * Carries an error code and a description as separate properties while also joining them into the
 * exception message as "[code] description".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ralroto.AddIn;

public sealed class AddInException : Exception
{
    public AddInException(string errorCode, string description)
        : base(string.Concat("[", errorCode, "] ", description))
    {
        // Nulls become empty strings; string.Concat in the base call also treats null as empty.
        ErrorCode = errorCode ?? "";
        Description = description ?? "";
    }

    public AddInException(string errorCode, string description, Exception innerException)
        : base(string.Concat("[", errorCode, "] ", description), innerException)
    {
        ErrorCode = errorCode ?? "";
        Description = description ?? "";
    }

    public string ErrorCode { get; }
    public string Description { get; }
}
