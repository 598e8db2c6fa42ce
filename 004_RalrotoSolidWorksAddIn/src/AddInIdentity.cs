namespace Ralroto.SolidWorksAddIn
{
    internal static class AddInIdentity
    {
        /// <summary>
        /// The COM registration entries below must agree with each other, since they together
        /// describe one in-process class.
        /// </summary>
        public const string AssemblyFileName = "RALROTO-AddIn.dll";
        public const string ClassId = "0EA0F28B-2C84-4DA8-B8B3-0C7BCAAC2F70";
        public const string ClassName = "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn";
        public const string Description = "RALROTO commands for SOLIDWORKS sketches.";
        public const string DotNetCategoryId = "{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}";
        /// <summary>
        /// COM loads managed classes through the .NET runtime shim, which then reads RuntimeVersion
        /// to pick the runtime.
        /// </summary>
        public const string InprocServerName = "mscoree.dll";
        public const string InstallationFolderName = "SolidWorks Add-in";
        public const string ProductFolderName = "RALROTO";
        public const string ProgId = "RALROTO.SolidWorksAddIn";
        public const string RuntimeVersion = "v4.0.30319";
        public const string Title = "RALROTO Add-in";
    }
}
