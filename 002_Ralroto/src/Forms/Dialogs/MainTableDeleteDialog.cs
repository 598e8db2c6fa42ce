namespace ralroto.Forms.Dialogs
{
  using System.Windows;
  using ralroto.Forms.Common;

  /// <summary>
  /// Asks how selected main-table rows should be deleted.
  /// </summary>
  public partial class MainTableDeleteDialog : DesktopWindow
  {
    private readonly int rowCount;

    /// <summary>Initializes MainTableDeleteDialog.</summary>
    public MainTableDeleteDialog() : this(0)
    {
    }

    /// <summary>Initializes MainTableDeleteDialog.</summary>
    /// <param name="rowCount">Row count.</param>
    public MainTableDeleteDialog(int rowCount)
    {
      // The count is stored before localization runs, because ApplyLocalization formats it into
      // the label.
      this.rowCount = rowCount;
      InitializeComponent();
      ApplyLocalization();
    }

    /// <summary>Gets a value indicating whether the rows should be removed.</summary>
    public bool RemoveRows { get; private set; }

    /// <summary>
    /// Applies localized texts and shows the number of selected rows.
    /// </summary>
    public override void ApplyLocalization()
    {
      // The base texts are applied first, so the count label is set after any base text change.
      base.ApplyLocalization();
      SelectedCount.Text = string.Format(
        GetText("SelectedCountFormat", "Selected rows: {0}"),
        rowCount);
    }

    /// <summary>
    /// Confirms the dialog with removal of the rows.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void ChooseRemoveRows(object sender, RoutedEventArgs e)
    {
      // RemoveRows must be set before DialogResult, because setting DialogResult closes the
      // dialog.
      RemoveRows = true;
      DialogResult = true;
    }

    /// <summary>
    /// Confirms the dialog with clearing of the cells only.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void ChooseClearCells(object sender, RoutedEventArgs e)
    {
      // Cancel closes the dialog without setting DialogResult to true, so RemoveRows keeps its
      // default false and callers must check DialogResult.
      RemoveRows = false;
      DialogResult = true;
    }
  }
}
