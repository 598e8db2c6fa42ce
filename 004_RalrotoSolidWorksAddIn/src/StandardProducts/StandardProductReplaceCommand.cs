/*
 * Decides whether the Replace command applies to the current selection and, when run, hands a
 * replace request to the catalog window. IsAvailable and Run both read the selected components
 * only when the active document is an assembly. Both test only the first component: it must be a
 * part file with a non-blank ralroto_standard_id custom property, or a file name the classifier
 * accepts. Run also requires a single part and no nested component, saves the request, and opens
 * the catalog window only after that save succeeds. A COM error makes IsAvailable answer false,
 * while Run logs it and shows it to the user.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Ralroto.ProjectOrganization;

namespace Ralroto.SolidWorksAddIn.StandardProducts
{
    /// <summary>
    /// Runs the Replace command for the selected standard product.
    /// </summary>
    internal sealed class StandardProductReplaceCommand
    {
        /// <summary>
        /// Compared case-insensitively against the end of the component's path.
        /// </summary>
        private const string PartExtension = ".SLDPRT";

        private readonly SldWorks _application;
        private readonly HostApplicationCommand _catalogCommand;

        public StandardProductReplaceCommand(SldWorks application, HostApplicationCommand catalogCommand)
        {
            _application = application ?? throw new ArgumentNullException("application");
            _catalogCommand = catalogCommand ?? throw new ArgumentNullException("catalogCommand");
        }

        /// <summary>
        /// Whether the current selection is a standard product.
        /// </summary>
        public bool IsAvailable()
        {
            try
            {
                List<Component2> components = GetSelectedComponents();
                // Only the first selected component is tested here. A mixed selection is rejected
                // later, in Run.
                return components.Count > 0 && IsStandardProduct(components[0]);
            }
            catch (COMException error)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "STDREPLACE-004",
                    "The selection could not be read for the Replace command: " + error.Message);
                return false;
            }
        }

        private List<Component2> GetSelectedComponents()
        {
            ModelDoc2 assembly = _application.IActiveDoc2;
            // A missing active document, or any document that is not an assembly, yields an empty
            // list. Both callers treat that as nothing selected.
            if (!(assembly is AssemblyDoc))
            {
                return new List<Component2>();
            }
            return SelectedComponentReader.GetComponents(assembly);
        }

        /// <summary>
        /// A standard product is a part file with a standard product id or a
        /// standard model name.
        /// </summary>
        private static bool IsStandardProduct(Component2 component)
        {
            // A null path becomes empty, which fails the extension test.
            string fileName = component.GetPathName() ?? "";
            if (!fileName.EndsWith(PartExtension, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // The custom property lookup runs first. The file name test is reached only when no id
            // is found.
            return HasStandardId(component)
                || StandardModelNameClassifier.IsStandardModelName(fileName);
        }

        private static bool HasStandardId(Component2 component)
        {
            ModelDoc2 model = component.GetModelDoc2() as ModelDoc2;
            // A component without a model document counts as having no standard id.
            if (model == null)
            {
                return false;
            }
            CustomPropertyManager manager = model.Extension.get_CustomPropertyManager("");
            if (manager == null)
            {
                return false;
            }
            string value;
            string resolved;
            manager.Get4("ralroto_standard_id", false, out value, out resolved);
            // Only the raw value decides, and an empty or whitespace-only value counts as no id.
            // The resolved output is not used.
            return !string.IsNullOrWhiteSpace(value);
        }

        public void Run()
        {
            try
            {
                ModelDoc2 assembly = _application.IActiveDoc2;
                List<Component2> components = GetSelectedComponents();
                // Repeats the IsAvailable test, so Run does nothing unless the selection it reads
                // now qualifies.
                if (components.Count == 0 || !IsStandardProduct(components[0]))
                {
                    return;
                }
                // IsValidSelection shows its own warning before returning false, so nothing more
                // is reported here.
                if (!IsValidSelection(components))
                {
                    return;
                }

                StandardProductReplaceRequest request =
                    StandardProductReplaceSelection.CreateRequest(assembly, components);
                // A failed save stops here with both a log entry and a user message, and the
                // catalog window is not opened.
                if (!StandardProductReplaceRequest.Save(request))
                {
                    AddInDiagnosticsLog.WriteError(
                        "STDREPLACE-003",
                        "The replace request file was not written.");
                    ShowMessage("[STDREPLACE-003] " + StandardProductReplaceTexts.RequestNotSaved);
                    return;
                }
                _catalogCommand.ShowWindow(
                    "--replace-standard-product",
                    "Local\\RALROTO.StandardProductsCatalog.Replace");
            }
            catch (COMException error)
            {
                // The full exception text goes to the log, while the user sees only its message.
                AddInDiagnosticsLog.WriteError("STDREPLACE-005", error.ToString());
                ShowMessage("[STDREPLACE-005] " + error.Message);
            }
        }

        private bool IsValidSelection(List<Component2> components)
        {
            // Checked before nesting, so a mixed selection reports STDREPLACE-001 even if it also
            // has a nested component.
            if (!StandardProductReplaceSelection.IsSinglePart(components))
            {
                ShowMessage("[STDREPLACE-001] " + StandardProductReplaceTexts.MixedSelection);
                return false;
            }
            if (StandardProductReplaceSelection.HasNestedComponent(components))
            {
                ShowMessage("[STDREPLACE-002] " + StandardProductReplaceTexts.NestedComponent);
                return false;
            }
            return true;
        }

        private void ShowMessage(string message)
        {
            // Every message from this command uses a warning icon and a single OK button.
            _application.SendMsgToUser2(message,
                (int)swMessageBoxIcon_e.swMbWarning, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
