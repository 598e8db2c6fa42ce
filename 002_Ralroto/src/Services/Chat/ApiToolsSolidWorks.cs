/*
 * Exposes SolidWorks operations as named chat tools and reports the running SolidWorks session as
 * client context. A request's Tool string is looked up in a static handler table built by a fixed
 * sequence of Register calls. Execute first applies folder access to the request and only then
 * runs the handler, which receives this instance so it can use the per-instance services declared
 * below. CreateExecutionContext can be called beforehand to build tool-specific context from a
 * second static table, and that context is passed back into Execute. GetClientContext attaches to
 * the running SolidWorks through COM and collects the version, the visible open documents and the
 * active file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Chat;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.Chat
{
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Each tool name constant is the exact string a client sends in ChatToolRequest.Tool and
        /// the key under which a handler or context factory is registered; the internal ones can
        /// also be read by other classes in this assembly.
        /// </summary>
        private const string GetVersionTool = "desktop_solidworks_get_version";
        private const string GetWorkAreaImageTool = "desktop_solidworks_get_work_area_image";
        private const string GetModelGeometryViewsTool = "desktop_solidworks_get_model_geometry_views";
        private const string GetActiveModelCustomPropertiesTool =
            "desktop_solidworks_get_active_model_custom_properties";
        private const string GenerateWasherTool = "desktop_solidworks_generate_washer";
        private const string GenerateSquareWasherTool = "desktop_solidworks_generate_square_washer";
        private const string GenerateLockWasherTool = "desktop_solidworks_generate_lock_washer";
        private const string GenerateHexNutTool = "desktop_solidworks_generate_hex_nut";
        private const string GenerateUnchamferedHexNutTool =
            "desktop_solidworks_generate_unchamfered_hex_nut";
        private const string GenerateHexNutWithInsertTool =
            "desktop_solidworks_generate_hex_nut_with_insert";
        private const string GenerateWingNutTool = "desktop_solidworks_generate_wing_nut";
        private const string GenerateRetainingWasherTool =
            "desktop_solidworks_generate_retaining_washer";
        private const string GenerateShaftRetainingRingTool =
            "desktop_solidworks_generate_shaft_retaining_ring";
        private const string GenerateBoreRetainingRingTool =
            "desktop_solidworks_generate_bore_retaining_ring";
        private const string GenerateClevisPinTool =
            "desktop_solidworks_generate_clevis_pin_with_head";
        private const string GenerateHeadlessClevisPinTool =
            "desktop_solidworks_generate_clevis_pin_without_head";
        private const string GenerateSplitPinTool = "desktop_solidworks_generate_split_pin";
        private const string GenerateParallelPinTool = "desktop_solidworks_generate_parallel_pin";
        private const string GenerateParallelPinWithInternalThreadTool =
            "desktop_solidworks_generate_parallel_pin_with_internal_thread";
        private const string GenerateSpringPinTool = "desktop_solidworks_generate_spring_pin";
        private const string GenerateSocketHeadCapScrewTool =
            "desktop_solidworks_generate_socket_head_cap_screw";
        private const string GenerateSocketCountersunkHeadScrewTool =
            "desktop_solidworks_generate_socket_countersunk_head_screw";
        private const string GenerateSocketButtonHeadScrewTool =
            "desktop_solidworks_generate_socket_button_head_screw";
        private const string GenerateShoulderScrewTool = "desktop_solidworks_generate_shoulder_screw";
        private const string GenerateSetScrewTool = "desktop_solidworks_generate_set_screw";
        private const string GeneratePanHeadScrewTool = "desktop_solidworks_generate_pan_head_screw";
        private const string GenerateHexHeadBoltTool = "desktop_solidworks_generate_hex_head_bolt";
        private const string GenerateHexHeadScrewTool = "desktop_solidworks_generate_hex_head_screw";
        private const string GenerateLiftingEyeBoltTool = "desktop_solidworks_generate_lifting_eye_bolt";
        private const string GeneratePlasterboardScrewTool =
            "desktop_solidworks_generate_plasterboard_screw";
        private const string GenerateRadialBearingTool = "desktop_solidworks_generate_radial_bearing";
        private const string GenerateRectangularHollowProfileTool =
            "desktop_solidworks_generate_rectangular_hollow_profile";
        private const string GenerateRoundHollowProfileTool =
            "desktop_solidworks_generate_round_hollow_profile";
        private const string GenerateEllipticalHollowProfileTool =
            "desktop_solidworks_generate_elliptical_hollow_profile";
        private const string GenerateChannelProfileTool =
            "desktop_solidworks_generate_channel_profile";
        private const string GenerateIBeamProfileTool =
            "desktop_solidworks_generate_i_beam_profile";
        private const string InsertComponentsIntoAssemblyTool =
            "desktop_solidworks_insert_components_into_assembly";
        /// <summary>
        /// Fixed limit of 20 kept with the tool names so every member of the class reads the same
        /// value.
        /// </summary>
        private const int MaxInsertedComponentCount = 20;
        internal const string ManageFilePropertiesTool = "desktop_solidworks_manage_file_properties";
        internal const string GetTitleBlockPropertyLinksTool =
            "desktop_solidworks_get_title_block_property_links";
        /// <summary>
        /// The same "file_path" key serves two purposes: it is the only argument the geometry-views
        /// tool accepts, and it is the key for the document path in the active-model properties
        /// result.
        /// </summary>
        private const string TitleBlockFilePathArgument = "file_path";
        private const string CreateAssemblyTool = "desktop_solidworks_create_assembly";
        private const string CreatePartTool = "desktop_solidworks_create_part";
        private const string CreateDrawingTool = "desktop_solidworks_create_drawing";
        internal const string SaveDocumentTemplateTool = "desktop_solidworks_save_document_template";
        internal const string RebuildDocumentTool = "desktop_solidworks_rebuild_document";
        internal const string ReadDrawingTool = "desktop_solidworks_read_drawing";
        internal const string DrawingTableTool = "desktop_solidworks_drawing_table";
        private const string DrawingTableReadMessage = "The drawing tables will be read and sent to AI.";
        internal const string DrawingTemplateTool = "desktop_solidworks_drawing_template";
        private const string GetPreliminaryDrawingCandidatesTool =
            "desktop_solidworks_get_preliminary_drawing_candidates";
        private const string CreatePreliminaryDrawingsTool =
            "desktop_solidworks_create_preliminary_drawings";
        private const string OpenDrawingsTool = "desktop_solidworks_open_drawings";
        internal const string ReadFeatureTreeTool = "desktop_solidworks_read_feature_tree";
        private const string ApplyMaterialToActivePartTool =
            "desktop_solidworks_apply_material_to_active_part";
        internal const string RunMacroTool = "desktop_solidworks_run_macro";
        internal const string ParametricCurveTool = "desktop_solidworks_parametric_curve";
        private const string SystemOptionsTool = "desktop_solidworks_system_options";
        private const string DocumentPropertiesTool = "desktop_solidworks_document_properties";
        internal const string OrganizeActiveAssemblyFilesTool =
            "desktop_solidworks_organize_active_assembly_files";
        internal const string SubassemblyFoldersArgument = "subassembly_folders";
        internal const string ReplaceStandardProductSizeTool =
            "desktop_solidworks_replace_standard_product_size";
        /// <summary>
        /// Action names and paging values for the standard-product size replacement tool, kept as
        /// constants so every reader of the arguments compares against the same text.
        /// </summary>
        private const string GetSizesAction = "get_sizes";
        private const string ReplaceAction = "replace";
        private const int SizesPerPage = 50;
        private const int MinimumSizeFilterLength = 3;
        private const string GetRecentFilesTool = "desktop_solidworks_get_recent_files";
        internal const string SaveDocumentsTool = "desktop_solidworks_save_documents";
        private const int ConfirmationFileNameLimit = 10;
        internal const string ExportDocumentsTool = "desktop_solidworks_export_documents";
        private const string GenerateParallelBlockTool = "desktop_solidworks_generate_parallel_block";
        private const string GenerateORingTool = "desktop_solidworks_generate_o_ring";
        private const string GenerateParallelKeyTool =
            "desktop_solidworks_generate_parallel_key";
        private const string GenerateConicalSpringWasherTool =
            "desktop_solidworks_generate_conical_spring_washer";
        private const string GenerateStudTool = "desktop_solidworks_generate_stud";
        private const string GenerateSquareNutTool = "desktop_solidworks_generate_square_nut";
        private const string GenerateRoundSlottedNutTool =
            "desktop_solidworks_generate_round_slotted_nut";
        private const string GenerateTSlotNutTool = "desktop_solidworks_generate_t_slot_nut";
        internal const string PartSketchTool = "desktop_solidworks_part_sketch";
        private const string PartSketchLengthUnit = "mm";
        internal const string PartExtrudeTool = "desktop_solidworks_part_extrude";
        internal const string PartLoftTool = "desktop_solidworks_part_loft";
        internal const string PartReferencePlaneTool = "desktop_solidworks_part_reference_plane";
        internal const string PartMirrorTool = "desktop_solidworks_part_mirror";
        internal const string PartFilletTool = "desktop_solidworks_part_fillet";
        internal const string InspectPartGeometryTool = "desktop_solidworks_inspect_part_geometry";
        internal const string SaveDocumentAsTool = "desktop_solidworks_save_document_as";
        /// <summary>
        /// The first three services are assigned in the constructor because the image service needs
        /// the injected attachment service; the rest are created inline, so each ApiToolsSolidWorks
        /// instance owns its own set of service objects.
        /// </summary>
        private readonly SolidWorksModelViewImageService modelViewImageService;
        private readonly StandardProductModelGenerationService modelGenerationService;
        private readonly GeneratedModelAssemblyInsertionService assemblyInsertionService;
        private readonly ralroto.Services.SolidWorks.FileProperties.FilePropertyService filePropertyService =
            new ralroto.Services.SolidWorks.FileProperties.FilePropertyService();
        private readonly ralroto.Services.SolidWorks.NeutralFormatImportService importService;
        private readonly ralroto.Services.SolidWorks.SolidWorksDocumentCreationService
            documentCreationService;
        private readonly ralroto.Services.SolidWorks.SolidWorksDocumentTemplateService documentTemplateService =
            new ralroto.Services.SolidWorks.SolidWorksDocumentTemplateService();
        private readonly ralroto.Services.SolidWorks.DrawingContentReadService drawingContentReadService =
            new ralroto.Services.SolidWorks.DrawingContentReadService();
        private readonly ralroto.Services.SolidWorks.Tables.DrawingTableEditService
            drawingTableEditService = new ralroto.Services.SolidWorks.Tables.DrawingTableEditService();
        /// <summary>
        /// Table edits and template edits each get their own ChatDrawingDocumentPermissionService
        /// instance, so the two tools never share one permission object.
        /// </summary>
        private readonly ChatDrawingDocumentPermissionService drawingTablePermissionService =
            new ChatDrawingDocumentPermissionService();
        private readonly ralroto.Services.SolidWorks.Templates.DrawingTemplateEditService
            drawingTemplateEditService =
                new ralroto.Services.SolidWorks.Templates.DrawingTemplateEditService();
        private readonly ChatDrawingDocumentPermissionService drawingTemplatePermissionService =
            new ChatDrawingDocumentPermissionService();
        private readonly ralroto.Services.SolidWorks.PreliminaryDrawingCandidateService
            drawingCandidateService =
                new ralroto.Services.SolidWorks.PreliminaryDrawingCandidateService();
        private readonly Ralroto.ProjectOrganization.ProjectFileOrganizationService
            projectFileOrganizationService =
                new Ralroto.ProjectOrganization.ProjectFileOrganizationService();
        private readonly ralroto.Services.SolidWorks.PreliminaryDrawingCreationService
            drawingCreationService =
                new ralroto.Services.SolidWorks.PreliminaryDrawingCreationService();
        private readonly ralroto.Services.SolidWorks.DrawingCreationSettingsService
            drawingSettingsService = new ralroto.Services.SolidWorks.DrawingCreationSettingsService();
        private readonly ralroto.Services.SolidWorks.SolidWorksDrawingOpenService drawingOpenService =
            new ralroto.Services.SolidWorks.SolidWorksDrawingOpenService();
        private readonly ralroto.Services.SolidWorks.FeatureTreeReadService featureTreeReadService =
            new ralroto.Services.SolidWorks.FeatureTreeReadService();
        private readonly ralroto.Services.Materials.MaterialLibraryService materialLibraryService =
            new ralroto.Services.Materials.MaterialLibraryService();
        private readonly ralroto.Services.Materials.MaterialAssignmentService materialAssignmentService =
            new ralroto.Services.Materials.MaterialAssignmentService();
        private readonly ralroto.Services.SolidWorks.SolidWorksMacroService macroService =
            new ralroto.Services.SolidWorks.SolidWorksMacroService();
        private readonly ChatMacroPermissionService macroPermissionService =
            new ChatMacroPermissionService();
        private readonly ralroto.Services.SolidWorks.Curves.ParametricCurveService
            parametricCurveService =
                new ralroto.Services.SolidWorks.Curves.ParametricCurveService();
        private readonly ralroto.Services.SolidWorks.Preferences.SolidWorksPreferenceService
            preferenceService = new ralroto.Services.SolidWorks.Preferences.SolidWorksPreferenceService();
        private readonly ralroto.Services.StandardProducts.StandardProductReplacementService
            replacementService =
                new ralroto.Services.StandardProducts.StandardProductReplacementService();
        private readonly ralroto.Services.SolidWorks.SolidWorksDocumentSaveService documentSaveService =
            new ralroto.Services.SolidWorks.SolidWorksDocumentSaveService();
        private readonly ralroto.Services.SolidWorks.SolidWorksDocumentExportService
            documentExportService = new ralroto.Services.SolidWorks.SolidWorksDocumentExportService();
        private readonly ralroto.Services.SolidWorks.Modeling.PartSketchService partSketchService =
            new ralroto.Services.SolidWorks.Modeling.PartSketchService();
        private readonly ralroto.Services.SolidWorks.Modeling.PartExtrudeService partExtrudeService =
            new ralroto.Services.SolidWorks.Modeling.PartExtrudeService();
        private readonly ralroto.Services.SolidWorks.Modeling.PartLoftService partLoftService =
            new ralroto.Services.SolidWorks.Modeling.PartLoftService();
        private readonly ralroto.Services.SolidWorks.Modeling.PartGeometryInspectionService
            partGeometryInspectionService =
                new ralroto.Services.SolidWorks.Modeling.PartGeometryInspectionService();
        private readonly ralroto.Services.SolidWorks.SolidWorksDocumentSaveAsService
            documentSaveAsService = new ralroto.Services.SolidWorks.SolidWorksDocumentSaveAsService();
        /// <summary>
        /// Required scope for file-system access; the constructor rejects null, so later code can
        /// use it without checking.
        /// </summary>
        private readonly ChatFileSystemScopeService fileSystemScope;

        /// <summary>
        /// Public entry point that creates a new ChatFileSystemScopeService; callers that need to
        /// supply their own scope use the internal overload.
        /// </summary>
        public ApiToolsSolidWorks(ChatImageAttachmentService imageAttachmentService)
            : this(imageAttachmentService, new ChatFileSystemScopeService())
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null scope before any service is created. A null
        /// imageAttachmentService is not checked here and is passed on to
        /// SolidWorksModelViewImageService.
        /// </summary>
        internal ApiToolsSolidWorks(ChatImageAttachmentService imageAttachmentService,
                                     ChatFileSystemScopeService fileSystemScope)
        {
            this.fileSystemScope = fileSystemScope ??
                throw new ArgumentNullException("fileSystemScope");
            modelViewImageService = new SolidWorksModelViewImageService(imageAttachmentService);
            modelGenerationService = new StandardProductModelGenerationService();
            assemblyInsertionService = new GeneratedModelAssemblyInsertionService();
            importService = new ralroto.Services.SolidWorks.NeutralFormatImportService();
            documentCreationService = new ralroto.Services.SolidWorks.SolidWorksDocumentCreationService();
        }

        /// <summary>
        /// Any exception, including one thrown while reading the version, makes the whole context
        /// null, so callers must handle a missing context. Errors from reading documents are caught
        /// inside AddDocumentContext, so a SolidWorks that is not reachable still gives a context
        /// containing only version keys.
        /// </summary>
        internal static Dictionary<string, object> GetClientContext()
        {
            try
            {
                return CreateClientContext(GetVersionData());
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Dictionary<string, object> CreateClientContext(
            SolidWorksVersionData version)
        {
            // Version keys go in before document keys. Each key is added at most once, so
            // Dictionary.Add never sees a duplicate.
            Dictionary<string, object> context = new Dictionary<string, object>();
            AddVersionContext(context, version);
            AddDocumentContext(context);
            return context;
        }

        private static void AddVersionContext(Dictionary<string, object> context,
                                              SolidWorksVersionData version)
        {
            // With no version data, no version keys are written, but document information is still
            // collected.
            if (version == null)
            {
                return;
            }

            // Example: major "30", service pack "SP2" and build text B give version "30 SP2",
            // major_version "30", service_pack "2" and build B. When the major version is blank,
            // version falls back to the raw build text. Blank values are left out by
            // AddContextValue.
            AddContextValue(context, "version", CreateClientVersionText(version.Build,
                version.MajorVersion, version.ServicePack));
            AddContextValue(context, "major_version", version.MajorVersion);
            AddContextValue(context, "service_pack", GetServicePackValue(
                version.ServicePack));
            AddContextValue(context, "build", version.Build);
        }

        /// <summary>
        /// Attaches to the running SolidWorks instance through the COM running object table. A
        /// COMException, for example when no instance is running, or a failed cast is swallowed, so
        /// the context keeps whatever was added before the failure.
        /// </summary>
        private static void AddDocumentContext(Dictionary<string, object> context)
        {
            try
            {
                SldWorks application = (SldWorks)Marshal.GetActiveObject("SldWorks.Application");
                // open_files is always added once attaching succeeds, even as an empty list.
                // active_file is added only when an active document exists and has a non-blank
                // name.
                context.Add("open_files", GetVisibleDocumentNames(application));
                AddContextValue(context, "active_file",
                    GetDocumentName(application.ActiveDoc as ModelDoc2));
            }
            catch (Exception exception) when (exception is COMException ||
                exception is InvalidCastException)
            {
            }
        }

        private static List<string> GetVisibleDocumentNames(SldWorks application)
        {
            List<string> names = new List<string>();
            // GetDocuments returns a plain object, so it is treated as an Array. A null result
            // gives an empty list instead of an error.
            Array documents = application.GetDocuments() as Array;
            if (documents == null)
            {
                return names;
            }

            foreach (object value in documents)
            {
                ModelDoc2 document = value as ModelDoc2;
                // Only documents SolidWorks marks as visible are listed, and documents whose name
                // resolves to blank are dropped, so the list holds user-facing file names only.
                if (document != null && document.Visible)
                {
                    string name = GetDocumentName(document);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        names.Add(name);
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// A saved document is named by the file part of its path; for example a path ending in
        /// \bracket.SLDPRT gives "bracket.SLDPRT". A document without a path falls back to its
        /// window title. A null document or null COM values give "".
        /// </summary>
        private static string GetDocumentName(ModelDoc2 document)
        {
            if (document == null)
            {
                return "";
            }

            string path = Convert.ToString(document.GetPathName()) ?? "";
            if (!string.IsNullOrWhiteSpace(path))
            {
                return Path.GetFileName(path);
            }

            return Convert.ToString(document.GetTitle()) ?? "";
        }

        /// <summary>
        /// Null or whitespace values are skipped, so consumers can treat a present key as having
        /// real content.
        /// </summary>
        private static void AddContextValue(Dictionary<string, object> context, string key,
                                            string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                context.Add(key, value);
            }
        }

        /// <summary>
        /// Both majorVersion and servicePack must be non-null because their Length is read. A null
        /// throws, and GetClientContext turns that into a null context.
        /// </summary>
        private static string CreateClientVersionText(string rawVersion, string majorVersion,
                                                      string servicePack)
        {
            if (majorVersion.Length == 0)
            {
                return rawVersion;
            }

            return servicePack.Length == 0 ? majorVersion : majorVersion + " " + servicePack;
        }

        /// <summary>
        /// Strips a leading "SP" in any letter case, so "sp4" becomes "4". Other text, including
        /// "", is returned unchanged.
        /// </summary>
        private static string GetServicePackValue(string servicePack)
        {
            return servicePack.StartsWith("SP", StringComparison.OrdinalIgnoreCase)
                ? servicePack.Substring(2)
                : servicePack;
        }

        /// <summary>
        /// True only when a handler is registered under the request's exact tool name; a null
        /// request or null tool name is unsupported.
        /// </summary>
        public bool IsSupported(ChatToolRequest request)
        {
            return request != null && request.Tool != null &&
                ToolHandlers.ContainsKey(request.Tool);
        }

        public static string[] GetSupportedToolNames()
        {
            return ToolHandlers.Keys.ToArray();
        }

        /// <summary>
        /// Tools without a registered factory, and null requests, get an empty
        /// ChatToolExecutionContext. The factory receives this instance so it can use its services.
        /// </summary>
        public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
        {
            ContextFactory factory;
            return request != null && request.Tool != null &&
                ContextFactories.TryGetValue(request.Tool, out factory)
                    ? factory(this, request)
                    : new ChatToolExecutionContext();
        }

        /// <summary>
        /// A null request fails with empty request and tool-call ids because there are none to echo
        /// back. Folder access is applied before the handler lookup, and any non-null result from
        /// it is returned as is, so the handler never runs.
        /// </summary>
        public ChatToolResultData Execute(ChatToolRequest request,
                                          ChatToolExecutionContext context = null)
        {
            ToolHandler handler;
            if (request == null)
            {
                return ChatToolResultData.CreateFailed("", "", "Invalid tool request.");
            }

            ChatToolResultData folderResult = ApplyFolderAccess(request, context);
            if (folderResult != null)
            {
                return folderResult;
            }
            // An unknown or null tool name gives a failed result rather than an exception.
            return request.Tool != null && ToolHandlers.TryGetValue(request.Tool, out handler)
                ? handler(this, request, context)
                : CreateFailedResult(request, "SolidWorks tool is not supported.");
        }

        /// <summary>
        /// The Register calls fill one shared dictionary. Dictionary.Add throws on a repeated key,
        /// so a tool name registered twice would make building the table fail.
        /// </summary>
        private static Dictionary<string, ToolHandler> CreateToolHandlers()
        {
            Dictionary<string, ToolHandler> handlers = new Dictionary<string, ToolHandler>();
            RegisterCoreTools(handlers);
            RegisterFilePropertyTools(handlers);
            RegisterRecentFileTools(handlers);
            RegisterTitleBlockLinkTools(handlers);
            RegisterDocumentTools(handlers);
            RegisterSaveDocumentTools(handlers);
            RegisterSaveDocumentAsTools(handlers);
            RegisterExportDocumentTools(handlers);
            RegisterDrawingTools(handlers);
            RegisterDrawingContentTools(handlers);
            RegisterFeatureTreeTools(handlers);
            RegisterDrawingTableTools(handlers);
            RegisterDrawingTemplateTools(handlers);
            RegisterParametricCurveTools(handlers);
            RegisterPartSketchTools(handlers);
            RegisterPartExtrudeTools(handlers);
            RegisterPartLoftTools(handlers);
            RegisterPartReferencePlaneTools(handlers);
            RegisterPartMirrorTools(handlers);
            RegisterPartFilletTools(handlers);
            RegisterPartGeometryTools(handlers);
            RegisterMacroTools(handlers);
            RegisterAssemblyTools(handlers);
            RegisterProjectFileTools(handlers);
            RegisterMaterialTools(handlers);
            RegisterAppearanceTools(handlers);
            RegisterPreferenceTools(handlers);
            RegisterStandardProductTools(handlers);
            RegisterStandardProductReplacementTools(handlers);
            return handlers;
        }

        /// <summary>
        /// Only the tool groups listed here get a context factory; every other tool runs with the
        /// empty context created in CreateExecutionContext.
        /// </summary>
        private static Dictionary<string, ContextFactory> CreateContextFactories()
        {
            Dictionary<string, ContextFactory> factories = new Dictionary<string, ContextFactory>();
            RegisterCoreContexts(factories);
            RegisterFilePropertyContexts(factories);
            RegisterTitleBlockLinkContexts(factories);
            RegisterDocumentContexts(factories);
            RegisterSaveDocumentContexts(factories);
            RegisterSaveDocumentAsContexts(factories);
            RegisterExportDocumentContexts(factories);
            RegisterDrawingContexts(factories);
            RegisterDrawingContentContexts(factories);
            RegisterDrawingTableContexts(factories);
            RegisterDrawingTemplateContexts(factories);
            RegisterMacroContexts(factories);
            RegisterProjectFileContexts(factories);
            RegisterStandardProductReplacementContexts(factories);
            return factories;
        }

        /// <summary>
        /// Wraps a handler so it runs only when HasEmptyArguments accepts the request; otherwise a
        /// failure is returned without calling the wrapped handler.
        /// </summary>
        private static ToolHandler RequireEmptyArguments(ToolHandler handler)
        {
            return (tools, request, context) => HasEmptyArguments(request)
                ? handler(tools, request, context)
                : CreateFailedResult(request, "Tool arguments are not allowed.");
        }

        /// <summary>
        /// The geometry-views handler is not wrapped because it accepts a file_path argument, which
        /// its own validation checks.
        /// </summary>
        private static void RegisterCoreTools(Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(GetVersionTool, RequireEmptyArguments((tools, request, context) =>
                GetVersion(request)));
            handlers.Add(GetWorkAreaImageTool, RequireEmptyArguments((tools, request, context) =>
                tools.GetWorkAreaImage(request)));
            handlers.Add(GetModelGeometryViewsTool, (tools, request, context) =>
                tools.GetModelGeometryViews(request));
            handlers.Add(GetActiveModelCustomPropertiesTool, RequireEmptyArguments(
                (tools, request, context) => GetActiveModelProperties(request)));
        }

        /// <summary>
        /// Among the core tools, only geometry views builds a context before execution.
        /// </summary>
        private static void RegisterCoreContexts(Dictionary<string, ContextFactory> factories)
        {
            factories.Add(GetModelGeometryViewsTool, (tools, request) =>
                tools.CreateModelGeometryContext(request));
        }

        /// <summary>
        /// A null argument dictionary or a missing key gives "" rather than null, so callers can
        /// trim or compare the result directly.
        /// </summary>
        private static string GetArgumentText(Dictionary<string, object> arguments,
                                             string key)
        {
            object value;
            return arguments != null && arguments.TryGetValue(key, out value)
                ? GetArgumentText(value)
                : "";
        }

        /// <summary>
        /// Numbers and other IFormattable values use the invariant culture, so a double 1.5 always
        /// becomes "1.5" and never "1,5" on a comma-decimal system. Other objects use
        /// Convert.ToString, with null mapped to "".
        /// </summary>
        private static string GetArgumentText(object value)
        {
            if (value == null)
            {
                return "";
            }

            IFormattable formattable = value as IFormattable;
            return formattable != null
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : Convert.ToString(value) ?? "";
        }

        /// <summary>
        /// Fails only when GetVersionData gives null. Otherwise the version object itself becomes
        /// the completed result.
        /// </summary>
        private static ChatToolResultData GetVersion(ChatToolRequest request)
        {
            SolidWorksVersionData version = GetVersionData();
            return version == null
                ? CreateFailedResult(request, "SolidWorks version is not available.")
                : CreateCompletedResult(request, version);
        }

        /// <summary>
        /// A null operation result and an unsuccessful one both fail; only the unsuccessful one
        /// carries the service's own error message.
        /// </summary>
        private ChatToolResultData GetWorkAreaImage(ChatToolRequest request)
        {
            ChatOperationResult<ChatImageAttachment> result =
                modelViewImageService.CaptureActiveWorkArea();
            return result == null || !result.IsSuccessful
                ? CreateFailedResult(request,
                    result == null ? "Unable to capture the SolidWorks work area." : result.ErrorMessage)
                : CreateImageResult(request, result.Value);
        }

        /// <summary>
        /// The argument check runs before any capture, so a request with unexpected keys never
        /// reaches SolidWorks.
        /// </summary>
        private ChatToolResultData GetModelGeometryViews(ChatToolRequest request)
        {
            string filePath;
            string errorMessage;
            if (!TryGetModelGeometryPath(request.Arguments, out filePath, out errorMessage))
            {
                return CreateFailedResult(request, errorMessage);
            }

            ChatOperationResult<ChatImageAttachment> result =
                modelViewImageService.CaptureModelGeometryViews(filePath);
            return result == null || !result.IsSuccessful
                ? CreateFailedResult(request, result == null ? "Unable to capture SolidWorks model views." : result.ErrorMessage)
                : CreateImageResult(request, result.Value);
        }

        /// <summary>
        /// The path is read and trimmed before the key check, but only the set of keys is validated
        /// here; the path value itself is passed on for the capture service to handle.
        /// </summary>
        private static bool TryGetModelGeometryPath(Dictionary<string, object> arguments,
                                                    out string filePath, out string error)
        {
            filePath = JsonObjectReader.GetString(arguments,
                TitleBlockFilePathArgument).Trim();
            if (!HasOnlyModelPathArgument(arguments))
            {
                error = "Only tool argument 'file_path' is allowed.";
                return false;
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Null arguments count as valid. Keys are compared ordinally and case-sensitively, so
        /// "File_Path" or any extra key rejects the request.
        /// </summary>
        private static bool HasOnlyModelPathArgument(Dictionary<string, object> arguments)
        {
            if (arguments == null)
            {
                return true;
            }

            foreach (string key in arguments.Keys)
            {
                if (!string.Equals(key, TitleBlockFilePathArgument, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Wraps the captured image's payload under the single key "image" and echoes the request
        /// and tool-call ids so the client can match the result to its call.
        /// </summary>
        private static ChatToolResultData CreateImageResult(ChatToolRequest request,
                                                            ChatImageAttachment image)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = new Dictionary<string, object>
                {
                    { "image", image.ToPayload() }
                },
                Error = null
            };
        }

        /// <summary>
        /// Attaches to the running SolidWorks and accepts only a part or assembly as the active
        /// document. A COMException while reading the model and a failed cast to SldWorks produce
        /// different messages.
        /// </summary>
        private static ChatToolResultData GetActiveModelProperties(ChatToolRequest request)
        {
            try
            {
                SldWorks application = (SldWorks)Marshal.GetActiveObject("SldWorks.Application");
                ModelDoc2 document = application.ActiveDoc as ModelDoc2;
                if (document == null)
                {
                    return CreateFailedResult(request, "SolidWorks has no active document.");
                }

                // The cast to IModelDoc2 selects the COM GetType that returns the document type as
                // an int, not System.Object.GetType.
                string documentType = GetModelDocumentType(((IModelDoc2)document).GetType());
                return documentType.Length == 0
                    ? CreateFailedResult(request, "The active SolidWorks document is not a 3D model.")
                    : CreateCompletedPropertiesResult(request, document, documentType);
            }
            catch (COMException)
            {
                return CreateFailedResult(request, "Unable to read the active SolidWorks model.");
            }
            catch (InvalidCastException)
            {
                return CreateFailedResult(request, "Unable to connect to SolidWorks.");
            }
        }

        /// <summary>
        /// Parts map to "part" and assemblies to "assembly". Drawings and every other type map to
        /// "", which the caller treats as "not a 3D model".
        /// </summary>
        private static string GetModelDocumentType(int documentType)
        {
            if (documentType == (int)swDocumentTypes_e.swDocPART)
            {
                return "part";
            }
            if (documentType == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                return "assembly";
            }
            return "";
        }

        private static ChatToolResultData CreateCompletedPropertiesResult(ChatToolRequest request,
                                                                          ModelDoc2 document,
                                                                          string documentType)
        {
            return new ChatToolResultData
            {
                RequestId = request.RequestId,
                ToolCallId = request.ToolCallId,
                Status = "completed",
                Result = BuildActiveModelPropertiesResult(document, documentType),
                Error = null
            };
        }

        /// <summary>
        /// The configuration names are read once and used for the count, for the
        /// multiple-configuration flag (true only when there are more than one) and for the
        /// per-configuration list, so all three always agree.
        /// </summary>
        private static Dictionary<string, object> BuildActiveModelPropertiesResult(
            ModelDoc2 document, string documentType)
        {
            List<string> configurations = GetConfigurationNames(document);
            string activeConfiguration = GetActiveConfigurationName(document);
            object[] properties = BuildPropertyList(document, "");
            return new Dictionary<string, object>
            {
                { "file_name", Convert.ToString(document.GetTitle()) ?? "" },
                { TitleBlockFilePathArgument, Convert.ToString(document.GetPathName()) ?? "" },
                { "document_type", documentType },
                { "active_configuration", activeConfiguration },
                { "configuration_count", configurations.Count },
                { "has_multiple_configurations", configurations.Count > 1 },
                { "configuration_names", configurations.ToArray() },
                { "document_property_count", properties.Length },
                { "document_properties", properties },
                { "configurations", BuildConfigurationList(document, configurations,
                    activeConfiguration) }
            };
        }

        /// <summary>
        /// A document with no active configuration, or one whose name is null, gives "" instead of
        /// throwing.
        /// </summary>
        private static string GetActiveConfigurationName(ModelDoc2 document)
        {
            Configuration configuration = document.ConfigurationManager.ActiveConfiguration;
            return configuration == null ? "" : configuration.Name ?? "";
        }
    }
}
