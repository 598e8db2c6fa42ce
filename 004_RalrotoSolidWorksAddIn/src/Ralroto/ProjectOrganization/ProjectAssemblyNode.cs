/*
 * One node of an assembly tree: the assembly's path, the part paths listed directly under it, and
 * its child assembly nodes. A null path is stored as empty.
 */
using System.Collections.Generic;

namespace Ralroto.ProjectOrganization
{
    internal sealed class ProjectAssemblyNode
    {
        public ProjectAssemblyNode(string documentPath)
        {
            DocumentPath = documentPath ?? "";
            PartPaths = new List<string>();
            Subassemblies = new List<ProjectAssemblyNode>();
        }

        public string DocumentPath { get; private set; }

        public List<string> PartPaths { get; private set; }

        public List<ProjectAssemblyNode> Subassemblies { get; private set; }
    }
}
