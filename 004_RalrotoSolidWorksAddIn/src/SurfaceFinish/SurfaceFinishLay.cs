namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// A direction-of-lay choice. Code is the value handed to the symbol; 0 leaves the symbol's own
    /// lay. Name is the text shown in the window.
    /// </summary>
    internal sealed class SurfaceFinishLay
    {
        public SurfaceFinishLay(string key, int code)
        {
            Key = key;
            Code = code;
        }

        public string Key { get; }

        public int Code { get; }

        public string Name { get; set; } = string.Empty;
    }
}
