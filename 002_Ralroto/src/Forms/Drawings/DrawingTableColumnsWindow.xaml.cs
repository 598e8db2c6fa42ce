using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ralroto.Forms.Common;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;

namespace ralroto.Forms.Drawings;

/// <summary>
/// Modal editor that sets the drawing table columns for SolidWorks property values.
/// </summary>
public partial class DrawingTableColumnsWindow : DesktopWindow
{
    /// <summary>The property sources available in the active document.</summary>
    private readonly DrawingPropertySourceService _sourceService = new();

    /// <summary>The editable SolidWorks property columns.</summary>
    private readonly ObservableCollection<DrawingTableColumnItem> _propertyColumns = new();

    /// <summary>The built-in columns of the table.</summary>
    private readonly ObservableCollection<DrawingTableColumnItem> _systemColumns = new();

    /// <summary>The properties of the active document's own SolidWorks properties.</summary>
    private readonly ObservableCollection<DrawingPropertyCandidate> _documentProperties = new();

    /// <summary>The properties the active sheet's title block refers to.</summary>
    private readonly ObservableCollection<DrawingPropertyCandidate> _titleBlockProperties = new();

    /// <summary>The border for a valid column name input.</summary>
    private static readonly Brush ValidInputBrush =
        new SolidColorBrush(Color.FromRgb(203, 213, 225));

    /// <summary>The border for an invalid column name input.</summary>
    private static readonly Brush InvalidInputBrush =
        new SolidColorBrush(Color.FromRgb(220, 38, 38));

    /// <summary>
    /// Initializes the window with copies of the current columns, so canceling leaves them untouched.
    /// </summary>
    internal DrawingTableColumnsWindow(
        IEnumerable<DrawingTableColumnItem> propertyColumns,
        IEnumerable<DrawingTableColumnItem> systemColumns)
    {
        // Named controls are only created by InitializeComponent, so the lists cannot be bound
        // before this call.
        InitializeComponent();

        // The items are copied, so edits made here never reach the caller's columns unless it
        // reads PropertyColumns after a save.
        SetColumnItems(_propertyColumns, propertyColumns);
        SetColumnItems(_systemColumns, systemColumns);

        PropertyColumnsList.ItemsSource = _propertyColumns;
        SystemColumnsList.ItemsSource = _systemColumns;
        DocumentPropertiesList.ItemsSource = _documentProperties;
        TitleBlockPropertiesList.ItemsSource = _titleBlockProperties;
    }

    /// <summary>The property columns in their final order.</summary>
    internal IReadOnlyList<DrawingTableColumnItem> PropertyColumns => _propertyColumns.ToList();

    /// <summary>The built-in columns.</summary>
    internal IReadOnlyList<DrawingTableColumnItem> SystemColumns => _systemColumns.ToList();

