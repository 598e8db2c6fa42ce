/*
 * Creates drawings for a batch of model requests one after another, saving each drawing as a
 * sibling file next to its model. Create checks the connection, the request list and the resources
 * once; if that fails, every request gets the same failure. Otherwise each distinct model path
 * goes through CreateOne, which validates it, opens the model, creates a drawing and runs
 * CreateDrawing. That step applies the drafting standard and sheet format, builds, arranges and
 * fits the views, adds dimensions and, for assemblies, a BOM, then saves. A finally block closes
 * only a model this service opened itself, and closes the drawing only when it was saved and the
 * caller asked for that. Listed exception types become failed results; any other exception escapes
 * Create and stops the rest of the batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Orchestrates sequential creation of sibling drawings for preliminary model review.
    /// </summary>
    internal sealed class PreliminaryDrawingCreationService
    {
        /// <summary>
        /// Collaborators are created once per service instance and reused for every request in a
        /// batch.
        /// </summary>
        private readonly SolidWorksDocumentCreationService documentCreationService;
        private readonly PreliminaryDrawingViewService viewService;
        private readonly PreliminaryDrawingAnnotationService annotationService;

        public PreliminaryDrawingCreationService()
        {
            documentCreationService = new SolidWorksDocumentCreationService();
            viewService = new PreliminaryDrawingViewService();
            annotationService = new PreliminaryDrawingAnnotationService();
        }

        public PreliminaryDrawingBatchResult Create(
            SldWorks application,
            IEnumerable<PreliminaryDrawingRequest> requests,
            DrawingResourceSettings resources,
            bool closeDrawingsAfterSave)
        {
            PreliminaryDrawingBatchResult batch = new PreliminaryDrawingBatchResult();
            // Copies the input into a list so it is enumerated once; a null input becomes an empty
            // list, which ValidateBatch then reports as having no models.
            List<PreliminaryDrawingRequest> requestedUnits = GetRequests(requests);
            string batchError = ValidateBatch(application, requestedUnits, resources);
            if (batchError.Length > 0)
            {
                AddBatchFailure(batch, requestedUnits, batchError);
                return batch;
            }

            // Paths are compared case-insensitively, so "A.SLDPRT" and "a.sldprt" count as the
            // same model. The first occurrence is processed and later ones are skipped, even when
            // the first one failed.
            HashSet<string> processedModels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (PreliminaryDrawingRequest request in requestedUnits)
            {
                if (request == null)
                {
                    batch.Results.Add(PreliminaryDrawingResult.CreateFailed("", "[DRAWCREATE-015] Drawing plan is missing."));
                    continue;
                }

                batch.Results.Add(processedModels.Add(request.ModelPath)
                    ? CreateOne(application, request, resources, closeDrawingsAfterSave)
                    : PreliminaryDrawingResult.CreateSkipped(request.ModelPath, "", "[DRAWCREATE-001] Duplicate model path."));
            }

            return batch;
        }

        /// <summary>
        /// Returns a skipped or failed result from validation without opening anything in
        /// SolidWorks. isSaved becomes true only after CreateDrawing returns, and CreateDrawing
        /// returns only after the file is saved. A failed drawing therefore stays open, and the
        /// failure message says so.
        /// </summary>
        private PreliminaryDrawingResult CreateOne(
            SldWorks application,
            PreliminaryDrawingRequest request,
            DrawingResourceSettings resources,
            bool closeDrawingAfterSave)
        {
            string drawingPath = DrawingCreationSettingsService.GetSiblingDrawingPath(request.ModelPath);
            PreliminaryDrawingResult validationResult = ValidateRequest(request, drawingPath);
            if (validationResult != null)
            {
                return validationResult;
            }

            ModelSession modelSession = null;
            ModelDoc2 drawingModel = null;
            bool isSaved = false;
            try
            {
                modelSession = OpenSourceModel(application, request.ModelPath);
                drawingModel = documentCreationService.CreateDrawing(application);
                PreliminaryDrawingResult result = CreateDrawing(
                    application,
                    modelSession.Document,
                    drawingModel,
                    request,
                    resources,
                    drawingPath);
                isSaved = true;
                return result;
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                // drawingModel is still null when opening the model or creating the drawing
                // throws, so the open-drawing note is added only once a drawing document exists.
                return CreateFailure(request.ModelPath, exception, drawingModel != null);
            }
            finally
            {
                // The finally block also runs for exceptions that are not caught here. In that
                // case the drawing stays open and a model opened by this call is still closed.
                CloseDocument(application, drawingModel, ShouldCloseDrawing(closeDrawingAfterSave, isSaved));
                if (modelSession != null && modelSession.WasOpened)
                {
                    CloseDocument(application, modelSession.Document, true);
                }
            }
        }

        /// <summary>
        /// Both flags must be true; a drawing that failed to save is never closed, even when the
        /// caller asked for closing.
        /// </summary>
        internal static bool ShouldCloseDrawing(bool closeAfterSave, bool isSaved)
        {
            return closeAfterSave && isSaved;
        }

        private static PreliminaryDrawingResult CreateFailure(string modelPath, Exception exception, bool isDrawingOpen)
        {
            string error = GetErrorMessage(exception);
            if (isDrawingOpen)
            {
                error += " The unsaved drawing remains open in SolidWorks for review.";
            }

            return PreliminaryDrawingResult.CreateFailed(modelPath, error);
        }

        /// <summary>
        /// The order matters: the drafting standard comes before the sheet setup, the sheet format
        /// before the views are created, and arranging before dimensioning. Arranging may move to a
        /// larger format, and the format it returns is the one reported. Saving is the last step,
        /// so any earlier exception leaves no file on disk.
        /// </summary>
        private PreliminaryDrawingResult CreateDrawing(
            SldWorks application,
            ModelDoc2 sourceModel,
            ModelDoc2 drawingModel,
            PreliminaryDrawingRequest request,
            DrawingResourceSettings resources,
            string drawingPath)
        {
            DrawingDoc drawing = drawingModel as DrawingDoc;
            if (drawing == null)
            {
                throw new InvalidOperationException("[DRAWCREATE-002] SolidWorks did not create a drawing document.");
            }

            if (!drawingModel.Extension.LoadDraftingStandard(resources.DraftingStandard))
            {
                throw new InvalidOperationException("[DRAWCREATE-014] Failed to apply the configured drafting standard.");
            }

            // Assemblies are measured by component count and get a BOM on the main view; parts are
            // measured by feature count and get no BOM.
            bool isAssembly = sourceModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY;
            int complexity = GetComplexity(sourceModel, isAssembly);
            DrawingSheetFormat format = GetInitialFormat(request, resources, isAssembly, complexity);
            viewService.ApplySheetFormat(drawingModel, drawing, resources, format);
            DrawingViewSet views = viewService.CreateViews(drawingModel, drawing, sourceModel, request);
            format = viewService.ArrangeAndFit(drawingModel, drawing, views, resources, format, isAssembly);
            List<string> warnings = annotationService.InsertDimensions(drawingModel, drawing, views, request.DimensionStrategy);
            if (isAssembly)
            {
                annotationService.InsertBom(application, drawing, views.Main, request.BomType);
            }

            SaveDrawing(drawingModel, drawingPath);
            // BomInserted is set from isAssembly, because InsertBom is called for every assembly
            // that reaches this point.
            return CreateSuccess(request, drawingPath, format, complexity, isAssembly, warnings);
        }

        private static DrawingSheetFormat GetInitialFormat(
            PreliminaryDrawingRequest request,
            DrawingResourceSettings resources,
            bool isAssembly,
            int complexity)
        {
            // An explicitly requested format wins; otherwise the planner picks one from the
            // document type, the complexity and the view count. Either choice then passes through
            // the resource settings' available-format lookup.
            var recommended = request.RequestedFormat ?? DrawingSheetFormatPlanner.GetFormat(
                isAssembly, complexity, request.GetViewCount());
            return resources.GetAvailableFormat(recommended);
        }

        private static PreliminaryDrawingResult CreateSuccess(
            PreliminaryDrawingRequest request,
            string drawingPath,
            DrawingSheetFormat format,
            int complexity,
            bool bomInserted,
            IList<string> warnings)
        {
            return new PreliminaryDrawingResult
            {
                ModelPath = request.ModelPath,
                DrawingPath = drawingPath,
                Status = "created",
                Message = warnings == null ? "" : string.Join(" ", warnings),
                SheetFormat = format,
                Complexity = complexity,
                ViewCount = request.GetViewCount(),
                BomInserted = bomInserted
            };
        }

        /// <summary>
        /// Checks whether the model is already open before loading it, because loading would make
        /// it open. WasOpened is true only when this call opened the document, which tells
        /// CreateOne whether it may close it. The second callback ignores its message.
        /// </summary>
        private static ModelSession OpenSourceModel(SldWorks application, string modelPath)
        {
            bool wasOpen = IsDocumentOpen(application, modelPath);
            ModelDoc2 model = SolidWorksConnectionService.GetModelDocument(
                application,
                modelPath,
                error => "[DRAWCREATE-003] SolidWorks load error " + error + ".",
                message => { });

            if (model == null)
            {
                throw new InvalidOperationException("[DRAWCREATE-004] Failed to open model '" + modelPath + "'.");
            }

            return new ModelSession(model, !wasOpen);
        }

        /// <summary>
        /// Matches by full path name, ignoring case; a document without a saved path cannot match.
        /// </summary>
        private static bool IsDocumentOpen(SldWorks application, string path)
        {
            Array documents = application == null ? null : application.GetDocuments() as Array;
            if (documents == null)
            {
                return false;
            }

            foreach (object item in documents)
            {
                ModelDoc2 document = item as ModelDoc2;
                if (document != null && string.Equals(
                    Convert.ToString(document.GetPathName()),
                    path,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Closes by document title; a document whose title is empty is left open.
        /// </summary>
        private static void CloseDocument(SldWorks application, ModelDoc2 document, bool shouldClose)
        {
            if (!shouldClose || application == null || document == null)
            {
                return;
            }

            string title = Convert.ToString(document.GetTitle()) ?? "";
            if (title.Length > 0)
            {
                application.CloseDoc(title);
            }
        }

        /// <summary>
        /// Rechecks the target because ValidateRequest looked for it before the slow creation
        /// steps; an existing file is never overwritten.
        /// </summary>
        private static void SaveDrawing(ModelDoc2 drawingModel, string path)
        {
            if (File.Exists(path))
            {
                throw new IOException("[DRAWCREATE-016] The target drawing appeared during creation and was not overwritten.");
            }

            drawingModel.ClearSelection2(true);
            int errors = 0;
            int warnings = 0;
            // A save counts as successful only if SaveAs returns true, reports zero errors and the
            // file really exists afterwards; nonzero warnings alone do not fail the save.
            if (!drawingModel.Extension.SaveAs(path, 0, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings) ||
                errors != 0 || !File.Exists(path))
            {
                throw new IOException(
                    "[DRAWCREATE-005] Failed to save drawing. SolidWorks error " + errors +
                    ", warning " + warnings + ".");
            }
        }

        /// <summary>
        /// For parts, the feature count is clamped to at least 0. For assemblies,
        /// GetComponents(false) counts components at every level, not only top-level ones; a model
        /// that is not an AssemblyDoc counts as 0.
        /// </summary>
        private static int GetComplexity(ModelDoc2 model, bool isAssembly)
        {
            if (!isAssembly)
            {
                return Math.Max(0, model.GetFeatureCount());
            }

            AssemblyDoc assembly = model as AssemblyDoc;
            Array components = assembly == null ? null : assembly.GetComponents(false) as Array;
            return components == null ? 0 : components.Length;
        }

        /// <summary>
        /// An empty string means the batch is valid; the caller tests its Length. The checks run in
        /// order (connection, request count, resources), and only the first problem found is
        /// reported.
        /// </summary>
        private static string ValidateBatch(
            SldWorks application,
            ICollection<PreliminaryDrawingRequest> requests,
            DrawingResourceSettings resources)
        {
            if (application == null)
            {
                return "[DRAWCREATE-006] SolidWorks is not connected.";
            }

            if (requests.Count == 0)
            {
                return "[DRAWCREATE-007] No drawing models were provided.";
            }

            if (resources == null || !resources.IsConfigured)
            {
                string missing = resources == null ? "all resources" : string.Join(", ", resources.GetConfigurationErrors().ToArray());
                return "[DRAWCREATE-008] Drawing resources are incomplete: " + missing + ".";
            }

            return "";
        }

        /// <summary>
        /// Returns null when creation should go ahead. Bad or missing paths are failures, while an
        /// existing sibling drawing is reported as skipped.
        /// </summary>
        private static PreliminaryDrawingResult ValidateRequest(PreliminaryDrawingRequest request, string drawingPath)
        {
            if (request == null || !DrawingCreationSettingsService.IsSupportedModelPath(request.ModelPath) ||
                !DrawingCreationSettingsService.IsAbsolutePath(request.ModelPath))
            {
                return PreliminaryDrawingResult.CreateFailed(request == null ? "" : request.ModelPath,
                    "[DRAWCREATE-009] A supported SolidWorks model path is required.");
            }

            if (!File.Exists(request.ModelPath))
            {
                return PreliminaryDrawingResult.CreateFailed(request.ModelPath, "[DRAWCREATE-010] The model file does not exist.");
            }

            return File.Exists(drawingPath)
                ? PreliminaryDrawingResult.CreateSkipped(request.ModelPath, drawingPath, "[DRAWCREATE-011] A sibling drawing already exists.")
                : null;
        }

        private static List<PreliminaryDrawingRequest> GetRequests(IEnumerable<PreliminaryDrawingRequest> requests)
        {
            return requests == null ? new List<PreliminaryDrawingRequest>() : new List<PreliminaryDrawingRequest>(requests);
        }

        /// <summary>
        /// Null entries still get a result with an empty model path, so the result count matches
        /// the request count.
        /// </summary>
        private static void AddBatchFailure(
            PreliminaryDrawingBatchResult batch, IEnumerable<PreliminaryDrawingRequest> requests, string error)
        {
            foreach (PreliminaryDrawingRequest request in requests)
            {
                batch.Results.Add(PreliminaryDrawingResult.CreateFailed(request == null ? "" : request.ModelPath, error));
            }
        }

        /// <summary>
        /// These are the exception types turned into per-model failures; anything else propagates
        /// out of Create.
        /// </summary>
        private static bool IsExpectedException(Exception exception)
        {
            return exception is InvalidOperationException || exception is IOException ||
                exception is UnauthorizedAccessException || exception is COMException;
        }

        private static string GetErrorMessage(Exception exception)
        {
            if (exception == null)
            {
                return "[DRAWCREATE-012] Drawing creation failed.";
            }

            // Messages that already start with "[" carry a code and are kept as they are; others
            // get a generic coded prefix.
            return exception.Message.StartsWith("[", StringComparison.Ordinal)
                ? exception.Message
                : "[DRAWCREATE-013] Drawing creation failed: " + exception.Message;
        }
        /// <summary>
        /// Pairs an opened model with whether this service opened it, which decides whether
        /// CreateOne closes it afterwards.
        /// </summary>
        private sealed class ModelSession
        {
            public ModelSession(ModelDoc2 document, bool wasOpened)
            {
                Document = document;
                WasOpened = wasOpened;
            }

            public ModelDoc2 Document { get; private set; }

            public bool WasOpened { get; private set; }
        }
    }
}
