/*
 * Makes late-bound COM calls through Type.InvokeMember. Calls use US English culture and binding
 * flags chosen by the caller, and the target must be a COM object unless the invoker is built with
 * allowManagedTargets. COM, binding and missing-member failures are turned into
 * OfficeComException, with a dedicated message when Office reports that it is busy.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ralroto.Services.Office;
internal sealed class OfficeComInvoker {
    private readonly bool allowManagedTargets;
    public OfficeComInvoker(bool allowManagedTargets = false) => this.allowManagedTargets = allowManagedTargets;
    public object? Invoke(object target, string member, BindingFlags operation, OfficeComArguments arguments) {
        if (target is null) throw new OfficeComException("The Office COM target is null.");
        if (!allowManagedTargets && !Marshal.IsComObject(target)) throw new OfficeComException("Only Office COM objects can be used as invocation targets.");
        try {
            // OptionalParamBinding allows trailing optional parameters to be left out.
            // arguments.Values is passed as the array, so by-ref outputs are written back into it,
            // which is what the bridge reads as out arguments.
            return target.GetType().InvokeMember(member, BindingFlags.Public | BindingFlags.Instance | BindingFlags.OptionalParamBinding | operation,
                null, target, arguments.Values, arguments.GetModifiers(), CultureInfo.GetCultureInfo("en-US"), arguments.Names);
        }
        catch (TargetInvocationException exception) { throw CreateException(member, exception.InnerException ?? exception); }
        catch (Exception exception) when (exception is COMException or ArgumentException
            or (MissingMemberException or InvalidComObjectException)) { throw CreateException(member, exception); }
    }
    public object? GetProperty(object target, string member) =>
        Invoke(target, member, BindingFlags.GetProperty, new OfficeComArguments(0, null));

    public void SetProperty(object target, string member, object? value) =>
        Invoke(target, member, BindingFlags.SetProperty, new OfficeComArguments(0, null).AppendValue(value));

    private static OfficeComException CreateException(string member, Exception exception) {
        var hResult = exception.HResult;
        // These two HRESULTs get the busy message instead of the generic one.
        if (hResult is unchecked((int)0x80010001) or unchecked((int)0x8001010A))
            return new OfficeComException("Office is busy. Finish cell editing or close its dialog, then retry.", exception);
        // X8 prints the signed HResult as eight uppercase hex digits.
        return new OfficeComException($"Office member '{member}' failed (HRESULT 0x{hResult:X8}). Check the object, arguments and support in the installed Office version.", exception);
    }
}

/// <summary>
/// The bridge passes this message through unchanged in batch errors, while other exception types
/// there get a generic message.
/// </summary>
internal sealed class OfficeComException : Exception {
    public OfficeComException(string message) : base(message) { }
    public OfficeComException(string message, Exception inner) : base(message, inner) { }
}
