/*
 * Chooses which component types apply: both, parts only or assemblies only.
 */
namespace ralroto.Models;

public enum AssemblyComponentScope
{
    Both,
    Parts,
    Assemblies
}
