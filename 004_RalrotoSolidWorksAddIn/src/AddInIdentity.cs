namespace Ralroto.SolidWorksAddIn
{
    internal static class AddInIdentity
    {
        /// <summary>
        /// The COM registration entries below must agree with each other, since they together
        /// describe one in-process class. The file name is the one the installer copies and
        /// registers; it must match the built assembly.
        /// </summary>
        public const string AssemblyFileName = "RALROTO-AddIn.dll";
        /// <summary>
        /// The COM class GUID, written here without braces, while DotNetCategoryId keeps them;
        /// registry keys built from these must add or drop braces to match.
        /// </summary>
        public const string ClassId = "0EA0F28B-2C84-4DA8-B8B3-0C7BCAAC2F70";
        /// <summary>
        /// Must equal the namespace-qualified name of the add-in class, because COM registration
        /// records this type name for the class ID.
        /// </summary>
        public const string ClassName = "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn";
        public const string Description = "RALROTO commands for SOLIDWORKS sketches.";
        /// <summary>
        /// The standard COM component category that marks a class as implemented in .NET.
        /// </summary>
        public const string DotNetCategoryId = "{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}";
        /// <summary>
        /// COM loads managed classes through the .NET runtime shim, which then reads RuntimeVersion
        /// to pick the runtime.
        /// </summary>
        public const string InprocServerName = "mscoree.dll";
        public const string InstallationFolderName = "SolidWorks Add-in";
        public const string ProductFolderName = "RALROTO";
        /// <summary>
        /// Renaming this breaks lookups by ProgId until the add-in is registered again.
        /// </summary>
        public const string ProgId = "RALROTO.SolidWorksAddIn";
        /// <summary>
        /// The CLR version string shared by every .NET Framework 4.x release, 4.8 included.
        /// </summary>
        public const string RuntimeVersion = "v4.0.30319";
        public const string Title = "RALROTO Add-in";
    }
}
