/*
 * Declares SolidWorks COM interfaces for annotations, bodies and dimensions, type-equivalent to
 * the SolidWorks type library through TypeIdentifier, ComImport and the GUIDs. Every member is an
 * InternalCall stub with no managed body, so each call goes through COM to the running SolidWorks
 * object. BStr parameters become managed strings, IDispatch and Struct results come back as plain
 * object values (a COM object or a converted VARIANT) that the caller must cast, and out
 * parameters are filled by the marshaler once the call returns.
 */
namespace SolidWorks.Interop.sldworks
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// A caller gets one of these by casting a COM object obtained elsewhere in SolidWorks; the
    /// DispIds match the type library's dispatch numbers.
    /// </summary>
    [TypeIdentifierAttribute()]
    [GuidAttribute("83A33DA9-27C5-11CE-BFD4-00400513BB57")]
    [ComImportAttribute()]
    public interface IAnnotation
    {
        /// <summary>
        /// On an expression of this interface type, GetType binds to this int-returning COM call
        /// and not to object.GetType, so getting the CLR Type needs a cast to object first.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(5)]
        int GetType();

        /// <summary>
        /// The IDispatch result arrives as object and must be cast to a matching interface before
        /// use.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(6)]
        object GetSpecificAnnotation();

        /// <summary>
        /// The Struct return is a VARIANT turned into a managed object, so the caller casts it to
        /// the array or value it holds.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(8)]
        object GetPosition();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(10)]
        bool SetPosition([In] double X, [In] double Y, [In] double Z);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(21)]
        string GetName();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(22)]
        bool SetName([In, MarshalAs(UnmanagedType.BStr)] string NameIn);

        [DispId(25)]
        string Layer
        {
            // Getter and setter share DispId 25; through IDispatch they differ only by the
            // property-get or property-put flag, and the BStr marshaling makes a managed string on
            // the way out and a BSTR on the way in.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(25)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(25)]
            set;
        }

        [DispId(37)]
        int Visible
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispId(37)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [DispId(37)]
            set;
        }

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(38)]
        int GetTextFormatCount();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(39)]
        bool GetUseDocTextFormat([In] int Index);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(40)]
        object GetTextFormat([In] int Index);

        /// <summary>
        /// Index picks the text format slot, and TextFormat is sent as an IDispatch pointer, so the
        /// object passed must be a COM object.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(42)]
        bool SetTextFormat(
            [In] int Index,
            [In] bool UseDoc,
            [In, MarshalAs(UnmanagedType.IDispatch)] object TextFormat);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(50)]
        bool Select2([In] bool Append, [In] int Mark);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(51)]
        bool Select3([In] bool Append, [In, MarshalAs(UnmanagedType.Interface)] SelectData Data);

        [DispId(55)]
        int OwnerType
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispId(55)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [DispId(55)]
            set;
        }

        /// <summary>
        /// Returns a typed interface rather than object, so no cast is needed to keep walking.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(56)]
        Annotation GetNext3();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(65)]
        int GetAttachedEntityCount3();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(91)]
        bool SetPosition2([In] double X, [In] double Y, [In] double Z);
    }

    /// <summary>
    /// Each geometry query returns a VARIANT or a bool, leaving the caller to unpack the converted
    /// object.
    /// </summary>
    [TypeIdentifierAttribute()]
    [GuidAttribute("3A075BFD-9962-4431-8321-7AF4903C55AD")]
    [ComImportAttribute()]
    public interface IBody2
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(2)]
        int GetFaceCount();

        /// <summary>
        /// Density goes in as a double; the result is a VARIANT that the caller unpacks.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(76)]
        object GetMassProperties([In] double Density);

        /// <summary>
        /// The three input doubles go in by value and the three out doubles are written back by the
        /// marshaler; the bool reports the COM call's answer.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(101)]
        bool GetExtremePoint(
            [In] double X,
            [In] double Y,
            [In] double Z,
            out double Outx,
            out double Outy,
            out double Outz);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(102)]
        int GetType();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(112)]
        object GetBodyBox();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(120)]
        int GetEdgeCount();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(125)]
        object GetEdges();

        /// <summary>
        /// Read and written as a whole VARIANT, so changing one value means getting the object,
        /// editing it and setting it back.
        /// </summary>
        [DispId(140)]
        object MaterialPropertyValues2
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(140)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            [DispId(140)]
            set;
        }

        /// <summary>
        /// Read-only: it has a getter and no setter, so assigning to it does not compile.
        /// </summary>
        [DispId(156)]
        FaultEntity Check3
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(156)]
            get;
        }

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(160)]
        Texture GetTexture([In, MarshalAs(UnmanagedType.BStr)] string Config_name);

        [DispId(163)]
        string Name
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(163)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(163)]
            set;
        }

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(175)]
        bool Select2(
            [In] bool Append,
            [In, MarshalAs(UnmanagedType.Interface)] SelectData Data);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(177)]
        object GetVertices();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(181)]
        bool RemoveMaterialProperty(
            [In] int Config_opt,
            [In, MarshalAs(UnmanagedType.Struct)] object Config_names);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(185)]
        object GetFaces();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(187)]
        bool IsSheetMetal();

        /// <summary>
        /// Database is an out BStr that the marshaler converts into a managed string, alongside the
        /// returned name for ConfigName.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(201)]
        string GetMaterialPropertyName(
            [In, MarshalAs(UnmanagedType.BStr)] string ConfigName,
            [MarshalAs(UnmanagedType.BStr)] out string Database);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(206)]
        object GetFeatures();
    }
    /// <summary>
    /// Defines the SolidWorks IDimension interface.
    /// </summary>
    [TypeIdentifierAttribute()]
    [GuidAttribute("83A33D3A-27C5-11CE-BFD4-00400513BB57")]
    [ComImportAttribute()]
    public interface IDimension
    {
        /// <summary>
        /// Value property.
        /// </summary>
        [DispIdAttribute(1)]
        double Value
        {
            // Value and SystemValue each have their own DispId, so a read or write of one never
            // touches the other property.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(1)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [DispIdAttribute(1)]
            set;
        }

        /// <summary>
        /// SystemValue property.
        /// </summary>
        [DispIdAttribute(2)]
        double SystemValue
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(2)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [DispIdAttribute(2)]
            set;
        }

        /// <summary>
        /// Name property.
        /// </summary>
        [DispIdAttribute(7)]
        string Name
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispIdAttribute(7)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispIdAttribute(7)]
            set;
        }

        /// <summary>
        /// FullName property.
        /// </summary>
        [DispIdAttribute(19)]
        string FullName
        {
            // No setter, so FullName can only be read.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispIdAttribute(19)]
            get;
        }

        /// <summary>
        /// DrivenState property.
        /// </summary>
        [DispIdAttribute(20)]
        int DrivenState
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(20)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [param: In()]
            [DispIdAttribute(20)]
            set;
        }
        /// <summary>
        /// Like the other GetType members here, this returns an int from COM and hides
        /// object.GetType on interface-typed expressions.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(33)]
        int GetType();

        /// <summary>
        /// NewValue and WhichConfigurations go in as plain numbers, Config_names as a VARIANT, and
        /// the int result is passed straight back to the caller.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(44)]
        int SetSystemValue3(
            [In] double NewValue,
            [In] int WhichConfigurations,
            [In, MarshalAs(UnmanagedType.Struct)] object Config_names);

    }
}
