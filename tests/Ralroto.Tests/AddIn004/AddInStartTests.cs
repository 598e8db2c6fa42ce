extern alias addin;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using addin::Ralroto.SolidWorksAddIn;
using addin::Ralroto.SolidWorksAddIn.BomPreview;
using addin::Ralroto.SolidWorksAddIn.ProjectOrganizer;
using addin::Ralroto.SolidWorksAddIn.Threads;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Ralroto.Tests.AddIn004
{
    /// <summary>
    /// SolidWorks' part, played by the stand-in application, and the dialogs the commands open.
    /// Dialogs are cancelled at once.
    /// </summary>
    public sealed class AddInStartTests
    {
        /// <summary>
        /// ConnectToSW builds this UI with the stand-in's command manager. Under Mono the whole
        /// connect stops earlier, at the first command that holds a WPF window (Mono has no WPF),
        /// so the command manager part is run on its own here.
        /// </summary>
        [Fact]
        public void CommandsAreRegisteredInIconOrderWithCallbacksOfTheAddInAndRemovedAgain()
        {
            var application = new StandInSldWorks();
            var builder = new CommandManagerBuilder(application.GetCommandManager(7));

            Assert.True(builder.AddCommands());

            StandInSldWorks.StandInCommandGroup group = application.Commands.Groups.Single();
            Assert.True(group.IsActive);
            Assert.Equal(Enumerable.Range(0, 18), group.Items.Select(item => item.ImageIndex));
            Assert.Equal("OpenApplication", group.Items[0].CallbackFunction);
            Assert.Equal("SelectLineChain", group.Items[17].CallbackFunction);
            Assert.All(group.Items, item =>
            {
                Assert.NotNull(typeof(RalrotoSolidWorksAddIn).GetMethod(item.CallbackFunction));
                Assert.Equal(typeof(int), typeof(RalrotoSolidWorksAddIn).GetMethod(item.EnableMethod).ReturnType);
            });
            Assert.Equal(3, application.Commands.Tabs.Count);
            Assert.All(application.Commands.Tabs, tab => Assert.NotEmpty(tab.Boxes));
            builder.RemoveCommands();
            Assert.Empty(application.Commands.Groups);
            Assert.Empty(application.Commands.Tabs);
        }

        [Fact]
        public void CommandDialogsOpenAndCloseUnderXvfb()
        {
            var shown = new List<Dictionary<string, string>>();
            using (AnswerDialogs(form =>
            {
                // What the dialog shows: its title under "", each control's text by name (a box or
                // option not checked shows ""); then it is cancelled.
                var texts = new Dictionary<string, string> { { "", form.Text } };
                AddTexts(form, texts);
                shown.Add(texts);
                form.DialogResult = DialogResult.Cancel;
            }))
            {
                Assert.Null(ThreadParametersForm.GetParameters(10, 20));
                Assert.Null(ProjectOrganizeForm.GetOptions());
                Assert.Null(BomPreviewOptionsForm.GetOptions(new BomPreviewOptions(BomPreviewStyle.Lines, BomPreviewView.Top)));
            }

            Assert.Equal(new[] { "RALROTO Thread", "Organize project", "BOM images" }, shown.Select(texts => texts[""]));
            Assert.Equal("Edge diameter: 10 mm", shown[0]["edgeLabel"]);
            Assert.StartsWith("M10x1.5:", shown[0]["catalogHintLabel"]);
            Assert.Equal("", shown[1]["subassemblyFolderCheckBox"]);
            Assert.Equal("Line drawing", shown[2]["linesRadioButton"]);
            Assert.Equal("Top", shown[2]["topRadioButton"]);
            Assert.Equal("", shown[2]["thumbnailRadioButton"]);
        }

        [Fact]
        public void ThreadLengthDefaultFollowsTheTypedDiameterButNotOverAnEnteredLength()
        {
            var lengths = new List<string>();
            using (AnswerDialogs(form =>
            {
                // No edge diameter is known: the user types one digit by digit, then a length.
                var diameter = form.Controls.Find("diameterTextBox", true).Single();
                var length = form.Controls.Find("lengthTextBox", true).Single();
                diameter.Text = "1";
                diameter.Text = "12";
                lengths.Add(length.Text);
                length.Text = "30";
                diameter.Text = "14";
                lengths.Add(length.Text);
                form.DialogResult = DialogResult.Cancel;
            }))
            {
                Assert.Null(ThreadParametersForm.GetParameters(0, 20));
            }

            Assert.Equal(new[] { "18", "30" }, lengths);
        }

        /// <summary>
        /// A timer on this thread ticks inside each modal loop and answers the dialog it finds.
        /// </summary>
        internal static IDisposable AnswerDialogs(Action<Form> answer)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal && form.Visible).ToArray())
                {
                    answer(form);
                }
            };
            timer.Start();
            return timer;
        }

        private static void AddTexts(Control parent, Dictionary<string, string> texts)
        {
            foreach (Control control in parent.Controls)
            {
                bool notChecked = (control as CheckBox)?.Checked == false || (control as RadioButton)?.Checked == false;
                texts[control.Name] = notChecked ? "" : control.Text;
                AddTexts(control, texts);
            }
        }
    }
}
