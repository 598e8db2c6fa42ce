using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Forms.Drawings;
using ralroto.Models;
using ralroto.Models.Drawings;
using ralroto.Properties;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;

namespace ralroto.Services.Drawings
{
	/// <summary>
	/// Provides drawing processing table service operations.
	/// </summary>
	internal sealed class DrawingProcessingTableService
	{
		private const int PreviewSize = 192;
		private const int LargePreviewSize = 768;
		private const int ViewerPreviewSize = 1600;

		/// <summary>
		/// Gets the currently stored selected folder.
		/// </summary>
		/// <returns>The value produced by the operation.</returns>
		public string GetSelectedFolder() { return Settings.Default.selected_folder ?? ""; }

		/// <summary>
		/// Sets the provided selected folder.
		/// </summary>
		/// <param name="folderPath">The folder path value.</param>
		public void SetSelectedFolder(string folderPath)
		{
			Settings.Default.selected_folder = folderPath ?? "";
			Settings.Default.Save();
		}
		/// <summary>
		/// Creates from the requested data.
		/// </summary>
		/// <param name="models">The models value.</param>
		/// <returns>Returns a sequence of drawing processing table item values.</returns>
		public List<DrawingProcessingTableItem> CreateFromModels(IEnumerable<SWModelsData> models)
		{
			var rows = new List<DrawingProcessingTableItem>();
			if ( models == null ) return rows;

			foreach ( var model in models )
			{
				var modelPath = GetModelPath(model);
				if ( modelPath.Length > 0 ) rows.Add(CreateModelItem(modelPath, model));
			}

			return rows;
		}
		/// <summary>
		/// Executes the order by models operation.
		/// </summary>
		/// <param name="rows">The rows value.</param>
		/// <param name="models">The models value.</param>
		/// <returns>Returns a sequence of drawing processing table item values.</returns>
		public List<DrawingProcessingTableItem> OrderByModels(IReadOnlyList<DrawingProcessingTableItem> rows, IReadOnlyList<SWModelsData> models)
		{
			var positions = GetModelPositions(models);
			return (rows ?? new DrawingProcessingTableItem[0]).OrderBy(row => GetModelPosition(positions, row)).ToList();
		}
		/// <summary>
		/// Gets the keys of the provided models in their order.
		/// </summary>
		/// <param name="models">The models value.</param>
		/// <returns>Returns a sequence of string values.</returns>
		public List<string> GetModelOrder(IReadOnlyList<SWModelsData> models)
		{
			return (models ?? new SWModelsData[0]).Where(model => model != null).Select(model => model.GetKey()).ToList();
		}
		private static Dictionary<string, int> GetModelPositions(IReadOnlyList<SWModelsData> models)
		{
			var positions = new Dictionary<string, int>(StringComparer.Ordinal);
			for ( var index = 0; models != null && index < models.Count; index++ ) {
				if ( models[index] == null ) continue;
				var key = models[index].GetKey();
				// If a key appears more than once, its first index is kept, so all rows for that
				// model sort to its earliest position.
				if ( !positions.ContainsKey(key) ) positions[key] = index;
			}
			return positions;
		}
		private static int GetModelPosition(Dictionary<string, int> positions, DrawingProcessingTableItem row)
		{
			// Rows whose source model is missing or not in the list get int.MaxValue. Because
			// OrderBy is a stable sort, they go to the end and keep their relative order.
			int index; return row != null && row.SourceModel != null && positions.TryGetValue(row.SourceModel.GetKey(), out index) ? index : int.MaxValue;
		}
		/// <summary>
		/// Creates from the requested data.
		/// </summary>
		/// <param name="modelPaths">The model paths value.</param>
		/// <returns>Returns a sequence of drawing processing table item values.</returns>
		public List<DrawingProcessingTableItem> CreateFromModelPaths(IEnumerable<String> modelPaths)
		{
			var rows = new List<DrawingProcessingTableItem>();
			if ( modelPaths == null ) return rows;

			foreach ( var modelPath in modelPaths )
			{
				if ( string.IsNullOrWhiteSpace(modelPath) ) continue;
				rows.Add(CreateModelItem(modelPath, null));
			}

			return rows;
		}

