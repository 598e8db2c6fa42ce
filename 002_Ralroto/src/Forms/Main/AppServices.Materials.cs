using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;
using ralroto.Models.Materials;
using ralroto.Resources;
using ralroto.Services.Materials;
using ralroto.Services.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Forms.Main
{
    /// <summary>
    /// Materials for the materials window and the assistant: a catalogue material is first put in
    /// the program's library, then assigned to the active part or to the parts of main-table rows.
    /// </summary>
    internal static partial class AppServices
    {
        /// <summary>Puts a catalogue material in the program's library; a library material is kept as it is.</summary>
        internal static MaterialActionResult CreateLibraryMaterial(SldWorks application, MaterialSearchItem item)
        {
            MaterialLibraryMutationResult import = new MaterialSearchService().EnsureLibraryMaterial(application, item);
            return new MaterialActionResult { IsSuccessful = import.IsSuccessful, ErrorMessage = import.ErrorMessage, Import = import };
        }

        /// <summary>The title of the active document when it is a part; empty otherwise.</summary>
        internal static string GetActivePartTitle(SldWorks application)
        {
            ModelDoc2 document = application == null ? null : application.ActiveDoc as ModelDoc2;
            if (document == null || ((IModelDoc2)document).GetType() != (int)swDocumentTypes_e.swDocPART) return "";
            return document.GetTitle() ?? "";
        }

        /// <summary>Assigns the material to the active part and saves it.</summary>
        internal static MaterialActionResult ApplyMaterialToActivePart(SldWorks application, MaterialSearchItem item)
        {
            MaterialActionResult result = CreateLibraryMaterial(application, item);
            if (!result.IsSuccessful) return result;
            MaterialInfo material = result.Import.Material;
            MaterialAssignmentResult assignment = new MaterialAssignmentService().ApplyToActivePart(application, new MaterialAssignmentRequest
            {
                LibraryPath = result.Import.Library.FilePath,
                MaterialName = material.Name,
                UserVisibleMaterialName = material.Name,
                Appearance = material.Appearance,
                ForceAppearance = true,
                SaveDocument = true
            });
            result.IsSuccessful = assignment.IsSuccessful;
            result.ErrorMessage = assignment.ErrorMessage;
            return result;
        }

        /// <summary>Assigns the material to the parts of the given rows and saves them; fails when no row took it.</summary>
        internal static MaterialActionResult ApplyMaterialToTableRows(SldWorks application, MaterialSearchItem item, List<int> rows, Func<int, int, bool> progress)
        {
            MaterialActionResult result = CreateLibraryMaterial(application, item);
            if (!result.IsSuccessful) return result;
            MaterialInfo material = result.Import.Material;
            result.TableAssignment = ApplyMaterialToTable(application, result.Import.Library.FilePath, material.Name, material.Name,
                material.Appearance, false, rows, true, true, progress);
            result.IsSuccessful = result.TableAssignment.Applied.Count > 0;
            if (!result.IsSuccessful) result.ErrorMessage = "The material was not applied to any selected row.";
            return result;
        }

        /// <summary>
        /// Assigns a library material to the part of each row (all rows, or the given zero-based
        /// ones) in the row's configuration. Rows that repeat a model are left out; a row that
        /// cannot take the material is skipped with the reason. The evaluated material and weight
        /// the part reports afterwards go into the row. Progress gets the zero-based step and the
        /// count, and false stops.
        /// </summary>
        internal static TableMaterialAssignmentResult ApplyMaterialToTable(SldWorks application, string libraryPath, string materialName,
            string userVisibleMaterialName, MaterialAppearance appearance, bool allRows, List<int> rows, bool forceAppearance, bool save,
            Func<int, int, bool> progress)
        {
            TableMaterialAssignmentResult result = new TableMaterialAssignmentResult();
            int count = GetMainTableRowCount();
            List<int> targets = (allRows ? Enumerable.Range(0, count) : (rows ?? new List<int>()).Distinct())
                .Where(row => row < 0 || row >= count || !models_store.IsRepeatedRow(row)).ToList();
            MaterialAssignmentService assignments = new MaterialAssignmentService();
            for (int i = 0; i < targets.Count; i++)
            {
                if (progress != null && !progress(i, targets.Count)) break;
                int row = targets[i];
                SWModelsData model = row >= 0 && row < count ? models_store.GetByIndex(row) : null;
                if (model == null)
                {
                    result.Skipped.Add(new KeyValuePair<int, string>(row, "Row " + row + " is not in the table."));
                    continue;
                }
                MaterialAssignmentResult assignment = assignments.ApplyToFile(application, new MaterialAssignmentRequest
                {
                    FilePath = MainTablePreviewService.GetModelPath(model),
                    LibraryPath = libraryPath,
                    MaterialName = materialName,
                    UserVisibleMaterialName = userVisibleMaterialName,
                    // The outside-configuration row names no configuration: the active one takes the material.
                    ConfigurationName = model.name_config == Globalization.OutsideConfiguration ? "" : model.name_config,
                    Appearance = appearance,
                    ForceAppearance = forceAppearance,
                    SaveDocument = save,
                    MaterialPropertyName = Properties.Settings.Default.name_for_field_material,
                    WeightPropertyName = Properties.Settings.Default.name_for_field_weight
                });
                if (!assignment.IsSuccessful)
                {
                    result.Skipped.Add(new KeyValuePair<int, string>(row, assignment.ErrorMessage));
                    continue;
                }
                foreach (int index in models_store.GetRowIndexes(model))
                {
                    SetResolvedValue(models_store.GetByIndex(index), Properties.Settings.Default.name_for_field_material, assignment.MaterialValue);
                    SetResolvedValue(models_store.GetByIndex(index), Properties.Settings.Default.name_for_field_weight, assignment.WeightValue);
                }
                result.Applied.Add(new KeyValuePair<int, MaterialAssignmentResult>(row, assignment));
            }
            my_dataGridView_main?.Invalidate();
            return result;
        }

        /// <summary>The evaluated value of a property the row shows; a property the row lacks is left alone.</summary>
        internal static void SetResolvedValue(SWModelsData model, string propertyName, string value)
        {
            SolidWorksFileParameter parameter = model.Parameters.FirstOrDefault(item => string.Equals(item.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (parameter == null || string.IsNullOrEmpty(value)) return;
            parameter.ResolvedValue = value;
            parameter.IsResolvedValueCurrent = true;
        }
    }
}
