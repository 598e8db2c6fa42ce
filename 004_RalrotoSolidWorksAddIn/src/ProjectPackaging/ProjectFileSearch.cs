using System.Collections.Generic;
using Ralroto.ProjectOrganization;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// The project organizer's folder search, handed to the file collector as an object.
    /// </summary>
    internal sealed class ProjectFileSearch
    {
        public List<string> GetFiles(string folder, string mask)
        {
            return ProjectDocumentSearch.GetFiles(folder, mask);
        }
    }
}
