/*
 * Keeps the COM references a session holds and releases them at the right time. References in the
 * temporary list are released at the end of each request. Objects given a handle, a GUID string,
 * stay alive across requests until released one by one, rolled back with ReleaseNewHandles, or
 * dropped by Clear, with at most 256 at once. GetHandle moves an object from the temporary list
 * into the handle table so the end-of-request cleanup does not release it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ralroto.Services.Office;
internal sealed class OfficeComObjectStore {
    private const int MaxHandles = 256;
    private readonly Dictionary<string, object> handles = [];
    /// <summary>
    /// Handles in creation order. Rollback and Clear release from the end, newest first.
    /// </summary>
    private readonly List<string> order = [];
    private readonly List<object> temporaryReferences = [];
    public int Count => handles.Count;
    public object Track(object value) => TrackValue(value, 0);
    /// <summary>
    /// Arrays are searched element by element for COM objects, and nesting deeper than 24 levels
    /// throws. A COM object is added to the list once per Track call.
    /// </summary>
    private object TrackValue(object value, int depth) {
        if (depth > 24) throw new OfficeComException("Office COM result nesting is too deep.");
        if (value is not null && Marshal.IsComObject(value)) temporaryReferences.Add(value);
        else if (value is Array array) foreach (var item in array) TrackValue(item, depth + 1);
        return value;
    }
    public string GetHandle(object value) {
        // An object that already has a handle gets the same handle back. The comparison is by
        // reference and scans every entry.
        foreach (var pair in handles) if (ReferenceEquals(value, pair.Value)) return pair.Key;
        if (handles.Count >= MaxHandles) throw new OfficeComException("Too many Office object handles. Release unused handles first.");
        var handle = Guid.NewGuid().ToString("N"); handles.Add(handle, value); order.Add(handle); RetainTemporaryReference(value); return handle;
    }
    /// <summary>
    /// Removes only the most recently added temporary entry for the object, so exactly one pending
    /// release is taken over by the handle.
    /// </summary>
    private void RetainTemporaryReference(object value) {
        for (var cursor = temporaryReferences.Count - 1; cursor >= 0; cursor--) {
            if (!ReferenceEquals(value, temporaryReferences[cursor])) continue;
            temporaryReferences.RemoveAt(cursor); return;
        }
    }
    /// <summary>
    /// A null handle and an unknown handle both raise the same exception.
    /// </summary>
    public object Get(string? handle) => handle is not null && handles.TryGetValue(handle, out var value)
        ? value : throw new OfficeComException("Office object handle is unknown, released or belongs to another session.");
    public void Release(string? handle) { var value = Get(handle); handles.Remove(handle!); order.Remove(handle!); ReleaseReference(value); }
    public void ClearTemporaryReferences() {
        for (var cursor = temporaryReferences.Count - 1; cursor >= 0; cursor--) ReleaseReference(temporaryReferences[cursor]);
        temporaryReferences.Clear();
    }
    public void Clear() {
        ClearTemporaryReferences();
        for (var cursor = order.Count - 1; cursor >= 0; cursor--) ReleaseReference(handles[order[cursor]]);
        handles.Clear(); order.Clear();
    }
    public void ReleaseNewHandles(int previousCount) {
        while (order.Count > previousCount) Release(order[order.Count - 1]);
    }
    private static void ReleaseReference(object? value) {
        if (value is null || !Marshal.IsComObject(value)) return;
        // An InvalidComObjectException here is ignored.
        try { Marshal.ReleaseComObject(value); } catch (InvalidComObjectException) { }
    }
}
