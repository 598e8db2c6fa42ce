/*
 * Turns chat tool requests into SolidWorks part modeling, geometry inspection and save-as
 * operations, and turns their reports into key/value results. Each Register method adds a lambda
 * to a handler table keyed by tool name, and the lambda calls an instance Execute method. That
 * method parses the request arguments, calls a service against the running SolidWorks application,
 * and returns a failed result when parsing fails or the service returns null. Save-as runs in two
 * phases: a context factory validates the target and builds a confirmation prompt, keeping the
 * folder access plan as tool state. The handler then repeats the checks and needs the user's
 * confirmation before it saves.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.Chat;
using ralroto.Models.SolidWorks;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Models.StandardProducts;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.Modeling;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Exposes SolidWorks-specific Chat automation tools.
    /// </summary>
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// The instance is passed in as the first argument, so a static table of handlers can
        /// dispatch to any ApiToolsSolidWorks object. Every handler receives the execution context,
        /// but among the tools registered here only save-as reads it.
        /// </summary>
        private delegate ChatToolResultData ToolHandler(
            ApiToolsSolidWorks tools,
            ChatToolRequest request,
            ChatToolExecutionContext context);

        /// <summary>
        /// Builds the execution context for a request before its handler runs, for example the
        /// validation error or the confirmation data that save-as needs.
        /// </summary>
        private delegate ChatToolExecutionContext ContextFactory(
            ApiToolsSolidWorks tools,
            ChatToolRequest request);

        /// <summary>
        /// Both tables are filled once per process and looked up by tool name; a name registered
        /// twice throws when the type is first used.
        /// </summary>
        private static readonly Dictionary<string, ToolHandler> ToolHandlers = CreateToolHandlers();
        private static readonly Dictionary<string, ContextFactory> ContextFactories = CreateContextFactories();

        /// <summary>
        /// Extension checks ignore case, so ".SLDPRT" matches as well.
        /// </summary>
        private static readonly HashSet<string> InsertableExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".sldprt",
            ".sldasm"
        };

        /// <summary>
        /// Maps each standard product generation tool to its product group code; the keys match
        /// case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, string> StandardProductGroupCodes = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "desktop_solidworks_generate_washer", "washers" },
            { "desktop_solidworks_generate_square_washer", "square_washers" },
            { "desktop_solidworks_generate_lock_washer", "spring_lock_washers" },
            { "desktop_solidworks_generate_wing_nut", "wing_nuts" },
            { "desktop_solidworks_generate_retaining_washer", "retaining_washers" },
            { "desktop_solidworks_generate_shaft_retaining_ring", "shaft_retaining_rings" },
            { "desktop_solidworks_generate_bore_retaining_ring", "bore_retaining_rings" },
            { "desktop_solidworks_generate_clevis_pin_with_head", "clevis_pins_with_head" },
            { "desktop_solidworks_generate_clevis_pin_without_head", "clevis_pins_without_head" },
            { "desktop_solidworks_generate_split_pin", "split_pins" },
            { "desktop_solidworks_generate_parallel_pin", "parallel_pins" },
            { "desktop_solidworks_generate_parallel_pin_with_internal_thread", "parallel_pins_internal_thread" },
            { "desktop_solidworks_generate_spring_pin", "spring_pins" },
            { "desktop_solidworks_generate_radial_bearing", "radial_bearings" },
            { "desktop_solidworks_generate_socket_head_cap_screw", "socket_head_cap_screws" },
            { "desktop_solidworks_generate_socket_countersunk_head_screw", "countersunk_head_screws" },
            { "desktop_solidworks_generate_socket_button_head_screw", "button_head_screws" },
            { "desktop_solidworks_generate_shoulder_screw", "shoulder_screws" },
            { "desktop_solidworks_generate_set_screw", "hexagon_socket_set_screws" },
            { "desktop_solidworks_generate_pan_head_screw", "pan_head_screws" },
            { "desktop_solidworks_generate_hex_head_bolt", "hex_head_bolts" },
            { "desktop_solidworks_generate_hex_head_screw", "hex_head_screws" },
            { "desktop_solidworks_generate_lifting_eye_bolt", "lifting_eye_bolts" },
            { "desktop_solidworks_generate_plasterboard_screw", "plasterboard_screws" },
            { "desktop_solidworks_generate_round_hollow_profile", "profile_round_tubes" },
            { "desktop_solidworks_generate_rectangular_hollow_profile", "profile_square_rectangular_tubes" },
            { "desktop_solidworks_generate_elliptical_hollow_profile", "profile_elliptical_tubes" },
            { "desktop_solidworks_generate_channel_profile", "profile_channels" },
            { "desktop_solidworks_generate_i_beam_profile", "profile_i_beams" }
        };

        /// <summary>
        /// Keeps the application version and its parts (major version, service pack and build) as
        /// separate text values rather than numbers.
        /// </summary>
        private sealed class SolidWorksVersionData
        {
            public string Version;
            public string MajorVersion;
            public string ServicePack;
            public string Build;
        }

        /// <summary>
        /// Setters are private, so instances come only from the Success and Failure factories,
        /// whose object initializers can reach those setters from inside the class.
        /// </summary>
        private sealed class ComponentInsertionResult
        {
            public bool IsInserted { get; private set; }

            public bool IsImported { get; private set; }

            /// <summary>
            /// The requested file path is kept on failure as well, so an error result can still
            /// name the file that was attempted.
            /// </summary>
            public string FilePath { get; private set; }

            public string ModelFilePath { get; private set; }

            public string ErrorMessage { get; private set; }

            /// <summary>
            /// A successful insert has an empty error message, and a failed one has an empty model
            /// path and is never marked imported.
            /// </summary>
            public static ComponentInsertionResult Success(
                string filePath,
                string modelFilePath,
                bool isImported)
            {
                return new ComponentInsertionResult
                {
                    IsInserted = true,
                    IsImported = isImported,
                    FilePath = filePath,
                    ModelFilePath = modelFilePath,
                    ErrorMessage = ""
                };
            }

            /// <summary>
            /// The error message is stored as given, with no null replacement, unlike
            /// SizeReplacementPreparation.SetError.
            /// </summary>
            public static ComponentInsertionResult Failure(
                string filePath,
                string errorMessage)
            {
                return new ComponentInsertionResult
                {
                    IsInserted = false,
                    IsImported = false,
                    FilePath = filePath,
                    ModelFilePath = "",
                    ErrorMessage = errorMessage
                };
            }
        }

        /// <summary>
        /// Error is never null: it starts empty and SetError turns null into an empty string.
        /// SetError returns the same instance so a failure can be returned in one statement.
        /// </summary>
        private sealed class SizeReplacementPreparation
        {
            public SizeReplacementPreparation()
            {
                Error = "";
            }

            public string Error { get; private set; }

            public StandardProductReplacementTarget Target { get; set; }

            public StandardProductStandard Standard { get; set; }

            public StandardProductItem Product { get; set; }

            /// <summary>
            /// Used as a fluent return, for example returning preparation.SetError(message) from a
            /// preparation method in one statement.
            /// </summary>
            public SizeReplacementPreparation SetError(string error)
            {
                Error = error ?? "";
                return this;
            }
        }

        /// <summary>
        /// Reports only the first sketch name, or an empty string when there is none;
        /// sketch_deleted is added only for a delete action.
        /// </summary>
        private static Dictionary<string, object> BuildPartExtrudeValues(PartSketchFeatureReport report)
        {
            var values = new Dictionary<string, object>
            {
                { "sketch", report.SketchNames.Count > 0 ? report.SketchNames[0] : "" }
            };

            // Actions are compared as ordinal, case-sensitive strings, so report.Feature.Action
            // must hold exactly the text GetActionName produces for Delete.
            if (report.Feature.Action == PartFeatureArguments.GetActionName(PartFeatureAction.Delete))
            {
                values.Add("sketch_deleted", report.AreSketchesDeleted);
            }
            return values;
        }

        private static void RegisterPartLoftTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // The context argument is ignored, so a loft runs the same way whether or not a
            // confirmation step took place.
            handlers.Add(PartLoftTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) => tools.ExecutePartLoft(request));
        }

        private ChatToolResultData ExecutePartLoft(ChatToolRequest request)
        {
            // When parsing fails, TryCreate supplies the message in error; the same variable is
            // then reused as the service's out value, so each failure path returns the most recent
            // message.
            if (!PartLoftRequest.TryCreate(
                request.Arguments,
                out PartLoftRequest loftRequest,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            // The running application is fetched on each call rather than cached, so each tool
            // call works against whatever SolidWorks instance is running at that moment.
            PartSketchFeatureReport report = partLoftService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                loftRequest,
                out error);

            // A null report is the service's only failure signal here; the out error then carries
            // the reason.
            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            // The loft-specific keys are passed as extra values beside the common feature report
            // values.
            return CreateModelingFeatureResult(
                request,
                report.Feature,
                BuildPartLoftValues(report));
        }

        /// <summary>
        /// A delete reports the removed sketches under "sketches", while other actions report them
        /// as "profiles" with guide curves, so callers see a different key set for each.
        /// </summary>
        private static Dictionary<string, object> BuildPartLoftValues(
            PartSketchFeatureReport report)
        {
            if (report.Feature.Action == PartFeatureArguments.GetActionName(PartFeatureAction.Delete))
            {
                return new Dictionary<string, object>
                {
                    { "sketches", report.SketchNames.ToArray() },
                    { "sketches_deleted", report.AreSketchesDeleted }
                };
            }

            return new Dictionary<string, object>
            {
                { "profiles", report.SketchNames.ToArray() },
                { "guide_curves", report.GuideCurveNames.ToArray() }
            };
        }

        private static void RegisterPartReferencePlaneTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // Like the other modeling tools in this file, the plane tool ignores the execution
            // context.
            handlers.Add(PartReferencePlaneTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) => tools.ExecutePartReferencePlane(request));
        }

        private ChatToolResultData ExecutePartReferencePlane(ChatToolRequest request)
        {
            if (!PartReferencePlaneRequest.TryCreate(
                request.Arguments,
                out PartReferencePlaneRequest planeRequest,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            // One report type serves both the list action, which fills Planes, and the other
            // actions, which fill Plane and FeatureReport.
            PartReferencePlaneReport report = PartReferencePlaneService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                planeRequest,
                out error);

            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            // A list action has no single plane or feature, so it returns the plane list rather
            // than the modeling feature result.
            if (planeRequest.Action == PartReferencePlaneAction.List)
            {
                return CreatePlaneListResult(request, report);
            }

            // For a non-list action report.Plane may be null; BuildReferencePlane then returns
            // null and the "plane" key maps to null.
            return CreateModelingFeatureResult(
                request,
                report.FeatureReport,
                new Dictionary<string, object>
                {
                    { "plane", BuildReferencePlane(report.Plane) }
                });
        }

        /// <summary>
        /// Builds a completed result directly instead of a feature result. Action, document name
        /// and document path are read from report.FeatureReport, so a list report must still carry
        /// a non-null FeatureReport.
        /// </summary>
        private static ChatToolResultData CreatePlaneListResult(
            ChatToolRequest request,
            PartReferencePlaneReport report)
        {
            List<object> planes = new List<object>();
            foreach (PartReferencePlaneInfo plane in report.Planes)
            {
                // Entries are converted in report order; a null entry would add a null item,
                // because BuildReferencePlane returns null for it.
                planes.Add(BuildReferencePlane(plane));
            }

            return ChatToolResultData.CreateCompleted(
                request.RequestId,
                request.ToolCallId,
                new Dictionary<string, object>
                {
                    { "action", report.FeatureReport.Action },
                    { "document_name", report.FeatureReport.DocumentName },
                    { "document_path", report.FeatureReport.DocumentPath },
                    { "length_unit", PartSketchLengthUnit },
                    { "plane_count", planes.Count },
                    { "planes", planes }
                });
        }

        /// <summary>
        /// Returns null for a missing plane, so the "plane" value can be null in the result.
        /// </summary>
        private static Dictionary<string, object> BuildReferencePlane(
            PartReferencePlaneInfo plane)
        {
            if (plane == null)
            {
                return null;
            }

            // The origin is reported in millimetres and the normal without a unit; is_standard
            // lets callers tell standard planes from user-created ones.
            return new Dictionary<string, object>
            {
                { "name", plane.Name },
                { "origin_mm", plane.OriginMm },
                { "normal", plane.Normal },
                { "is_standard", plane.IsStandard }
            };
        }

        private static void RegisterPartMirrorTools(
            Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(PartMirrorTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) => tools.ExecutePartMirror(request));
        }

        private ChatToolResultData ExecutePartMirror(ChatToolRequest request)
        {
            if (!PartMirrorRequest.TryCreate(
                request.Arguments,
                out PartMirrorRequest mirrorRequest,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            // Mirror returns the plain feature report, which is why the report variable here is a
            // ModelingFeatureReport and not a sketch-feature report.
            ModelingFeatureReport report = PartMirrorService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                mirrorRequest,
                out error);

            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            // Null extra values mean the mirror result holds only the common feature values.
            return CreateModelingFeatureResult(
                request,
                report,
                null);
        }

        private static void RegisterPartFilletTools(
            Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(PartFilletTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) => tools.ExecutePartFillet(request));
        }

        private ChatToolResultData ExecutePartFillet(ChatToolRequest request)
        {
            if (!PartFilletRequest.TryCreate(
                request.Arguments,
                out PartFilletRequest filletRequest,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            // The selected edge count comes back as a separate out value because the feature
            // report has no field for it.
            ModelingFeatureReport report = PartFilletService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                filletRequest,
                out int selectedEdgeCount,
                out error);

            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            // The edge count is reported only for a create, since other actions leave it without
            // meaning.
            Dictionary<string, object> extraValues = null;
            if (filletRequest.Action == PartFilletAction.Create)
            {
                extraValues = new Dictionary<string, object>
                {
                    { "selected_edge_count", selectedEdgeCount }
                };
            }

            // For non-create actions extraValues stays null, so the result has no
            // selected_edge_count key at all rather than a zero.
            return CreateModelingFeatureResult(
                request,
                report,
                extraValues);
        }

        private static void RegisterPartGeometryTools(
            Dictionary<string, ToolHandler> handlers)
        {
            handlers.Add(InspectPartGeometryTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) => tools.ExecuteInspectPartGeometry(request));
        }

        private ChatToolResultData ExecuteInspectPartGeometry(ChatToolRequest request)
        {
            if (!PartGeometryInspectionRequest.TryCreate(
                request.Arguments,
                out PartGeometryInspectionRequest inspectionRequest,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            // Inspection goes through the instance service field, and the result is built by the
            // internal static builder, which can also be called without a tool request.
            PartGeometryInspectionReport report = partGeometryInspectionService.Execute(
                SolidWorksConnectionService.GetRunningApplication(),
                inspectionRequest,
                out error);

            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            return ChatToolResultData.CreateCompleted(
                request.RequestId,
                request.ToolCallId,
                BuildPartGeometryInspectionResult(report));
        }

        /// <summary>
        /// Action is matched with separate ifs; each report has one action, so at most one block
        /// adds values. Warnings are always added last.
        /// </summary>
        internal static Dictionary<string, object> BuildPartGeometryInspectionResult(
            PartGeometryInspectionReport report)
        {
            // These four keys are present for every action; the action-specific blocks below add
            // further keys to the same dictionary.
            var result = new Dictionary<string, object>
            {
                { "action", report.ActionName },
                { "document_name", report.DocumentName },
                { "document_path", report.DocumentPath },
                { "length_unit", PartSketchLengthUnit }
            };

            // An action outside Summary, Check, Edges and Faces would add nothing here, leaving
            // only the base keys and warnings.
            if (report.Action == PartGeometryInspectionAction.Summary)
            {
                AddPartSummaryValues(result, report);
            }
            if (report.Action == PartGeometryInspectionAction.Check)
            {
                AddPartCheckValues(result, report);
            }
            if (report.Action == PartGeometryInspectionAction.Edges)
            {
                AddTopologyValues(result, report, "edges", BuildEdgeList(report.Edges));
            }
            if (report.Action == PartGeometryInspectionAction.Faces)
            {
                AddTopologyValues(result, report, "faces", BuildFaceList(report.Faces));
            }

            // Warnings are copied into an array, so the result does not hold the report's own
            // collection.
            result.Add("warnings", report.Warnings.ToArray());
            return result;
        }

        /// <summary>
        /// Edges and faces share matched_count and truncated, so the list length can be smaller
        /// than matched_count when truncated.
        /// </summary>
        private static void AddTopologyValues(
            Dictionary<string, object> result,
            PartGeometryInspectionReport report,
            string key,
            List<object> items)
        {
            // For example, if a report has MatchedCount 250, IsTruncated true and 100 edges, the
            // result has matched_count 250, truncated true and an edges list of 100 items.
            result.Add("matched_count", report.MatchedCount);
            result.Add("truncated", report.IsTruncated);
            result.Add(key, items);
        }

        private static void AddPartSummaryValues(
            Dictionary<string, object> result,
            PartGeometryInspectionReport report)
        {
            // A missing summary is replaced by a default one so the count and box keys are always
            // present.
            PartGeometrySummary summary = report.Summary ?? new PartGeometrySummary();
            // The top-level counts and bounding box describe the whole part, while each entry
            // under "bodies" repeats the box for that body alone.
            result.Add("solid_body_count", summary.SolidBodyCount);
            result.Add("sheet_body_count", summary.SheetBodyCount);
            result.Add("bounding_box_mm", BuildModelingBox(summary.BoundingBox));

            List<object> bodies = new List<object>();
            // Unlike Summary, Bodies has no fallback, so the report must supply a collection,
            // which may be empty, to give an empty "bodies" list.
            foreach (PartBodyInfo body in report.Bodies)
            {
                bodies.Add(new Dictionary<string, object>
                {
                    { "name", body.Name },
                    { "type", body.Type },
                    { "bounding_box_mm", BuildModelingBox(body.BoundingBox) },
                    { "volume_mm3", body.VolumeMm3 },
                    { "surface_area_mm2", body.SurfaceAreaMm2 },
                    { "face_count", body.FaceCount },
                    { "edge_count", body.EdgeCount }
                });
            }

            result.Add("bodies", bodies);
        }

        /// <summary>
        /// Validity, rebuild state, body faults and feature errors are written together, so a Check
        /// result always has all five keys even when the lists are empty.
        /// </summary>
        private static void AddPartCheckValues(
            Dictionary<string, object> result,
            PartGeometryInspectionReport report)
        {
            result.Add("is_valid", report.IsValid);
            result.Add("rebuilt", report.IsRebuilt);
            result.Add("body_faults", BuildBodyFaultList(report.BodyFaults));
            result.Add("feature_errors", BuildFeatureErrorList(report.FeatureErrors));
            // Feature errors and the "whats wrong" entries share one item shape because both go
            // through BuildFeatureErrorList.
            result.Add("whats_wrong", BuildFeatureErrorList(report.WhatsWrong));
        }

        /// <summary>
        /// Produces one entry per body with its own nested list of faults, each fault reduced to
        /// its numeric code and name.
        /// </summary>
        private static List<object> BuildBodyFaultList(
            IEnumerable<PartBodyFaultInfo> bodies)
        {
            List<object> result = new List<object>();
            foreach (PartBodyFaultInfo body in bodies)
            {
                List<object> faults = new List<object>();
                foreach (PartFaultInfo fault in body.Faults)
                {
                    faults.Add(new Dictionary<string, object>
                    {
                        { "code", fault.Code },
                        { "name", fault.Name }
                    });
                }
                result.Add(new Dictionary<string, object>
                {
                    { "body", body.BodyName },
                    { "fault_count", body.FaultCount },
                    { "faults", faults }
                });
            }
            return result;
        }

        private static List<object> BuildFeatureErrorList(
            IEnumerable<ModelingFeatureInfo> features)
        {
            List<object> result = new List<object>();
            foreach (ModelingFeatureInfo item in features)
            {
                // Both the numeric error code and its name are kept, and is_warning marks which
                // entries in the same list are warnings and not errors.
                result.Add(new Dictionary<string, object>
                {
                    { "name", item.Name },
                    { "type", item.TypeName },
                    { "error_code", item.ErrorCode },
                    { "error", item.ErrorName },
                    { "is_warning", item.IsWarning }
                });
            }
            return result;
        }

        private static List<object> BuildEdgeList(
            IEnumerable<PartEdgeInfo> edges)
        {
            List<object> result = new List<object>();
            foreach (PartEdgeInfo edge in edges)
            {
                // These six keys are always present, even when a value is null; only the
                // geometry-specific keys below are left out when null.
                Dictionary<string, object> item = new Dictionary<string, object>
                {
                    { "body", edge.BodyName },
                    { "type", edge.Type },
                    { "point_mm", edge.PointMm },
                    { "start_mm", edge.StartMm },
                    { "end_mm", edge.EndMm },
                    { "length_mm", edge.LengthMm }
                };
                // Optional keys follow the fixed ones in this order, so an edge that has only a
                // direction gets just a "direction" key beyond the six base keys.
                AddOptionalValue(item, "center_mm", edge.CenterMm);
                AddOptionalValue(item, "radius_mm", edge.RadiusMm);
                AddOptionalValue(item, "axis", edge.Axis);
                AddOptionalValue(item, "direction", edge.Direction);
                AddOptionalValue(item, "distance_mm", edge.DistanceMm);
                result.Add(item);
            }
            return result;
        }

        private static List<object> BuildFaceList(
            IEnumerable<PartFaceInfo> faces)
        {
            List<object> result = new List<object>();
            foreach (PartFaceInfo face in faces)
            {
                // Every face gets body, type, point, area and owning feature; normal, axis, radius
                // and distance are added only when the report set them.
                Dictionary<string, object> item = new Dictionary<string, object>
                {
                    { "body", face.BodyName },
                    { "type", face.Type },
                    { "point_mm", face.PointMm },
                    { "area_mm2", face.AreaMm2 },
                    { "feature", face.FeatureName }
                };
                AddOptionalValue(item, "normal", face.Normal);
                AddOptionalValue(item, "axis", face.Axis);
                AddOptionalValue(item, "radius_mm", face.RadiusMm);
                AddOptionalValue(item, "distance_mm", face.DistanceMm);
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Null optional values are left out rather than written as null, so an edge or face only
        /// carries keys that fit its geometry type.
        /// </summary>
        private static void AddOptionalValue(
            Dictionary<string, object> item,
            string key,
            object value)
        {
            if (value != null)
            {
                item.Add(key, value);
            }
        }

        private static void RegisterSaveDocumentAsTools(
            Dictionary<string, ToolHandler> handlers)
        {
            // This is the only handler registered in this file that passes the context on, because
            // saving depends on the user's confirmation recorded in it.
            handlers.Add(SaveDocumentAsTool, (ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) => tools.ExecuteSaveDocumentAs(request, context));
        }

        private static void RegisterSaveDocumentAsContexts(
            Dictionary<string, ContextFactory> factories)
        {
            // The factory uses the same tool name as the handler, so the context built here is the
            // one later passed to ExecuteSaveDocumentAs.
            factories.Add(SaveDocumentAsTool, (ApiToolsSolidWorks tools, ChatToolRequest request) => tools.CreateSaveDocumentAsContext(request));
        }

        /// <summary>
        /// Checks run in a fixed order: argument parsing, target file, folder access plan, then the
        /// open document lookup. The first failure returns a validation context carrying its error,
        /// and the later checks are skipped.
        /// </summary>
        private ChatToolExecutionContext CreateSaveDocumentAsContext(
            ChatToolRequest request)
        {
            if (!SaveDocumentAsRequest.TryCreate(
                request.Arguments,
                out SaveDocumentAsRequest saveRequest,
                out string error))
            {
                return CreateSaveDocumentAsValidationContext(error);
            }

            // Besides validating the path, this reports whether the file already exists, and that
            // decides later whether replacement must be confirmed.
            if (!SolidWorksDocumentSaveAsService.IsValidTargetFile(
                saveRequest,
                out bool isExistingFile,
                out error))
            {
                return CreateSaveDocumentAsValidationContext(error);
            }

            // The access plan is built before the document lookup so a path outside the allowed
            // scope fails validation without touching SolidWorks.
            ChatFolderAccessPlan accessPlan = fileSystemScope.CreateFileAccessPlan(new[] { saveRequest.FilePath });
            if (!accessPlan.IsSuccessful)
            {
                return CreateSaveDocumentAsValidationContext(accessPlan.ErrorMessage);
            }

            DocumentSaveAsTarget target = documentSaveAsService.FindTarget(
                SolidWorksConnectionService.GetRunningApplication(),
                saveRequest,
                out error);
            // FindTarget reports failure through a non-empty error rather than a null target,
            // since a null target is still valid and falls back to the request's document text.
            if (error.Length > 0)
            {
                return CreateSaveDocumentAsValidationContext(error);
            }

            // Only a request that passed every check gets a context with tool state and, when
            // needed, a confirmation prompt.
            return CreateSaveDocumentAsContext(
                saveRequest,
                accessPlan,
                isExistingFile,
                target);
        }

        /// <summary>
        /// A validation context still sets HasConfirmationDecision so no confirmation prompt is
        /// shown; the error is carried in ValidationError instead.
        /// </summary>
        private static ChatToolExecutionContext CreateSaveDocumentAsValidationContext(
            string error)
        {
            return new ChatToolExecutionContext
            {
                HasConfirmationDecision = true,
                ValidationError = error
            };
        }

        /// <summary>
        /// With an approved folder and a new file, no confirmation is required and the message is
        /// empty. With an approved folder and an existing file, the plain save message is shown.
        /// When the folder needs approval, the message is wrapped in folder access wording, whether
        /// or not the file exists.
        /// </summary>
        internal static ChatToolExecutionContext CreateSaveDocumentAsContext(
            SaveDocumentAsRequest request,
            ChatFolderAccessPlan plan,
            bool isExistingFile,
            DocumentSaveAsTarget target)
        {
            bool requiresFolderConfirmation = plan.RequiresConfirmation;
            // Confirmation is needed when the folder is outside the approved scope or the target
            // file already exists; a new file in an approved folder saves without asking.
            bool isConfirmationRequired = requiresFolderConfirmation || isExistingFile;
            // The save message is built even when no confirmation is required; it is then
            // discarded and the context gets an empty message.
            string actionMessage = GetSaveDocumentAsMessage(request, isExistingFile, target);
            // Folder access wording wraps the save message so the user approves the folder and the
            // save in one prompt.
            string confirmationMessage = requiresFolderConfirmation
                ? GetFolderAccessMessage(plan, actionMessage)
                : actionMessage;

            // The access plan is kept as tool state so the caller can act on the folder approval
            // after the user answers.
            return new ChatToolExecutionContext
            {
                ToolState = plan,
                HasConfirmationDecision = true,
                IsConfirmationRequired = isConfirmationRequired,
                ConfirmationMessage = isConfirmationRequired
                    ? confirmationMessage
                    : ""
            };
        }

        /// <summary>
        /// For a non-copy save of the active document to an existing file with no resolved target,
        /// this yields "Save the active SolidWorks document as a new file?", then the path, then
        /// "The existing file will be replaced.", then "The open document will continue as the new
        /// file.", each on its own line.
        /// </summary>
        internal static string GetSaveDocumentAsMessage(
            SaveDocumentAsRequest request,
            bool isExistingFile,
            DocumentSaveAsTarget target)
        {
            string documentText = GetSaveAsDocumentText(request, target);
            // The copy wording and the open-document note both depend on IsCopy, so they always
            // describe the same kind of save.
            string actionText = request.IsCopy
                ? "Save a copy of " + documentText + "?"
                : "Save " + documentText + " as a new file?";
            // The replacement line appears only for an existing file, placed between the path and
            // the open-document note, so the prompt names what will be overwritten.
            string replacementText = isExistingFile
                ? Environment.NewLine + "The existing file will be replaced."
                : "";
            string openDocumentText = request.IsCopy
                ? "The open document keeps its current file."
                : "The open document will continue as the new file.";

            return actionText
                + Environment.NewLine
                + request.FilePath
                + replacementText
                + Environment.NewLine
                + openDocumentText;
        }

        /// <summary>
        /// Prefers the resolved open document's type and title, then the requested document name,
        /// and only then the generic active document wording.
        /// </summary>
        private static string GetSaveAsDocumentText(
            SaveDocumentAsRequest request,
            DocumentSaveAsTarget target)
        {
            if (target != null)
            {
                // For a target with DocumentType "part" and DocumentTitle "Bracket", this gives:
                // the open SolidWorks part "Bracket".
                return "the open SolidWorks " + target.DocumentType
                    + " \"" + target.DocumentTitle + "\"";
            }

            if (!request.IsActiveDocument)
            {
                // The requested document name is quoted as given, because without a resolved
                // target there is no title to show.
                return "the SolidWorks document \"" + request.Document + "\"";
            }

            return "the active SolidWorks document";
        }

        /// <summary>
        /// Arguments are parsed again here, not taken from the context, so the saved path is always
        /// the one that was just checked.
        /// </summary>
        private ChatToolResultData ExecuteSaveDocumentAs(
            ChatToolRequest request,
            ChatToolExecutionContext context)
        {
            if (!SaveDocumentAsRequest.TryCreate(
                request.Arguments,
                out SaveDocumentAsRequest saveRequest,
                out string error))
            {
                return CreateFailedResult(request, error);
            }

            // Permission is decided from a fresh access plan and the context's confirmation flag,
            // not from the plan stored in ToolState.
            if (!IsSaveDocumentAsAllowed(saveRequest, context, out error))
            {
                return CreateFailedResult(request, error);
            }

            // The save runs only after both parsing and the permission checks succeed; a null
            // report means the save itself failed.
            DocumentSaveAsReport report = documentSaveAsService.Save(
                SolidWorksConnectionService.GetRunningApplication(),
                saveRequest,
                out error);
            if (report == null)
            {
                return CreateFailedResult(request, error);
            }

            // The completed result is built by the internal static builder, so its keys match
            // whatever BuildSaveDocumentAsResult produces elsewhere.
            return ChatToolResultData.CreateCompleted(
                request.RequestId,
                request.ToolCallId,
                BuildSaveDocumentAsResult(report));
        }

        /// <summary>
        /// Execution repeats every check made when the context was built, because the file could
        /// appear or the folder scope change between the prompt and the run. One user confirmation
        /// covers both folder access and file replacement.
        /// </summary>
        private bool IsSaveDocumentAsAllowed(
            SaveDocumentAsRequest request,
            ChatToolExecutionContext context,
            out string error)
        {
            if (!SolidWorksDocumentSaveAsService.IsValidTargetFile(
                request,
                out bool isExistingFile,
                out error))
            {
                return false;
            }

            // A plan that cannot be created, for example for an unusable path, fails outright,
            // whatever the user confirmed.
            ChatFolderAccessPlan plan = fileSystemScope.CreateFileAccessPlan(new[] { request.FilePath });
            if (!plan.IsSuccessful)
            {
                error = plan.ErrorMessage;
                return false;
            }

            // A missing context counts as not confirmed, so a call without a context can only save
            // to a new file in an already approved folder.
            bool wasConfirmedByUser = context != null && context.WasConfirmedByUser;
            // The folder check comes first, so when the folder needs approval and the file also
            // exists without confirmation, the reported error is SAVEASTOOL-001.
            if (plan.RequiresConfirmation && !wasConfirmedByUser)
            {
                error = "[SAVEASTOOL-001] Folder access was not approved by the user.";
                return false;
            }
            // A confirmed context allows replacing the file; without confirmation, an existing
            // file fails with SAVEASTOOL-002 and names the path.
            if (isExistingFile && !wasConfirmedByUser)
            {
                error = "[SAVEASTOOL-002] The user did not allow replacing the existing file "
                    + request.FilePath + ".";
                return false;
            }
            // Reaching this point means no check failed: either no confirmation was required, or
            // the user confirmed the prompt.
            return true;
        }

        internal static Dictionary<string, object> BuildSaveDocumentAsResult(
            DocumentSaveAsReport report)
        {
            // "saved" is always true because a failed save returns a failed result before this is
            // built. The path key reuses the title block argument name.
            return new Dictionary<string, object>
            {
                { "saved", true },
                { "document_type", report.DocumentType },
                { "document_title", report.DocumentTitle },
                { TitleBlockFilePathArgument, report.FilePath },
                { "previous_path", report.PreviousPath },
                { "is_copy", report.IsCopy },
                { "replaced", report.IsReplaced },
                { "warnings", report.Warnings.ToArray() }
            };
        }
    }
}
