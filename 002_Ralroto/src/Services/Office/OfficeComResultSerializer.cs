/*
 * Turns raw COM results into values that can be written as JSON. Null, DBNull and Type.Missing
 * become null. Booleans, finite numbers and strings pass through, dates become ISO text, currency
 * is unwrapped, and COM error wrappers become error objects. COM objects and unrecognized managed
 * objects become handle references in the object store, and arrays become nested arrays one level
 * per dimension. The item, character and depth limits are counted per instance, and the bridge
 * makes one instance per request, so the limits cover a whole batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using ralroto.Models.Office;

namespace ralroto.Services.Office;
internal sealed class OfficeComResultSerializer {
    /// <summary>
    /// These counters only increase during the instance's lifetime.
    /// </summary>
    private readonly OfficeComObjectStore objects; private int items; private int characters;
    public OfficeComResultSerializer(OfficeComObjectStore objects) => this.objects = objects ?? throw new ArgumentNullException(nameof(objects));
    public object? Serialize(object? value) => SerializeValue(value, 0);
    private object? SerializeValue(object? value, int depth) {
        CountItem(depth);
        if (value is null or DBNull || value == Type.Missing) return null;
        if (value is bool) return value;
        if (OfficeComJson.IsNumber(value)) return SerializeNumber(value);
        if (value is string text) return SerializeString(text);
        // Seven fractional digits keep the full tick precision of the DateTime.
        if (value is DateTime date) return date.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        if (value is CurrencyWrapper currency) return currency.WrappedObject;
        if (value is ErrorWrapper error) return new Dictionary<string, object?> { ["$com_kind"] = "error", ["hresult"] = error.ErrorCode };
        // COM objects are checked before dictionaries and arrays so they become handle references.
        if (Marshal.IsComObject(value)) return CreateReference(value);
        if (value is Dictionary<string, object?> data) return SerializeDictionary(data, depth + 1);
        if (value is Array array) return SerializeArray(array, depth);
        // Enums become their integer value. Any other managed object falls through to a handle
        // reference.
        return value.GetType().IsEnum ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : CreateReference(value);
    }
    private string SerializeString(string value) {
        // Written as a subtraction so the check cannot overflow. With 2,000,000 characters already
        // used, any string longer than 97,152 characters is rejected.
        if (value.Length > 2097152 - characters)
            throw new OfficeComException("Office COM result text is too large. Read a smaller range.");
        characters += value.Length;
        return value;
    }
    private static object SerializeNumber(object value) {
        // The double conversion is only for the finiteness check. The original numeric type is
        // what gets returned.
        var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        if (double.IsNaN(number) || double.IsInfinity(number))
            throw new OfficeComException("Office returned a non-finite number that cannot be represented in JSON.");
        return value;
    }
    private Dictionary<string, object?> SerializeDictionary(Dictionary<string, object?> data, int depth) {
        var result = new Dictionary<string, object?>();
        // Keys count toward the character budget as well as values.
        foreach (var item in data) result[SerializeString(item.Key)] = SerializeValue(item.Value, depth);
        return result;
    }
    internal static object? WrapCellErrors(object? value) {
        // Only integers whose top 16 bits equal 0x800A are wrapped.
        if (value is int error && (error & unchecked((int)0xFFFF0000)) == unchecked((int)0x800A0000))
            return new ErrorWrapper(error);
        // Only two-dimensional arrays are scanned. Results are written into a clone, so the source
        // array is left unchanged.
        if (value is not Array array || array.Rank != 2) return value;
        var copy = (Array)array.Clone();
        for (var row = array.GetLowerBound(0); row <= array.GetUpperBound(0); row++)
            for (var column = array.GetLowerBound(1); column <= array.GetUpperBound(1); column++)
                copy.SetValue(WrapCellErrors(array.GetValue(row, column)), row, column);
        return copy;
    }

    private object? SerializeArray(Array array, int depth) {
        // The whole array length is checked against the remaining item budget before recursing.
        // With 40,000 items already counted, a 60,001-element array is rejected.
        if (array.Length > 100000 - items || array.Rank > 8)
            throw new OfficeComException("Office COM result array is too large. Read a smaller range.");
        return SerializeDimension(array, new int[array.Rank], 0, depth + 1);
    }
    /// <summary>
    /// The shared indices array is filled one dimension per recursion level. Each slice counts as
    /// an item, so a 2-by-3 array uses 2 row items plus 6 cell items, plus one for the outer level.
    /// </summary>
    private object?[] SerializeDimension(Array array, int[] indices, int dimension, int depth) {
        CountItem(depth);
        var result = new object?[array.GetLength(dimension)]; var lower = array.GetLowerBound(dimension);
        for (var index = 0; index < result.Length; index++) {
            indices[dimension] = lower + index;
            result[index] = dimension == array.Rank - 1 ? SerializeValue(array.GetValue(indices), depth + 1) : SerializeDimension(array, indices, dimension + 1, depth + 1);
        }
        return result;
    }
    private Dictionary<string, object?> CreateReference(object value) => new() { ["$com_kind"] = "reference", ["handle"] = objects.GetHandle(value) };
    private void CountItem(int depth) {
        // Counts values and array slices alike. Depth grows by one per dictionary, array and
        // dimension level.
        if (++items > 100000 || depth > 24)
            throw new OfficeComException("Office COM result is too large or too deeply nested. Read a smaller range.");
    }
}
