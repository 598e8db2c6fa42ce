/*
 * Shows a diagnostic snapshot of shared add-in state and offers three actions: adding generated
 * rows to the main table, listing the value types of the selected column, and showing the bounds
 * of the active document. The snapshot is filled when the window loads and filled again after rows
 * are added, so the model count stays current.
 */
namespace ralroto.Forms.Dialogs
{
  using System.Linq;
  using ralroto.Forms.Common;
  using ralroto.Forms.Main;
  using ralroto.Services.Windows;

  /// <summary>
  /// Shows the add-in state and offers diagnostic actions.
  /// </summary>
  public partial class ServiceForm : DesktopWindow
  {
    /// <summary>Initializes ServiceForm.</summary>
    public ServiceForm()
    {
      InitializeComponent();
      // Fills the lists once the window is shown, not in the constructor.
      Loaded += ReloadState;
    }

    private void ReloadState(object sender, System.Windows.RoutedEventArgs e)
    {
      DateLabel.Text = System.DateTime.Now.ToString("dd.MM.yy");
      StateList.ItemsSource = new[] {
        $"Main assembly: {AppServices.my_main_assembly_path}",
        $"Models: {AppServices.models_store.Count}",
        $"Canceled: {AppServices.load_process.cancel}",
        $"Progress window active: {AppServices.load_process.load_form_is_run}",
        $"Maximum: {AppServices.load_process.maximum}",
        $"Value: {AppServices.load_process.value}" };
      // When images_preview is null, ItemsSource is set to null and the list shows nothing.
      DetailsList.ItemsSource = AppServices.preview_class.images_preview?.Cast<string>().ToList();
    }

    private void AddSampleRows(object sender, System.Windows.RoutedEventArgs e)
    {
      // Text that is not a number, or a value outside 0 to 100000 (for example "-5" or "200000"),
      // shows the message and adds no rows.
      if (!int.TryParse(RowCountBox.Text, out int requestedCount) ||
          requestedCount < 0 ||
          requestedCount > 100000)
      {
        System.Windows.MessageBox.Show(
          this,
          GetText(
            "RowCountRangeMessage",
            "Enter a row count between 0 and 100000."));
        return;
      }

      MainTableWindowAdapter.AddModels(DiagnosticWindowService.CreateModels(requestedCount));
      // Refreshes the snapshot so the model count includes the new rows.
      ReloadState(sender, e);
    }

    private void InspectColumn(object sender, System.Windows.RoutedEventArgs e)
    {
      DetailsList.ItemsSource = MainTableWindowAdapter.GetSelectedColumnValueTypes();
    }

    private void InspectPart(object sender, System.Windows.RoutedEventArgs e)
    {
      SolidWorks.Interop.sldworks.SldWorks solidWorks = AppServices.solid_connect();
      // With no connection the action ends without any message.
      if (solidWorks == null)
        return;

      try
      {
        OutputBox.Text = string.Join(
          ", ",
          DiagnosticWindowService.GetPartBounds(solidWorks.ActiveDoc));
      }
      catch (System.InvalidOperationException exception)
      {
        System.Windows.MessageBox.Show(this, exception.Message);
      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        // COM errors get a fixed code prefix, while InvalidOperationException messages are shown
        // unchanged.
        System.Windows.MessageBox.Show(
          this,
          $"[DIAGWIN-002] {exception.Message}");
      }
    }
  }
}
