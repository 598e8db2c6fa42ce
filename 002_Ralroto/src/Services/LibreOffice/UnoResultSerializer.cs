/*
 * Converts values returned from UNO calls into JSON-friendly values. Null, booleans and numbers
 * pass through, strings are length-checked, and a DateTime becomes an ISO round-trip string.
 * Dictionaries become string-keyed dictionaries, other enumerables become arrays, and any
 * remaining object becomes a descriptor with "$uno_kind" "object", its runtime type and, when
 * available, its implementation name. Depth, the total item count and string length are bounded,
 * and going past any bound throws. The item counter is instance state that is reset at the start
 * of each Serialize call and shared by that call's recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ralroto.Services.LibreOffice
{
    /// <summary>
    /// Converts UNO COM results into bounded JSON-friendly values.
    /// </summary>
    internal sealed class UnoResultSerializer
    {
        /// <summary>
        /// Each dictionary or enumerable level adds one, and a value reached at depth 17 throws.
        /// </summary>
        private const int MaxDepth = 16;
        /// <summary>
        /// Counts dictionary entries and enumerable elements across the whole result, nested ones
        /// included, so the 10,001st item throws.
        /// </summary>
        private const int MaxItemCount = 10000;
        /// <summary>
        /// Strings longer than 1,048,576 characters throw instead of being returned.
        /// </summary>
        private const int MaxStringLength = 1048576;
        private readonly UnoLateBoundInvoker invoker;
        private int itemCount;

        /// <summary>
        /// Initializes a result serializer.
        /// </summary>
        /// <param name="invoker">Late-bound member invoker.</param>
        public UnoResultSerializer(UnoLateBoundInvoker invoker)
        {
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        /// <summary>
        /// Serializes a UNO invocation result.
        /// </summary>
        /// <param name="value">Result from InvokeMember.</param>
        /// <returns>Dictionary, array, primitive value, or object descriptor.</returns>
        public object Serialize(object value)
        {
            // The reset must come first, or counts from an earlier Serialize call would carry over
            // into this one.
            itemCount = 0;
            return SerializeValue(value, 0);
        }

        private object SerializeValue(object value, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new LibreOfficeUnoException("UNO result nesting is too deep.");
            }

            if (value == null || value is bool || IsNumber(value))
            {
                return value;
            }

            // Strings are tested before IEnumerable, since a string also enumerates its characters
            // and would otherwise become a character array.
            if (value is string text)
            {
                return SerializeString(text);
            }

            if (value is DateTime dateTime)
            {
                return dateTime.ToString("O", CultureInfo.InvariantCulture);
            }

            // IDictionary is tested before IEnumerable because dictionaries are enumerable too and
            // would otherwise lose their keys.
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                return SerializeDictionary(dictionary, depth + 1);
            }

            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                return SerializeEnumerable(enumerable, depth + 1);
            }

            return CreateObjectDescriptor(value);
        }

        private static string SerializeString(string value)
        {
            if (value.Length > MaxStringLength)
            {
                throw new LibreOfficeUnoException("UNO result string is too large.");
            }

            return value;
        }

        private Dictionary<string, object> SerializeDictionary(IDictionary values, int depth)
        {
            var dictionary = new Dictionary<string, object>(StringComparer.Ordinal);
            foreach (DictionaryEntry item in values)
            {
                CountItem();
                // Keys are turned into text with Convert.ToString, so two keys with the same text
                // keep only the later value.
                dictionary[Convert.ToString(item.Key) ?? ""] = SerializeValue(item.Value, depth);
            }

            return dictionary;
        }

        private object[] SerializeEnumerable(IEnumerable values, int depth)
        {
            var list = new List<object>();
            foreach (var item in values)
            {
                CountItem();
                list.Add(SerializeValue(item, depth));
            }

            return list.ToArray();
        }

        private Dictionary<string, object> CreateObjectDescriptor(object value)
        {
            var descriptor = new Dictionary<string, object>
            {
                { "$uno_kind", "object" },
                { "runtime_type", value.GetType().FullName ?? value.GetType().Name }
            };

            // The implementation name is added only when the lookup returns non-empty text.
            var implementationName = TryGetImplementationName(value);
            if (implementationName.Length > 0)
            {
                descriptor["implementation_name"] = implementationName;
            }

            return descriptor;
        }

        private string TryGetImplementationName(object value)
        {
            try
            {
                // Any LibreOfficeUnoException from this call yields "", including the case where
                // the object has no such member.
                return Convert.ToString(invoker.Invoke(value, "getImplementationName")) ?? "";
            }
            catch (LibreOfficeUnoException)
            {
                return "";
            }
        }

        private void CountItem()
        {
            // The counter is incremented before the check, so exactly MaxItemCount items are
            // allowed.
            itemCount++;
            if (itemCount > MaxItemCount)
            {
                throw new LibreOfficeUnoException("UNO result is too large. Request a smaller Writer or Calc range.");
            }
        }

        private static bool IsNumber(object value)
        {
            // Covers the built-in integer and floating-point types plus decimal; any other type is
            // handled by the later checks in SerializeValue.
            return value is byte ||
                value is sbyte ||
                value is short ||
                value is ushort ||
                value is int ||
                value is uint ||
                value is long ||
                value is ulong ||
                value is float ||
                value is double ||
                value is decimal;
        }
    }
}
