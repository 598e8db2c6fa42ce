// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface ConfigurationManager
    {
        bool LinkDisplayStatesToConfigurations { get; set; }
        Configuration ActiveConfiguration { get; }
        Configuration AddConfiguration2(string Name, string Comment, string AlternateName, int Options, string ParentConfigName, string Description, bool Rebuild);
    }
}
