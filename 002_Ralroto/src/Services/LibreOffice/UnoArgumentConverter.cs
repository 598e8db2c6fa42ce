/*
 * Turns argument values decoded from JSON (object arrays, string-keyed dictionaries and plain
 * scalars) into objects that LibreOffice UNO calls accept over COM. A dictionary that holds a
 * "$uno_kind" key is a descriptor. "struct" builds a UNO struct through the session and sets its
 * fields. "value" wraps a converted value in a typed value object. "out" and "inout" become value
 * objects set up as out parameters, and these are allowed only as top-level invocation arguments.
 * Each out wrapper is recorded with its argument index in UnoInvocationArguments, so that after
 * the call GetOutputValues can read it with "Get" and pass it through UnoResultSerializer.
 * Dispatch arguments given as one dictionary become an array of PropertyValue structs instead.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.LibreOffice
{
    /// <summary>
    /// Converts JSON-friendly argument descriptors into COM objects for UNO calls.
    /// </summary>
    internal sealed class UnoArgumentConverter
    {
        /// <summary>
        /// The trimmed string under this key chooses the conversion, and the comparison is
        /// case-sensitive, so "Struct" counts as an unknown kind and throws.
        /// </summary>
        private const string KindKey = "$uno_kind";
        /// <summary>
        /// Each nested array or descriptor adds one to the depth, and ConvertNestedValue throws
        /// once the depth goes above 16. An element of a seventeenth nested array is reached at
        /// depth 17 and throws.
        /// </summary>
        private const int MaxDepth = 16;
        /// <summary>
        /// The session creates the UNO structs and value objects, and the invoker performs every
        /// late-bound call on them.
        /// </summary>
        private readonly ILibreOfficeUnoSession session;
        private readonly UnoLateBoundInvoker invoker;

        /// <summary>
        /// Initializes a converter for one open LibreOffice session.
        /// </summary>
        /// <param name="session">Session that creates UNO service and value objects.</param>
        /// <param name="invoker">Late-bound member invoker.</param>
        public UnoArgumentConverter(ILibreOfficeUnoSession session, UnoLateBoundInvoker invoker)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        /// <summary>
        /// Converts the UNO args array from the tool registry.
        /// </summary>
        /// <param name="rawArguments">Dynamic JSON value object.</param>
        /// <returns>Converted method arguments and out-parameter wrappers.</returns>
        public UnoInvocationArguments ConvertInvocationArguments(object rawArguments)
        {
            // Anything that is not an object[] becomes an empty argument list, including null and
            // a single dictionary.
            var values = rawArguments as object[] ?? new object[0];
            var outputs = new List<UnoOutputArgument>();
            var converted = new object[values.Length];
            for (var index = 0; index < values.Length; index++)
            {
                // The index is passed down so that each out wrapper keeps its position in the
                // argument list; for example, [5, {"$uno_kind":"out"}] yields one output with
                // Index 1.
                converted[index] = ConvertTopLevelValue(values[index], index, outputs);
            }

            return new UnoInvocationArguments(converted, outputs);
        }

        /// <summary>
        /// Converts values passed to dispatch tools and creates an array of property values.
        /// </summary>
        /// <param name="rawArguments">Dictionary or argument array.</param>
        /// <returns>Dispatch argument array.</returns>
        public object[] ConvertDispatchArguments(object rawArguments)
        {
            if (rawArguments == null)
            {
                return new object[0];
            }

            // Dictionary form: each key becomes a PropertyValue name. Its value goes through
            // nested conversion, which rejects out and inout descriptors.
            var dictionary = rawArguments as Dictionary<string, object>;
            if (dictionary != null)
            {
                return CreatePropertyValues(dictionary);
            }

            // Array form reuses invocation conversion, so out and inout descriptors are only
            // detected after their value objects have been created, and the call then throws.
            var invocation = ConvertInvocationArguments(rawArguments);
            if (invocation.Outputs.Count > 0)
            {
                throw new LibreOfficeUnoException("Dispatch arguments cannot be out parameters.");
            }

            return invocation.Values;
        }

        /// <summary>
        /// Converts a non-out value.
        /// </summary>
        /// <param name="value">JSON-friendly value.</param>
        /// <returns>COM-compatible value.</returns>
        public object ConvertValue(object value)
        {
            // Starts at depth 0 on the nested path, so a top-level out or inout descriptor throws
            // here instead of producing a wrapper.
            return ConvertNestedValue(value, 0);
        }

        /// <summary>
        /// Reads output values in argument order.
        /// </summary>
        /// <param name="outputs">Created out-parameter wrappers.</param>
        /// <param name="serializer">Serializer for returned values.</param>
        /// <returns>Output descriptors containing argument indexes and serialized values.</returns>
        public object[] GetOutputValues(IList<UnoOutputArgument> outputs, UnoResultSerializer serializer)
        {
            // Entries follow the order of the wrappers, and ConvertInvocationArguments records
            // them in ascending argument index.
            var values = new object[outputs.Count];
            for (var index = 0; index < outputs.Count; index++)
            {
                var output = outputs[index];
                // Calls "Get" on each value object, so this only yields the returned values after
                // the UNO call has filled the wrappers.
                values[index] = new Dictionary<string, object>
                {
                    { "argument_index", output.Index },
                    { "value", serializer.Serialize(invoker.Invoke(output.ValueObject, "Get")) }
                };
            }

            return values;
        }

        private object ConvertTopLevelValue(object value, int index, IList<UnoOutputArgument> outputs)
        {
            // GetKind returns "" for anything that is not a dictionary or has no kind key, so such
            // values fall through to nested conversion.
            var descriptor = value as Dictionary<string, object>;
            var kind = GetKind(descriptor);
            if (kind == "out" || kind == "inout")
            {
                var valueObject = session.CreateValueObject();
                if (kind == "out")
                {
                    // An out parameter needs no type or initial value, but inout requires both
                    // "type" and "value".
                    invoker.Invoke(valueObject, "InitOutParam");
                }
                else
                {
                    var typeName = GetRequiredString(descriptor, "type");
                    // The initial inout value may itself contain structs or typed values, but a
                    // nested out descriptor throws.
                    var nestedValue = ConvertNestedValue(GetValue(descriptor, "value"), 0);
                    invoker.Invoke(valueObject, "InitInOutParam", typeName, nestedValue);
                }

                // The wrapper is recorded before it is returned as the argument, so the caller can
                // read it back after the invocation.
                outputs.Add(new UnoOutputArgument(index, valueObject));
                return valueObject;
            }

            return ConvertNestedValue(value, 0);
        }

        private object ConvertNestedValue(object value, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new LibreOfficeUnoException("UNO argument nesting is too deep.");
            }

            // Arrays are checked first, then descriptors; null and any other object pass through
            // unchanged.
            var values = value as object[];
            if (values != null)
            {
                return ConvertArray(values, depth + 1);
            }

            var descriptor = value as Dictionary<string, object>;
            if (descriptor == null)
            {
                return value;
            }

            return ConvertDescriptor(descriptor, depth + 1);
        }

        private object[] ConvertArray(object[] values, int depth)
        {
            var converted = new object[values.Length];
            for (var index = 0; index < values.Length; index++)
            {
                converted[index] = ConvertNestedValue(values[index], depth);
            }

            return converted;
        }

        private object ConvertDescriptor(Dictionary<string, object> descriptor, int depth)
        {
            // A plain JSON object with no "$uno_kind" reaches this point with kind "" and throws
            // as unknown, so untyped objects cannot be nested values.
            var kind = GetKind(descriptor);
            if (kind == "struct")
            {
                return CreateStruct(descriptor, depth);
            }

            if (kind == "value")
            {
                return CreateTypedValue(descriptor, depth);
            }

            if (kind == "out" || kind == "inout")
            {
                throw new LibreOfficeUnoException("UNO out parameters must be top-level arguments.");
            }

            throw new LibreOfficeUnoException("UNO object argument has an unknown $uno_kind.");
        }

        private object CreateStruct(Dictionary<string, object> descriptor, int depth)
        {
            var typeName = GetRequiredString(descriptor, "type");
            // A missing or non-object "fields" entry throws before any struct is created.
            var fields = GetValue(descriptor, "fields") as Dictionary<string, object>;
            if (fields == null)
            {
                throw new LibreOfficeUnoException("UNO struct fields must be an object.");
            }

            var structObject = session.CreateStruct(typeName);
            foreach (var field in fields)
            {
                // Fields are set in dictionary enumeration order through SetProperty. SetProperty
                // falls back to setPropertyValue when the struct reports no such property.
                invoker.SetProperty(structObject, field.Key, ConvertNestedValue(field.Value, depth));
            }

            return structObject;
        }

        private object CreateTypedValue(Dictionary<string, object> descriptor, int depth)
        {
            var typeName = GetRequiredString(descriptor, "type");
            // The inner value is converted first and then stored with Set(type, value) on a fresh
            // value object.
            var rawValue = ConvertNestedValue(GetValue(descriptor, "value"), depth);
            var valueObject = session.CreateValueObject();
            invoker.Invoke(valueObject, "Set", typeName, rawValue);
            return valueObject;
        }

        private object[] CreatePropertyValues(Dictionary<string, object> values)
        {
            // The result has one slot per dictionary entry and is filled in enumeration order.
            var properties = new object[values.Count];
            var index = 0;
            foreach (var item in values)
            {
                var propertyValue = session.CreateStruct("com.sun.star.beans.PropertyValue");
                invoker.SetProperty(propertyValue, "Name", item.Key);
                // Each property value is converted independently, starting again at depth 0.
                invoker.SetProperty(propertyValue, "Value", ConvertNestedValue(item.Value, 0));
                properties[index++] = propertyValue;
            }

            return properties;
        }

        private static string GetKind(Dictionary<string, object> descriptor)
        {
            if (descriptor == null || !descriptor.TryGetValue(KindKey, out var kind))
            {
                return "";
            }

            return Convert.ToString(kind)?.Trim() ?? "";
        }

        private static string GetRequiredString(Dictionary<string, object> descriptor, string key)
        {
            // A missing, null or whitespace-only entry throws with the key name in the message; a
            // non-string value is accepted through its Convert.ToString text.
            var value = Convert.ToString(GetValue(descriptor, key))?.Trim() ?? "";
            if (value.Length == 0)
            {
                throw new LibreOfficeUnoException("UNO descriptor '" + key + "' is required.");
            }

            return value;
        }

        private static object GetValue(Dictionary<string, object> descriptor, string key)
        {
            // Returns null for a null descriptor or a missing key, and callers handle that as
            // "absent".
            return descriptor != null && descriptor.TryGetValue(key, out var value) ? value : null;
        }
    }

    /// <summary>
    /// Holds the converted argument array and the out wrappers; the constructor turns null inputs
    /// into empty collections.
    /// </summary>
    internal sealed class UnoInvocationArguments
    {
        public UnoInvocationArguments(object[] values, IList<UnoOutputArgument> outputs)
        {
            Values = values ?? new object[0];
            Outputs = outputs ?? new List<UnoOutputArgument>();
        }

        public object[] Values { get; private set; }

        public IList<UnoOutputArgument> Outputs { get; private set; }
    }

    /// <summary>
    /// Index is the argument's position in the converted array, and ValueObject is the exact object
    /// passed to the UNO call.
    /// </summary>
    internal sealed class UnoOutputArgument
    {
        public UnoOutputArgument(int index, object valueObject)
        {
            Index = index;
            ValueObject = valueObject;
        }

        public int Index { get; private set; }

        public object ValueObject { get; private set; }
    }
}
