/*
 * A disposable scope that shows the application progress bar and disables the owner window and the
 * main form while it lives. Their earlier enabled states are recorded, so Dispose restores them
 * exactly rather than forcing them on. Report turns a zero-based index into a one-based step, so
 * item 0 of 5 shows 1 of 5; a total of 0 is clamped to 1.
 */
using System;
using System.Windows.Forms;
using ralroto.Forms.Main;

namespace ralroto.Forms.Common
{
    internal sealed class WindowProgressScope : IDisposable
    {
        private readonly DesktopWindow owner;
        private readonly bool ownerWasEnabled;
        private readonly bool mainWasEnabled;

        public WindowProgressScope(DesktopWindow owner, int maximum)
        {
            this.owner = owner;
            ownerWasEnabled = owner.IsEnabled;
            mainWasEnabled = AppServices.main_form == null || AppServices.main_form.Enabled;
            AppServices.progress_bar_start(maximum, null, owner);
            owner.IsEnabled = false;
            if (AppServices.main_form != null) {
                AppServices.main_form.Enabled = false;
            }
        }

        public bool Report(int current, int total)
        {
            AppServices.load_process.maximum = Math.Max(1, total);
            return AppServices.progress_bar_next_value(null, current + 1);
        }

        public void Dispose()
        {
            AppServices.progress_bar_close(null);
            owner.IsEnabled = ownerWasEnabled;
            if (AppServices.main_form != null) {
                AppServices.main_form.Enabled = mainWasEnabled;
            }
            owner.Activate();
        }
    }
}
