/*
 * Serves chat tool requests against a running SolidWorks session: it swaps a standard product
 * component for another catalog size of the same standard, lists recent files and saves open
 * documents, and it also turns tool arguments into standard product items, parameters and
 * generation options and shapes generation results. Size replacement runs in two phases: a context
 * factory prepares the target, the catalog standard and the chosen product and builds the
 * confirmation text, then the handler reuses that prepared state and acts only after the user
 * confirms. Saving documents follows the same pattern of validation and confirmation in a context
 * factory before the save service runs. Every outcome goes back as a dictionary with snake_case
 * keys and status "completed", or as a failed result carrying a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ralroto.Models.Chat;
using ralroto.Models.StandardProducts;
using ralroto.Models.SolidWorks;
using ralroto.Services.StandardProducts;
using ralroto.Services.SolidWorks3DModelsGenerator;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Chat
{
    internal sealed partial class ApiToolsSolidWorks
    {
        /// <summary>
        /// Builds new-part options whose thread displays come from a one-element array holding the
        /// parsed "thread_display" argument; CreateReplacementOptions uses it when the new size is
        /// a plasterboard screw.
        /// </summary>
        private static StandardProductModelGenerationOptions CreatePlasterboardScrewOptions(ChatToolRequest request)
        {
            StandardProductModelGenerationOptions options = StandardProductModelGenerationOptions.CreateNewPart();
            options.ThreadDisplays = ScrewThreadDisplays.GetBuildDisplays(new ScrewThreadDisplay[] { ScrewThreadDisplays.Parse(GetArgumentText(request.Arguments,"thread_display")) }); return options;
        }
        /// <summary>
        /// The group object is shared by the item and its standard. ProductCode joins standard
        /// number and size with a space and trims, so "DIN 934" and "M8" give "DIN 934 M8", while
        /// an empty size gives just "DIN 934" without a trailing space.
        /// </summary>
        private static StandardProductItem CreateStandardProduct(ChatToolRequest request) { StandardProductGroup group = new StandardProductGroup{Code = GetStandardProductGroupCode(request.Tool)}; string standardNumber = GetArgumentText(request.Arguments,"standard_number"), size = GetArgumentText(request.Arguments,"size"); return new StandardProductItem{Group = group, Standard = new StandardProductStandard{Group = group, StandardNumber = standardNumber}, Name = size, ProductCode = (standardNumber + " " + size).Trim(), Parameters = CreateToolStandardProductParameters(request)}; }
        /// <summary>
        /// Unit falls back to PartSketchLengthUnit when blank. With null arguments only the unit is
        /// set. Otherwise every argument that is not a generation option and has a non-null value
        /// is stored as text, so "unit" itself is never stored twice.
        /// </summary>
        internal static StandardProductParameters CreateStandardProductParameters(Dictionary<string, object> arguments) { StandardProductParameters p = new StandardProductParameters { Unit = GetArgumentText(arguments,"unit") }; if (string.IsNullOrWhiteSpace(p.Unit)) p.Unit = PartSketchLengthUnit; if (arguments == null) return p; foreach (KeyValuePair<string,object> a in arguments) if (!IsGenerationOption(a.Key) && a.Value != null) p.SetValue(a.Key,GetArgumentText(a.Value)); return p; }
        /// <summary>
        /// Names here are generation settings, not product dimensions, so
        /// CreateStandardProductParameters skips them; the match is exact and case-sensitive.
        /// </summary>
        private static bool IsGenerationOption(string argumentName) { return argumentName=="unit" || argumentName=="build_target" || argumentName=="detail_level" || argumentName=="length" || argumentName=="design" || argumentName=="thread_display" || argumentName=="allow_sharp_corners"; }
        /// <summary>
        /// True only for the five profile generator tool names, compared ordinally and
        /// case-sensitively.
        /// </summary>
        private static bool IsProfileGenerator(string toolName) { return string.Equals(toolName,GenerateRectangularHollowProfileTool,StringComparison.Ordinal) || string.Equals(toolName,GenerateRoundHollowProfileTool,StringComparison.Ordinal) || string.Equals(toolName,GenerateEllipticalHollowProfileTool,StringComparison.Ordinal) || string.Equals(toolName,GenerateChannelProfileTool,StringComparison.Ordinal) || string.Equals(toolName,GenerateIBeamProfileTool,StringComparison.Ordinal); }

        /// <summary>
        /// Looks up the group code in NewStandardPartGenerators first, then in
        /// StandardProductGroupCodes; a null or unknown tool name falls back to "hex_nuts".
        /// </summary>
        private static string GetStandardProductGroupCode(string toolName) { string code=NewStandardPartGenerators.GetGroupCode(toolName); if (!string.IsNullOrEmpty(code)) return code; string value; return toolName != null && StandardProductGroupCodes.TryGetValue(toolName,out value) ? value : "hex_nuts"; }
        /// <summary>
        /// Message priority: a null result, then any diagnostic message, then the two specific
        /// statuses, then the generic failure text.
        /// </summary>
        private static string GetGenerationError(StandardProductModelGenerationResult result) { if (result == null) return "Model generation failed."; if (!string.IsNullOrWhiteSpace(result.DiagnosticMessage)) return result.DiagnosticMessage; if (result.Status == StandardProductModelGenerationStatus.SolidWorksNotRunning) return "SolidWorks is not running."; if (result.Status == StandardProductModelGenerationStatus.UnsupportedGroup) return "The standard product group is not supported."; return "Model generation failed."; }
        /// <summary>
        /// Profiles get their own payload. For other products save_dialog_opened is reported as
        /// true unconditionally, and saved_file_path is added only when the model was saved.
        /// </summary>
        private static ChatToolResultData CreateCompletedGenerationResult(ChatToolRequest request, StandardProductModelGenerationResult generation) { if (generation.IsProfile) return CreateCompletedProfileResult(request,generation); Dictionary<string,object> result = new Dictionary<string,object>{{"model_created",true},{"save_dialog_opened",true},{"saved",generation.IsSaved},{"suggested_file_name",generation.SuggestedFileName}}; if (generation.IsSaved) result.Add("saved_file_path",generation.SavedFilePath); return new ChatToolResultData{RequestId=request.RequestId,ToolCallId=request.ToolCallId,Status="completed",Result=result}; }
        /// <summary>
        /// Unlike the non-profile result, this reports whether the save dialog was actually opened,
        /// plus the build target code and whether a new part was created and extruded.
        /// </summary>
        private static ChatToolResultData CreateCompletedProfileResult(ChatToolRequest request,StandardProductModelGenerationResult generation) { Dictionary<string,object> result=new Dictionary<string,object>{{"profile_created",true},{"build_target",StandardProductBuildTargets.GetCode(generation.BuildTarget)},{"new_part_created",generation.IsNewPart},{"extruded",generation.IsExtruded},{"save_dialog_opened",generation.SaveDialogOpened},{"saved",generation.IsSaved},{"suggested_file_name",generation.SuggestedFileName}}; if (generation.IsSaved) result.Add("saved_file_path",generation.SavedFilePath); return new ChatToolResultData{RequestId=request.RequestId,ToolCallId=request.ToolCallId,Status="completed",Result=result}; }
        /// <summary>
        /// The handler runs after the context factory registered under the same tool name, and gets
        /// that factory's context as its argument.
        /// </summary>
        private static void RegisterStandardProductReplacementTools(Dictionary<string, ToolHandler> handlers)
        { handlers.Add(ReplaceStandardProductSizeTool, delegate(ApiToolsSolidWorks tools, ChatToolRequest request, ChatToolExecutionContext context) { return tools.ReplaceStandardProductSize(request,context); }); }
        /// <summary>
        /// Runs before the handler so that a confirmation prompt can be built from a prepared
        /// replacement.
        /// </summary>
        private static void RegisterStandardProductReplacementContexts(Dictionary<string, ContextFactory> factories) { factories.Add(ReplaceStandardProductSizeTool, delegate(ApiToolsSolidWorks tools, ChatToolRequest request) { return tools.CreateSizeReplacementContext(request); }); }
        private ChatToolExecutionContext CreateSizeReplacementContext(ChatToolRequest request) {
            // Any action other than replace, including get_sizes and invalid values, gets a
            // context that asks for no confirmation; the handler then prepares on its own or
            // reports the bad action.
            if (GetReplacementAction(request)!=ReplaceAction) return new ChatToolExecutionContext {HasConfirmationDecision=true};
            // Confirmation is asked only when preparation found no error; an error is kept in
            // ToolState so the handler reports it without prompting.
            SizeReplacementPreparation preparation=PrepareSizeReplacement(request,ReplaceAction); bool required=preparation.Error.Length==0;
            return new ChatToolExecutionContext {ToolState=preparation,HasConfirmationDecision=true,IsConfirmationRequired=required,ConfirmationMessage=required ? GetSizeReplacementConfirmation(preparation,IsAllInstancesRequested(request)) : ""};
        }
        private static string GetSizeReplacementConfirmation(SizeReplacementPreparation preparation,bool isAllInstances) {
            // With all_instances set the count is every instance of the part, otherwise only the
            // chosen components: 3 selected out of 10 instances gives 3, or 10 when all_instances
            // is true.
            StandardProductReplacementTarget target=preparation.Target; int count=isAllInstances ? target.InstanceCount : target.ComponentNames.Count; string model=StandardProductModelGenerationService.GetSuggestedModelName(preparation.Product);
            return "Replace " + count + " instance(s) of " + Path.GetFileName(target.PartPath) + " in the assembly " + Path.GetFileName(target.AssemblyName) + " with " + model + "?" + Environment.NewLine + "Mates are moved to the new part, and the ones that cannot be moved are reported. If " + model + ".SLDPRT is not next to the old part or in the assembly folder, it is built and saved next to the old part. The assembly is not saved.";
        }
        private ChatToolResultData ReplaceStandardProductSize(ChatToolRequest request,ChatToolExecutionContext context) {
            // An empty action means the argument was missing or was neither get_sizes nor replace.
            string action=GetReplacementAction(request); if (action.Length==0) return CreateFailedResult(request,"Argument 'action' must be 'get_sizes' or 'replace'.");
            // Reuses the preparation stored by CreateSizeReplacementContext so the catalog is not
            // queried twice; for get_sizes, or without a usable context, it prepares here.
            SizeReplacementPreparation preparation=context==null ? null : context.ToolState as SizeReplacementPreparation; if (preparation==null) preparation=PrepareSizeReplacement(request,action);
            // Any error from target, standard or product lookup ends the call before sizes are
            // listed or anything is replaced.
            if (preparation.Error.Length>0) return CreateFailedResult(request,preparation.Error);
            return action==GetSizesAction ? GetReplacementSizes(request,preparation) : ReplaceSize(request,context,preparation);
        }
        private ChatToolResultData ReplaceSize(ChatToolRequest request,ChatToolExecutionContext context,SizeReplacementPreparation preparation) {
            // The replacement never starts without an explicit user confirmation recorded in the
            // context.
            if (context==null || !context.WasConfirmedByUser) return CreateFailedResult(request,"The replacement was not approved by the user.");
            StandardProductReplacementResult result=replacementService.Replace(preparation.Target,preparation.Product,CreateReplacementOptions(request,preparation.Product),IsAllInstancesRequested(request));
            // Any status other than Replaced becomes a failed result, using the diagnostic message
            // when the status has no fixed text.
            if (result.Status!=StandardProductReplacementStatus.Replaced) return CreateFailedResult(request,GetReplacementStatusError(result.Status,result.DiagnosticMessage));
            return CreateSizeReplacementResult(request,result);
        }
        /// <summary>
        /// Only radial bearings, retaining rings and plasterboard screws get tool-specific options,
        /// checked in that order; every other product passes null options to the replacement
        /// service.
        /// </summary>
        private static StandardProductModelGenerationOptions CreateReplacementOptions(ChatToolRequest request,StandardProductItem product) {
            if (StandardProductModelGenerationService.IsRadialBearingProduct(product)) return CreateRadialBearingOptions(request);
            if (StandardProductModelGenerationService.IsRetainingRingProduct(product)) return CreateRetainingRingOptions(request);
            if (StandardProductModelGenerationService.IsPlasterboardScrewProduct(product)) return CreatePlasterboardScrewOptions(request);
            return null;
        }
        private ChatToolResultData GetReplacementSizes(ChatToolRequest request,SizeReplacementPreparation preparation) {
            string filter=GetArgumentText(request.Arguments,"size_filter").Trim();
            // An empty filter lists all sizes; one or two characters are rejected, so "M" fails
            // while "M10" passes.
            if (filter.Length>0 && filter.Length<3) return CreateFailedResult(request,"Argument 'size_filter' must be empty or at least " + 3 + " characters.");
            // A page below 1 is raised to 1; the page size is the fixed SizesPerPage.
            StandardProductQuery query=new StandardProductQuery {QueryText=filter,Page=Math.Max(1,JsonObjectReader.GetInt(request.Arguments,"page")),PerPage=SizesPerPage};
            StandardProductApiResult<StandardProductProductsResult> result;
            // The asynchronous catalog call is waited on synchronously, and the client is disposed
            // once the answer arrives; the query is limited to the prepared standard's id.
            using (StandardProductApiClient client=new StandardProductApiClient()) { result=DispatcherTaskWaiter.Wait(client.GetProductsAsync(preparation.Standard.Id,query,CancellationToken.None)); }
            if (!result.IsSuccessful) return CreateFailedResult(request,GetCatalogError(result));
            // A successful call with no value is treated as an empty result so the payload still
            // has pagination and a sizes list.
            return CreateSizesResult(request,preparation,result.Value ?? new StandardProductProductsResult());
        }
        /// <summary>
        /// Steps run in order target, standard, product, stopping at the first error; the product
        /// is resolved only for the replace action, because get_sizes needs just the standard.
        /// </summary>
        private SizeReplacementPreparation PrepareSizeReplacement(ChatToolRequest request,string action) {
            SizeReplacementPreparation preparation=new SizeReplacementPreparation(); StandardProductReplacementTarget target; string targetError=GetActiveTargetError(request,out target);
            // SetError returns the preparation, so a target error ends preparation right here.
            if (targetError.Length>0) return preparation.SetError(targetError); preparation.Target=target;
            using (StandardProductApiClient client=new StandardProductApiClient()) { if (!TrySetReplacementStandard(client,preparation)) return preparation; if (action==ReplaceAction) SetReplacementProduct(client,request,preparation); }
            return preparation;
        }
        private string GetActiveTargetError(ChatToolRequest request,out StandardProductReplacementTarget target) {
            // Component names are trimmed and blanks or nulls dropped; an empty list is still
            // passed to the service.
            List<string> components=JsonObjectReader.GetStringList(request.Arguments,"component_names").Select(delegate(string name) { return (name ?? "").Trim(); }).Where(delegate(string name) { return name.Length>0; }).ToList();
            // The enum's default value counts as success and yields an empty error; a COM failure
            // leaves the target null and reports the exception message.
            try { StandardProductReplacementStatus status=replacementService.TryGetActiveTarget(components,out target); return status==default(StandardProductReplacementStatus) ? "" : GetReplacementStatusError(status,""); }
            catch (COMException error) { target=null; return "Unable to reach the active SolidWorks assembly: " + error.Message; }
        }
        private static bool TrySetReplacementStandard(StandardProductApiClient client,SizeReplacementPreparation preparation) {
            // A failed catalog call and an unknown standard are told apart: the first reports the
            // catalog error, the second explains how the standard is recognized.
            StandardProductApiResult<StandardProductStandard> result=DispatcherTaskWaiter.Wait(new StandardProductReplacementCatalogService(client).FindStandardAsync(preparation.Target,CancellationToken.None));
            if (!result.IsSuccessful) { preparation.SetError(GetCatalogError(result)); return false; }
            if (result.Value==null) { preparation.SetError("The standard of " + Path.GetFileName(preparation.Target.PartPath) + " was not recognized: the part has no ralroto_standard_id property and its file name does not start with the number of a catalog standard."); return false; }
            preparation.Standard=result.Value; return true;
        }
        private static void SetReplacementProduct(StandardProductApiClient client,ChatToolRequest request,SizeReplacementPreparation preparation) {
            // The product id must be positive; it is expected from the product_id values listed by
            // get_sizes.
            int productId=JsonObjectReader.GetInt(request.Arguments,"product_id"); if (productId<=0) { preparation.SetError("Argument 'product_id' is required for the replace action: take it from get_sizes."); return; }
            // A failed call or a missing product both report the catalog error text.
            StandardProductApiResult<StandardProductItem> result=DispatcherTaskWaiter.Wait(client.GetProductAsync(productId,CancellationToken.None)); if (!result.IsSuccessful || result.Value==null) { preparation.SetError(GetCatalogError(result)); return; }
            // GetProductRejection returns an empty string for an acceptable product; the product
            // is stored either way.
            preparation.SetError(GetProductRejection(result.Value,preparation.Standard)); preparation.Product=result.Value;
        }
        /// <summary>
        /// Checks run in order: same standard, then paid lock, then whether the product can be
        /// built as a replacement.
        /// </summary>
        private static string GetProductRejection(StandardProductItem product,StandardProductStandard standard) {
            if (!StandardProductReplacementCatalogService.IsSameStandard(product,standard.Id)) return "The product does not belong to " + standard.StandardNumber + ": a standard product is replaced only by another size of the same standard.";
            if (product.IsLocked) return "The product requires paid access to the catalog.";
            if (!StandardProductReplacementService.IsReplaceableProduct(product)) return GetReplacementStatusError(StandardProductReplacementStatus.UnsupportedProduct,"");
            return "";
        }
        private static ChatToolResultData CreateSizesResult(ChatToolRequest request,SizeReplacementPreparation preparation,StandardProductProductsResult sizes) {
            // Missing pagination or product list from the catalog is replaced with empty defaults.
            StandardProductReplacementTarget target=preparation.Target; StandardProductPagination pagination=sizes.Pagination ?? new StandardProductPagination(); List<StandardProductItem> products=sizes.Products ?? new List<StandardProductItem>();
            // page and last_page are clamped to at least 1, so an empty result whose pagination
            // reports 0 still says page 1 of 1.
            return CreateCompletedReplacementResult(request,new Dictionary<string,object> {{"assembly",target.AssemblyName},{"part_file_path",target.PartPath},{"selected_components",target.ComponentNames.ToArray()},{"instance_count",target.InstanceCount},{"standard",CreateReplacementStandardPayload(preparation)},{"sizes",products.Select(delegate(StandardProductItem product) { return CreateSizePayload(product,target); }).ToArray()},{"page",Math.Max(1,pagination.CurrentPage)},{"last_page",Math.Max(1,pagination.LastPage)},{"total",pagination.Total}});
        }
        /// <summary>
        /// Null standard or group fields become empty strings, so the payload carries no null text
        /// values.
        /// </summary>
        private static Dictionary<string,object> CreateReplacementStandardPayload(SizeReplacementPreparation preparation) {
            // identified_by tells the assistant how the standard was matched: through the
            // ralroto_standard_id property when the part carries a positive id, otherwise through
            // its file name.
            StandardProductStandard standard=preparation.Standard; StandardProductGroup group=standard.Group; Dictionary<string,object> payload=new Dictionary<string,object> {{"id",standard.Id},{"standard_number",standard.StandardNumber ?? ""},{"full_name",standard.FullName ?? ""},{"group_code",group==null ? "" : group.Code ?? ""},{"group_name",group==null ? "" : group.Name ?? ""},{"identified_by",preparation.Target.StandardId>0 ? "ralroto_standard_id" : "file_name"}};
            return payload;
        }
        private static Dictionary<string,object> CreateSizePayload(StandardProductItem product,StandardProductReplacementTarget target) {
            // is_current_size compares the suggested model name with the current part file name
            // without extension, ignoring case, so a part named "X.SLDPRT" matches a model name
            // "x". replaceable repeats the lock and buildability checks of GetProductRejection;
            // the standard check is not needed since sizes come from that standard.
            string model=StandardProductModelGenerationService.GetSuggestedModelName(product),current=Path.GetFileNameWithoutExtension(target.PartPath);
            return new Dictionary<string,object> {{"product_id",product.Id},{"name",product.Name ?? ""},{"product_code",product.ProductCode ?? ""},{"model_name",model},{"is_current_size",string.Equals(model,current,StringComparison.OrdinalIgnoreCase)},{"is_locked",product.IsLocked},{"replaceable",!product.IsLocked && StandardProductReplacementService.IsReplaceableProduct(product)}};
        }
        private static ChatToolResultData CreateSizeReplacementResult(ChatToolRequest request,StandardProductReplacementResult result) {
            // assembly_saved is always false, matching the confirmation text that says the
            // assembly is not saved.
            return CreateCompletedReplacementResult(request,new Dictionary<string,object> {{"replaced",true},{"replaced_count",result.ReplacedCount},{"new_part_path",result.NewPartPath},{"new_part_built",result.IsNewPartBuilt},{"repaired_mate_count",result.Mates.RepairedCount},{"broken_mates",result.Mates.BrokenMateNames.ToArray()},{"assembly_saved",false}});
        }
        private static ChatToolResultData CreateCompletedReplacementResult(ChatToolRequest request,Dictionary<string,object> result) { return new ChatToolResultData {RequestId=request.RequestId,ToolCallId=request.ToolCallId,Status="completed",Result=result}; }
        /// <summary>
        /// Maps statuses to fixed messages; unlisted statuses fall back to the diagnostic message,
        /// or to generic text when it is empty.
        /// </summary>
        private static string GetReplacementStatusError(StandardProductReplacementStatus status,string diagnosticMessage) {
            switch (status) {
                case StandardProductReplacementStatus.SolidWorksNotRunning: return "SolidWorks is not running.";
                case StandardProductReplacementStatus.AssemblyNotOpen: return "The target assembly must be the active SolidWorks document.";
                case StandardProductReplacementStatus.ComponentsNotFound: return "No components to replace: select instances of a standard product in the active assembly or pass the names of its top-level components in component_names.";
                case StandardProductReplacementStatus.MixedSelection: return "The components are instances of different parts: replace one part at a time.";
                case StandardProductReplacementStatus.NestedComponent: return "A component belongs to a subassembly: open the subassembly and replace it there.";
                case StandardProductReplacementStatus.NotPart: return "Only part components can be replaced.";
                case StandardProductReplacementStatus.SameProduct: return "The components already use this size.";
                case StandardProductReplacementStatus.UnsupportedProduct: return "This product cannot replace the component: RALROTO does not build it, or it is a profile.";
                default: return diagnosticMessage.Length>0 ? diagnosticMessage : "The replacement failed.";
            }
        }
        /// <summary>
        /// A null request reads from null arguments; the value is trimmed and only get_sizes or
        /// replace is kept, anything else gives an empty string.
        /// </summary>
        private static string GetReplacementAction(ChatToolRequest request) { string action=GetArgumentText(request==null ? null : request.Arguments,"action").Trim(); return action==GetSizesAction || action==ReplaceAction ? action : ""; }
        /// <summary>
        /// A missing or null all_instances means false, so only the chosen components are replaced.
        /// </summary>
        private static bool IsAllInstancesRequested(ChatToolRequest request) { bool? value=JsonObjectReader.GetNullableBool(request.Arguments,"all_instances"); return value.GetValueOrDefault(); }
        /// <summary>
        /// Prefixes a non-blank error code in brackets, so code "E1" with message "Timeout" gives
        /// "[E1] Timeout"; a blank message is replaced with the catalog fallback text.
        /// </summary>
        private static string GetCatalogError<T>(StandardProductApiResult<T> result) { return (string.IsNullOrWhiteSpace(result.ErrorCode) ? "" : "[" + result.ErrorCode + "] ") + (string.IsNullOrWhiteSpace(result.Message) ? "The standard products catalog did not answer." : result.Message); }

        /// <summary>
        /// RequireEmptyArguments wraps the handler, so this tool takes no arguments.
        /// </summary>
        private static void RegisterRecentFileTools(Dictionary<string, ToolHandler> handlers)
        { handlers.Add(GetRecentFilesTool,RequireEmptyArguments(delegate(ApiToolsSolidWorks tools,ChatToolRequest request,ChatToolExecutionContext context) { return GetRecentFiles(request); })); }
        /// <summary>
        /// A result from GetRecentFiles that is not an Array becomes null and yields an empty file
        /// list.
        /// </summary>
        private static ChatToolResultData GetRecentFiles(ChatToolRequest request) { SolidWorksConnectionResult connection=SolidWorksConnectionService.ConnectToRunning(); if (!connection.IsSuccessful) return CreateFailedResult(request,GetRecentFilesConnectionError(connection)); return CreateRecentFilesResult(request,GetRecentFilePayloads(connection.Application.GetRecentFiles() as Array)); }
        /// <summary>
        /// Each entry is converted to text and trimmed, blank entries are skipped and the original
        /// order is kept.
        /// </summary>
        private static List<object> GetRecentFilePayloads(Array recentFiles) { List<object> payloads=new List<object>(); if (recentFiles==null) return payloads; foreach (object value in recentFiles) { string filePath=((Convert.ToString(value) ?? "").Trim()); if (filePath.Length!=0) payloads.Add(CreateRecentFilePayload(filePath)); } return payloads; }
        /// <summary>
        /// exists is checked when the list is built, so stale recent entries show false.
        /// </summary>
        private static Dictionary<string,object> CreateRecentFilePayload(string filePath) { return new Dictionary<string,object> {{"path",filePath},{"exists",File.Exists(filePath)}}; }
        private static ChatToolResultData CreateRecentFilesResult(ChatToolRequest request,List<object> files) { return new ChatToolResultData {RequestId=request.RequestId,ToolCallId=request.ToolCallId,Status="completed",Result=new Dictionary<string,object> {{"file_count",files.Count},{"files",files.ToArray()}},Error=null}; }
        /// <summary>
        /// Several running instances get a specific hint; every other failure gets the generic
        /// message.
        /// </summary>
        private static string GetRecentFilesConnectionError(SolidWorksConnectionResult connection) { return connection.FailureReason==SolidWorksConnectionFailureReason.MultipleInstances ? "Close extra SolidWorks instances and try again." : "SolidWorks is not running or its API is unavailable."; }

        private static void RegisterSaveDocumentTools(Dictionary<string, ToolHandler> handlers)
        { handlers.Add(SaveDocumentsTool,delegate(ApiToolsSolidWorks tools,ChatToolRequest request,ChatToolExecutionContext context) { return tools.ExecuteSaveDocuments(request,context); }); }
        private static void RegisterSaveDocumentContexts(Dictionary<string, ContextFactory> factories)
        { factories.Add(SaveDocumentsTool,delegate(ApiToolsSolidWorks tools,ChatToolRequest request) { return tools.CreateSaveDocumentsContext(request); }); }
        private ChatToolExecutionContext CreateSaveDocumentsContext(ChatToolRequest request) {
            ralroto.Models.SolidWorks.SaveDocumentsRequest plan; string error;
            // Invalid arguments give a context with a validation error and no confirmation prompt.
            if (!ralroto.Models.SolidWorks.SaveDocumentsRequest.TryCreate(request.Arguments,out plan,out error)) return new ChatToolExecutionContext {HasConfirmationDecision=true,ValidationError=error};
            if (plan.IsActiveDocument) return CreateActiveDocumentSaveContext();
            // When the folder plan succeeds, confirmation is always required; its message adds
            // folder access text only when the plan itself needs confirmation. A failed plan
            // carries its error message and asks for nothing.
            ChatFolderAccessPlan folderPlan=fileSystemScope.CreateFileAccessPlan(plan.DocumentPaths); string message=GetSaveDocumentsMessage(plan.DocumentPaths);
            bool required=folderPlan.IsSuccessful && folderPlan.RequiresConfirmation;
            return new ChatToolExecutionContext {ToolState=folderPlan,ValidationError=folderPlan.ErrorMessage,HasConfirmationDecision=true,IsConfirmationRequired=folderPlan.IsSuccessful,ConfirmationMessage=required ? GetFolderAccessMessage(folderPlan,message) : message};
        }
        private static ChatToolExecutionContext CreateActiveDocumentSaveContext() {
            // Saving the active document always asks for confirmation, naming the document when
            // its name can be read.
            return new ChatToolExecutionContext { HasConfirmationDecision=true, IsConfirmationRequired=true, ConfirmationMessage=GetSaveActiveDocumentMessage(GetActiveDocumentName()) };
        }
        private static string GetActiveDocumentName() {
            // No running application, or a COM failure while reading the active document, yields
            // an empty name and a generic prompt.
            global::SolidWorks.Interop.sldworks.SldWorks application=SolidWorksConnectionService.GetRunningApplication(); if (application==null) return "";
            try { return GetDocumentName(application.ActiveDoc as global::SolidWorks.Interop.sldworks.ModelDoc2); }
            catch (COMException) { return ""; }
        }
        private static string GetSaveActiveDocumentMessage(string documentName) {
            // The name is quoted only when known.
            string subject = documentName.Length == 0 ? "the active SolidWorks document" : "the active SolidWorks document \"" + documentName + "\"";
            return "Save " + subject + "?" + Environment.NewLine + "The file on disk will be overwritten with the current state of the open document.";
        }
        internal static string GetSaveDocumentsMessage(IList<string> paths) {
            return "Save " + paths.Count + " open SolidWorks document(s)?" + Environment.NewLine + GetConfirmationFileList(paths) + Environment.NewLine + "The files on disk will be overwritten with the current state of the open documents; documents that are not open stay untouched.";
        }
        private static string GetConfirmationFileList(IList<string> paths) {
            // At most ConfirmationFileNameLimit file names are listed; if the limit were 5 and 8
            // paths were given, 5 names would be followed by "+3 more".
            List<string> names=new List<string>(); foreach (string path in paths) { if (names.Count==ConfirmationFileNameLimit) break; names.Add(Path.GetFileName(path)); }
            string value=string.Join(Environment.NewLine,names.ToArray()); if (paths.Count>names.Count) value=value + Environment.NewLine + "+" + (paths.Count - names.Count) + " more"; return value;
        }
        private ChatToolResultData ExecuteSaveDocuments(ChatToolRequest request, ChatToolExecutionContext context) {
            ralroto.Models.SolidWorks.SaveDocumentsRequest plan;
            string validationError;
            // Arguments are validated again here because the handler does not reuse a plan from
            // the context.
            if (!ralroto.Models.SolidWorks.SaveDocumentsRequest.TryCreate(request.Arguments, out plan, out validationError)) return CreateFailedResult(request, validationError);
            if (context == null || !context.WasConfirmedByUser) return CreateFailedResult(request, "[SAVEDOCTOOL-001] The user did not allow saving the documents.");
            // A null report means the save service failed and has filled validationError with the
            // reason.
            ralroto.Models.SolidWorks.DocumentSaveReport report = documentSaveService.Save(SolidWorksConnectionService.GetRunningApplication(), plan, out validationError);
            if (report == null) return CreateFailedResult(request, validationError);
            return ChatToolResultData.CreateCompleted(request.RequestId, request.ToolCallId, BuildSaveDocumentsResult(report));
        }
    }
}
