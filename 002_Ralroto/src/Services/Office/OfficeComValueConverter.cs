/*
 * Converts JSON-shaped request values into values for late-bound COM calls. These values are null,
 * strings, booleans, numbers, object[] arrays and Dictionary descriptors carrying "$com_kind".
 * ConvertArguments accepts a positional array or a dictionary of named arguments and fills an
 * OfficeComArguments. That object holds the converted values, the optional names and the indexes
 * of out and inout slots. ConvertValue recurses through arrays and maps each descriptor kind to a
 * COM value: references resolved through the supplied callback, 1-based two-dimensional matrices,
 * dates, currency, error codes, DBNull and Missing. HasMethodPaths searches a value tree for
 * object paths that contain method steps. OfficeComArguments later builds the ParameterModifier
 * that marks by-reference slots.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using ralroto.Models.Office;

namespace ralroto.Services.Office {
    internal sealed class OfficeComValueConverter {
        /// <summary>
        /// May be null; a reference descriptor then converts to null instead of an object.
        /// </summary>
        private readonly Func<OfficeComObjectPath, object> resolvePath;

        public OfficeComValueConverter(Func<OfficeComObjectPath, object> resolvePath) {
            this.resolvePath = resolvePath;
        }

        public OfficeComArguments ConvertArguments(object value, bool allowOutputs) {
            object[] positional = value as object[];
            string[] names = null;
            var named = value as Dictionary<string, object>;
            if (named != null) {
                // Values and Keys of the same dictionary enumerate in matching order, so names[i]
                // labels positional[i].
                positional = new List<object>(named.Values).ToArray();
                names = new List<string>(named.Keys).ToArray();
                ValidateNames(names);
            } else if (value != null && positional == null) {
                throw new OfficeComException(
                    "COM arguments must be an array or an object of named arguments."
                );
            }
            positional = positional ?? new object[0];
            // Exactly 256 arguments is still accepted; 257 is rejected.
            if (positional.Length > 256)
                throw new OfficeComException("A COM call is limited to 256 arguments.");

            var result = new OfficeComArguments(positional.Length, names);
            for (var index = 0; index < positional.Length; index++)
                ConvertArgument(positional[index], index, allowOutputs, result);
            return result;
        }

        private void ConvertArgument(
            object value,
            int index,
            bool allowOutputs,
            OfficeComArguments result
        ) {
            var descriptor = value as Dictionary<string, object>;
            // Anything that is not a dictionary gets the kind "" and is converted as an ordinary
            // value.
            var kind = descriptor == null
                ? ""
                : OfficeComJson.GetString(descriptor, "$com_kind", true);
            // Descriptors of other kinds, such as "reference" or "date", are also passed through
            // ConvertValue here.
            if (kind != "out" && kind != "inout") {
                result.Values[index] = ConvertValue(value);
                return;
            }
            if (!allowOutputs)
                throw new OfficeComException("Output arguments are only allowed in invoke actions.");
            // An out descriptor may carry only "$com_kind"; an inout descriptor may also carry
            // "value".
            OfficeComJson.ValidateFields(
                descriptor,
                kind == "out" ? new[] { "$com_kind" } : new[] { "$com_kind", "value" }
            );
            if (kind == "inout" && !descriptor.ContainsKey("value"))
                throw new OfficeComException("An inout argument requires value.");
            // The index is recorded so GetModifiers marks this slot as by-reference; an out slot
            // starts as null.
            result.Outputs.Add(index);
            result.Values[index] = kind == "out"
                ? null
                : ConvertValue(descriptor["value"]);
        }

        private static void ValidateNames(string[] names) {
            // Names are compared case-insensitively, so "FileName" and "filename" count as
            // duplicates.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in names) {
                // Each name goes through GetMember on a one-entry map so that it is checked by the
                // same rules as member names; the returned value is discarded.
                OfficeComJson.GetMember(
                    new Dictionary<string, object> { { "name", name } },
                    "name"
                );
                if (!seen.Add(name))
                    throw new OfficeComException("COM argument names must be unique.");
            }
        }

        public object ConvertValue(object value) {
            // Scalars are returned unchanged.
            if (
                value == null
                || value is string
                || value is bool
                || OfficeComJson.IsNumber(value)
            ) {
                return value;
            }

            // Nested arrays stay jagged object[] arrays; a two-dimensional array is produced only
            // by a "matrix" descriptor.
            var array = value as object[];
            if (array != null) {
                var values = new object[array.Length];
                for (var index = 0; index < array.Length; index++)
                    values[index] = ConvertValue(array[index]);
                return values;
            }

            var descriptor = OfficeComJson.GetObject(value);
            var kind = OfficeComJson.GetString(descriptor, "$com_kind", true);
            switch (kind) {
                case "reference":
                    return ResolveReference(descriptor);
                case "matrix":
                    return CreateMatrix(descriptor);
                case "date":
                    return GetDate(descriptor);
                case "currency":
                    return GetCurrency(descriptor);
                case "error":
                    return GetError(descriptor);
                case "null":
                case "missing":
                    OfficeComJson.ValidateFields(descriptor, new[] { "$com_kind" });
                    // "null" becomes DBNull.Value and "missing" becomes Missing.Value, which
                    // reflection uses for an omitted optional parameter.
                    return kind == "missing" ? Missing.Value : (object)DBNull.Value;
            }
            throw new OfficeComException("Unsupported COM value descriptor.");
        }

        private object ResolveReference(Dictionary<string, object> descriptor) {
            // A reference names either a handle or an object_path; the allowed field list follows
            // whichever form is used.
            var usesHandle = descriptor.ContainsKey("handle");
            OfficeComJson.ValidateFields(
                descriptor,
                usesHandle ? new[] { "$com_kind", "handle" } : new[] { "$com_kind", "object_path" }
            );
            object path = null;
            if (!usesHandle) {
                path = descriptor.ContainsKey("object_path") ? descriptor["object_path"] : null;
            } else {
                // A handle is wrapped as a path with root "handle", so both forms go through the
                // same Parse and resolvePath route.
                path = new Dictionary<string, object> {
                    { "root", "handle" },
                    { "handle", OfficeComJson.GetString(descriptor, "handle", true) }
                };
            }
            var objectPath = OfficeComObjectPath.Parse(path);
            return resolvePath == null ? null : resolvePath(objectPath);
        }

        private object CreateMatrix(Dictionary<string, object> descriptor) {
            OfficeComJson.ValidateFields(descriptor, new[] { "$com_kind", "values" });
            var rows = OfficeComJson.GetArray(descriptor, "values", true);
            object[] firstRow = null;
            // The first row sets the width; an empty matrix, a non-array first row or an empty
            // first row is rejected.
            if (rows.Length == 0 || (firstRow = rows[0] as object[]) == null || firstRow.Length == 0)
                throw new OfficeComException("A COM matrix must contain nonempty, equally sized rows.");
            // Multiplying as long avoids int overflow; for example 400 rows by 250 columns (100000
            // cells) is accepted, and one more cell is not.
            if (((long)rows.Length) * ((long)firstRow.Length) > 100000L)
                throw new OfficeComException("The COM matrix is too large.");
            // Lower bounds of 1 make the array 1-based, so input cell [r][c] is stored at [r + 1,
            // c + 1].
            var matrix = Array.CreateInstance(
                typeof(object),
                new[] { rows.Length, firstRow.Length },
                new[] { 1, 1 }
            );
            for (var rowIndex = 0; rowIndex < rows.Length; rowIndex++) {
                var row = rows[rowIndex] as object[];
                if (row == null || row.Length != firstRow.Length)
                    throw new OfficeComException("All COM matrix rows must have the same length.");
                for (var columnIndex = 0; columnIndex < row.Length; columnIndex++)
                    matrix.SetValue(ConvertValue(row[columnIndex]), rowIndex + 1, columnIndex + 1);
            }
            return matrix;
        }

        private static object GetDate(Dictionary<string, object> descriptor) {
            OfficeComJson.ValidateFields(descriptor, new[] { "$com_kind", "value" });
            DateTime date;
            // Accepts a plain date such as "2001-02-03", or a date-time with an optional fraction
            // of up to seven digits such as "2001-02-03T04:05:06.5"; no time zone suffix matches.
            // Years below 100 are also refused.
            if (
                DateTime.TryParseExact(
                    OfficeComJson.GetString(descriptor, "value", true),
                    new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" },
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out date
                ) && date.Year >= 100
            ) {
                return date;
            }
            throw new OfficeComException("COM dates require an ISO date or local date-time without a time zone.");
        }

        private static object GetCurrency(Dictionary<string, object> descriptor) {
            OfficeComJson.ValidateFields(descriptor, new[] { "$com_kind", "value" });
            object value;
            if (!descriptor.TryGetValue("value", out value) || !OfficeComJson.IsNumber(value))
                throw new OfficeComException("COM currency requires a numeric value.");
            try {
                var currency = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                // The bounds are the range of a 64-bit integer scaled by 10000; for example 1.2345
                // passes, while 1.23456 fails the rounding check.
                if (
                    currency < -922337203685477.5808m
                    || currency > 922337203685477.5807m
                    || decimal.Round(currency, 4) != currency
                )
                    throw new OfficeComException("COM currency requires a value within its range and at most four decimal places.");
                return new CurrencyWrapper(currency);
            } catch (OverflowException) {
                throw new OfficeComException("COM currency is outside the allowed range.");
            }
        }

        private static object GetError(Dictionary<string, object> descriptor) {
            OfficeComJson.ValidateFields(descriptor, new[] { "$com_kind", "hresult" });
            // Any 32-bit value is accepted as the error code for the ErrorWrapper.
            return new ErrorWrapper(
                OfficeComJson.GetInteger(descriptor, "hresult", int.MinValue, int.MaxValue)
            );
        }

        /// <summary>
        /// Returns true on the first map that has "$com_kind" and an object_path with method steps;
        /// otherwise it recurses into every map value and array element. A malformed object_path is
        /// passed to Parse, and any exception Parse throws propagates.
        /// </summary>
        public static bool HasMethodPaths(object value) {
            var map = value as Dictionary<string, object>;
            if (map != null) {
                object path;
                if (
                    map.ContainsKey("$com_kind")
                    && map.TryGetValue("object_path", out path)
                    && OfficeComObjectPath.Parse(path).HasMethodSteps()
                ) {
                    return true;
                }
                foreach (var item in map.Values) {
                    if (HasMethodPaths(item))
                        return true;
                }
            }

            var array = value as object[];
            if (array != null) {
                foreach (var item in array) {
                    if (HasMethodPaths(item))
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Carries converted values, optional argument names and the indexes of out/inout slots for one
    /// COM call.
    /// </summary>
    internal sealed class OfficeComArguments {
        public object[] Values { get; private set; }
        public string[] Names { get; private set; }
        public IList<int> Outputs { get; private set; }

        public OfficeComArguments(int count, string[] names = null) {
            Values = new object[count];
            Outputs = new List<int>();
            Names = names;
        }

        /// <summary>
        /// Returns null when no slot is by-reference; otherwise it returns one modifier with a flag
        /// per value, set at each output index.
        /// </summary>
        public ParameterModifier[] GetModifiers() {
            if (Outputs.Count == 0)
                return null;
            var modifier = new ParameterModifier(Values.Length);
            foreach (var index in Outputs)
                modifier[index] = true;
            return new[] { modifier };
        }

        /// <summary>
        /// Returns a new object with one extra trailing value; names and output indexes are not
        /// carried over.
        /// </summary>
        public OfficeComArguments AppendValue(object value) {
            var appended = new OfficeComArguments(Values.Length + 1);
            System.Array.Copy(Values, appended.Values, Values.Length);
            appended.Values[Values.Length] = value;
            return appended;
        }
    }
}
