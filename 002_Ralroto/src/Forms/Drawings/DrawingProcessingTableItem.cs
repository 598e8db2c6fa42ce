/*
 * Holds the state behind one row of the drawings table and raises PropertyChanged for it,
 * including for the derived properties whose inputs changed. The two factories build the rows: a
 * model row has a model path and can plan a new drawing, and a sheet row has no model path and is
 * filled from a sheet inspection. Property values live in two layers. The values read from the
 * drawing are kept apart from the per-column cells, which are created on first access and keep
 * unsaved edits. The cells pass edits on through the edit sink and become saved with
 * AcceptSavedProperties. The owner sets loading, processing, template and preview state through
 * the Set methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using ralroto.Models;
using ralroto.Models.Drawings;

namespace ralroto.Forms.Drawings
{
    /// <summary>
    /// One row of the drawings table: a model with its sibling drawing, or one sheet of a drawing.
    /// It holds what was read from the drawing, the property cells edited in the table, the
    /// loading and processing state, the previews and the sheet template chosen for a new drawing.
    /// A repeated row of tree mode is a copy whose Primary is the row it repeats.
    /// </summary>
    internal sealed class DrawingProcessingTableItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Cells by trimmed column name, ignoring case. GetPropertyCell creates them on first
        /// access and nothing here removes them, so every column the table has asked for keeps its
        /// cell.
        /// </summary>
        private readonly Dictionary<string, DrawingPropertyCell> _cells =
            new Dictionary<string, DrawingPropertyCell>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Messages of the current processing run, shown through StatusError. Only
        /// ClearProcessingState empties the list.
        /// </summary>
        private readonly List<string> _processingErrors = new List<string>();
        /// <summary>
        /// The values last read from or written to the drawing. SetDocumentProperties replaces the
        /// dictionary as a whole with a new case-insensitive one.
        /// </summary>
        private Dictionary<string, string> _documentProperties =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts empty rather than null, so SheetNames and SheetText need no null check.
        /// </summary>
        private IReadOnlyList<string> _drawingSheetNames = new string[0];
        private IReadOnlyList<DrawingSheetTemplateDefinition> _sheetTemplates = new DrawingSheetTemplateDefinition[0];
        private DrawingSheetTemplateDefinition _selectedSheetTemplate;
        private Action<DrawingPropertyEdit> _editSink;
        private bool _drawingExists;
        private string _draftingStandard = "";
        private string _currentSheetTemplate = "";
        /// <summary>
        /// Starts as Unknown, so HasUnknownSheetFormat is true until an inspection is set.
        /// </summary>
        private DrawingSheetTemplateState _templateState = DrawingSheetTemplateState.Unknown;
        private bool _isLoading;
        private string _loadError = "";
        private bool _isBusy;
        private bool _isHidden;
        private bool _isRelatedToSelection;
        private int? _rowHeight;
        private BitmapSource _modelPreview;
        private BitmapSource _drawingPreview;
        private BitmapSource _modelPreviewLarge;
        private BitmapSource _drawingPreviewLarge;

        /// <summary>
        /// Every string is turned into a non-null value, so the Length checks in the derived
        /// properties never meet null.
        /// </summary>
        private DrawingProcessingTableItem(string modelPath, string drawingPath, string sheetName, SWModelsData sourceModel, int fileNumber)
        {
            ModelPath = modelPath ?? "";
            DrawingPath = drawingPath ?? "";
            SheetName = sheetName ?? "";
            SourceModel = sourceModel;
            FileNumber = fileNumber;
            // A new row is its own Primary, so IsRepeated is false until CreateRepeat makes a
            // copy.
            Primary = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static DrawingProcessingTableItem CreateModel(string modelPath, string drawingPath, SWModelsData model)
        {
            // A null model gives file number 0.
            return new DrawingProcessingTableItem(modelPath, drawingPath, "", model, model == null ? 0 : model.file_number);
        }

        public static DrawingProcessingTableItem CreateDrawingSheet(DrawingSheetInspection inspection)
        {
            if (inspection == null) throw new ArgumentNullException(nameof(inspection));
            var item = new DrawingProcessingTableItem("", inspection.DrawingPath, inspection.SheetName, null, inspection.FileNumber);
            // The drawing file is checked on disk once, here. The field is set directly, so no
            // change is raised for a row that nobody can be listening to yet.
            item._drawingExists = File.Exists(item.DrawingPath);
            item.SetDrawingInspection(inspection.DraftingStandard, inspection.SheetTemplatePath, inspection.TemplateState);
            item.SetDocumentProperties(inspection.Properties);
            return item;
        }

        public string ModelPath { get; }
        public string DrawingPath { get; }
        public string SheetName { get; }
        public SWModelsData SourceModel { get; }
        public int FileNumber { get; }
        public DrawingProcessingTableItem Primary { get; private set; }
        /// <summary>
        /// True only for copies made by CreateRepeat.
        /// </summary>
        public bool IsRepeated => !ReferenceEquals(Primary, this);
        public DrawingTreeRow TreeRow { get; private set; }
        public int TreeRowNumber { get; private set; }
        public string RepeatHint { get; private set; } = "";
        /// <summary>The row number of the model this row repeats.</summary>
        public int RepeatedFromRow => Primary.TreeRowNumber;

        /// <summary>Model rows show the model, drawing-sheet rows the drawing.</summary>
        public string SourcePath => CanCreateDrawing ? ModelPath : DrawingPath;
        public string Name => Path.GetFileNameWithoutExtension(SourcePath);
        /// <summary>
        /// Tests the model path, so a drawing-sheet row, whose model path is empty, is never an
        /// assembly.
        /// </summary>
        public bool IsAssembly => string.Equals(Path.GetExtension(ModelPath), ".sldasm", StringComparison.OrdinalIgnoreCase);
        /// <summary>Only a row that comes from a model can create its drawing.</summary>
        public bool CanCreateDrawing => ModelPath.Length > 0;
        /// <summary>
        /// Example: a model row whose drawing file is missing and whose loading ended without an
        /// error is available. A sheet row, a row with an existing drawing and a row still loading
        /// are not.
        /// </summary>
        public bool IsDrawingCreationAvailable => CanCreateDrawing && !DrawingExists && IsReady;

        public bool DrawingExists
        {
            get { return _drawingExists; }
            set
            {
                // Returns early when the value is unchanged, so the dependent properties are
                // announced only on a real change.
                if (!Set(ref _drawingExists, value)) return;
                Notify(nameof(IsDrawingCreationAvailable));
                Notify(nameof(SheetTemplateText));
            }
        }

        public string DraftingStandard => _draftingStandard;
        public string CurrentSheetTemplate => _currentSheetTemplate;
        public bool HasUnknownSheetFormat => _templateState == DrawingSheetTemplateState.Unknown;
        public bool HasDifferentSheetTemplate => _templateState == DrawingSheetTemplateState.Different;

        public IReadOnlyList<string> DrawingSheetNames => _drawingSheetNames;
        /// <summary>
        /// A sheet row lists only its own sheet; a model row lists the sheets given to
        /// SetDrawingSheetNames.
        /// </summary>
        public IReadOnlyList<string> SheetNames => SheetName.Length > 0 ? new[] { SheetName } : _drawingSheetNames;
        /// <summary>
        /// Example: a model row with sheets "A" and "B" shows "A, B".
        /// </summary>
        public string SheetText => SheetName.Length > 0 ? SheetName : string.Join(", ", _drawingSheetNames);

        public IReadOnlyList<DrawingSheetTemplateDefinition> AvailableSheetTemplates => _sheetTemplates;
        /// <summary>A drawing still to be made, with the template it will be made from.</summary>
        public bool IsPlannedSheetTemplate => CanCreateDrawing && !DrawingExists && _selectedSheetTemplate != null;
        /// <summary>
        /// IsPlannedSheetTemplate is checked first, so a missing choice is never read.
        /// </summary>
        public bool IsPlannedSheetTemplateUnavailable => IsPlannedSheetTemplate && !_selectedSheetTemplate.IsAvailable;
        public bool HasSheetTemplateDetails => SheetTemplateText.Length > 0;

        public DrawingSheetTemplateDefinition SelectedSheetTemplate
        {
            get { return _selectedSheetTemplate; }
            set
            {
                // The check compares references, so an equal but distinct definition still counts
                // as a change.
                if (ReferenceEquals(_selectedSheetTemplate, value)) return;
                _selectedSheetTemplate = value;
                Notify();
                Notify(nameof(SheetTemplateText));
            }
        }

        /// <summary>The template of the drawing, or for a drawing still to be made the chosen one.</summary>
        public string SheetTemplateText
        {
            get
            {
                // Existing drawings and sheet rows show only the file name of the template read
                // from the drawing; CurrentSheetTemplate keeps the full path.
                if (DrawingExists || !CanCreateDrawing) return Path.GetFileNameWithoutExtension(_currentSheetTemplate ?? "");
                return _selectedSheetTemplate == null ? "" : _selectedSheetTemplate.DisplayName;
            }
        }

        public bool IsLoading => _isLoading;
        /// <summary>
        /// Loading takes precedence over an error: a row still loading has neither a load error nor
        /// readiness.
        /// </summary>
        public bool HasLoadError => !_isLoading && _loadError.Length > 0;
        public bool IsReady => !_isLoading && _loadError.Length == 0;
        public bool IsBusy => _isBusy;

        /// <summary>The load error, or the errors of the last processing run.</summary>
        public string StatusError => _loadError.Length > 0 ? _loadError : string.Join(Environment.NewLine, _processingErrors);

        public bool IsHidden
        {
            get { return _isHidden; }
            set { Set(ref _isHidden, value); }
        }

        public bool IsRelatedToSelection
        {
            get { return _isRelatedToSelection; }
            set { Set(ref _isRelatedToSelection, value); }
        }

        public int? RowHeight
        {
            get { return _rowHeight; }
            set
            {
                // A nullable comparison: two nulls count as unchanged.
                if (_rowHeight == value) return;
                _rowHeight = value;
                Notify();
            }
        }

        public BitmapSource ModelPreview
        {
            get { return _modelPreview; }
            set { SetImage(ref _modelPreview, value); }
        }

        public BitmapSource DrawingPreview
        {
            get { return _drawingPreview; }
            set { SetImage(ref _drawingPreview, value); }
        }

        public BitmapSource ModelPreviewLarge
        {
            get { return _modelPreviewLarge; }
            set { SetImage(ref _modelPreviewLarge, value); }
        }

        public BitmapSource DrawingPreviewLarge
        {
            get { return _drawingPreviewLarge; }
            set { SetImage(ref _drawingPreviewLarge, value); }
        }

        /// <summary>Frees the large previews; they are loaded again when next shown.</summary>
        public void ClearLargePreviews()
        {
            ModelPreviewLarge = null;
            DrawingPreviewLarge = null;
        }

        /// <summary>
        /// These two flags raise no PropertyChanged.
        /// </summary>
        public bool IsModelPreviewLoaded { get; set; }
        public bool IsDrawingPreviewLoaded { get; set; }

        /// <summary>The property cell of a column; the table binds "[name].Value".</summary>
        public DrawingPropertyCell this[string name] => GetPropertyCell(name);

        public DrawingPropertyCell GetPropertyCell(string name)
        {
            // Names are trimmed and compared ignoring case, so " Width" and "width" share one
            // cell.
            string key = (name ?? "").Trim();
            DrawingPropertyCell cell;
            if (_cells.TryGetValue(key, out cell)) return cell;

            string value;
            // A name that is not among the document properties gives the cell a null starting
            // value.
            _documentProperties.TryGetValue(key, out value);
            // The cell calls OnCellEdited when it is edited, which is how its edits reach the edit
            // sink.
            cell = new DrawingPropertyCell(key, value, OnCellEdited);
            _cells.Add(key, cell);
            return cell;
        }

        public IReadOnlyList<DrawingPropertyCell> GetPropertyCells()
        {
            // Returns a snapshot list, so callers may keep it while more cells are created.
            return _cells.Values.ToList();
        }

        public IReadOnlyList<DrawingPropertyCell> GetModifiedCells()
        {
            return _cells.Values.Where(cell => cell.IsModified).ToList();
        }

        public bool HasModifiedProperties => _cells.Values.Any(cell => cell.IsModified);

        public Dictionary<string, string> GetModifiedValues()
        {
            return GetModifiedCells().ToDictionary(cell => cell.Name, cell => cell.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The properties as read from the drawing, without the table's unsaved edits.</summary>
        public IDictionary<string, string> GetDocumentProperties()
        {
            // A copy, so callers cannot change the row's stored values through it.
            return new Dictionary<string, string>(_documentProperties, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>New values read from the drawing; cells keep the edits that are not saved yet.</summary>
        public void SetDocumentProperties(IDictionary<string, string> properties)
        {
            // Copied into a fresh case-insensitive dictionary, so later changes to the caller's
            // dictionary do not reach the row, and lookups ignore case whatever comparer the
            // caller used.
            _documentProperties = properties == null
                ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(properties, StringComparer.OrdinalIgnoreCase);
            foreach (DrawingPropertyCell cell in _cells.Values)
            {
                string value;
                _documentProperties.TryGetValue(cell.Name, out value);
                // Each cell gets the newly read value, or null when the drawing no longer has that
                // property. Passing the cell's own IsModified keeps unsaved edits marked as
                // modified.
                cell.SetSavedValue(value, cell.IsModified);
            }

            NotifyProperties();
        }

        /// <summary>One property written to the drawing outside the table.</summary>
        public void SetDocumentProperty(string name, string value)
        {
            string key = (name ?? "").Trim();
            // A blank name is ignored.
            if (key.Length == 0) return;
            _documentProperties[key] = value ?? "";
            DrawingPropertyCell cell;
            // Unlike SetDocumentProperties, this passes false, so the cell is no longer marked as
            // modified after the write.
            if (_cells.TryGetValue(key, out cell)) cell.SetSavedValue(value, false);
            NotifyProperties();
        }

        /// <summary>The edited values were written to the drawing: they become its properties.</summary>
        public void AcceptSavedProperties()
        {
            // GetModifiedCells builds a list first, so clearing the modified flags inside the loop
            // does not disturb the enumeration.
            foreach (DrawingPropertyCell cell in GetModifiedCells())
            {
                _documentProperties[cell.Name] = cell.Value;
                cell.SetSavedValue(cell.Value, false);
            }

            NotifyProperties();
        }

        /// <summary>
        /// Null detaches the sink; edits then only update HasModifiedProperties.
        /// </summary>
        public void SetEditSink(Action<DrawingPropertyEdit> sink)
        {
            _editSink = sink;
        }

        public void SetDrawingInspection(string draftingStandard, string sheetTemplatePath, DrawingSheetTemplateState state)
        {
            _draftingStandard = draftingStandard ?? "";
            _currentSheetTemplate = sheetTemplatePath ?? "";
            _templateState = state;
            Notify(nameof(DraftingStandard));
            Notify(nameof(CurrentSheetTemplate));
            Notify(nameof(HasUnknownSheetFormat));
            Notify(nameof(HasDifferentSheetTemplate));
            Notify(nameof(SheetTemplateText));
        }

        public void SetDrawingSheetNames(IEnumerable<string> names)
        {
            // Null and empty names are dropped, and a null sequence gives no sheets.
            _drawingSheetNames = (names ?? Enumerable.Empty<string>()).Where(name => !string.IsNullOrEmpty(name)).ToList();
            Notify(nameof(DrawingSheetNames));
            Notify(nameof(SheetNames));
            Notify(nameof(SheetText));
        }

        /// <summary>The templates offered for a new drawing; a choice no longer offered gives way to the preferred one.</summary>
        public void SetSheetTemplates(IReadOnlyList<DrawingSheetTemplateDefinition> templates, DrawingSheetTemplateDefinition preferred)
        {
            _sheetTemplates = templates ?? new DrawingSheetTemplateDefinition[0];
            Notify(nameof(AvailableSheetTemplates));
            // The current choice stays as long as the new list still contains it. Otherwise the
            // preferred template replaces it, and that template may be null.
            if (_selectedSheetTemplate == null || !_sheetTemplates.Contains(_selectedSheetTemplate))
            {
                SelectedSheetTemplate = preferred;
            }
        }

        public void SetLoadingState(bool isLoading, string error)
        {
            // Both values change together, and every dependent state property is announced even
            // when nothing changed.
            _isLoading = isLoading;
            _loadError = error ?? "";
            NotifyState();
        }

        public void SetProcessing(bool isBusy)
        {
            if (_isBusy == isBusy) return;
            _isBusy = isBusy;
            Notify(nameof(IsBusy));
        }

        public void AddProcessingError(string message)
        {
            // Blank messages are ignored.
            if (string.IsNullOrWhiteSpace(message)) return;
            _processingErrors.Add(message);
            Notify(nameof(StatusError));
        }

        public void ClearProcessingState()
        {
            // IsBusy and StatusError are announced even when they were already clear.
            _isBusy = false;
            _processingErrors.Clear();
            Notify(nameof(IsBusy));
            Notify(nameof(StatusError));
        }

        /// <summary>What creating this row's drawing needs.</summary>
        public NewDrawingCreationItem CreateRequest()
        {
            DrawingSheetTemplateDefinition template = _selectedSheetTemplate;
            // ShouldCreate holds IsDrawingCreationAvailable as it stands at the time of the call.
            // The drawing name comes from the planned drawing path, and with no template chosen
            // the three template fields are empty strings.
            return new NewDrawingCreationItem
            {
                ModelPath = ModelPath,
                DrawingName = Path.GetFileNameWithoutExtension(DrawingPath),
                ShouldCreate = IsDrawingCreationAvailable,
                DrawingExists = DrawingExists,
                SheetFormat = template == null ? "" : template.FormatName,
                SheetTemplateName = template == null ? "" : template.Name,
                SheetTemplatePath = template == null ? "" : template.FilePath
            };
        }

        /// <summary>
        /// A row of tree mode that repeats this one: it shows the same drawing and shares the
        /// property cells.
        /// </summary>
        public DrawingProcessingTableItem CreateRepeat()
        {
            // The copy is shallow. The readonly cell dictionary and the error list are the same
            // objects in both rows, while value fields such as the loading state are copied and
            // from then on change separately.
            var repeat = (DrawingProcessingTableItem)MemberwiseClone();
            repeat.Primary = this;
            // Without this, the copy would raise its changes to this row's subscribers.
            repeat.PropertyChanged = null;
            // The tree position is not carried over; SetTreeRow sets it for the repeat separately.
            repeat.TreeRow = null;
            return repeat;
        }

        public void SetTreeRow(DrawingTreeRow row, int rowNumber)
        {
            TreeRow = row;
            TreeRowNumber = rowNumber;
            Notify(nameof(TreeRow));
            Notify(nameof(TreeRowNumber));
        }

        public void ClearTreeRow()
        {
            // Clears the tree position and the hint together.
            SetTreeRow(null, 0);
            SetRepeatHint("");
        }

        public void SetRepeatHint(string hint)
        {
            RepeatHint = hint ?? "";
            Notify(nameof(RepeatHint));
        }

        /// <summary>
        /// HasModifiedProperties is announced before the sink receives the edit.
        /// </summary>
        private void OnCellEdited(DrawingPropertyCell cell, string oldValue, string newValue)
        {
            NotifyProperties();
            _editSink?.Invoke(new DrawingPropertyEdit(cell, oldValue, newValue));
        }

        private void NotifyProperties()
        {
            Notify(nameof(HasModifiedProperties));
        }

        private void NotifyState()
        {
            Notify(nameof(IsLoading));
            Notify(nameof(HasLoadError));
            Notify(nameof(IsReady));
            Notify(nameof(StatusError));
            Notify(nameof(IsDrawingCreationAvailable));
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling setter, so each preview setter raises
        /// PropertyChanged under its own name. Assigning the same reference raises nothing.
        /// </summary>
        private void SetImage(ref BitmapSource field, BitmapSource value, [CallerMemberName] string propertyName = null)
        {
            if (ReferenceEquals(field, value)) return;
            field = value;
            Notify(propertyName);
        }

        /// <summary>
        /// Reports whether the value changed, so setters such as DrawingExists announce their
        /// dependent properties only when it did.
        /// </summary>
        private bool Set(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            if (field == value) return false;
            field = value;
            Notify(propertyName);
            return true;
        }

        private void Notify([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
