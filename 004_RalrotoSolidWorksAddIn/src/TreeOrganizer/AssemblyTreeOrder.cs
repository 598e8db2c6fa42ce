/*
 * Holds a planned tree order: sorted names of the root subassemblies, root parts and standard
 * products, plus the number of components left in other folders. The lists are kept exactly as
 * passed in.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal sealed class AssemblyTreeOrder
    {
        public AssemblyTreeOrder(
            List<string> subassemblies,
            List<string> parts,
            List<string> standardProducts,
            int keptInFoldersCount)
        {
            Subassemblies = subassemblies;
            Parts = parts;
            StandardProducts = standardProducts;
            KeptInFoldersCount = keptInFoldersCount;
        }

        public IReadOnlyList<string> Subassemblies { get; }
        public IReadOnlyList<string> Parts { get; }
        public IReadOnlyList<string> StandardProducts { get; }
        public int KeptInFoldersCount { get; }

        public List<string> GetRootNames()
        {
            // Subassemblies come first and parts follow. This is the top-to-bottom sequence the
            // writer applies to the roots.
            return Subassemblies.Concat(Parts).ToList();
        }
    }
}
