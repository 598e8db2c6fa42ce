/*
 * Sorts the parts used by the active assembly into drawing candidates and parts that need no new
 * drawing. GetFromActiveAssembly checks that the active document is an assembly. AddComponents
 * then walks its components and hands each path to AddModel, which files it into one list of the
 * report. Any failure comes back through the out parameter with a null report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;
using Ralroto.ProjectOrganization;

namespace ralroto.Services.SolidWorks
{
    internal sealed class PreliminaryDrawingCandidateService
    {
        public DrawingCandidateReport GetFromActiveAssembly(SldWorks application, out string error)
        {
            error = "";
            var model = application == null
                ? null : application.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                error = "[DRAWCAND-001] SolidWorks has no active document.";
                return null;
            }

            if (model.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                error = "[DRAWCAND-002] The active SolidWorks document is not an assembly.";
                return null;
            }

            // The assembly path is recorded before inspection; an unsaved assembly gives an empty
            // path.
            var result = new DrawingCandidateReport
            {
                AssemblyPath = Convert.ToString(model.GetPathName()) ?? ""
            };
            try
            {
                AddComponents(model as AssemblyDoc, result);
                return result;
            }
            catch (COMException ex)
            {
                error = "[DRAWCAND-003] Failed to inspect assembly components: " + ex.Message;
                return null;
            }
        }

        private static void AddComponents(AssemblyDoc assembly, DrawingCandidateReport result)
        {
            // The false argument asks for components at every level, not only top-level ones, so
            // parts inside subassemblies are also considered.
            var components = assembly == null
                ? null : assembly.GetComponents(false) as Array;
            if (components == null)
                return;
            // Shared across all components, so a part used several times is handled once.
            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (object value in components)
            {
                var component = value as Component2;
                string path = component == null
                    ? "" : Convert.ToString(component.GetPathName()) ?? "";
                AddModel(path, known, result);
            }
        }

        internal static void AddModel(
            string modelPath,
            ISet<string> known,
            DrawingCandidateReport result)
        {
            // Anything that is not an existing .sldprt file, such as a subassembly or a missing
            // part, goes to IgnoredModels unless its path is blank. Ignored paths are not
            // deduplicated.
            if (!IsPart(modelPath) || !File.Exists(modelPath))
            {
                if (!string.IsNullOrWhiteSpace(modelPath))
                    result.IgnoredModels.Add(modelPath);
                return;
            }

            // Duplicates are dropped after the part checks and before classification, so each part
            // lands in exactly one list.
            if (!known.Add(modelPath))
                return;
            if (StandardModelNameClassifier.IsStandardModelName(modelPath))
            {
                result.StandardModels.Add(modelPath);
                return;
            }

            // A part that already has a drawing beside it is listed by that drawing's path;
            // otherwise the part itself becomes a candidate.
            string drawing = DrawingCreationSettingsService.GetSiblingDrawingPath(modelPath);
            if (File.Exists(drawing))
                result.ExistingDrawings.Add(drawing);
            else
                result.Candidates.Add(modelPath);
        }

        private static bool IsPart(string path)
        {
            return string.Equals(
                Path.GetExtension(path ?? ""),
                ".sldprt",
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
