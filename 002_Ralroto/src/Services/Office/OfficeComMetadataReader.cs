/*
 * Reads COM type information from an object's IDispatch. It either lists the functions whose names
 * contain a filter, with paging, or looks up a named constant in the object's type library. Type
 * infos and libraries it obtains are tracked in the shared object store, so they are released with
 * the other temporary references at the end of the request. Each native descriptor fetched with
 * GetTypeAttr, GetFuncDesc or GetVarDesc is copied into a managed struct and released in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using TYPEATTR = System.Runtime.InteropServices.ComTypes.TYPEATTR;
using FUNCDESC = System.Runtime.InteropServices.ComTypes.FUNCDESC;
using ELEMDESC = System.Runtime.InteropServices.ComTypes.ELEMDESC;
using PARAMFLAG = System.Runtime.InteropServices.ComTypes.PARAMFLAG;
using INVOKEKIND = System.Runtime.InteropServices.ComTypes.INVOKEKIND;
using VARDESC = System.Runtime.InteropServices.ComTypes.VARDESC;

namespace ralroto.Services.Office;
internal sealed class OfficeComMetadataReader {
    private readonly OfficeComObjectStore objects;
    public OfficeComMetadataReader(OfficeComObjectStore objects) => this.objects = objects;
    /// <summary>
    /// The match is a case-insensitive substring, so an empty filter matches every function. total
    /// counts all matches, and only matches from offset onward, up to limit, are returned. With 30
    /// matches, offset 10 and limit 15, members 10 to 24 come back with next_offset 25. With offset
    /// 20 and limit 15, 10 members come back and next_offset is null because 30 is not below 30.
    /// </summary>
    public Dictionary<string, object?> Inspect(object target, string filter, int offset, int limit) {
        var info = GetTypeInfo(target); var attributes = GetAttributes(info);
        // Index -1 asks for the documentation of the type itself, not of a member.
        info.GetDocumentation(-1, out var name, out _, out _, out _);
        var members = new List<object?>(); var matches = 0;
        // Only functions are listed. Variables described by cVars are not included.
        for (var index = 0; index < attributes.cFuncs; index++) {
            var member = GetMember(info, index);
            if (((string)member["name"]!).IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
            if (matches >= offset && members.Count < limit) members.Add(member);
            matches++;
        }
        return new() { ["type"] = name, ["total"] = matches, ["offset"] = offset, ["members"] = members.ToArray(),
            ["next_offset"] = offset + members.Count < matches ? offset + members.Count : null };
    }
    private ITypeInfo GetTypeInfo(object target) {
        // The cast performs a QueryInterface for IDispatch, so an object without it fails here
        // with a readable message.
        if (target is not IOfficeDispatch dispatch) throw new OfficeComException("This Office object does not expose COM type information.");
        dispatch.GetTypeInfo(0, 1033, out var info); objects.Track(info); return info;
    }

    private static TYPEATTR GetAttributes(ITypeInfo info) {
        info.GetTypeAttr(out var ptr);
        // The TYPEATTR is copied before ReleaseTypeAttr frees the native memory.
        try { return Marshal.PtrToStructure<TYPEATTR>(ptr); } finally { info.ReleaseTypeAttr(ptr); }
    }
    private static Dictionary<string, object?> GetMember(ITypeInfo info, int index) {
        info.GetFuncDesc(index, out var ptr);
        try {
            var function = Marshal.PtrToStructure<FUNCDESC>(ptr);
            // GetNames returns the member name first and then the parameter names, hence one slot
            // more than cParams.
            var names = new string[function.cParams + 1];
            info.GetNames(function.memid, names, names.Length, out _);
            return new() { ["name"] = names[0] ?? "", ["operation"] = GetOperation(function.invkind), ["dispatch_id"] = function.memid,
                ["return_type"] = ((VarEnum)function.elemdescFunc.tdesc.vt).ToString(), ["parameters"] = GetParameters(function, names) };
        }
        finally { info.ReleaseFuncDesc(ptr); }
    }
    /// <summary>
    /// ELEMDESC entries sit back to back at lprgelemdescParam, so entry N is read at N times the
    /// struct size.
    /// </summary>
    private static object?[] GetParameters(FUNCDESC function, string[] names) {
        var result = new object?[function.cParams];
        var size = Marshal.SizeOf<ELEMDESC>();
        for (var index = 0; index < result.Length; index++) {
            var parameter = Marshal.PtrToStructure<ELEMDESC>(IntPtr.Add(function.lprgelemdescParam, index * size));
            var flags = parameter.desc.paramdesc.wParamFlags;
            // GetNames can return fewer names than slots. Unnamed parameters are reported as
            // "value".
            result[index] = new Dictionary<string, object?> { ["name"] = names[index + 1] ?? "value",
                ["variant_type"] = ((VarEnum)parameter.tdesc.vt).ToString(),
                ["optional"] = (flags & PARAMFLAG.PARAMFLAG_FOPT) != 0, ["output"] = (flags & PARAMFLAG.PARAMFLAG_FOUT) != 0 };
        }
        return result;
    }
    /// <summary>
    /// Any invoke kind other than function or property get, including property put-ref, is reported
    /// as set_property.
    /// </summary>
    private static string GetOperation(INVOKEKIND kind) => kind == INVOKEKIND.INVOKE_FUNC ? "invoke" :
        kind == INVOKEKIND.INVOKE_PROPERTYGET ? "get_property" : "set_property";
    /// <summary>
    /// Asks the type library for up to 16 type infos that contain the name. Every one returned is
    /// tracked, and the first that holds a constant with the matching member id wins.
    /// </summary>
    public Dictionary<string, object?> GetConstant(object target, string name) {
        var info = GetTypeInfo(target);
        info.GetContainingTypeLib(out var library, out _);
        objects.Track(library);
        var found = new ITypeInfo[16]; var ids = new int[found.Length]; var count = (short)found.Length;
        // FindName lowers count to the number actually found. The 0 passed in is the hash value.
        library.FindName(name, 0, found, ids, ref count); for (var index = 0; index < count; index++) objects.Track(found[index]);
        for (var index = 0; index < count; index++) if (TryGetConstant(found[index], ids[index], out var value)) return new() { ["name"] = name, ["value"] = value };
        throw new OfficeComException("The constant was not found in this object's Office type library.");
    }
    /// <summary>
    /// Only variables that are constants and have the member id returned by FindName qualify. The
    /// constant's native VARIANT is converted to a managed value.
    /// </summary>
    private static bool TryGetConstant(ITypeInfo info, int memberId, out object? value) {
        var attributes = GetAttributes(info); value = null;
        for (var index = 0; index < attributes.cVars; index++) {
            info.GetVarDesc(index, out var ptr);
            try {
                var variable = Marshal.PtrToStructure<VARDESC>(ptr);
                if (variable.memid != memberId || variable.varkind != VARKIND.VAR_CONST) continue;
                value = Marshal.GetObjectForNativeVariant(variable.desc.lpvarValue); return true;
            }
            finally { info.ReleaseVarDesc(ptr); }
        }
        return false;
    }
    /// <summary>
    /// The interface uses the IDispatch IID with an IUnknown-based layout, so slot order matters.
    /// GetTypeInfoCount is declared only so that GetTypeInfo lands in the second slot.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IOfficeDispatch {
        [MethodImpl(MethodImplOptions.PreserveSig)] int GetTypeInfoCount(out uint count);
        void GetTypeInfo(uint index, uint locale, out ITypeInfo info);
    }
}
