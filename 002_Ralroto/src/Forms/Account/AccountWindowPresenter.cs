/*
 * Opens the account window through one shared SingleWindowPresenter, with overloads for a Windows
 * Forms or WPF owner; each call hands the presenter a factory that creates an AccountWindow.
 */
using ralroto.Services;

namespace ralroto.Forms.Account
{
    internal static class AccountWindowPresenter
    {
        private static readonly SingleWindowPresenter Presenter = new SingleWindowPresenter();

        public static void Show(System.Windows.Forms.Form owner)
        {
            Presenter.Show(() => new AccountWindow(), owner);
        }

        public static void Show(System.Windows.Window owner)
        {
            Presenter.Show(() => new AccountWindow(), owner);
        }
    }
}
