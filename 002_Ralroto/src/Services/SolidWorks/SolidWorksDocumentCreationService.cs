/*
 * Creates new SolidWorks part, assembly or drawing documents from the default template paths
 * stored in the application's user preferences. Each public method passes its preference id to
 * CreateDocument, along with a type word used only in error messages. CreateDocument throws
 * instead of returning null when the application is missing, the template preference is empty, or
 * SolidWorks returns no ModelDoc2.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Creates blank SolidWorks documents using the user's configured default templates.
    /// </summary>
    internal sealed class SolidWorksDocumentCreationService
    {
        public ModelDoc2 CreateAssembly(SldWorks application) { return CreateDocument(application, (int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly, "assembly"); }
        public ModelDoc2 CreatePart(SldWorks application) { return CreateDocument(application, (int)swUserPreferenceStringValue_e.swDefaultTemplatePart, "part"); }
        public ModelDoc2 CreateDrawing(SldWorks application) { return CreateDocument(application, (int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing, "drawing"); }

        private static ModelDoc2 CreateDocument(SldWorks application, int templatePreference, string documentType)
        {
            if (application == null) throw new ArgumentNullException("application", "[DOCCREATE-001] SolidWorks application is not connected.");
            string template = application.GetUserPreferenceStringValue(templatePreference);
            if (string.IsNullOrEmpty(template)) throw new InvalidOperationException("[DOCCREATE-002] Default SolidWorks " + documentType + " template is not configured.");
            // Only the template path is supplied; the paper size, width and height arguments are
            // passed as zero.
            object document = application.NewDocument(template, 0, 0, 0);
            ModelDoc2 model = document as ModelDoc2;
            if (model == null) throw new InvalidOperationException("[DOCCREATE-003] Failed to create a new SolidWorks " + documentType + " document.");
            return model;
        }
    }
}
