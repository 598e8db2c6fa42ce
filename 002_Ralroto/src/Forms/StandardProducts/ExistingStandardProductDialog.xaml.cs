/*
 * Tells the user that the project folder already holds a model with the product's name and records
 * whether to open it, create a new one under NewBaseName or cancel. Choice starts as Cancel, and
 * only the two button handlers change it, each also closing the dialog with DialogResult true.
 */
using System.Windows;
using ralroto.Models.StandardProducts;
using ralroto.Services.Localization;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>
    /// Asks the user what to do when the project folder already holds a model of the generated standard product.
    /// </summary>
    public partial class ExistingStandardProductDialog : Window
    {
        internal ExistingStandardProductDialog(ExistingStandardProductModel existing)
        {
            InitializeComponent();
            // Cancel is the default, so any way of closing other than the two choice buttons
            // leaves Cancel as the answer.
            Choice = ExistingStandardProductChoice.Cancel;
            SetTexts(existing);
        }

        internal ExistingStandardProductChoice Choice { get; private set; }

        private void SetTexts(ExistingStandardProductModel existing)
        {
            Title = GetText("ExistingModelTitle", "Standard part already exists");
            FoundTextBlock.Text = GetText("ExistingModelFound", "The project folder already contains a model with this name:");
            PathTextBlock.Text = existing.RelativeModelPath;
            // The first entry of ModelPaths is the one shown, so only the rest are counted. For
            // example, three matching paths report 2 other files.
            SetMoreFilesText(existing.ModelPaths.Count - 1);
            QuestionTextBlock.Text = FormatText(
                "ExistingModelQuestion",
                "Open the existing model or create a new one named \"{0}\"?",
                existing.NewBaseName);
            OpenExistingButton.Content = GetText("ExistingModelOpen", "Open existing");
            CreateNewButton.Content = GetText("ExistingModelCreateNew", "Create new");
            CancelButton.Content = GetText("CancelButton", "Cancel");
        }

        /// <summary>
        /// With zero or fewer other files it returns early and leaves the text block's text and
        /// visibility as set in the XAML.
        /// </summary>
        private void SetMoreFilesText(int otherFileCount)
        {
            if (otherFileCount <= 0)
            {
                return;
            }

            MoreFilesTextBlock.Text = FormatText(
                "ExistingModelMoreFiles",
                "Other files with the same name: {0}. The one shown above will be opened.",
                otherFileCount);
            MoreFilesTextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Formats with the current culture; the localized text must contain a {0} placeholder to
        /// show the value.
        /// </summary>
        private static string FormatText(string key, string fallback, object value)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, GetText(key, fallback), value);
        }

        private static string GetText(string key, string fallback)
        {
            return LocalizationText.StandardProducts(key, fallback);
        }

        private void OpenExistingButton_Click(object sender, RoutedEventArgs e)
        {
            Choice = ExistingStandardProductChoice.OpenExisting;
            DialogResult = true;
        }

        private void CreateNewButton_Click(object sender, RoutedEventArgs e)
        {
            Choice = ExistingStandardProductChoice.CreateNew;
            DialogResult = true;
        }
    }
}