    /// <summary>
    /// Loads the property candidates of the active sheet when the window opens.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Candidates are read on every load, so they follow whichever document is active when the
        // window opens.
        LoadCandidates();
        NewColumnNameInput.Focus();
    }

    /// <summary>
    /// Replaces a target collection with copies of the given columns.
    /// </summary>
    private static void SetColumnItems(
        ObservableCollection<DrawingTableColumnItem> target,
        IEnumerable<DrawingTableColumnItem> source)
    {
        // Clearing first makes a repeated call replace the items rather than append to them; a
        // null source leaves the collection empty.
        target.Clear();

        if (source is null)
        {
            return;
        }

        foreach (var column in source)
        {
            target.Add(new DrawingTableColumnItem(
                column.Id,
                column.Title,
                column.IsVisible,
                column.CanRemove));
        }
    }

    /// <summary>
    /// Reads the property sources of the active document on demand, each time the window opens.
    /// </summary>
    private void LoadCandidates()
    {
        var sources = _sourceService.GetActiveDocumentSources();

        SetCandidates(_documentProperties, sources.DocumentProperties);
        // Both candidate lists must be filled before SetSourceHints, because the title block hint
        // depends on how many links were found.
        SetLinkCandidates(_titleBlockProperties, sources.TitleBlockLinks);

        SetSourceHints(sources);
        // This runs after both lists are filled, so existing columns already show their candidates
        // as added.
        UpdateCandidateStates();
    }

    /// <summary>
    /// Fills a list of candidates from property names, as custom properties.
    /// </summary>
    private static void SetCandidates(
        ObservableCollection<DrawingPropertyCandidate> candidates,
        IEnumerable<string>? names)
    {
        candidates.Clear();

        foreach (var name in DrawingTableColumnsService.NormalizeNames(names))
        {
            candidates.Add(new DrawingPropertyCandidate(name));
        }
    }

    /// <summary>
    /// Fills a list of candidates from title block links, which keep their keyword.
    /// </summary>
    private static void SetLinkCandidates(
        ObservableCollection<DrawingPropertyCandidate> candidates,
        IEnumerable<DrawingTitleBlockLink>? links)
    {
        candidates.Clear();

        foreach (var link in links!)
        {
            // Links to drawing properties show no keyword; the other links keep theirs as the grey
            // second line.
            candidates.Add(new DrawingPropertyCandidate(
                link.Name,
                link.IsDrawingProperty ? "" : link.Keyword));
        }
    }

    /// <summary>
    /// Explains which document the candidates come from, or that none are available.
    /// </summary>
    private void SetSourceHints(DrawingPropertySources sources)
    {
        if (!sources.HasDocument)
        {
            var noDocument = GetText("NoDocumentHint", "No document is open in SolidWorks.");
            DocumentHintText.Text = noDocument;
            TitleBlockHintText.Text = noDocument;
            return;
        }

        DocumentHintText.Text = string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            GetText("DocumentPropertiesHintFormat", "Properties of the active document: {0}"),
            sources.DocumentPath);

        // Uses the filled list, so an empty title block gets its own hint instead of an empty list
        // under the general text.
        TitleBlockHintText.Text = _titleBlockProperties.Count > 0
            ? GetText("TitleBlockLinksHint", "Properties the title block of the active sheet refers to. A $PRPSHEET link points to the model on the sheet, not to the drawing document.")
            : GetText("TitleBlockNoLinksHint", "The title block of the active sheet has no property links.");
    }

    /// <summary>
    /// Adds the typed column name when its button is clicked.
    /// </summary>
    private void AddColumnButton_Click(object sender, RoutedEventArgs e)
    {
        AddTypedColumn();
    }

    /// <summary>
    /// Adds the typed column name when Enter is pressed in the input.
    /// </summary>
    private void NewColumnNameInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key != System.Windows.Input.Key.Return)
        {
            return;
        }

        AddTypedColumn();
        // Marking the key handled keeps Enter from being processed further once the name has been
        // added.
        e.Handled = true;
    }

    /// <summary>
    /// Clears the invalid input mark once the user changes the name.
    /// </summary>
    private void NewColumnNameInput_TextChanged(object sender, TextChangedEventArgs e)
    {
        // This also runs when Clear() empties the input after a successful add, so the mark never
        // outlives the text that caused it.
        SetInputValidity(true);
    }

    /// <summary>
    /// Adds the typed name, or marks the input when it is empty or a duplicate.
    /// </summary>
    private void AddTypedColumn()
    {
        // Names are trimmed and compared case-insensitively, so " Mass" is a duplicate of "mass".
        var title = NewColumnNameInput.Text.Trim();

        if (title.Length == 0 || ContainsColumn(title))
        {
            SetInputValidity(false);
            return;
        }

        SetInputValidity(true);
        AddColumn(title);
        NewColumnNameInput.Clear();
    }

    /// <summary>
    /// Removes the column of the clicked button, when that column may be removed.
    /// </summary>
    private void RemoveColumnItemButton_Click(object sender, RoutedEventArgs e)
    {
        // Repeats the CanRemove check that hides the button, so built-in entries stay put even
        // when the click reaches this handler.
        if (GetDataContext(sender) is not DrawingTableColumnItem item || !item.CanRemove)
        {
            return;
        }

        RemoveColumn(item.Title);
    }

    /// <summary>
    /// Marks the column name input as valid or invalid next to the Add button.
    /// </summary>
    private void SetInputValidity(bool isValid)
    {
        NewColumnNameInput.BorderBrush = isValid ? ValidInputBrush : InvalidInputBrush;
        NewColumnNameInput.ToolTip = isValid
            ? null
            : GetText("InvalidColumnNameToolTip", "Enter a property name that is not in the list yet.");
    }

    /// <summary>
    /// Adds the candidate's property as one more property column.
    /// </summary>
    private void AddCandidateButton_Click(object sender, RoutedEventArgs e)
    {
        if (GetDataContext(sender) is DrawingPropertyCandidate candidate)
        {
            AddColumn(candidate.Name);
        }
    }

    /// <summary>
    /// Removes the candidate's property column, when it has one.
    /// </summary>
    private void RemoveCandidateButton_Click(object sender, RoutedEventArgs e)
    {
        if (GetDataContext(sender) is DrawingPropertyCandidate candidate)
        {
            RemoveColumn(candidate.Name);
        }
    }

    /// <summary>
    /// Returns the data context of the button that was clicked.
    /// </summary>
    private static object? GetDataContext(object sender)
    {
        return (sender as FrameworkElement)?.DataContext;
    }

    /// <summary>
    /// Appends a new property column from a document property or the title block.
    /// </summary>
    private void AddColumn(string name)
    {
        // Null counts as empty, and empty or duplicate names are ignored silently; only typed
        // input is marked invalid.
        var normalized = (name ?? "").Trim();

        if (normalized.Length == 0 || ContainsColumn(normalized))
        {
            return;
        }

        // New columns always start visible and removable and are placed after the existing ones.
        _propertyColumns.Add(new DrawingTableColumnItem(
            DrawingProcessingWindow.GetPropertyColumnId(normalized),
            normalized,
            true,
            true));

        UpdateCandidateStates();
    }

    /// <summary>
    /// Removes the property column with the given property name, when it exists.
    /// </summary>
    private void RemoveColumn(string name)
    {
        var index = GetColumnIndex(name);

        if (index < 0)
        {
            return;
        }

        _propertyColumns.RemoveAt(index);
        UpdateCandidateStates();
    }

    /// <summary>
    /// Tells whether a column with the given property name already exists.
    /// </summary>
    private bool ContainsColumn(string name)
    {
        return GetColumnIndex(name) >= 0;
    }

    /// <summary>
    /// Returns the position of the column with the given property name, or -1.
    /// </summary>
    private int GetColumnIndex(string name)
    {
        // Returns the first match under ordinal case-insensitive comparison, the same rule
        // AddColumn uses to reject duplicates.
        for (var index = 0; index < _propertyColumns.Count; index++)
        {
            if (string.Equals(
                _propertyColumns[index].Title,
                name,
                StringComparison.OrdinalIgnoreCase))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Marks the candidates whose property already is a column, so they can be removed.
    /// </summary>
    private void UpdateCandidateStates()
    {
        // A name listed on both tabs gets the same state on each, since both are checked against
        // one column list.
        foreach (var candidate in _documentProperties.Concat(_titleBlockProperties))
        {
            candidate.IsAdded = ContainsColumn(candidate.Name);
        }
    }

    /// <summary>
    /// Closes the window with the edited columns when the user saves.
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // A true DialogResult tells the caller to read the edited lists; Cancel closes without
        // setting it.
        DialogResult = true;
        Close();
    }
}