		/// <summary>
		/// Creates model rows from the model files in a folder.
		/// </summary>
		/// <param name="folderPath">The folder path value.</param>
		/// <param name="searchOption">The search option value.</param>
		/// <returns>Returns a sequence of drawing processing table item values.</returns>
		public List<DrawingProcessingTableItem> CreateModelsFromFolder(string folderPath, SearchOption searchOption)
		{
			// Assemblies come before parts. Each group is sorted by file name on its own, so the
			// two lists are not merged into one order.
			var files = GetModelFiles(folderPath, "*.SLDASM", searchOption);
			files.AddRange(GetModelFiles(folderPath, "*.SLDPRT", searchOption));

			var rows = new List<DrawingProcessingTableItem>();
			foreach ( var file in files )
				rows.Add(CreateModelItem(file, null));

			return rows;
		}
		/// <summary>
		/// Creates from the requested data.
		/// </summary>
		/// <param name="inspections">The inspections value.</param>
		/// <returns>Returns a sequence of drawing processing table item values.</returns>
		public List<DrawingProcessingTableItem> CreateFromInspections(IEnumerable<DrawingSheetInspection> inspections)
		{
			var rows = new List<DrawingProcessingTableItem>();
			if ( inspections == null ) return rows;

			foreach ( var inspection in inspections )
				rows.Add(DrawingProcessingTableItem.CreateDrawingSheet(inspection));

			return rows;
		}
		/// <summary>
		/// Creates pending drawings from the supplied values.
		/// </summary>
		/// <param name="paths">The paths value.</param>
		/// <returns>Returns a sequence of drawing processing table item values.</returns>
		public List<DrawingProcessingTableItem> CreatePendingDrawings(IEnumerable<string> paths)
		{
			return (paths ?? Enumerable.Empty<string>())
				.Where(path => !string.IsNullOrWhiteSpace(path))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.Select((path, index) => DrawingProcessingTableItem.CreateDrawingSheet(new DrawingSheetInspection {
					DrawingPath = path,
					FileNumber = index + 1
				}))
				.ToList();
		}
		/// <summary>
		/// Applies the loaded row to the provided row.
		/// </summary>
		/// <param name="target">The target value.</param>
		/// <param name="source">The source value.</param>
		public void ApplyLoadedRow(DrawingProcessingTableItem target, DrawingProcessingTableItem source)
		{
			target.DrawingExists = source.DrawingExists;
			// The inspected state is rebuilt from the source flags, with Unknown taking priority
			// over Different, so the target ends up with the same template state as the source.
			target.SetDrawingInspection(
				source.DraftingStandard,
				source.CurrentSheetTemplate,
				source.HasUnknownSheetFormat
					? DrawingSheetTemplateState.Unknown
					: source.HasDifferentSheetTemplate ? DrawingSheetTemplateState.Different : DrawingSheetTemplateState.Current);
			target.SetDocumentProperties(source.GetDocumentProperties());
			target.SetDrawingSheetNames(source.DrawingSheetNames);
			target.ModelPreview = source.ModelPreview;
			target.DrawingPreview = source.DrawingPreview;
			target.IsModelPreviewLoaded = source.IsModelPreviewLoaded;
			target.IsDrawingPreviewLoaded = source.IsDrawingPreviewLoaded;
			// The row is only marked as no longer loading after all loaded data has been copied.
			target.SetLoadingState(false, "");
		}
		private static DrawingProcessingTableItem CreateModelItem(string modelPath, SWModelsData model)
		{
			// DrawingExists is read once here when the row is created. RefreshDrawingState keeps
			// it current afterwards.
			var drawingPath = DrawingCreationSettingsService.GetSiblingDrawingPath(modelPath);
			var item = DrawingProcessingTableItem.CreateModel(modelPath, drawingPath, model);
			item.DrawingExists = File.Exists(drawingPath);
			return item;
		}

		private static List<string> GetModelFiles(string folderPath, string mask, SearchOption searchOption)
		{
			var files = new List<string>();
			foreach ( var file in FileSearchService.GetFiles(folderPath, mask, searchOption) )
				if ( IsWritableVisibleFile(file) ) files.Add(file);
			return FilePathSortService.SortByFileName(files);
		}

