/*
 * Holds the options for loading assembly components. Default selects both component scopes, all
 * levels rather than only the top level, and no configurations.
 */
namespace ralroto.Models
{
    public sealed class AssemblyLoadOptions
    {
        public AssemblyComponentScope Scope { get; set; }
        public bool TopLevelOnly { get; set; }
        public bool IncludeConfigurations { get; set; }

        public static AssemblyLoadOptions Default()
        {
            return new AssemblyLoadOptions
            {
                Scope = AssemblyComponentScope.Both,
                TopLevelOnly = false,
                IncludeConfigurations = false
            };
        }
    }
}
