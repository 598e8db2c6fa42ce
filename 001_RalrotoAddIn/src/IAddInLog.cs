/*
 * Three-level logging contract; warnings and errors also take an error code, errors an optional
 * exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ralroto.AddIn;

public interface IAddInLog
{
    void Info(string message);
    void Warning(string errorCode, string message);
    void Error(string errorCode, string message, Exception? exception);
}