		private static bool IsWritableVisibleFile(string path)
		{
			try {
				var info = new FileInfo(path);
				// Read-only and hidden model files are left out. A file whose attributes cannot be
				// read is left out too and does not stop the folder scan.
				return !info.IsReadOnly && !info.Attributes.HasFlag(FileAttributes.Hidden);
			} catch ( Exception exception ) when ( IsFileException(exception) ) {
				return false;
			}
		}

		private static string GetModelPath(SWModelsData model)
		{
			if ( model == null ) return "";

			try {
				// If any part of the path is missing, it is treated as empty. A model with neither
				// folder nor file name gives an empty path and is skipped by the caller.
				return Path.Combine(model.path ?? "", model.file_name_first_load ?? "");
			} catch ( Exception exception ) when ( IsFileException(exception) ) {
				return "";
			}
		}

		/// <summary>
		/// Applies the supplied inspections to the provided items.
		/// </summary>
		/// <param name="items">The items value.</param>
		/// <param name="inspections">The inspections value.</param>
		public void ApplyInspections(IEnumerable<DrawingProcessingTableItem> items, IEnumerable<DrawingSheetInspection> inspections)
		{
			if ( items == null || inspections == null ) return;

			// An inspection with a null DrawingPath would throw here, since only the inspection
			// itself is null-checked. Paths are grouped case-insensitively, so one drawing's
			// sheets end up in one list.
			var grouped = inspections.Where(item => item != null && item.DrawingPath.Length > 0)
				.GroupBy(item => item.DrawingPath, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);

			foreach ( var item in items ) {
				List<DrawingSheetInspection> rows;
				if ( grouped.TryGetValue(item.DrawingPath, out rows) ) ApplyInspection(item, rows);
			}
		}

		/// <summary>
		/// Clears the supplied drawing inspections from the provided items.
		/// </summary>
		/// <param name="items">The items value.</param>
		/// <param name="drawingPaths">The drawing paths value.</param>
		public void ClearInspections(IEnumerable<DrawingProcessingTableItem> items, IEnumerable<string> drawingPaths)
		{
			if ( items == null ) return;

			var paths = new HashSet<string>((drawingPaths ?? Enumerable.Empty<string>()).Where(path => !string.IsNullOrWhiteSpace(path)), StringComparer.OrdinalIgnoreCase);
			foreach ( var item in items ) {
				if ( !paths.Contains(item.DrawingPath) ) continue;
				item.SetDrawingInspection("", "", DrawingSheetTemplateState.Unknown);
				item.SetDrawingSheetNames(null);
			}
		}
		private static void ApplyInspection(DrawingProcessingTableItem item, List<DrawingSheetInspection> inspections)
		{
			// A row bound to a named sheet takes only the inspection for that sheet, matched
			// case-insensitively, and never a summary of the whole drawing. If that sheet is
			// absent, the row is left unchanged.
			var selected = inspections.FirstOrDefault(value => item.SheetName.Length > 0 && string.Equals(value.SheetName, item.SheetName, StringComparison.OrdinalIgnoreCase));
			if ( selected != null ) {
				item.SetDrawingInspection(selected.DraftingStandard, selected.SheetTemplatePath, selected.TemplateState);
				item.SetDocumentProperties(selected.Properties);
				return;
			}

			// Only rows without a sheet name get the merged summary of all sheets in the drawing.
			if ( item.SheetName.Length > 0 ) return;
			item.SetDrawingInspection(GetDraftingStandard(inspections), GetSheetTemplateText(inspections), GetTemplateState(inspections));
			item.SetDocumentProperties(GetDocumentProperties(inspections));
			item.SetDrawingSheetNames(inspections.Select(value => value.SheetName));
		}

		private static IDictionary<string, string> GetDocumentProperties(IEnumerable<DrawingSheetInspection> inspections)
		{
			return inspections.Select(item => item.Properties).FirstOrDefault(values => values != null && values.Count > 0);
		}

		private static string GetDraftingStandard(IEnumerable<DrawingSheetInspection> inspections)
		{
			return inspections.Select(item => item.DraftingStandard).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? "";
		}

