/*
 * Optional extras for a new surface finish symbol. In the writer, false, zero or empty values
 * leave that part unset.
 */
namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal sealed class SurfaceFinishSymbolOptions
    {
        public bool IsAllAround { get; set; }
        public int LayCode { get; set; }
        public string ProductionMethod { get; set; } = string.Empty;
        public string MachiningAllowance { get; set; } = string.Empty;
    }
}
