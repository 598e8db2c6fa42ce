/*
 * Reads additional property values from SolidWorks documents into the loaded models.
 * PopulateAdditionalPropertiesFromFiles connects to SolidWorks and indexes the already-open
 * documents by path. It then runs FillAdditionalPropertiesValues inside a grid batch update with a
 * progress bar, and the finally block ends the batch, closes the progress bar and repaints the
 * grid. For each row, the loop skips repeated rows and rows with no model. It then takes the
 * document from the open set, or from AppServices.solid_get_model_doc_2, and passes it to
 * AdditionalPropertiesService.RefreshMissingModelValues.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Forms;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Properties;
using ralroto.Services;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WpfControl = System.Windows.Controls.Control;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void PopulateAdditionalPropertiesFromFiles()
        {
            // With an empty store there is nothing to read, so SolidWorks is not contacted at all.
            if (AppServices.models_store.Count == 0) return;

            SldWorks solidWorksApplication = AppServices.solid_connect();
            // activate_main_window runs right after connecting and before the null check, so it
            // runs even when no SolidWorks instance is returned.
            AppServices.activate_main_window();

            if (solidWorksApplication == null) return;

            // The path index is built once, so each row can reuse a document already open in
            // SolidWorks instead of going through solid_get_model_doc_2.
            Dictionary<string, ModelDoc2> openDocuments = GetOpenDocumentsByPath(solidWorksApplication);
            AppServices.progress_bar_start(AppServices.models_store.Count, progressBar_main);
            GridRenderer.BeginUpdate(dataGridView_main);

            // The try/finally makes the grid leave batch-update mode and the progress bar close
            // even if reading a document throws.
            try
            {
                FillAdditionalPropertiesValues(solidWorksApplication, openDocuments);
            }
            finally
            {
                GridRenderer.EndUpdate(dataGridView_main);
                AppServices.progress_bar_close(progressBar_main);
                dataGridView_main.Invalidate();
            }
        }

        private void FillAdditionalPropertiesValues(
            SldWorks solidWorksApplication, Dictionary<string, ModelDoc2> openDocuments)
        {
            Models.ModelsStore modelsStore = AppServices.models_store;
            int modelCount = modelsStore.Count;

            for (int modelIndex = 0; modelIndex < modelCount; modelIndex++)
            {
                // When progress_bar_next_value returns false the loop stops early, and the rows
                // after that point are not refreshed.
                if (!AppServices.progress_bar_next_value(progressBar_main)) break;
                AppServices.SetProgressCounter(modelIndex + 1, modelCount);
                // The progress step comes before this skip, so repeated rows still advance the bar
                // once each.
                if (modelsStore.IsRepeatedRow(modelIndex)) continue;
                SWModelsData model = modelsStore.GetByIndex(modelIndex);
                if (model == null) continue;

                ModelDoc2 doc = ResolveModelDocument(
                    solidWorksApplication, openDocuments, model);
                if (doc == null) continue;
                AdditionalPropertiesService.RefreshMissingModelValues(
                    model, doc, model.name_config);
                // DoEvents lets the UI repaint and handle input between documents. It runs only
                // after a document was processed, not for skipped rows.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private static Dictionary<string, ModelDoc2> GetOpenDocumentsByPath(SldWorks solidWorksApplication)
        {
            // Keys compare case-insensitively, so paths that differ only in letter case map to the
            // same document.
            var openDocuments = new Dictionary<string, ModelDoc2>(StringComparer.OrdinalIgnoreCase);
            if (solidWorksApplication.GetDocumentCount() == 0) return openDocuments;

            foreach (dynamic document in solidWorksApplication.GetDocuments())
            {
                ModelDoc2 modelDocument = (ModelDoc2)document;
                string path = modelDocument.GetPathName();
                // Documents with an empty path are left out. For duplicate paths, the first
                // document returned wins.
                if (path.Length > 0 && !openDocuments.ContainsKey(path)) openDocuments[path] = modelDocument;
            }

            return openDocuments;
        }

        private static ModelDoc2 ResolveModelDocument(
            SldWorks solidWorksApplication,
            Dictionary<string, ModelDoc2> openDocuments,
            SWModelsData model)
        {
            // The lookup key joins the model folder and its first-load file name, with a null part
            // treated as empty. For example, folder "parts" and name "a.sldprt" give
            // "parts\a.sldprt".
            string path = Path.Combine(model.path ?? "", model.file_name_first_load ?? "");
            // If the path is not in the open-document index, the same path goes to
            // AppServices.solid_get_model_doc_2. A null result makes the caller skip the row.
            return openDocuments.TryGetValue(path, out ModelDoc2 modelDocument)
                ? modelDocument
                : AppServices.solid_get_model_doc_2(solidWorksApplication, path);
        }
    }
}