		private static string GetSheetTemplateText(IEnumerable<DrawingSheetInspection> inspections)
		{
			var paths = inspections.Select(item => item.SheetTemplatePath)
				.Where(path => !string.IsNullOrWhiteSpace(path))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray();
			return string.Join("; ", paths);
		}

		private static DrawingSheetTemplateState GetTemplateState(IEnumerable<DrawingSheetInspection> inspections)
		{
			// Unknown takes priority over Different, and Different over Current, so one unclear
			// sheet marks the whole drawing as Unknown.
			if ( inspections.Any(item => item.TemplateState == DrawingSheetTemplateState.Unknown) ) return DrawingSheetTemplateState.Unknown;
			return inspections.Any(item => item.TemplateState == DrawingSheetTemplateState.Different)
				? DrawingSheetTemplateState.Different
				: DrawingSheetTemplateState.Current;
		}
		/// <summary>
		/// Updates the drawing state of the provided items.
		/// </summary>
		/// <param name="items">The items value.</param>
		public void RefreshDrawingState(IEnumerable<DrawingProcessingTableItem> items)
		{
			if ( items == null ) return;

			foreach ( var item in items ) {
				// Only model rows can create a drawing, so drawing-sheet rows are never checked
				// again here.
				if ( !item.CanCreateDrawing ) continue;

				var drawingExists = File.Exists(item.DrawingPath);
				if ( drawingExists == item.DrawingExists ) continue;

				item.DrawingExists = drawingExists;
				// The cached preview only belongs to the old existence state, so clearing it makes
				// LoadPreviews build a new one.
				item.DrawingPreview = null;
				item.IsDrawingPreviewLoaded = false;
			}
		}
		/// <summary>
		/// Sets the sheet templates.
		/// </summary>
		/// <param name="items">The items value.</param>
		/// <param name="templates">The templates value.</param>
		public void SetSheetTemplates(IEnumerable<DrawingProcessingTableItem> items, IReadOnlyList<DrawingSheetTemplateDefinition> templates)
		{
			if ( items == null ) return;

			foreach ( var item in items )
				item.SetSheetTemplates(templates, GetPreferredTemplate(item, templates));
		}
		/// <summary>
		/// Sets the sheet template.
		/// </summary>
		/// <param name="items">The items value.</param>
		/// <param name="template">The template value.</param>
		public void SetSheetTemplate(IEnumerable<DrawingProcessingTableItem> items, DrawingSheetTemplateDefinition template)
		{
			if ( items == null ) return;
			foreach ( var item in items )
				if ( item.IsReady ) item.SelectedSheetTemplate = template;
		}
		private static DrawingSheetTemplateDefinition GetPreferredTemplate(DrawingProcessingTableItem item, IReadOnlyList<DrawingSheetTemplateDefinition> templates)
		{
			if ( item == null || !item.CanCreateDrawing || templates == null || templates.Count == 0 ) return null;
			var documentKind = GetDocumentKind(item.ModelPath);
			DrawingSheetTemplateDefinition selected = null;
			var selectedScore = int.MinValue;
			foreach ( var template in templates ) {
				var score = GetTemplateScore(template, documentKind);
				// A strictly greater score is needed to replace the current choice, so among tied
				// templates the earliest in the list wins. Because selectedScore starts at
				// int.MinValue, the first template is always taken, even with a negative score.
				if ( score <= selectedScore ) continue;
				selected = template;
				selectedScore = score;
			}

			return selected;
		}

		private static int GetTemplateScore(DrawingSheetTemplateDefinition template, string documentKind)
		{
			// Template scores add up from three tiers plus a default bonus, so format outweighs
			// kind, kind outweighs sheet role, and the default flag only breaks ties. Example: an
			// A4 template for the same kind on the first sheet scores 100 + 40 + 10 = 150, while a
			// non-A4 default template for any model on any sheet scores 0 + 20 + 5 + 1 = 26.
			var score = string.Equals(template.FormatName, "A4", StringComparison.OrdinalIgnoreCase) ? 100 : 0;
			score += string.Equals(template.DocumentKind, documentKind, StringComparison.Ordinal) ? 40
				: template.DocumentKind == "Any model" ? 20 : -30;
			score += template.SheetRole == "First sheet" ? 10
				: template.SheetRole == "Any sheet" ? 5 : 0;
			if ( template.IsDefault ) score++;
			return score;
		}

