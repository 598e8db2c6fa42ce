/*
 * Contract for windows that reapply their localized text on demand.
 */
using System.Windows.Forms;

namespace ralroto.Services.Localization;

public interface ILocalizableWindow
{
    void ApplyLocalization();
}
