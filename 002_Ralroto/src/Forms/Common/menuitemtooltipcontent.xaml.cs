/*
 * Fills a menu tooltip with an optional description, plus an always-set unavailable label and
 * reason.
 */
using System.Windows.Controls;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    // Standard tooltip content for one menu command.
    public partial class MenuItemToolTipContent : UserControl
    {
        public MenuItemToolTipContent(string description, string disabledReason)
        {
            InitializeComponent();
            // Whitespace-only descriptions count as absent: the text and its divider collapse
            // together, and null text becomes empty. The reason line is never hidden here.
            var hasDescription = !string.IsNullOrWhiteSpace(description);

            DescriptionText.Text = description ?? "";
            DescriptionText.Visibility = hasDescription ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            DescriptionDivider.Visibility = DescriptionText.Visibility;
            UnavailableLabel.Text = LocalizationText.Common("MenuItemUnavailableLabel", "Unavailable");
            ReasonText.Text = disabledReason ?? "";
        }
    }
}
