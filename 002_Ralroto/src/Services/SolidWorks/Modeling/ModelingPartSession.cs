/*
 * Wraps the active SolidWorks part so the modeling services can work on it. TryOpen checks the
 * application, the active document and its type, and only then builds a session holding the
 * application, the document and the same document cast to PartDoc. Before creating a feature,
 * callers can check IsReadyForFeature. Creation calls can be wrapped in RunWithoutDimensionInput,
 * which turns the dimension-value preference off for the call and restores it afterwards, even
 * when the action throws.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>
    /// SolidWorks part session shared by the modeling services.
    /// </summary>
    internal sealed class ModelingPartSession
    {
        /// <summary>
        /// Private, so every session comes from TryOpen, which has already confirmed the document
        /// is a part; the PartDoc cast relies on that.
        /// </summary>
        private ModelingPartSession(SldWorks application, ModelDoc2 document)
        {
            Application = application;
            Document = document;
            Part = (PartDoc)document;
        }

        public SldWorks Application { get; private set; }

        public ModelDoc2 Document { get; private set; }

        public PartDoc Part { get; private set; }

        public string DocumentName
        {
            get { return Convert.ToString(Document.GetTitle()) ?? ""; }
        }

        public string DocumentPath
        {
            get { return Convert.ToString(Document.GetPathName()) ?? ""; }
        }

        public bool IsEditingSketch
        {
            // A non-null active sketch means a sketch is in edit mode in this document.
            get { return Document.SketchManager.ActiveSketch != null; }
        }

        public static ModelingPartSession TryOpen(SldWorks application, out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[MODELPART-001] Unable to connect to SolidWorks.";
                return null;
            }
            ModelDoc2 document = application.ActiveDoc as ModelDoc2;
            if (document == null)
            {
                error = "[MODELPART-002] SolidWorks has no active document. Create or open a part first.";
                return null;
            }
            // The cast picks the SolidWorks document-type method returning an int code, not
            // object.GetType.
            if (((IModelDoc2)document).GetType() != (int)swDocumentTypes_e.swDocPART)
            {
                error = "[MODELPART-003] The active SolidWorks document is not a part. Activate a part or create one with desktop_solidworks_create_part.";
                return null;
            }
            return new ModelingPartSession(application, document);
        }

        /// <summary>A feature can only be created while no sketch is open for editing.</summary>
        public bool IsReadyForFeature(out string error)
        {
            error = "";
            if (!IsEditingSketch)
            {
                return true;
            }
            error = "[MODELPART-004] A sketch is open for editing in the active part. Close the sketch in SolidWorks and repeat the request.";
            return false;
        }

        /// <summary>
        /// Runs the action with the user preference for entering a dimension value on creation disabled,
        /// so no dimension dialog stays open.
        /// </summary>
        public void RunWithoutDimensionInput(Action action)
        {
            int preference = (int)swUserPreferenceToggle_e.swInputDimValOnCreate;
            // The current value is kept so the finally block restores the user's own setting,
            // whether it was on or off.
            bool isEnabled = Application.GetUserPreferenceToggle(preference);
            Application.SetUserPreferenceToggle(preference, false);
            try
            {
                action();
            }
            finally
            {
                Application.SetUserPreferenceToggle(preference, isEnabled);
            }
        }
    }
}
