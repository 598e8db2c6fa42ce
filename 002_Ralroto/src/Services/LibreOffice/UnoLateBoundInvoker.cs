/*
 * Calls COM members by name through Type.InvokeMember reflection and reports every failure as a
 * LibreOfficeUnoException whose message is kept to one line of at most 500 characters. Property
 * reads and writes first try a direct property. When that member is reported missing, they retry
 * through getPropertyValue or setPropertyValue on the same target. GetIndex reads .NET arrays and
 * lists directly with bounds checks, and calls getByIndex on anything else.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ralroto.Services.LibreOffice
{
    /// <summary>
    /// Invokes UNO COM members without requiring LibreOffice COM interop assemblies.
    /// </summary>
    internal sealed class UnoLateBoundInvoker
    {
        /// <summary>
        /// IsMissingMember treats these two COM error codes, like MissingMemberException, as
        /// "member not found", and that triggers the property fallbacks.
        /// </summary>
        private const int DispMemberNotFound = unchecked((int)0x80020003);
        private const int DispUnknownName = unchecked((int)0x80020006);

        public object Invoke(object target, string method, params object[] arguments)
        {
            ValidateTarget(target, method);
            return InvokeMember(target, method, BindingFlags.InvokeMethod, arguments);
        }

        public object GetProperty(object target, string property)
        {
            ValidateTarget(target, property);
            try
            {
                // A property read passes a null argument list to InvokeMember.
                return InvokeMember(target, property, BindingFlags.GetProperty, null);
            }
            catch (Exception ex) when (IsMissingMember(ex))
            {
                // Reached only for a missing member; any other failure of the direct read
                // propagates unchanged.
                return Invoke(target, "getPropertyValue", property);
            }
        }

        public void SetProperty(object target, string property, object value)
        {
            ValidateTarget(target, property);
            try
            {
                InvokeMember(target, property, BindingFlags.SetProperty, new object[] { value });
            }
            catch (Exception ex) when (IsMissingMember(ex))
            {
                Invoke(target, "setPropertyValue", property, value);
            }
        }

        public object GetIndex(object target, int index)
        {
            // Negative indexes are rejected for every target kind, while the upper bound is
            // checked per kind below.
            if (index < 0)
            {
                throw new LibreOfficeUnoException("UNO index cannot be negative.");
            }

            var array = target as Array;
            if (array != null)
            {
                return GetArrayValue(array, index);
            }

            var list = target as IList;
            if (list != null)
            {
                return GetListValue(list, index);
            }

            // For COM containers the bounds check is left to getByIndex, and its failure surfaces
            // as a wrapped exception.
            return Invoke(target, "getByIndex", index);
        }

        private static object GetArrayValue(Array array, int index)
        {
            if (index >= array.Length)
            {
                throw new LibreOfficeUnoException("UNO array index is outside the result.");
            }

            return array.GetValue(index);
        }

        private static object GetListValue(IList list, int index)
        {
            if (index >= list.Count)
            {
                throw new LibreOfficeUnoException("UNO list index is outside the result.");
            }

            return list[index];
        }

        private static object InvokeMember(object target, string member, BindingFlags action, object[] arguments)
        {
            try
            {
                // The action flag (method, get or set) is combined with Instance|Public, and
                // argument conversion uses the invariant culture.
                return target.GetType().InvokeMember(
                    member,
                    BindingFlags.Instance | BindingFlags.Public | action,
                    null,
                    target,
                    arguments,
                    null,
                    CultureInfo.InvariantCulture,
                    null);
            }
            catch (TargetInvocationException ex)
            {
                // The reflection wrapper is unwrapped so that the message shows the error raised
                // by the COM member itself.
                throw CreateInvocationException(member, ex.InnerException ?? ex);
            }
            catch (Exception ex) when (!(ex is LibreOfficeUnoException))
            {
                // The filter lets an existing LibreOfficeUnoException propagate without being
                // wrapped a second time.
                throw CreateInvocationException(member, ex);
            }
        }

        private static LibreOfficeUnoException CreateInvocationException(string member, Exception exception)
        {
            return new LibreOfficeUnoException("LibreOffice UNO member '" + member + "' failed: " + GetSafeMessage(exception), exception);
        }

        private static string GetSafeMessage(Exception exception)
        {
            var message = exception?.Message ?? "Unknown UNO error.";
            // Line breaks become spaces so the message stays on one line, and a 700-character
            // message keeps only its first 500 characters.
            message = message.Replace('\r', ' ').Replace('\n', ' ').Trim();
            return message.Length <= 500 ? message : message.Substring(0, 500);
        }

        private static bool IsMissingMember(Exception exception)
        {
            // InvokeMember wraps failures, so the inner exception is what gets tested; for
            // example, a wrapped COMException carrying DispUnknownName counts as missing.
            var current = (exception as LibreOfficeUnoException)?.InnerException ?? exception;
            var comException = current as COMException;
            return current is MissingMemberException ||
                comException != null &&
                (comException.ErrorCode == DispMemberNotFound || comException.ErrorCode == DispUnknownName);
        }

        private static void ValidateTarget(object target, string member)
        {
            if (target == null)
            {
                throw new LibreOfficeUnoException("UNO target object is null.");
            }

            if (string.IsNullOrWhiteSpace(member))
            {
                throw new LibreOfficeUnoException("UNO member name is empty.");
            }
        }
    }
}
