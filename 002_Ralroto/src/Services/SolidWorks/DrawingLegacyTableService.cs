/*
 * Adds and replaces general table annotations in SolidWorks drawings, using configured table
 * template files. The replace path works in two phases. It first collects every table annotation
 * whose feature name matches a configured template, recording its sheet and visibility. Then,
 * sheet by sheet, it deletes each one, inserts a new copy from the template file, renames its
 * feature and restores its visibility. A document is saved only when the count of tables handled
 * is above zero. Replace runs this over many paths through a DrawingProcessingContext, which opens
 * and closes each drawing and collects warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using SldWorks=global::SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    sealed class DrawingLegacyTableService
    {
        /// <summary>
        /// Inserts every configured template into the current sheet. Each template picks its
        /// visibility from the sheet's paper size type. Example: three templates with two
        /// successful inserts return 2 and save once.
        /// </summary>
        public int AddConfiguredTables(
            SldWorks.ModelDoc2 document, DrawingTableTemplateResources resources)
        {
            if (document == null || resources == null)
            {
                return 0;
            }
            var drawing = document as SldWorks.DrawingDoc;
            var sheet = drawing == null ? null : drawing.GetCurrentSheet() as SldWorks.Sheet;
            if (drawing == null || sheet == null)
            {
                return 0;
            }
            int inserted = 0;
            int sheetSize;
            double width = 0, height = 0;
            // GetSize returns the paper size type and fills width and height by ref; only the type
            // is used here.
            sheetSize = sheet.GetSize(ref width, ref height);
            foreach (var template in resources.Templates)
            {
                var visibility = template.GetAddVisibility(sheetSize);
                if (InsertTable(document, drawing, template,
                    template.GetTemplateName(), visibility))
                {
                    inserted++;
                }
            }
            if (inserted > 0)
            {
                document.Save();
            }
            return inserted;
        }

        /// <summary>
        /// useTemplateFileNames chooses the name given to each reinserted table's feature: the
        /// template file's name, or the template's canonical name.
        /// </summary>
        public int ReplaceConfiguredTables(
            SldWorks.ModelDoc2 document,
            DrawingTableTemplateResources resources,
            bool useTemplateFileNames)
        {
            if (document == null || resources == null)
            {
                return 0;
            }
            var drawing = document as SldWorks.DrawingDoc;
            if (drawing == null)
            {
                return 0;
            }
            int replaced = ReplaceTablesInDocument(
                document, drawing, resources, useTemplateFileNames);
            if (replaced > 0)
            {
                document.Save();
            }
            return replaced;
        }

        /// <summary>
        /// Blank paths are dropped and duplicates removed case-insensitively, so "A.SLDDRW" and
        /// "a.slddrw" are processed once. Progress is reported before each drawing, and the
        /// per-drawing counts are added up.
        /// </summary>
        public int Replace(
            DrawingProcessingContext context,
            IEnumerable<string> drawingPaths,
            DrawingTableTemplateResources resources)
        {
            if (context == null || resources == null)
            {
                return 0;
            }
            var paths = (drawingPaths ?? Enumerable.Empty<string>())
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            int replaced = 0;
            for (var index = 0; index < paths.Count; index++)
            {
                if (context.IsCancelled())
                {
                    break;
                }
                context.ReportProgress(paths.Count, index);
                replaced += ReplaceDrawing(context, paths[index], resources);
            }
            return replaced;
        }

        /// <summary>
        /// Always names new features by the canonical name. A COM failure is turned into a warning
        /// and a zero count, and the drawing is closed through the context in every case.
        /// </summary>
        static int ReplaceDrawing(
            DrawingProcessingContext context, string path,
            DrawingTableTemplateResources resources)
        {
            var document = context.OpenDocument(path);
            if (document == null)
            {
                context.ReportWarning("[TABLEREPL-001] Cannot open the drawing: " + path);
                return 0;
            }
            try
            {
                var drawing = document as SldWorks.DrawingDoc;
                if (drawing == null)
                {
                    return 0;
                }
                int replaced = ReplaceTablesInDocument(
                    document, drawing, resources, false);
                if (replaced > 0)
                {
                    document.Save();
                }
                return replaced;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                context.ReportWarning("[TABLEREPL-002] SolidWorks could not replace drawing tables: " + ex.Message);
                return 0;
            }
            finally
            {
                context.CloseDocument(path);
            }
        }

        /// <summary>
        /// All occurrences are found before anything is deleted, so deletions do not change the
        /// views and annotations being walked. Example: three matching tables where the second
        /// insert fails return 0, although two replacements are already in the open document.
        /// </summary>
        static int ReplaceTablesInDocument(
            SldWorks.ModelDoc2 document, SldWorks.DrawingDoc drawing,
            DrawingTableTemplateResources resources, bool useTemplateFileNames)
        {
            var occurrences = FindTables(document, drawing, resources);
            int replaced = 0;
            // A deleted table whose replacement did not go in makes the whole document count as
            // zero, so the callers do not save it without that table.
            bool lostTable = false;
            foreach (var occurrence in occurrences)
            {
                // The occurrence's sheet is activated first so that its replacement goes onto the
                // same sheet the old table was on.
                drawing.ActivateSheet(occurrence.SheetName);
                // When the table cannot be selected for deletion, nothing is inserted and the
                // table is neither counted nor treated as lost.
                if (DeleteTable(document, occurrence.Annotation))
                {
                    var featureName = useTemplateFileNames
                        ? occurrence.Template.GetTemplateName()
                        : occurrence.Template.CanonicalName;
                    if (InsertTable(document, drawing, occurrence.Template,
                        featureName, occurrence.Visibility))
                    {
                        replaced++;
                    }
                    else
                    {
                        lostTable = true;
                    }
                }
            }
            return lostTable ? 0 : replaced;
        }

        /// <summary>
        /// Snapshot of one matching table taken before any change: its sheet, annotation, matched
        /// template and original visibility. A null sheet name is stored as empty.
        /// </summary>
        sealed class LegacyTableOccurrence
        {
            public LegacyTableOccurrence(
                string sheetName, SldWorks.Annotation annotation,
                DrawingLegacyTableTemplate template, int visibility)
            {
                SheetName = sheetName ?? "";
                Annotation = annotation;
                Template = template;
                Visibility = visibility;
            }
            public string SheetName { get; private set; }
            public SldWorks.Annotation Annotation { get; private set; }
            public DrawingLegacyTableTemplate Template { get; private set; }
            public int Visibility { get; private set; }
        }

        /// <summary>
        /// GetViews returns one inner array of views per sheet, and each group is paired with a
        /// sheet name by position. A group beyond the end of the name list gets an empty sheet
        /// name. No views at all gives an empty list.
        /// </summary>
        static List<LegacyTableOccurrence> FindTables(
            SldWorks.ModelDoc2 document, SldWorks.DrawingDoc drawing,
            DrawingTableTemplateResources resources)
        {
            var result = new List<LegacyTableOccurrence>();
            var views = drawing.GetViews() as object[];
            var names = drawing.GetSheetNames() as string[] ?? new string[0];
            if (views == null)
            {
                return result;
            }
            for (var index = 0; index < views.Length; index++)
            {
                var sheetName = index < names.Length ? names[index] : "";
                AddViewGroupTables(document, views[index] as object[],
                    sheetName, resources, result);
            }
            return result;
        }

        /// <summary>
        /// Walks each view's annotations. Entries that are not views, or views without an
        /// annotation array, are skipped.
        /// </summary>
        static void AddViewGroupTables(
            SldWorks.ModelDoc2 document, IEnumerable<object> views,
            string sheetName, DrawingTableTemplateResources resources,
            ICollection<LegacyTableOccurrence> tables)
        {
            if (views == null)
            {
                return;
            }
            foreach (object item in views)
            {
                var view = item as SldWorks.View;
                var annotations = view == null
                    ? null : view.GetAnnotations() as object[];
                if (annotations == null)
                {
                    continue;
                }
                foreach (object value in annotations)
                {
                    TryAddTable(document, value as SldWorks.Annotation,
                        sheetName, resources, tables);
                }
            }
        }

        /// <summary>
        /// Only table annotations are considered, and of those only general tables whose feature
        /// name matches a configured template. The annotation's current visibility is kept so that
        /// the replacement can be given the same value.
        /// </summary>
        static void TryAddTable(
            SldWorks.ModelDoc2 document, SldWorks.Annotation annotation,
            string sheetName, DrawingTableTemplateResources resources,
            ICollection<LegacyTableOccurrence> tables)
        {
            if (annotation == null || ((SldWorks.IAnnotation)annotation).GetType()
                != (int)global::SolidWorks.Interop.swconst.swAnnotationType_e.swTableAnnotation)
            {
                return;
            }
            var table = GetGeneralTable(document, annotation);
            var feature = table == null
                ? null : table.GeneralTable.GetFeature();
            var template = feature == null ? null
                : resources.FindByFeatureName(feature.Name);
            if (template != null)
            {
                tables.Add(new LegacyTableOccurrence(
                    sheetName, annotation, template, annotation.Visible));
            }
        }

        /// <summary>
        /// Works through the selection: it clears the selection, selects the annotation, and reads
        /// the first selected object. The annotation is left selected afterwards. Non-general
        /// tables, and annotations that cannot be selected, give null.
        /// </summary>
        static SldWorks.GeneralTableAnnotation GetGeneralTable(
            SldWorks.ModelDoc2 document, SldWorks.Annotation annotation)
        {
            document.ClearSelection();
            if (!annotation.Select2(true, -1))
            {
                return null;
            }
            SldWorks.SelectionMgr selection = document.SelectionManager;
            SldWorks.TableAnnotation table = selection.GetSelectedObject6(1, -1)
                as SldWorks.TableAnnotation;
            // The same first selected object is fetched again as a GeneralTableAnnotation once its
            // type has been confirmed as general.
            return table != null && table.Type == (int)global::SolidWorks.Interop.swconst.swTableAnnotationType_e.swTableAnnotation_General
                ? selection.GetSelectedObject6(1, -1) as SldWorks.GeneralTableAnnotation
                : null;
        }

        /// <summary>
        /// Deletes whatever EditDelete removes from the current selection. After a successful
        /// select it returns true without checking that the table is gone.
        /// </summary>
        static bool DeleteTable(SldWorks.ModelDoc2 document, SldWorks.Annotation annotation)
        {
            if (annotation == null)
            {
                return false;
            }
            document.ClearSelection();
            if (!annotation.Select2(true, -1))
            {
                return false;
            }
            document.EditDelete();
            return true;
        }

        /// <summary>
        /// The table is inserted from the template file, anchored at its bottom right at the
        /// origin, with a normal border weight and grid weight 0. It then goes through
        /// ConfigureInsertedTable.
        /// </summary>
        static bool InsertTable(
            SldWorks.ModelDoc2 document, SldWorks.DrawingDoc drawing,
            DrawingLegacyTableTemplate template, string featureName, int visibility)
        {
            SldWorks.TableAnnotation table = drawing.InsertTableAnnotation2(
                true, 0, 0, (int)global::SolidWorks.Interop.swconst.swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomRight,
                template.TemplatePath, 0, 0);
            if (table == null)
            {
                return false;
            }
            table.BorderLineWeight = (int)global::SolidWorks.Interop.swconst.swLineWeights_e.swLW_NORMAL;
            table.GridLineWeight = 0;
            return ConfigureInsertedTable(
                document, table, featureName, visibility);
        }

        /// <summary>
        /// Returns false when the new table's general-table feature cannot be reached, so the
        /// caller counts the insert as failed. When it succeeds, the feature gets the requested
        /// name and the annotation gets the recorded visibility.
        /// </summary>
        static bool ConfigureInsertedTable(
            SldWorks.ModelDoc2 document, SldWorks.TableAnnotation table,
            string featureName, int visibility)
        {
            SldWorks.Annotation annotation = table.GetAnnotation();
            var generalTable = GetGeneralTable(document, annotation);
            if (generalTable == null)
            {
                return false;
            }
            SldWorks.Feature feature = generalTable.GeneralTable.GetFeature();
            if (feature == null)
            {
                return false;
            }
            feature.Name = featureName;
            annotation.Visible = visibility;
            return true;
        }
    }
}
