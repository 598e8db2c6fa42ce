/*
 * Checks a list of selected components and turns it into a StandardProductReplaceRequest.
 * IsSinglePart and CreateRequest read components[0], so the list must not be empty. All components
 * must reference the same file path, compared case-insensitively. HasNestedComponent reports
 * whether any component has a parent component. CreateRequest takes the part path from the first
 * component and adds every component name in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal static class StandardProductReplaceSelection
    {
        public static bool IsSinglePart(List<Component2> components)
        {
            // Every component is compared with the first one's file path, so the method is true
            // only when one part file is selected.
            var expected = components[0].GetPathName();
            foreach (var component in components)
            {
                if (!String.Equals(component.GetPathName(), expected, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool HasNestedComponent(List<Component2> components)
        {
            foreach (var component in components)
            {
                // A non-null parent means this component sits inside another component rather than
                // directly in the assembly.
                if (component.GetParent() != null)
                {
                    return true;
                }
            }
            return false;
        }

        public static StandardProductReplaceRequest CreateRequest(ModelDoc2 assembly, List<Component2> components)
        {
            var assemblyPath = assembly.GetPathName();
            var request = new StandardProductReplaceRequest
            {
                AssemblyName = string.IsNullOrEmpty(assemblyPath) ? assembly.GetTitle() : assemblyPath,
                PartPath = Path.GetFullPath(components[0].GetPathName())
            };
            foreach (var component in components)
            {
                request.ComponentNames.Add(component.Name2);
            }
            return request;
        }
    }
}
