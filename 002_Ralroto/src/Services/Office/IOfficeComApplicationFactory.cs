/*
 * Contract for checking whether Office is installed and for connecting to its COM application in a
 * given mode.
 */
namespace ralroto.Services.Office
{
    internal interface IOfficeComApplicationFactory
    {
        bool IsInstalled();

        object Connect(string mode);
    }
}
