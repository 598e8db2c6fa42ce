/*
 * Turns a list of selected models into saved SolidWorks drawing files. GetConfigurationFailure and
 * Create check the sheet templates, the drafting standard from DrawingCreationSettingsService and
 * the document template. Create then walks the items in order under an INewDrawingProgress. For
 * each item it opens the model, builds a drawing from the document template, and applies the
 * drafting standard and sheet template. It hands view creation, layout and dimensioning to
 * NewDrawingViewLayoutService and saves the result next to the model. Step failures are thrown as
 * NewDrawingCreationException and caught once in CreateWithProgress, so the first failing item
 * ends the whole batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;
using ralroto.Properties;

namespace ralroto.Services.SolidWorks
{
    internal sealed class NewDrawingCreationService
    {
        /// <summary>
        /// Preference toggle ids read and temporarily overwritten by CreateDrawingModel, then
        /// restored.
        /// </summary>
        private const int InsertDrawingViewToggle = 225;
        private const int ShowSheetFormatDialogToggle = 353;

        /// <summary>
        /// Supplies the drafting standard path, read fresh on each GetSettings call.
        /// </summary>
        private readonly DrawingCreationSettingsService _settingsService;
        private readonly NewDrawingViewLayoutService _viewLayoutService;

        public NewDrawingCreationService()
        {
            _settingsService = new DrawingCreationSettingsService();
            _viewLayoutService = new NewDrawingViewLayoutService();
        }

        /// <summary>
        /// Returns null when configuration is usable. Template problems are checked first, so a
        /// batch with both a missing template and a missing standard reports only the templates.
        /// </summary>
        public NewDrawingCreationFailure GetConfigurationFailure(IEnumerable<NewDrawingCreationItem> items)
        {
            var missingTemplates = GetMissingTemplates(items);
            if (missingTemplates.Count > 0)
            {
                // Detail lists every distinct missing template on its own line. ModelPath stays
                // empty because the failure may cover several items.
                return CreateFailure(
                    NewDrawingCreationFailureCode.SheetTemplateNotFound,
                    string.Empty,
                    string.Join(Environment.NewLine, missingTemplates.ToArray()));
            }

            if (!IsExistingFile(_settingsService.GetSettings().DraftingStandard, ".sldstd"))
            {
                return CreateFailure(NewDrawingCreationFailureCode.DraftingStandardNotFound);
            }

            return null;
        }

        /// <summary>
        /// Returns the application's default drawing template only when it names an existing
        /// .drwdot file, otherwise an empty string, which Create would later reject.
        /// </summary>
        public string GetSolidWorksDocumentTemplate(SldWorks application)
        {
            if (application == null)
            {
                return string.Empty;
            }

            const int defaultDocumentTemplate = 10;
            string template = application.GetUserPreferenceStringValue(defaultDocumentTemplate);
            return IsExistingFile(template, ".drwdot") ? template : string.Empty;
        }

        /// <summary>
        /// Only items that would actually be created are checked, so items already drawn or
        /// deselected never cause a failure.
        /// </summary>
        private static List<string> GetMissingTemplates(IEnumerable<NewDrawingCreationItem> items)
        {
            var missingTemplates = new List<string>();
            if (items == null)
            {
                return missingTemplates;
            }

            foreach (var item in items)
            {
                if (!ShouldCreate(item) || IsValidSheetTemplate(item))
                {
                    continue;
                }

                // The shown name falls back from SheetTemplateName to SheetFormat to empty.
                // Duplicates are dropped, so two items sharing one missing template list it once.
                string template = string.IsNullOrWhiteSpace(item.SheetTemplateName) ? item.SheetFormat : item.SheetTemplateName;
                string display = string.IsNullOrWhiteSpace(template) ? string.Empty : template;
                if (!missingTemplates.Contains(display))
                {
                    missingTemplates.Add(display);
                }
            }
            return missingTemplates;
        }

        /// <summary>
        /// Valid means SheetFormat parses case-insensitively as a DrawingSheetFormat and
        /// SheetTemplatePath is an existing .slddrt file.
        /// </summary>
        private static bool IsValidSheetTemplate(NewDrawingCreationItem item)
        {
            return item != null
                && Enum.TryParse(item.SheetFormat, true, out DrawingSheetFormat _)
                && IsExistingFile(item.SheetTemplatePath, ".slddrt");
        }

        /// <summary>
        /// The extension check is case-insensitive, so "A.SLDSTD" passes for ".sldstd". Blank paths
        /// fail before any file-system call.
        /// </summary>
        private static bool IsExistingFile(string path, string expectedExtension)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(path)
                    && string.Equals(Path.GetExtension(path), expectedExtension, StringComparison.OrdinalIgnoreCase)
                    && File.Exists(path);
            }
            catch (Exception exception) when (IsPathException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// Null application, items or progress returns an empty result with no Failure set, and the
        /// progress object is never started.
        /// </summary>
        public NewDrawingCreationResult Create(
            SldWorks application,
            IList<NewDrawingCreationItem> items,
            string documentTemplatePath,
            Func<SldWorks, string, ModelDoc2> openModel,
            Func<SldWorks, string, bool> approveFileVersion,
            INewDrawingProgress progress)
        {
            var result = new NewDrawingCreationResult();
            if (application == null || items == null || progress == null)
            {
                return result;
            }
            // The document template is checked once up front, so no item is processed when it is
            // missing.
            if (!IsExistingFile(documentTemplatePath, ".drwdot"))
            {
                result.Failure = CreateFailure(NewDrawingCreationFailureCode.DocumentTemplateNotFound);
                return result;
            }
            return CreateWithProgress(application, items, documentTemplatePath, openModel, approveFileVersion, progress, result);
        }

        private NewDrawingCreationResult CreateWithProgress(
            SldWorks application,
            IList<NewDrawingCreationItem> items,
            string documentTemplatePath,
            Func<SldWorks, string, ModelDoc2> openModel,
            Func<SldWorks, string, bool> approveFileVersion,
            INewDrawingProgress progress,
            NewDrawingCreationResult result)
        {
            // Settings are read once, so every item in the batch uses the same drafting standard.
            var settings = _settingsService.GetSettings();
            try
            {
                progress.Start(items.Count);
                CreateSelectedDrawings(application, items, settings, documentTemplatePath, openModel, approveFileVersion, progress, result);
            }
            catch (NewDrawingCreationException exception)
            {
                // A silent abort, from a refused file version, leaves Failure null so the caller
                // can stop without showing an error.
                result.IsSilentlyAborted = exception.IsSilent;
                result.Failure = exception.IsSilent ? null : exception.Failure;
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                result.Failure = CreateFailure(NewDrawingCreationFailureCode.UnexpectedError, detail: exception.Message);
            }
            finally
            {
                // Runs on success, failure or cancellation, so the progress display is always
                // closed.
                progress.Complete();
            }
            return result;
        }

        private void CreateSelectedDrawings(
            SldWorks application,
            IList<NewDrawingCreationItem> items,
            DrawingResourceSettings settings,
            string documentTemplatePath,
            Func<SldWorks, string, ModelDoc2> openModel,
            Func<SldWorks, string, bool> approveFileVersion,
            INewDrawingProgress progress,
            NewDrawingCreationResult result)
        {
            for (int index = 0; index < items.Count; index++)
            {
                // Progress is reported with a 1-based position before the item is examined. A
                // false return stops the loop with no failure recorded, so cancellation looks like
                // success.
                if (!progress.Report(index + 1))
                {
                    break;
                }

                var item = items[index];
                if (!ShouldCreate(item))
                {
                    continue;
                }
                // An invalid template ends the batch without throwing. Drawings already saved for
                // earlier items stay on disk.
                if (!IsValidSheetTemplate(item))
                {
                    result.Failure = CreateFailure(NewDrawingCreationFailureCode.SheetTemplateNotFound, item.ModelPath, item.SheetTemplateName);
                    return;
                }
                CreateOne(application, item, settings, documentTemplatePath, openModel, approveFileVersion);
            }
        }

        /// <summary>
        /// Skips null items, deselected items and items whose drawing already exists.
        /// </summary>
        private static bool ShouldCreate(NewDrawingCreationItem item)
        {
            return item != null && item.ShouldCreate && !item.DrawingExists;
        }

        /// <summary>
        /// The order matters. The sheet template is set up before views are created, so ApplyLayout
        /// reads the final sheet size. Views must exist before layout and dimensions.
        /// </summary>
        private void CreateOne(
            SldWorks application,
            NewDrawingCreationItem item,
            DrawingResourceSettings settings,
            string documentTemplatePath,
            Func<SldWorks, string, ModelDoc2> openModel,
            Func<SldWorks, string, bool> approveFileVersion)
        {
            var sourceModel = OpenSourceModel(application, item, openModel);
            // The version check runs after the model is opened. A refusal throws a silent abort,
            // which stops the remaining items too.
            if (approveFileVersion != null && !approveFileVersion(application, item.ModelPath))
            {
                throw NewDrawingCreationException.CreateSilent();
            }

            var drawing = CreateDrawingDocument(application, documentTemplatePath);
            ApplyDrawingResources(drawing, item, settings);
            var views = _viewLayoutService.CreateViews(sourceModel, drawing.Model, drawing.Drawing, drawing.Extension, item.ModelPath);
            // Both behaviours come from application settings, not from the item.
            _viewLayoutService.ApplyLayout(drawing.Model, drawing.Drawing, drawing.Sheet, views, Settings.Default.new_drawing_recalculate_scale);
            _viewLayoutService.InsertDimensions(drawing.Model, drawing.Drawing, views, Settings.Default.new_drawing_set_dimensions);
            SaveDrawing(application, drawing.Model, item);
        }

        private static ModelDoc2 OpenSourceModel(
            SldWorks application,
            NewDrawingCreationItem item,
            Func<SldWorks, string, ModelDoc2> openModel)
        {
            // A missing openModel callback is treated like a failed open.
            var model = openModel == null ? null : openModel(application, item.ModelPath);
            if (model != null)
            {
                return model;
            }
            throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.ModelOpenFailed, item.ModelPath);
        }

        /// <summary>
        /// The model must be a DrawingDoc. A template that produces another document type fails
        /// with ActiveDrawingNotFound.
        /// </summary>
        private static NewDrawingDocument CreateDrawingDocument(SldWorks application, string template)
        {
            var model = CreateDrawingModel(application, template);
            if (model == null)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.DrawingDocumentCreationFailed);
            }
            var drawing = model as DrawingDoc;
            if (drawing == null)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.ActiveDrawingNotFound);
            }
            return CreateDrawingDocument(model, drawing);
        }

        /// <summary>
        /// Both toggles are switched off while the document is created and restored afterwards. The
        /// finally block restores the user's values even if NewDocument throws.
        /// </summary>
        private static ModelDoc2 CreateDrawingModel(SldWorks application, string template)
        {
            bool insertViewDialog = application.GetUserPreferenceToggle(InsertDrawingViewToggle);
            bool formatDialog = application.GetUserPreferenceToggle(ShowSheetFormatDialogToggle);
            try
            {
                SetNewDrawingDialogs(application, false, false);
                return application.NewDocument(template, 0, 0, 0) as ModelDoc2;
            }
            finally
            {
                SetNewDrawingDialogs(application, insertViewDialog, formatDialog);
            }
        }

        private static void SetNewDrawingDialogs(SldWorks application, bool insertView, bool formatDialog)
        {
            application.SetUserPreferenceToggle(InsertDrawingViewToggle, insertView);
            application.SetUserPreferenceToggle(ShowSheetFormatDialogToggle, formatDialog);
        }

        /// <summary>
        /// Collects the current sheet and the extension so later steps reuse them. The selection
        /// manager is only checked for presence because the view layout code relies on selection.
        /// </summary>
        private static NewDrawingDocument CreateDrawingDocument(ModelDoc2 model, DrawingDoc drawing)
        {
            var sheet = drawing.GetCurrentSheet() as Sheet;
            if (sheet == null)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.DrawingSheetNotFound);
            }
            // Makes the sheet format visible before the sheet template is applied.
            sheet.SheetFormatVisible = true;
            var extension = model.Extension;
            if (extension == null)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.ModelExtensionNotFound);
            }
            if (!(model.SelectionManager is SelectionMgr))
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.SelectionManagerNotFound);
            }
            return new NewDrawingDocument(model, drawing, sheet, extension);
        }

        private static void ApplyDrawingResources(
            NewDrawingDocument document,
            NewDrawingCreationItem item,
            DrawingResourceSettings settings)
        {
            // The standard is loaded before the sheet setup, and a failed load ends the batch with
            // this item's path.
            if (!document.Extension.LoadDraftingStandard(settings.DraftingStandard))
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.DraftingStandardApplicationFailed, item.ModelPath);
            }
            DrawingSheetFormat format;
            // SheetFormat is parsed again here because the enum value is needed for the sheet
            // size.
            if (!Enum.TryParse(item.SheetFormat, true, out format))
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.SheetTemplateNotFound, item.ModelPath);
            }
            ApplySheetTemplate(document, item, format);
        }

        private static void ApplySheetTemplate(NewDrawingDocument document, NewDrawingCreationItem item, DrawingSheetFormat format)
        {
            // Width and height come from the format geometry table as size[0] and size[1]. The
            // projection convention comes from the new drawing model.
            var size = DrawingSheetFormatGeometry.GetSize(format);
            bool firstAngle = DrawingProjectionConventionResolver.IsFirstAngle(document.Model);
            if (!document.Drawing.SetupSheet4(
                document.Sheet.GetName(),
                12,
                12,
                1,
                1,
                firstAngle,
                item.SheetTemplatePath,
                size[0],
                size[1],
                ""))
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.SheetTemplateApplicationFailed, item.ModelPath);
            }
            // Rebuilds so the new sheet format and size take effect before views are placed.
            document.Model.ForceRebuild3(false);
        }

        private static void SaveDrawing(SldWorks application, ModelDoc2 drawingModel, NewDrawingCreationItem item)
        {
            // The drawing goes in the model's folder under DrawingName. For example, model
            // parts\a.sldprt with DrawingName "a" gives parts\a.SLDDRW. A model path without a
            // directory yields a bare file name.
            string output = Path.Combine(Path.GetDirectoryName(item.ModelPath) ?? "", item.DrawingName + ".SLDDRW");
            // Any nonzero save result is reported as UnexpectedError for this item.
            if (drawingModel.SaveAsSilent(output, false) != 0)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.UnexpectedError, item.ModelPath);
            }
            if (Settings.Default.close_file_if_changes_have_taken_force)
            {
                // Closes every open document, not only the new drawing, so the source model opened
                // for this item is closed as well.
                application.CloseAllDocuments(true);
            }
        }

        /// <summary>
        /// Null arguments become empty strings, so Failure fields are never null.
        /// </summary>
        private static NewDrawingCreationFailure CreateFailure(
            NewDrawingCreationFailureCode code,
            string modelPath = "",
            string detail = "")
        {
            return new NewDrawingCreationFailure
            {
                Code = code,
                ModelPath = modelPath ?? "",
                Detail = detail ?? ""
            };
        }

        /// <summary>
        /// The exception types CreateWithProgress turns into an UnexpectedError failure instead of
        /// letting them escape.
        /// </summary>
        private static bool IsExpectedException(Exception exception)
        {
            return exception is COMException
                || exception is IOException
                || exception is UnauthorizedAccessException
                || exception is InvalidOperationException
                || exception is ArgumentException;
        }

        /// <summary>
        /// The exception types IsExistingFile treats as "file not found" rather than errors.
        /// </summary>
        private static bool IsPathException(Exception exception)
        {
            return exception is ArgumentException
                || exception is NotSupportedException
                || exception is PathTooLongException;
        }

        /// <summary>
        /// Bundles the four interfaces of one new drawing so later steps do not query them again.
        /// </summary>
        private sealed class NewDrawingDocument
        {
            public NewDrawingDocument(ModelDoc2 model, DrawingDoc drawing, Sheet sheet, ModelDocExtension extension)
            {
                Model = model;
                Drawing = drawing;
                Sheet = sheet;
                Extension = extension;
            }

            public ModelDoc2 Model { get; private set; }
            public DrawingDoc Drawing { get; private set; }
            public Sheet Sheet { get; private set; }
            public ModelDocExtension Extension { get; private set; }
        }
    }

    /// <summary>
    /// Carries a ready-made failure out of any depth of the creation steps to the single handler in
    /// CreateWithProgress.
    /// </summary>
    internal sealed class NewDrawingCreationException : Exception
    {
        private NewDrawingCreationException(NewDrawingCreationFailure failure, bool isSilent)
        {
            Failure = failure;
            IsSilent = isSilent;
        }

        public NewDrawingCreationFailure Failure { get; private set; }
        public bool IsSilent { get; private set; }

        /// <summary>
        /// Detail is always empty for thrown failures. Only the UnexpectedError path in
        /// CreateWithProgress fills it from an exception message.
        /// </summary>
        public static NewDrawingCreationException Create(
            NewDrawingCreationFailureCode code,
            string modelPath = "")
        {
            return new NewDrawingCreationException(new NewDrawingCreationFailure
            {
                Code = code,
                ModelPath = modelPath ?? "",
                Detail = ""
            }, false);
        }

        /// <summary>
        /// A silent abort carries no failure, and the handler leaves Result.Failure null.
        /// </summary>
        public static NewDrawingCreationException CreateSilent()
        {
            return new NewDrawingCreationException(null, true);
        }
    }
}
