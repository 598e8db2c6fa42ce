/*
 * Declares Excel COM automation types locally: a workbook collection whose Add yields a Workbook,
 * an enum choosing PDF or XPS output, and a workbook interface that closes, reports or sets its
 * saved flag, and exports to a fixed format. TypeIdentifier with ComImport and the GUIDs makes
 * these definitions type-equivalent to Excel's own type library, so a caller holding a live Excel
 * object can cast it to them and call straight through COM.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    
    
    [TypeIdentifierAttribute()]
    [GuidAttribute("000208DB-0000-0000-C000-000000000046")]
    [ComImportAttribute()]
    [DefaultMemberAttribute("_Default")]
    public interface Workbooks : System.Collections.IEnumerable {
        
        /// <summary>
        /// LCIDConversion(1) makes the marshaler append a locale ID after Template, so the COM call
        /// gets two arguments while managed code passes one.
        /// </summary>
        [LCIDConversionAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(181)]
        Workbook Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Template);
    }
    
    /// <summary>
    /// Matched by scope GUID and type name, not by its own GUID; the values travel as plain
    /// integers, so 0 and 1 must keep these numbers.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFixedFormatType")]
    public enum XlFixedFormatType {
        
        xlTypePDF = 0,
        
        xlTypeXPS = 1,
    }
    
    [TypeIdentifierAttribute()]
    [GuidAttribute("000208DA-0000-0000-C000-000000000046")]
    [ComImportAttribute()]
    public interface _Workbook {
        
        /// <summary>
        /// LCIDConversion(3) places the locale ID after the three optional arguments, any of which
        /// may be left out.
        /// </summary>
        [LCIDConversionAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(277)]
        void Close([In, Optional, MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);
        
        [DispId(298)]
        bool Saved {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [LCIDConversionAttribute(0)]
            [DispId(298)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [LCIDConversionAttribute(0)]
            [param: In()]
            [DispId(298)]
            set;
        }
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(2493)]
        void ExportAsFixedFormat([In] Microsoft.Office.Interop.Excel.XlFixedFormatType Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Quality, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IncludeDocProperties, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnorePrintAreas, [In, Optional, MarshalAs(UnmanagedType.Struct)] object From, [In, Optional, MarshalAs(UnmanagedType.Struct)] object To, [In, Optional, MarshalAs(UnmanagedType.Struct)] object OpenAfterPublish, [In, Optional, MarshalAs(UnmanagedType.Struct)] object FixedFormatExtClassPtr);
    }
}