		private static string GetDocumentKind(string modelPath)
		{
			try {
				// Any extension other than .sldasm counts as a part, including one that is
				// missing. A path that cannot be parsed falls back to "Any model", which scores as
				// the middle tier.
				return string.Equals(Path.GetExtension(modelPath), ".sldasm", StringComparison.OrdinalIgnoreCase) ? "Assembly" : "Part";
			} catch ( Exception exception ) when ( IsFileException(exception) ) {
				return "Any model";
			}
		}
		/// <summary>
		/// Executes the load previews operation.
		/// </summary>
		/// <param name="item">The item value.</param>
		public void LoadPreviews(DrawingProcessingTableItem item)
		{
			if ( item == null ) return;

			// Each small preview is built once per row. The loaded flag is set even when the
			// preview is null, so a failed or missing image is not retried until the flag is
			// reset.
			if ( !item.IsModelPreviewLoaded ) {
				item.ModelPreview = CreateModelPreview(item, PreviewSize);
				item.IsModelPreviewLoaded = true;
			}

			if ( !item.IsDrawingPreviewLoaded ) {
				item.DrawingPreview = CreateDrawingPreview(item, PreviewSize);
				item.IsDrawingPreviewLoaded = true;
			}
		}
		/// <summary>
		/// Executes the load large model preview operation.
		/// </summary>
		/// <param name="item">The item value.</param>
		public void LoadLargeModelPreview(DrawingProcessingTableItem item)
		{
			if ( item == null ) return;
			item.ModelPreviewLarge = CreateModelPreview(item, LargePreviewSize);
		}
		/// <summary>
		/// Executes the load large drawing preview operation.
		/// </summary>
		/// <param name="item">The item value.</param>
		public void LoadLargeDrawingPreview(DrawingProcessingTableItem item)
		{
			if ( item == null ) return;
			item.DrawingPreviewLarge = CreateDrawingPreview(item, LargePreviewSize);
		}
		/// <summary>
		/// Creates model viewer preview from the supplied values.
		/// </summary>
		/// <param name="item">The item value.</param>
		/// <returns>The value produced by the operation.</returns>
		public System.Windows.Media.Imaging.BitmapSource CreateModelViewerPreview(DrawingProcessingTableItem item)
		{
			return item == null ? null : CreateModelPreview(item, ViewerPreviewSize);
		}
		/// <summary>
		/// Creates drawing viewer preview from the supplied values.
		/// </summary>
		/// <param name="item">The item value.</param>
		/// <returns>The value produced by the operation.</returns>
		public System.Windows.Media.Imaging.BitmapSource CreateDrawingViewerPreview(DrawingProcessingTableItem item)
		{
			return item == null ? null : CreateDrawingPreview(item, ViewerPreviewSize);
		}
		private System.Windows.Media.Imaging.BitmapSource CreateModelPreview(DrawingProcessingTableItem item, int size)
		{
			// Drawing-sheet rows have no model preview.
			return item.CanCreateDrawing ? CreatePreview(item.ModelPath, item.SourceModel, "", size) : null;
		}

		private System.Windows.Media.Imaging.BitmapSource CreateDrawingPreview(DrawingProcessingTableItem item, int size)
		{
			return CreatePreview(item.DrawingPath, null, item.SheetName, size);
		}

		private System.Windows.Media.Imaging.BitmapSource CreatePreview(string path, SWModelsData model, string sheetName, int size)
		{
			// The cached model preview path is looked up from the model; drawing previews pass
			// null for it.
			return PreviewImageService.CreatePreview(path, PreviewImageService.GetCachedModelPreviewPath(model), sheetName, size);
		}
		private static bool IsFileException(Exception exception)
		{
			// Only file and path errors are caught by the filters that use this. Any other
			// exception still goes up to the caller.
			return exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException || exception is System.Security.SecurityException;
		}
	}
}
