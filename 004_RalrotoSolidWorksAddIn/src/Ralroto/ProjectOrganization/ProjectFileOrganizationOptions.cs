/*
 * Carries one setting, whether subassembly folders are used. It is fixed at construction, and
 * CreateDefault turns it off.
 */
namespace Ralroto.ProjectOrganization
{
    internal sealed class ProjectFileOrganizationOptions
    {
        public ProjectFileOrganizationOptions(bool useSubassemblyFolders)
        {
            UseSubassemblyFolders = useSubassemblyFolders;
        }

        public bool UseSubassemblyFolders { get; private set; }

        public static ProjectFileOrganizationOptions CreateDefault()
        {
            return new ProjectFileOrganizationOptions(false);
        }
    }
}
