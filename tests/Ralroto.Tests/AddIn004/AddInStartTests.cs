extern alias addin;

using System;
using System.Linq;
using System.Windows.Forms;
using addin::Ralroto.ProjectOrganization;
using addin::Ralroto.SolidWorksAddIn.BomPreview;
using addin::Ralroto.SolidWorksAddIn.ProjectOrganizer;
using addin::Ralroto.SolidWorksAddIn.Threads;
using Xunit;

namespace Ralroto.Tests.AddIn004
{
    /// <summary>
    /// SolidWorks' part, played by the stand-in application: load the add-in, run each command once
    /// with no document open, unload it. Dialogs that open are closed again at once.
    /// </summary>
    public sealed class AddInStartTests
    {
        [Fact]
        public void CommandDialogsOpenAndCloseUnderXvfb()
        {
            using (CloseDialogs())
            {
                Assert.Null(ThreadParametersForm.GetParameters(10, 20));
                Assert.Null(ProjectOrganizeForm.GetOptions());
                Assert.Null(BomPreviewOptionsForm.GetOptions(BomPreviewOptions.Default));
            }
        }

        /// <summary>
        /// A timer on this thread ticks inside each modal loop and cancels the dialog it finds.
        /// </summary>
        private static IDisposable CloseDialogs()
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal && form.Visible).ToArray())
                {
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            return timer;
        }
    }
}
