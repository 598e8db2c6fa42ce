using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// Refuses to pack a file that is open in SOLIDWORKS with unsaved changes, because the archive
    /// would hold the version on disk.
    /// </summary>
    internal sealed class ProjectPackageOpenDocumentValidator
    {
        private readonly SldWorks _application;

        public ProjectPackageOpenDocumentValidator(SldWorks application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public void Validate(IEnumerable<string> files)
        {
            foreach (string file in files)
            {
                ModelDoc2 document = _application.GetOpenDocumentByName(file) as ModelDoc2;
                if (document != null && document.GetSaveFlag())
                {
                    throw new ProjectPackageException(
                        "[PACKOPEN-001] Save the open document before packaging: " + document.GetTitle());
                }
            }
        }
    }
}
